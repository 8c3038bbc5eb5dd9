/*
 * Holds one string constant whose value is identical to its field name.
 */
using Entitas;
using PhantomBrigade.Overworld;

namespace PhantomBrigade.Overworld.Systems
{
    public static class OverworldContactCheckKeys
    {
        public const string CheckDroneContact = "CheckDroneContact";
    }
}
