/*
 * Groups the overworld AI into one Entitas Feature that runs its systems in the order they are
 * added: cooldowns, targetability, awareness, alerts, spawning and commander logic first, then the
 * state-machine pipeline, then behavior assignment and execution.
 */
using UnityEngine;
using Entitas;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAISystems : Feature
    {
        public OverworldAISystems(Contexts contexts)
        {
            Add(new OverworldReinforcementCooldownSystem(contexts));
            Add(new OverworldUpdateUndefendedSiteTargetability.ProvinceAtWarSystem(contexts));
            Add(new OverworldUpdateUndefendedSiteTargetability.CombatUnitsSystem(contexts));
            Add(new OverworldAIPlayerTrackingSystem(contexts));
            Add(new OverworldAIAwarenessSystem(contexts));
            Add(new OverworldAIAlertSystem(contexts));
            Add(new OverworldAIProvinceSleepSystem(contexts));
            Add(new OverworldAIPatrolDespawnSystem(contexts));
            Add(new OverworldAIPatrolSystem(contexts));
            Add(new OverworldAIObjectiveDecisiveSystem(contexts));
            Add(new OverworldAIConvoySystem(contexts));
            Add(new OverworldSpawningManagerSystem(contexts));
            Add(new OverworldAIFactionCommanderSystem(contexts));
            Add(new OverworldAICounterAttackSystem(contexts));

            // Init comes before message processing, so an agent whose state machine was just added
            // has a valid state before any queued message is applied to it.
            Add(new OverworldFSMInit(contexts));
            Add(new OverworldFSMProcessMessages(contexts));
            Add(new AIOverworld.OverworldAgentSystem(contexts));
            Add(new OverworldAIBehaviorAssignmentSystem(contexts));
            Add(new OverworldAIBehaviorSystem(contexts));
        }
    }
}
