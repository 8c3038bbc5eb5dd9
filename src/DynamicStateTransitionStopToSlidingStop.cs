/*
 * Once per state entry, as soon as the isAiming parameter is true, cross-fades into a left or
 * right slide-to-stop state chosen from the slidingLateral float. The chosen state starts at this
 * state's normalized time.
 */
using UnityEngine;

public class DynamicStateTransitionStopToSlidingStop : StateMachineBehaviour
{
	public string stateNameL = "SlideToStop_A_aim_L";

	public string stateNameR = "SlideToStop_A_aim_R";

	public string debugStateMachineBehaviour = "debugStateMachineBehaviour";

	public float transitionDuration;

	private string stateName;

	private readonly int isAimingAnimParam = Animator.StringToHash("isAiming");

	private readonly int slidingLateralAnimParam = Animator.StringToHash("slidingLateral");

	private bool initialTransition = true;

	private float transitionOffset;

	private bool isAiming;

	/// <summary>
	/// Private and not assigned here, so the side test compares against its default of 0.
	/// </summary>
	private float slidingLateralTarget;

	private float slidingLateral;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		initialTransition = true;
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		bool isDebugLogging = animator.GetBool(debugStateMachineBehaviour);
		isAiming = animator.GetBool(isAimingAnimParam);
		slidingLateral = animator.GetFloat(slidingLateralAnimParam);
		transitionOffset = stateInfo.normalizedTime;
		string layerName = animator.GetLayerName(layerIndex);
		// A slidingLateral above the target picks stateNameL; an equal or lower value, such as 0
		// or -0.3, picks stateNameR. The choice is remade on every update until the fade fires.
		stateName = ((!(slidingLateral > slidingLateralTarget)) ? stateNameR : stateNameL);
		string arg = layerName + "." + stateName;
		if (isAiming && initialTransition)
		{
			initialTransition = false;
			animator.CrossFade(stateName, transitionDuration, layerIndex, transitionOffset);
			if (isDebugLogging)
			{
				Debug.Log($"\nDynamicStateTransitionStopToSlidingStop: {arg}: {transitionOffset} is greatar than {transitionOffset} transition offset");
			}
		}
	}
}
