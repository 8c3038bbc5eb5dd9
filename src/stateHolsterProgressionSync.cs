/*
 * Keeps two animator integer parameters, the side and back holster phases, in step with the
 * animation. On entering a state it loads the configured entry phases and may write them. While
 * the state runs, it derives each phase from a holster weight parameter. This happens only for
 * holsters whose entry and exit phases differ, and only while holsteringFiringAnimationActive is
 * about 1. On exit it loads the exit phases, may write them, and replaces isMelee with
 * isMeleeOnExit. No phase is written when the state is marked melee but neither melee weapon bool
 * is set.
 */
using UnityEngine;

public class stateHolsterProgressionSync : StateMachineBehaviour
{
    /// <summary>
    /// The current side phase. It is reset from the entry value on enter and from the exit value on
    /// exit; OnStateUpdate changes it only between those two points.
    /// </summary>
    public holsterState  sideHolsterState     = holsterState.unassigned;

    public holsterState sideHolsterStateEntry;

    public holsterState sideHolsterStateExit;
    public holsterState backHolsterState      = holsterState.unassigned;

    public holsterState backHolsterStateEntry;
    public holsterState backHolsterStateExit;

    /// <summary>
    /// These four flags decide whether the entry or exit phases are written; when a flag is off the
    /// phase is still stored in the field, but the parameter keeps its old value.
    /// </summary>
    [Header ("Phase values: 1 = holstered : 2 = unholstering : 3 = unholstered : 4 = holstering")]
    public bool setSideHolsterStateOnEntry;
    public bool setSideHolsterStateOnExit;
    public bool setBackHolsterStateOnEntry;
    public bool setBackHolsterStateOnExit;
    /// <summary>
    /// Names of the int parameters that receive the phase numbers, and of the bool that turns on
    /// logging every frame.
    /// </summary>
    public string backHolsterPhase              = "backHolsterPhase";
    public string sideHolsterPhase              = "sideHolsterPhase";
    public string debugStateMachineBehaviour    = "debugStateMachineBehaviour";
    /// <summary>
    /// Float parameters read as holster weights. The side one holds an inverse weight and is
    /// flipped with 1 minus its value.
    /// </summary>
    private string backHolsterWeightParam       = "backHolsterWeight";
    private string sideHolsterWeightParam       = "inverseSideHolsterWeight";
    private string holsteringFiringAnimationActiveParam = "holsteringFiringAnimationActive";
    private string isHolsteringFiringAnimationParam     = "isHolsteringFiringAnimation";
    private string isWeaponMeleePrimaryParam    = "isWeaponMeleePrimary";
    private string isWeaponMeleeSecondaryParam  = "isWeaponMeleeSecondary";
    private string isStrikingMeleePrimaryParam  = "isStrikingMeleePrimary";
    private string isStrikingMeleeSecondaryParam= "isStrikingMeleeSecondary";
    public string stateName;

    /// <summary>
    /// Overwritten by isMeleeOnExit each time the state exits, so the next entry sees the new
    /// value.
    /// </summary>
    public bool isMelee;
    public bool isMeleeOnExit;
    private bool isMeleeEquipmentPresent;
    private bool isStrikingMeleePrimary;
    private bool isStrikingMeleeSecondary;
    private bool isMeleeEquipment;
    private bool isMeleeActiveLayer;
    private bool isHolsteringRequired;
    private bool isFallBackMelee;
    

    /// <summary>
    /// Values 1 to 4 match the phase numbers in the header and are cast to int when written.
    /// Unassigned (5) is the default of both current-phase fields.
    /// </summary>
    public enum holsterState
    {
        holstered = 1,
        unholstering = 2,
        unholstered = 3,
        holstering = 4,
        unassigned = 5
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            isMeleeEquipmentPresent    = animator.GetBool(isWeaponMeleePrimaryParam) || animator.GetBool(isWeaponMeleeSecondaryParam);
            isStrikingMeleePrimary     = animator.GetBool(isStrikingMeleePrimaryParam);
            isStrikingMeleeSecondary   = animator.GetBool(isStrikingMeleeSecondaryParam);
            isMeleeEquipment           = isStrikingMeleePrimary || isStrikingMeleeSecondary;
            // Layer 2 is the active melee layer for primary strikes and layer 3 for secondary
            // strikes.
            isMeleeActiveLayer         = ((isStrikingMeleePrimary && (layerIndex == 2))) || ((isStrikingMeleeSecondary && (layerIndex == 3)));
            // The fall-back case: the state is marked melee but neither isWeaponMeleePrimary nor
            // isWeaponMeleeSecondary is set, and then no phase is written.
            isFallBackMelee            = !isMeleeEquipmentPresent && isMelee;

            isHolsteringRequired       = (isMeleeActiveLayer && !isFallBackMelee) || !isMelee;

            sideHolsterState            = sideHolsterStateEntry;
            backHolsterState            = backHolsterStateEntry;

            if(!isFallBackMelee)
            {
                if(setSideHolsterStateOnEntry)
                    animator.SetInteger(sideHolsterPhase    , (int)sideHolsterState);
                if(setBackHolsterStateOnEntry)
                    animator.SetInteger(backHolsterPhase    , (int)backHolsterState);
            }

        }

        // Update is called once per frame
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        // Melee flags are read again each frame, so the fall-back check follows equipment changes
        // made while the state is playing.
        bool debug = animator.GetBool(debugStateMachineBehaviour);

        isMeleeEquipmentPresent    = animator.GetBool(isWeaponMeleePrimaryParam) || animator.GetBool(isWeaponMeleeSecondaryParam);
        isStrikingMeleePrimary     = animator.GetBool(isStrikingMeleePrimaryParam);
        isStrikingMeleeSecondary   = animator.GetBool(isStrikingMeleeSecondaryParam);
        isMeleeActiveLayer         = ((isStrikingMeleePrimary && (layerIndex == 2))) || ((isStrikingMeleeSecondary && (layerIndex == 3)));
        isFallBackMelee            = !isMeleeEquipmentPresent && isMelee;

        isHolsteringRequired       = (isMeleeActiveLayer && !isFallBackMelee) || !isMelee;

        if(!isFallBackMelee)
        {
            var backHolsterWeight = animator.GetFloat(backHolsterWeightParam);
            var sideHolsterWeight = 1f - animator.GetFloat(sideHolsterWeightParam);
            var holsteringFiringAnimationActive = animator.GetFloat(holsteringFiringAnimationActiveParam);
            var isHolsteringFiringAnimation = animator.GetBool(isHolsteringFiringAnimationParam);

            // Phases are derived only while this float counts as roughly 1 under
            // UtilityMath.RoughlyEqual.
            var canRun  = UtilityMath.RoughlyEqual(holsteringFiringAnimationActive, 1f);

            if(canRun)
            {
                // A holster whose entry and exit phases are equal is left alone for the whole
                // state.
                if(backHolsterStateEntry != backHolsterStateExit)
                {
                    // A weight of about 1 means holstered and about 0 means unholstered. A value
                    // in between turns a stable phase into its transition: holstered becomes
                    // unholstering, and unholstered becomes holstering.
                    if(UtilityMath.RoughlyEqual(backHolsterWeight, 1f))
                    {
                        backHolsterState    = holsterState.holstered;
                        animator.SetInteger(backHolsterPhase, (int)backHolsterState);
                    }
                    else if(UtilityMath.RoughlyEqual(backHolsterWeight, 0f))
                    {
                        backHolsterState    = holsterState.unholstered;
                        animator.SetInteger(backHolsterPhase, (int)backHolsterState);
                    }
                    else
                    {
                        // A phase that is already a transition, or still unassigned, stays as it
                        // is while the weight is between 0 and 1. So an unassigned entry is first
                        // written only when the weight reaches 0 or 1.
                        if(backHolsterState == holsterState.holstered)
                        {
                            backHolsterState    = holsterState.unholstering;
                            animator.SetInteger(backHolsterPhase, (int)backHolsterState);
                        }

                        // This check is not an else, but it cannot fire after the one above,
                        // because unholstering is not unholstered.
                        if(backHolsterState == holsterState.unholstered)
                        {
                            backHolsterState    = holsterState.holstering;
                            animator.SetInteger(backHolsterPhase, (int)backHolsterState);
                        }

                    }
                }
                // Uses the same rules with the flipped side weight. With inverseSideHolsterWeight
                // at 0.4 the side weight is 0.6, so a stored holstered phase becomes unholstering
                // (2).
                if(sideHolsterStateEntry != sideHolsterStateExit)
                {

                    if(UtilityMath.RoughlyEqual(sideHolsterWeight, 1f))
                    {
                        sideHolsterState    = holsterState.holstered;
                        animator.SetInteger(sideHolsterPhase, (int)sideHolsterState);
                    }
                    else if(UtilityMath.RoughlyEqual(sideHolsterWeight, 0f))
                    {
                        sideHolsterState    = holsterState.unholstered;
                        animator.SetInteger(sideHolsterPhase, (int)sideHolsterState);
                    }
                    else
                    {
                        if(sideHolsterState == holsterState.holstered)
                        {
                            sideHolsterState    = holsterState.unholstering;
                            animator.SetInteger(sideHolsterPhase, (int)sideHolsterState);
                        }

                        if(sideHolsterState == holsterState.unholstered)
                        {
                            sideHolsterState    = holsterState.holstering;
                            animator.SetInteger(sideHolsterPhase, (int)sideHolsterState);
                        }

                    }
                }
            }
        }

        // Logs every frame while the debugStateMachineBehaviour bool is set, except in the
        // fall-back case.
        if(debug && !isFallBackMelee)
        {
            Debug.Log("\nstateHolsterProgressionSync: " + stateName);
            Debug.Log("\nLayer Index: " + layerIndex);
            Debug.Log("\nSide Enter: " + sideHolsterStateEntry + " Side Exit: " + sideHolsterStateExit + " Back Entry: " + backHolsterStateEntry + " Back Exit: " + backHolsterStateExit);
            Debug.Log("\nisStrikingMeleePrimary: " + isStrikingMeleePrimary);
            Debug.Log("\nisStrikingMeleeSecondary: " + isStrikingMeleeSecondary);
            Debug.Log("\nisMeleeActiveLayer: " + isMeleeActiveLayer);
            Debug.Log("\nisFallBackMelee: " + isFallBackMelee);
        }
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {

        isMeleeEquipmentPresent    = animator.GetBool(isWeaponMeleePrimaryParam) || animator.GetBool(isWeaponMeleeSecondaryParam);
        isStrikingMeleePrimary     = animator.GetBool(isStrikingMeleePrimaryParam);
        isStrikingMeleeSecondary   = animator.GetBool(isStrikingMeleeSecondaryParam);
        isMeleeActiveLayer         = ((isStrikingMeleePrimary && (layerIndex == 2))) || ((isStrikingMeleeSecondary && (layerIndex == 3)));
        isFallBackMelee            = !isMeleeEquipmentPresent && isMelee;

        isHolsteringRequired       = (isMeleeActiveLayer && !isFallBackMelee) || !isMelee;

        sideHolsterState            = sideHolsterStateExit;
        backHolsterState            = backHolsterStateExit;

        if(!isFallBackMelee)
        {
            if(setSideHolsterStateOnExit)
                animator.SetInteger(sideHolsterPhase    , (int)sideHolsterState);
            if(setBackHolsterStateOnExit)
                animator.SetInteger(backHolsterPhase    , (int)backHolsterState);
        }

        // This runs after the writes, so this exit still uses the old isMelee for its fall-back
        // check.
        isMelee = isMeleeOnExit;

        }
}
