/*
 * World-level integer event memory keys; lookups match the string values, not the field names.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public static class EventMemoryInt
    {
        public const string World_Counter_Resistance_Reputation = "world_reputation_guard";
        public const string World_Left_Tutorial_Province = "world_left_tutorial_province";
    }
}
