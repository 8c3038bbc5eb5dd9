/*
 * Persistent-context component holding name serial and name index ints, plus name override and
 * role strings.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class UnitIdentification : IComponent
    {
        public int nameSerial;
        public int nameIndex;
        public string nameOverride;
        public string role;
    }
}
