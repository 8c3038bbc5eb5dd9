/*
 * Declares a circular movement blocker linked to an AI entity ID, the kinds of AI action, and the
 * AIPhase values running from Start through Setup, step creation and action creation to Finished.
 */
using UnityEngine;

namespace PhantomBrigade.AI.Components
{
    public struct MovementBlocker
    {
        public int m_linkedAIEntityID;
        public Vector3 m_pos;
        public float m_radius;
    }

    public enum AIActionType
    {
        None,
        AttackMain,
        AttackSecondary,
        ReactiveAttackMain,
        ReactiveAttackSecondary,
        Eject,
        Move,
        Wait, 
        VentHeat,
        Guard,
        Dash,
        ReactiveGuard,
    }

    public enum AIPhase
    {
        Start,
        Setup,
        StepCreation,
        ActionCreation,
        Finished
    }
}
