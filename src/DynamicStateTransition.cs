/*
 * Cross-fades early to stateName, once per state entry, as soon as the integer parameter named by
 * stoppingDurationIndexParam is above zero. It logs when the debug bool parameter is set.
 */
using UnityEngine;

public class DynamicStateTransition : StateMachineBehaviour
{
	public string debugStateMachineBehaviour = "debugStateMachineBehaviour";

	public string stateName;

	public float transitionDuration;

	public string stoppingDurationIndexParam = "debugStateMachineBehaviour";

	/// <summary>
	/// One-shot guard, rearmed on each OnStateEnter, so only one CrossFade is issued per visit.
	/// </summary>
	private bool initialTransition = true;

	private float transitionOffset;

	private int stoppingDurationIndex;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		initialTransition = true;
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		bool isDebugLogging = animator.GetBool(debugStateMachineBehaviour);
		stoppingDurationIndex = animator.GetInteger(stoppingDurationIndexParam);
		transitionOffset = stateInfo.normalizedTime;
		string arg = animator.GetLayerName(layerIndex) + "." + stateName;
		if (stoppingDurationIndex > 0 && initialTransition)
		{
			initialTransition = false;
			// The current normalizedTime is passed as the target's time offset, so the target
			// starts at the same normalized point.
			animator.CrossFade(stateName, transitionDuration, layerIndex, transitionOffset);
			if (isDebugLogging)
			{
				Debug.Log($"\nstateEarlyExitTrigger: {arg}: {transitionOffset} is greatar than {transitionOffset} transition offset");
			}
		}
	}
}
