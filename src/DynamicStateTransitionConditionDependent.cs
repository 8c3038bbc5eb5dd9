/*
 * Cross-fades early to stateName the first time, after each state entry, that the bool parameter
 * named by conditionParam is true.
 */
using UnityEngine;

public class DynamicStateTransitionConditionDependent : StateMachineBehaviour
{
	public string debugStateMachineBehaviour = "debugStateMachineBehaviour";

	public string stateName;

	public float transitionDuration;

	public string conditionParam = "debugStateMachineBehaviour";

	/// <summary>
	/// Reset to true in OnStateEnter and cleared when the cross-fade fires. A parameter that stays
	/// true therefore triggers only one CrossFade per visit.
	/// </summary>
	private bool initialTransition = true;

	private float transitionOffset;

	private bool condition;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		initialTransition = true;
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		bool isDebugLogging = animator.GetBool(debugStateMachineBehaviour);
		condition = animator.GetBool(conditionParam);
		transitionOffset = stateInfo.normalizedTime;
		string arg = animator.GetLayerName(layerIndex) + "." + stateName;
		if (condition && initialTransition)
		{
			initialTransition = false;
			// The target starts at this state's current normalized time rather than from zero.
			animator.CrossFade(stateName, transitionDuration, layerIndex, transitionOffset);
			if (isDebugLogging)
			{
				Debug.Log($"\nstateEarlyExitTrigger: {arg}: {transitionOffset} is greatar than {transitionOffset} transition offset");
			}
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		condition = false;
	}
}
