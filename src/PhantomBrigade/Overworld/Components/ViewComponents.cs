/*
 * Declares components that tie an overworld entity to its view: a name index and serial, the
 * OverworldView reference, a from-squad flag and a variant index.
 */
using Entitas;
using PhantomBrigade.Overworld.View;

namespace PhantomBrigade.Overworld.Components
{
    [Overworld]
    public sealed class ObjectIdentification : IComponent
    {
        public int nameIndex;
        public int nameSerial;
    }

    [Overworld]
    public sealed class OverworldViewComponent : IComponent
    {
        public OverworldView view;
    }

    [Overworld]
    public sealed class OverworldViewFromSquad : IComponent
    {
    }

    [Overworld]
    public sealed class OverworldViewVariantIndex : IComponent
    {
        public int i;
    }
}
