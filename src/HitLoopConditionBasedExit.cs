/*
 * Keeps the animator's hitRecover flag in step with a looping hit state. The flag is set on entry,
 * and again during the first ReEnterCooldown fraction of each loop. After that fraction, a mechHit
 * lets the flag be cleared, and leaving the state clears it too.
 */
using UnityEngine;

public class HitLoopConditionBasedExit : StateMachineBehaviour
{
    readonly int hitRecoverParam = Animator.StringToHash("hitRecover");
    readonly int mechHitParam = Animator.StringToHash("mechHit");
    
    public float ReEnterCooldown = 0.1f;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(hitRecoverParam, true);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var isHit = animator.GetBool(mechHitParam);
        var stateTime = stateInfo.normalizedTime;
        // This keeps only the position within the current loop. For example, a normalizedTime of
        // 2.3 gives 0.3, so the cooldown check restarts on every loop.
        var stateLocalTime = stateTime - Mathf.Floor(stateTime);

        if (stateLocalTime < ReEnterCooldown)
        {
            animator.SetBool(hitRecoverParam, true);
        }

        // At exactly ReEnterCooldown neither branch runs and the flag keeps its last value. Past
        // that point, without a hit, the flag is also left unchanged.
        if ((stateLocalTime > ReEnterCooldown) && isHit)
        {
            animator.SetBool(hitRecoverParam, false);
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(hitRecoverParam, false);
    }
}
