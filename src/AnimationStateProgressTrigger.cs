/*
 * State machine behaviour that, when its state exits and triggerHolsterIndex is set, writes
 * holsterIndexSMB into the animator's holsterIndex integer parameter.
 */
using UnityEngine;

public class AnimationStateProgressTrigger : StateMachineBehaviour
{
	public bool triggerHolsterIndex;

	public int holsterIndexSMB;

	public bool triggerHolsterLWeaponState;

	public bool isLWeaponHolstered = true;

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (triggerHolsterIndex)
		{
			animator.SetInteger("holsterIndex", holsterIndexSMB);
		}
	}
}
