/*
 * Holds war escalation tuning as plain serialized fields with no logic of its own, in one unique
 * container that other systems read. The list and the dictionary start empty rather than null,
 * maxHope starts at 100, and every other number or flag starts at zero or false until data sets
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Settings of the war escalation: thresholds, gains and the rules they change.
    /// </summary>
    public class DataContainerSettingsEscalation : DataContainerUnique
    {
        /// <summary>
        /// Starts as an empty list, not null, before any data is read into it.
        /// </summary>
        public List<float> escalationThresholds = new List<float> ();
        public Dictionary<string, float> warObjectiveTagsWeighted = new Dictionary<string, float> ();
        public float battleSiteDecayMultiplier;
        public int battleSiteQuota;
        public float battleSiteStartDelay;
        public float battleSiteUpdateInterval;
        public bool contestAutomatically;
        public bool contestWithoutEscalation;
        public float deescalationRate;
        public float enemyMaxWarScore;
        public float enemyWarScoreDamageFromObjectives;
        public float enemyWarScoreDamageFromOthers;
        public bool escalationLevelsOverTime;
        public float escalationRate;
        public float hopeWarScoreScale;
        /// <summary>
        /// Starts at 100 while minHope starts at 0, giving a span of 0 to 100 when data sets
        /// neither.
        /// </summary>
        public int maxHope = 100;
        public int minHope;
        public float playerMaxWarScore;
        public float playerWarScoreDecayDelay;
        public float playerWarScoreDecayRate;
        public float playerWarScoreRecoveryRate;
        public float recaptureDuration;
        public float recaptureInterval;
        public float recaptureRate;
        public bool restrictConvoysAtWar;
        public int threatIncreasePerLevel;
        public bool unitGroupCloningUsed;
        public bool unitGroupLimitsActive;
        public bool warBaseObjectivesForced;
        public int warBaseSitesMin;
        public float warBaseSpawnInterval;
        public bool warBaseSpawns;
        public float warObjectiveInterval;
        public int warObjectiveQuota;
        public int warThreshold;
    }
}
