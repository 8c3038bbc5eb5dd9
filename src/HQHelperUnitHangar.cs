/*
 * Shows an empty mech in the hangar. On Awake it clears all visuals, makes every socket of the
 * unit_mech blueprint visible, and sets the animator to a fixed stored pose.
 */
using PhantomBrigade.Data;
using UnityEngine;

public class HQHelperUnitHangar : MonoBehaviour
{
    /// <summary>
    /// Parameter hashes are computed once, so the animator calls pass integer IDs.
    /// </summary>
    public static class AnimParams
    {
        public static readonly int inStorage = Animator.StringToHash("inStorage");
        public static readonly int inCustomization = Animator.StringToHash("inCustomization");
        public static readonly int immediateStanding = Animator.StringToHash("immediateStanding");
        public static readonly int isPosed = Animator.StringToHash("isPosed");
        public static readonly int pilotSelectScreenWeight = Animator.StringToHash("pilotSelectScreenWeight");
    }

    public UnitVisualManager visualManager;
    public Animator animator;

    private void Awake()
    {
        ApplyEmptyState();
    }

    private bool IsSafeToAnimate()
    {
        return Application.isPlaying && animator != null;
    }

    /// <summary>
    /// Does nothing outside play mode or without an animator. Otherwise inStorage is the only flag
    /// left true, and the pilot select weight is set to full.
    /// </summary>
    public void RefreshAnimations()
    {
        if (!IsSafeToAnimate())
        {
            return;
        }
        animator.SetBool(AnimParams.inCustomization, false);
        animator.SetBool(AnimParams.immediateStanding, false);
        animator.SetBool(AnimParams.isPosed, false);
        animator.SetBool(AnimParams.inStorage, true);
        animator.SetFloat(AnimParams.pilotSelectScreenWeight, 1f);
    }

    /// <summary>
    /// The unit_mech blueprint entry must exist, since its sockets are read without a null check.
    /// </summary>
    private void ApplyEmptyState()
    {
        visualManager.ClearAllVisuals();
        var unitBlueprint = DataMultiLinker<DataContainerUnitBlueprint>.GetEntry("unit_mech");
        foreach (var pairData in unitBlueprint.sockets)
        {
            var socket = pairData.Key;
            visualManager.OnSocketVisibility(socket, true);
        }
        RefreshAnimations();
    }
}
