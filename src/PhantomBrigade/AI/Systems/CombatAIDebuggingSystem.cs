/*
 * Per-frame debug hotkeys for AI control in combat. N leaves the AI planning UI mode for unit
 * selection. M makes every unit player controllable and clears AIAction on owned AI actions. B
 * removes AIControllable from every unit, which CombatAIBindingSystem and
 * CombatAIRemoveTrackerSystem react to, and also clears AIAction.
 */
using Entitas;
using UnityEngine;
using PhantomBrigade.Input.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.AI.Systems
{
    public class CombatAIDebuggingSystem : IExecuteSystem
    {
        readonly InputContext _input;
        readonly AIContext _aiContext;

        private IGroup<CombatEntity> units;
        /// <summary>
        /// Action entities having both AIAction and ActionOwner. Clearing AIAction drops an entity
        /// out of this group.
        /// </summary>
        private IGroup<ActionEntity> AIActions;

        public CombatAIDebuggingSystem( Contexts contexts )
        {
            _input = contexts.input;
            _aiContext = contexts.aI;
            units = contexts.combat.GetGroup( CombatMatcher.UnitTag );
            AIActions = contexts.action.GetGroup( ActionMatcher.AllOf( ActionMatcher.AIAction, ActionMatcher.ActionOwner ) );
        }

        public void Execute()
        {
            // GetKeyDown is true only on the frame the key goes down, so each hotkey fires once
            // per press.
            if( UnityEngine.Input.GetKeyDown( KeyCode.N ) )
            {
                // N has no effect unless the UI is currently in AI planning mode.
                if( _input.hasCombatUIMode && _input.combatUIMode.e == CombatUIModes.AI_Planning )
                {
                    Debug.Log( "Requested override of AI planning, moving to player control" );
                    _input.ReplaceCombatUIMode( CombatUIModes.Unit_Selection );
                }
            }

            if( UnityEngine.Input.GetKeyDown( KeyCode.M ) )
            {
                foreach( CombatEntity unit in units.GetEntities() )
                {
                    if( unit.isPlayerControllable == false ) { unit.isPlayerControllable = true; }
                }

                // GetEntities returns an array, so entities leaving the group as AIAction is
                // cleared do not disturb the loop.
                foreach( ActionEntity actionEntity in AIActions.GetEntities() )
                {
                    if (actionEntity.AIAction) { actionEntity.AIAction = false; }
                }
            }

            if( UnityEngine.Input.GetKeyDown( KeyCode.B ) )
            {
                foreach( CombatEntity unit in units.GetEntities() )
                {
                    // Removing this flag triggers CombatAIBindingSystem, which then flags the
                    // unit's linked agents destroyed.
                    if( unit.isAIControllable == true ) { unit.isAIControllable = false; }
                }

                foreach( ActionEntity actionEntity in AIActions.GetEntities() )
                {
                    if( actionEntity.AIAction ) { actionEntity.AIAction = false; }
                }
            }
        }
    }
}
