/*
 * Keeps a last known player location on the overworld context, updated on every simulation-time
 * change. Each tick it scans persistent-linked sensing entities for one of the "Invaders" faction
 * whose vision range covers the player base. If one is found, the player's current position is
 * stored with its time reset to zero. If none is found, the stored time is increased by the
 * simulation delta, which records how long the player has been unseen. Nothing happens until a
 * save key exists and the player base has a position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Data;
using static UtilityMath;

namespace PhantomBrigade.Overworld.Systems
{
    // Other AI systems will look for the player in a certain radius around their position but don't detect actual player position so this is a simpler way to handle "known last position" type behaviors
    public class OverworldAIPlayerTrackingSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// Entitas groups stay current as entities change, so each tick's scan sees the entities
        /// that match at that moment.
        /// </summary>
        Entitas.IGroup<OverworldEntity> sensingEntitiesGroup;
        Entitas.IGroup<OverworldEntity> playerBase;

        public OverworldAIPlayerTrackingSystem(Contexts contexts) : base(contexts.overworld)
        {
            sensingEntitiesGroup = contexts.overworld.GetGroup(
                OverworldMatcher.AllOf
                (
                    OverworldMatcher.Position,
                    OverworldMatcher.ContextLinkPersistent, // we only look at persistent sensing entities (for now) because despawning could get trickier with the links
                    OverworldMatcher.DataLinkOverworldEntityBlueprint // to get sensing radius
                )
                .NoneOf
                (
                    OverworldMatcher.Destroyed
                )
            );
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Tracking is skipped while the persistent context has no DataKeySave component.
            var hasSave = Contexts.sharedInstance.persistent.hasDataKeySave;
            if (!hasSave)
                return;

            var player_entity = IDUtility.playerBaseOverworld;
            if (player_entity == null || !player_entity.hasPosition)
                return;

            var overworld = Contexts.sharedInstance.overworld;
            var player_position = player_entity.position.v;
            bool sensing_detects_player = false;

            foreach (var sensing_entity in sensingEntitiesGroup)
            {
                // Faction is read from the linked persistent entity, so sensing entities with no
                // link or no faction are skipped.
                var persistent_entity = sensing_entity.GetLinkedPersistentEntity();

                if (persistent_entity == null || !persistent_entity.hasFaction)
                    continue;

                var faction_id = persistent_entity.faction.s;
                var is_sensing_entity_enemy = string.Equals("Invaders", faction_id);
                if (!is_sensing_entity_enemy)
                    continue;

                var blueprint = sensing_entity.dataLinkOverworldEntityBlueprint.data;
                // An entity without processed ranges has no vision value to test, so it can never
                // detect the player.
                if (blueprint.rangesProcessed == null)
                    continue;

                var sensing_vision_range = blueprint.rangesProcessed.vision;
                var sensing_pos = sensing_entity.position.v;

                // The comparison below is inclusive, so with a vision of 100 a player exactly 100
                // away, measured between flattened positions, is detected.
                var distance_magnitude = Vector3.Distance(player_position.Flatten(), sensing_pos.Flatten());

                if (distance_magnitude <= sensing_vision_range)
                {
                    sensing_detects_player = true;
                    // One detecting entity is enough, so the scan stops at the first match.
                    break;
                }
            }

            if (sensing_detects_player)
            {
                // Replacing the component each tick the player is seen keeps the position current
                // and restarts the unseen timer at zero.
                overworld.ReplaceLastKnownPlayerLocation(player_position, 0f);
            }
            else
            {
                // all detecting entities lost its target? then start incrementing the accumulator
                if (overworld.hasLastKnownPlayerLocation)
                {
                    // The field is written in place rather than replaced, so no Entitas change
                    // event fires as the time grows. With dt 0.1, 30 unseen ticks bring time to
                    // 3.0. If the player has never been seen, no component exists and nothing
                    // accumulates.
                    overworld.lastKnownPlayerLocation.time += overworld.simulationDeltaTime.f;
                }
            }
        }
    }
}
