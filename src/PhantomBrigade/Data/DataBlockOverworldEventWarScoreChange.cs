using Phase;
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
        public float offset;
    }
}
