/*
 * Logs a message when an overworld entity built from the drone decoy blueprint gets a
 * path-complete flag. The reactive collector picks up entities that gained PathComplete. The
 * filter drops destroyed entities and entities with no blueprint link. Execute then logs only the
 * decoys that still resolve to a linked persistent entity.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldPathCompleteSystem : ReactiveSystem<OverworldEntity>
    {
        static string blueprintKeyDroneDecoy = "drone_decoy";

        readonly OverworldContext overworld;

        public OverworldPathCompleteSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.PathComplete);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return !entity.isDestroyed && entity.hasDataLinkOverworldEntityBlueprint;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Entities collected before the game finishes loading are consumed here without any
            // logging.
            if (!IDUtility.IsGameLoaded())
                return;

            foreach (var e in entities)
            {
                // Matching is by exact blueprint key, so decoys on any other blueprint key are
                // ignored.
                if (e.dataLinkOverworldEntityBlueprint.data.key != blueprintKeyDroneDecoy)
                    continue;

                // A decoy whose persistent counterpart can't be found is skipped silently.
                var persistentEntity = IDUtility.GetLinkedPersistentEntity(e);
                if (persistentEntity == null)
                    continue;

                Debug.Log($"Entity {e.ToLog()} reached its destination");
            }
        }
    }
}
