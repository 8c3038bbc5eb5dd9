using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// When a beam is destroyed, the reflected beams it spawned go with it, down the whole chain
    /// of children, instead of lingering until the projection finds their parent gone.
    /// </summary>
    public class BeamDestroySystem : ReactiveSystem<CombatEntity>
    {
        public BeamDestroySystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.AllOf(CombatMatcher.Destroyed, CombatMatcher.BeamChild));
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.isDestroyed && entity.hasBeamChild;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            foreach (var beam in entities)
            {
                var current = beam;
                while (current != null && current.hasBeamChild)
                {
                    var child = IDUtility.GetCombatEntity(current.beamChild.entId);
                    // A child already destroyed has passed its own destruction on.
                    if (child == null || child == current || child.isDestroyed)
                        break;

                    child.isDestroyed = true;
                    current = child;
                }
            }
        }
    }
}
