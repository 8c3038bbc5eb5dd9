/*
 * Enumerates view-side mech states: animation direction sources, a hand's holster state, the side
 * and stage of an equipment action, equipment setups, the acceleration phase and how quickly a
 * stop plays out.
 */
namespace PhantomBrigade.Combat.View
{
    public enum CombatMechAnimationDirections
    {
        Forward,
        Velocity,
        Sliding,
        Stopping,
        Impact
    }

    public enum CombatMechHandState
    {
        holstered,
        unholstering,
        holstering,
        unholstered
    }

    public enum EquipmentActionSide
    {
        Inactive,
        Right,
        Left
    }

    public enum EquipmentActionStage
    {
        Inactive,
        Intro,
        InitialAction,
        Outro,
        ChainedBlend,
        ChainedAction
    }

    public enum EquipmentIndex
    {
        unarmed,
        leftFirearm,
        rightFirearm,
        leftShield,
        heavy,
        excessive
    }

    public enum MechAccelerationState
    {
        Accelerating,
        ConstantVelocity,
        Decelerating
    }

    public enum MechStoppingDuration
    {
        slow,
        fast,
        immediate
    }
}
