using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// One firing of a combat strike: the part preset whose weapon fires, when (time plus
    /// timeOffset per repeat) and from where to where (positions local to the strike, plus an
    /// offset per repeat, with a random deviation), how long the shot travels, and whether the
    /// direction follows the named transforms of the strike visual.
    /// </summary>
    public class DataBlockCombatStrikeFiring
    {
        public string partPresetKey;
        public int repeats = 1;

        public float time;
        public float timeOffset;
        public float timeTravel = 1f;

        public Vector3 startPosition;
        public Vector3 startPositionOffset;
        public Vector3 targetPosition;
        public Vector3 targetPositionOffset;
        public float positionDeviation;

        public List<string> transforms;
        public bool transformBasedDirection;
        public float transformBasedVelocityMultiplier;
    }
}
