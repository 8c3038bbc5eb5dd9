/*
 * Defines two string constants whose values spell out their own field names exactly.
 */
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public static class OverworldContactEffectsKeys
    {
        public const string TriggerSelfDestruct = "TriggerSelfDestruct";
        public const string TriggerTargetStun = "TriggerTargetStun";
    }
}
