using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Settings of the combat AI: the behaviours units can run and the tuning of their planning.
    /// </summary>
    public class DataContainerSettingsAI : DataContainerUnique
    {
        public float adjacentDistance;
        public bool aiReplan;
        public int aiStrafeDuration;
        public bool allowAIControlByPlayer;
        public bool debugAIBinding;
        public float lowHealthSurrenderThreshhold;
        public float strafeAngle;
        public float weaponRangeFalloff;
        public HashSet<string> unitBehaviors = new HashSet<string> ();
    }
}
