/*
 * Groups the view link systems into one feature, which runs them in the order they are added:
 * composite parent, child and time links first, then position, rotation, visibility, painting and
 * scale.
 */
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Systems
{
	public class CombatViewLinkSystems : Feature
	{
		public CombatViewLinkSystems(Contexts contexts)
        {
			Add(new CompositeParentLinkSystem(contexts));
			Add(new CompositeChildLinkSystem(contexts));
			Add(new CompositeTimeLinkSystem(contexts));
            Add(new PositionLinkSystem(contexts));
            Add(new ProjectedPositionLinkSystem(contexts));
            Add(new RotationLinkSystem(contexts));
            Add(new ProjectedRotationLinkSystem(contexts));
            Add(new VisibilityLinkSystem(contexts));
            Add(new PaintingLinkSystem(contexts));
            Add(new ScaleLinkSystem(contexts));
        }
	}
}
