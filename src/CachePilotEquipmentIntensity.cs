/*
 * On entering an animator state, copies the current pilotActionPoseIntensity parameter into
 * pilotActionPoseIntensityLast, keeping the value it had at entry.
 */
using UnityEngine;


public class CachePilotEquipmentIntensity : StateMachineBehaviour
{
	readonly int pilotActionPoseIntensityParam = Animator.StringToHash("pilotActionPoseIntensity");
	readonly int pilotActionPoseIntensityLastParam = Animator.StringToHash("pilotActionPoseIntensityLast");

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.SetFloat(pilotActionPoseIntensityLastParam, animator.GetFloat(pilotActionPoseIntensityParam));
	}

}
