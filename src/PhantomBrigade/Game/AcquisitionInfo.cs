/*
 * Equipment-context component storing a double, time, and a string, source, for one entity.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Data;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class AcquisitionInfo : IComponent
    {
        public double time;
        public string source;
    }
}
