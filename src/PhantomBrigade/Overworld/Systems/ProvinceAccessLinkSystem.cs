/*
 * Passes a province's access status to the overlays renderer and the root view whenever
 * AccessStatus is added to or replaced on a province-tagged persistent entity.
 * ProvinceFactionLinkSystem writes that status through ReplaceAccessStatus, which is what triggers
 * this system.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class ProvinceAccessLinkSystem : ReactiveSystem<PersistentEntity>
    {
        public ProvinceAccessLinkSystem(Contexts contexts) : base(contexts.persistent) { }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.AccessStatus.Added());
        }

        protected override bool Filter(PersistentEntity entity)
        {
            return entity.isProvinceTag;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                // Each province persistent entity must link to an overworld entity that has
                // province data. The overlay is keyed by overworld ID and the root view by
                // province key.
                var eOverworld = e.GetLinkedOverworldEntity();
                string key = eOverworld.dataLinkOverworldProvince.data.key;
                int provinceID = eOverworld.id.id;
                int accessStatus = e.accessStatus.i;

                // Update states in renderer (for raycasting + border colors)
                CIViewOverworldOverlays.ins.OnAccessChange(provinceID, accessStatus);

                // Update entity color
                CIViewOverworldRoot.ins.OnProvinceAccessChange(key, accessStatus);
            }
        }
    }
}
