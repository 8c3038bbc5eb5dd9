/*
 * Sets a bool animator parameter once a state has played past a set fraction, and clears it on
 * enter and exit so it is raised at most once per visit.
 */
using UnityEngine;

public class stateProgressionSync : StateMachineBehaviour
{
    public bool  getStateProgress   = false;
    public bool  setStateProgress   = false;
    public float stateProgress      = 0f;
    public float targetProgress;
    public string stateTransitionBoolCondition;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(stateTransitionBoolCondition   , false);
    }

    // Update is called once per frame
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(getStateProgress == true)
        {
            // The integer part of normalizedTime counts loops. With targetProgress at 0.8, the
            // bool is set once 80% of the first pass is done and is set again every later frame.
            stateProgress = stateInfo.normalizedTime;

            if(stateProgress > targetProgress)
            {
                animator.SetBool(stateTransitionBoolCondition   , true);
            }
        }
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(stateTransitionBoolCondition   , false);
    }
}
