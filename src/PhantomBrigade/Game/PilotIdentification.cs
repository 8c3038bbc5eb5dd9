/*
 * Persistent-context component storing a callsign index and override string, primary and secondary
 * name indices, and a name override string.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class PilotIdentification : IComponent
    {
        public int callsignIndex;
        public string callsignOverride;
        public int nameIndexPrimary;
        public int nameIndexSecondary;
        public string nameOverride;
    }
}
