/*
 * Sends each province's new level to the overworld overlays, keyed by overworld entity ID,
 * whenever ProvinceLevel is added or replaced.
 */
using Entitas;
namespace PhantomBrigade.Overworld.Systems
{
    public class ProvinceLevelLinkSystem : Entitas.ReactiveSystem<OverworldEntity>
    {
        public ProvinceLevelLinkSystem(Contexts contexts) : base(contexts.overworld) { }

        protected override Entitas.ICollector<OverworldEntity> GetTrigger(Entitas.IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ProvinceLevel.Added());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Checked again at execution time, because the component may have been removed after
            // the entity was collected.
            return entity.hasProvinceLevel;
        }

        protected override void Execute(System.Collections.Generic.List<OverworldEntity> entities)
        {
            foreach (var e in entities)
            {
                CIViewOverworldOverlays.ins.OnProvinceLevelChange(e.id.id, e.provinceLevel.level);
            }
        }
    }
}
