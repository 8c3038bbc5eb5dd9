using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventWarScoreChange
    {
        public enum Faction
        {
            Player,
            Enemy
        }
    
        /// <summary>
        /// Defaults to Player, the first enum member. Unlike the hope offset, this offset is a
        /// float.
        /// </summary>
        public Faction faction;

        /// <summary>
        /// The sides a change can go to, under the name the war score code compares with.
        /// </summary>
        public static class TargetFaction
        {
            public const Faction Player = Faction.Player;
            public const Faction Enemy = Faction.Enemy;
        }
        public float offset;
    }
}
