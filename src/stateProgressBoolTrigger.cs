/*
 * Animator state behaviour that, once per entry into its state, sets the hitRecover bool after
 * enough progress and snapshots the current hit vector floats into their Last counterparts;
 * leaving the state clears hitRecover. OnStateEnter arms the initialize flag, and OnStateUpdate
 * fires and disarms it.
 */
using UnityEngine;

public class stateProgressBoolTrigger : StateMachineBehaviour
{
    public float transitionThreshold = 0.1f;

    private float animLength = 0.1f;

    public string stateName = "hitDirectionBlend";

    public bool debug = false;
    public bool initialize = false;

    private readonly int hitRecoverParam = Animator.StringToHash("hitRecover");
    private readonly int hitVectorXParam = Animator.StringToHash("hitVectorXPilot");
    private readonly int hitVectorZParam = Animator.StringToHash("hitVectorZPilot");
    private readonly int hitVectorXLastParam = Animator.StringToHash("hitVectorXLast");
    private readonly int hitVectorZLastParam = Animator.StringToHash("hitVectorZLast");

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        initialize = true;
    }
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float normProg = stateInfo.normalizedTime;
        // Normalized time counts full passes of the state; with animLength 0.1 and threshold 0.1,
        // normalizedTime 1.2 gives 0.12 and fires.
        float currentProgress = normProg*animLength;

        if(debug){
            Debug.Log("\nNormalized Progress: "+ normProg.ToString());
            Debug.Log("\nState Progress: "+ currentProgress.ToString());
            Debug.Log("\nanimLength: "+ animLength.ToString());
        }

        if(currentProgress > transitionThreshold && initialize == true){
            animator.SetBool(hitRecoverParam, true);
            float xvec = animator.GetFloat(hitVectorXParam);
            float zvec = animator.GetFloat(hitVectorZParam);
            animator.SetFloat(hitVectorXLastParam, xvec);
            animator.SetFloat(hitVectorZLastParam, zvec);
            // Disarming here keeps the copy and bool set to one time per state entry.
            initialize = false;
            if (debug){Debug.Log("\nEnter recovery!<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");}
        }

    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Reset on exit so the next entry starts with recovery off.
        animator.SetBool(hitRecoverParam, false);
    }

}
