using UnityEngine;

using PhantomBrigade.Combat;

#pragma warning disable 0414 // string is never used

/// <summary>
/// Hint IDs are compared as strings, so the values must match the hint data.
/// </summary>
public static class TutorialHintID
{
    public const string Main = "HintMain";
    public const string Conditional = "HintConditional";
}

namespace PhantomBrigade
{
    public static class GameStates
    {
        public const string game = "game";
        public const string gameLate = "gameLate";
        public const string mainmenu = "mainmenu";
        public const string combat = "combat";
        public const string overworld = "overworld";
        public const string basecrawler = "basecrawler";
    }

    public static class ActionKeys
    {
        public const string dash = "dash";
        public const string crash = "crash";
        public const string heatVentEmergency = "heat_vent_emergency";
        public const string abilityCoreVent = "ability_core_vent";
        public const string movementTrackBusy = "move_busy";
    }

    public static class NavigationTags
    {
        /// <summary>
        /// Only standard nodes allow walking. Transitional nodes can only be passed through toward
        /// the end node.
        /// </summary>
        public const int standard = 0; // Can request open and restricted paths; can walk
        public const int transitional = 1; // Can request open and restricted paths; cannot walk, can only segue to the end node
    }
}
