/*
 * Clears the animator's isOverheated bool each time the state carrying this behaviour is exited.
 */
using UnityEngine;

public class resetOverHeatStateBehaviour : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("isOverheated", false);
    }
}
