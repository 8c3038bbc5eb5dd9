/*
 * Keeps mech and pilot idle cycles in step through shared animator parameters. It acts only when
 * isIdleState is set and it is the mech behaviour on layer 16 or the pilot behaviour on layer 0.
 * While idle it publishes its looped progress. On entry it derives its own offset from the other
 * rig's progress and offset, and on exit it resets its progress to 0.
 */
using PhantomBrigade.Combat;
using UnityEngine;

public class IdleProgressRelay : StateMachineBehaviour
{
	public float transitionDuration = 0.1f;

	public bool isPilot;

	public string stateName = "Idle";

	public bool isIdleState;

	private readonly int idleStateTransOffsetM = Animator.StringToHash("idleStateTransOffsetM");

	private readonly int idleStateTransOffsetP = Animator.StringToHash("idleStateTransOffsetP");

	public bool debug = false;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		bool isMechIdleLayer = !isPilot && layerIndex == 16;
		bool isPilotIdleLayer = isPilot && layerIndex == 0;
		if ((isMechIdleLayer || isPilotIdleLayer) && isIdleState)
		{
			float otherProgress = animator.GetFloat(isPilot ? AnimParamsHashed.mechIdleStateProgress : AnimParamsHashed.pilotIdleStateProgress);
			float otherOffset = animator.GetFloat(isPilot ? AnimParamsHashed.idleStateTransOffsetM : AnimParamsHashed.idleStateTransOffsetP);
			// The sum is not wrapped. A pilot entering with mech progress 0.3 and mech offset 0.2
			// stores 0.5, but 0.7 and 0.6 store 1.3.
			float offset = otherProgress + otherOffset;
			animator.SetFloat(isPilot ? idleStateTransOffsetP : idleStateTransOffsetM, offset);
		}
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		bool isMechIdleLayer = !isPilot && layerIndex == 16;
		bool isPilotIdleLayer = isPilot && layerIndex == 0;
		if ((isMechIdleLayer || isPilotIdleLayer) && isIdleState)
		{
			UpdateStateProgress(animator, stateInfo);
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		bool isMechIdleLayer = !isPilot && layerIndex == 16;
		bool isPilotIdleLayer = isPilot && layerIndex == 0;
		if ((isMechIdleLayer || isPilotIdleLayer) && isIdleState)
		{
			animator.SetFloat(isPilot ? AnimParamsHashed.pilotIdleStateProgress : AnimParamsHashed.mechIdleStateProgress, 0f);
		}
	}

	private void UpdateStateProgress(Animator animator, AnimatorStateInfo stateInfo)
	{
		float progress = stateInfo.normalizedTime;
		// Keeps only the fractional part, so a looping state at normalizedTime 2.35 reports 0.35.
		progress -= Mathf.Floor(progress);
		animator.SetFloat(isPilot ? AnimParamsHashed.pilotIdleStateProgress : AnimParamsHashed.mechIdleStateProgress, progress);
	}
}
