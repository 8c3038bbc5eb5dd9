/*
 * Cross-fades from a run state into stateName, once per entry, when a float parameter passes a
 * greater-than or less-than test before the state reaches latestTransition. The whole check is
 * skipped when the Brace layer weight, sampled only at state entry, is roughly 1.
 */
using UnityEngine;

public class DynamicStateTransitionRunToSlide : StateMachineBehaviour
{
	public string debugStateMachineBehaviour = "debugStateMachineBehaviour";

	public string stateName;

	public float transitionDuration;

	public string conditionParam = "debugStateMachineBehaviour";

	[Header("if latest transition is set at 0 then transition duration is 1 - transition duration")]
	public float latestTransition;

	private bool initialTransition = true;

	private float stateProgress;

	private float condition;

	public float conditionValue;

	public bool isGreaterThan;

	public bool isLessThan;

	private float braceLayerWeight;

	private int braceLayerIndex = PhantomBrigade.Combat.AnimLayerIndexes.Brace;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		initialTransition = true;
		// A zero latestTransition is replaced on the field itself. For example, a duration of 0.2
		// gives 0.8, and later entries keep that value.
		if (UtilityMath.RoughlyEqual(latestTransition, 0f))
		{
			latestTransition = 1f - transitionDuration;
		}
		braceLayerWeight = animator.GetLayerWeight(braceLayerIndex);
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (!UtilityMath.RoughlyEqual(braceLayerWeight, 1f))
		{
			bool isDebugLogging = animator.GetBool(debugStateMachineBehaviour);
			condition = animator.GetFloat(conditionParam);
			stateProgress = stateInfo.normalizedTime;
			string statePath = animator.GetLayerName(layerIndex) + "." + stateName;
			// With both flags set, any condition value other than conditionValue fires. With
			// neither set, nothing fires.
			bool greaterThanMet = isGreaterThan && condition > conditionValue;
			bool lessThanMet = isLessThan && condition < conditionValue;
			// With latestTransition 0.8, the switch can happen only during the first 80% of the
			// state.
			if ((greaterThanMet || lessThanMet) && stateProgress < latestTransition && initialTransition)
			{
				initialTransition = false;
				animator.CrossFade(stateName, transitionDuration, layerIndex, stateProgress);
			}
			// Logging runs on every update while the debug parameter is true, not only when the
			// cross-fade fires.
			if (isDebugLogging)
			{
				Debug.Log($"\nstateEarlyExitTrigger: {statePath}: {stateProgress} is greatar than {stateProgress} transition offset");
			}
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		condition = 0f;
	}
}
