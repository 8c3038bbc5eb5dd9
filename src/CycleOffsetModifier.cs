/*
 * Passes cycle timing from one animator state to the next through animator parameters. On entry,
 * each state reads what the previous state left in updateCycleOffset, transLength and
 * sourceAnimDuration, then overwrites them with its own values. When the previous state was a
 * transition animation, a cycleOffset is computed for the new state. Non-transition states zero
 * cycleOffset on exit.
 */
using UnityEngine;

public class CycleOffsetModifier : StateMachineBehaviour
{
	public bool transitionAnim;

	public float transLength;

	private readonly int cycleOffsetParam = Animator.StringToHash("cycleOffset");

	private readonly int updateCycleOffsetParam = Animator.StringToHash("updateCycleOffset");

	private readonly int transLengthParam = Animator.StringToHash("transLength");

	private readonly int sourceAnimDurationParam = Animator.StringToHash("sourceAnimDuration");

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Must be read before the SetBool below replaces it with this state's flag.
		bool wasTransitionAnim = animator.GetBool(updateCycleOffsetParam);
		animator.SetBool(updateCycleOffsetParam, transitionAnim);
		if (wasTransitionAnim)
		{
			float sourceTransLength = animator.GetFloat(transLengthParam);
			float sourceAnimDuration = animator.GetFloat(sourceAnimDurationParam);
			float cycleStateOffset = GetCycleStateOffset(stateInfo, sourceTransLength, sourceAnimDuration);
			animator.SetFloat(cycleOffsetParam, cycleStateOffset);
		}
		animator.SetFloat(transLengthParam, transLength);
		animator.SetFloat(sourceAnimDurationParam, stateInfo.length);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (!transitionAnim)
		{
			animator.SetFloat(cycleOffsetParam, 0f);
		}
	}

	private float GetCycleStateOffset(AnimatorStateInfo stateInfo, float transitionLength, float sourceAnimDuration)
	{
		float length = stateInfo.length;
		// Gives the fraction of this state left after the source's transition. For example, a 2 s
		// state after a source of 1.2 s with transition 0.25 gives (2 - 0.3) / 2 = 0.85.
		return (length - transitionLength * sourceAnimDuration) / length;
	}
}
