/*
 * Holds overworld tuning as serialized fields of one unique container, plus one step that runs
 * after loading. Most members are plain values that other code reads. The tag maps are
 * SortedDictionary instances, so they enumerate in key order. After deserialization the two
 * threshold lists are sorted ascending, so they are in threshold order for any later reader,
 * whatever order the data gave.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Settings of the overworld: AI squads, events, retreats, navigation, detection, war and the view.
    /// </summary>
    public class DataContainerSettingsOverworld : DataContainerUnique
    {
        /// <summary>
        /// Sorted by key, so enumeration follows key order rather than the order the data listed
        /// the tags, and the same holds for the other SortedDictionary tag maps.
        /// </summary>
        public SortedDictionary<string, bool> aiConvoyReworkSharedTags = new SortedDictionary<string, bool> ();
        /// <summary>
        /// Starts empty rather than null, and nothing here checks how many entries it has.
        /// </summary>
        public List<int> aiPatrolQuotasPerEscalation = new List<int> ();
        public SortedDictionary<string, bool> aiPatrolReworkFallbackTags = new SortedDictionary<string, bool> ();
        public SortedDictionary<string, bool> aiPatrolReworkOriginTags = new SortedDictionary<string, bool> ();
        public List<string> eventRuleChanceOverride = new List<string> ();
        /// <summary>
        /// The list is sorted ascending by threshold in OnAfterDeserialization, so its name holds
        /// only after that step has run.
        /// </summary>
        public List<WeatherLevel> weatherLevelsSorted = new List<WeatherLevel> ();
        public bool DebugCanOrderEnemyUnits;
        public bool DebugEnableLMBScroll;
        public float abilityRainSensorDuration;
        public float aiConvoyExternalJourneyChance;
        public bool aiConvoyRedirect;
        public bool aiConvoyRework;
        public int aiConvoyTargetPopulation;
        public float aiConvoyUpdateInterval;
        public int aiCounterAttackQuota;
        public float aiCounterAttackUpdateInterval;
        public bool aiInvestigationEnabled;
        public float aiMaxUnitResponseRange;
        public bool aiPatrolRework;
        public float aiPatrolUpdateInterval;
        public float aiRecoveryDuration;
        public float aiRecoveryDurationStatic;
        public float aiReinforcementCooldown;
        public float aiSearchMaxRadius;
        public float aiSearchMinRadius;
        public float aiSpawnDistanceMin;
        public bool autoSaveAtInterval;
        public int autoSaveSlotCount;
        public float autoSaveTimerSeconds;
        public float cameraMovementSpeed;
        public float cameraRotationXDefault;
        public float cameraRotationYDefault;
        public bool createEnemyEjectionSites;
        public bool createNewSeed;
        public float deltaTimeMax;
        public float deltaTimeMin;
        public bool deltaTimeProtection;
        public bool destroyInRangeOnLiberation;
        public float directionDampMaxSpeed;
        public float directionDampSmoothTime;
        public float effectBatteryRecoveryRate;
        public float effectRepairJuiceRecoveryRate;
        public bool entityEffectsOnEntry;
        public bool entityEffectsOverTime;
        public string entityTagMilitarySpawn;
        public string entityTagWarBase;
        public bool evaluateEventsOverTime;
        public float eventChanceLong;
        public float eventChanceMedium;
        public float eventChanceShort;
        public float eventEvaluationCooldownLongBase;
        public float eventEvaluationCooldownLongDelta;
        public float eventEvaluationCooldownMediumBase;
        public float eventEvaluationCooldownShortBase;
        public float eventEvaluationCooldownShortDelta;
        public int eventHistorySize;
        public bool eventOptionDetailsUpdated;
        public bool logAgentDestinations;
        public bool logEventCulling;
        public bool logEventEvaluationOnContact;
        public bool logEventEvaluationOverTimeLong;
        public bool logEventEvaluationOverTimeMedium;
        public bool logEventEvaluationOverTimeShort;
        public float maxEjectionRange;
        public float minEjectionRange;
        public float movementSpeedMultiplier;
        public string navGraphAssetPath;
        public float navRestrictionRadius;
        public float overworldTimeProgression;
        public float pathMovementLookaheadTime;
        public float pathMovementWaypointApproachDistance;
        public bool pathVisualEnemy;
        public float pingDuration;
        public float playerRecognitionDelay;
        public float provinceCounterAttackChance;
        public int provinceLevelPerDistance;
        public float provinceWakeRadius;
        public float provinceWakeUpdateInterval;
        public int reinforcementsFromChasingLimit;
        /// <summary>
        /// Starts at 30, unlike most numeric fields here, which start at zero.
        /// </summary>
        public float retreatDurationBase = 30f;
        public float retreatDurationFromDistance;
        public bool saveAfterCombat;
        public bool saveBeforeCombat;
        public int seed;
        public float simulationStartTime;
        public float skyRenderTimeThreshold;
        public float snowAltitudeBaseline;
        public float snowAltitudeCamera;
        public string startingProvinceName;
        public float viewBlipAnimationDuration;
        /// <summary>
        /// AnimationCurve fields start null and stay null unless data sets them.
        /// </summary>
        public AnimationCurve viewFlareAnimationCurve;
        public float viewFlareAnimationDuration;
        public float visionAnimationDuration;
        public bool visionRainEffect;
        public float visionTweenRate;
        public float weatherChangeMultiplier;
        public float zoomDefault;
        public float zoomDistanceDefault;
        public List<string> aiConvoyReassignmentDestinationTags = new List<string> ();
        public float cameraMovementDelay;
        public string emptyProvinceName;
        public string entityTagResupplyPoint;
        public AnimationCurve eventEvaluationCooldownDelta;
        /// <summary>
        /// Starts at 1, unlike the other event cooldown values, which start at zero.
        /// </summary>
        public float eventEvaluationCooldownMediumDelta = 1f;
        public Vector2 navRestrictionOrigin;
        /// <summary>
        /// Starts as the pair (0, 100) rather than the zero vector.
        /// </summary>
        public Vector2 retreatDurationDistances = new Vector2 (0f, 100f);
        /// <summary>
        /// Sorted together with weatherLevelsSorted after loading, and both sorts rely on a
        /// threshold member of their element type.
        /// </summary>
        public List<DataBlockThreatComparisonLevel> threatComparisonLevelsSorted = new List<DataBlockThreatComparisonLevel> ();
        public AnimationCurve viewBlipAnimationCurve;

        /// <summary>
        /// Runs once data has been read into the fields: the base step comes first, then both lists
        /// are sorted.
        /// </summary>
        public override void OnAfterDeserialization ()
        {
            base.OnAfterDeserialization ();
            // The null check skips a list that loading left null. List.Sort is not stable, so two
            // levels with the same threshold may end in either order; for thresholds 0.5, 0.1 and
            // 0.9 the result is 0.1, 0.5, 0.9.
            threatComparisonLevelsSorted?.Sort ((x, y) => x.threshold.CompareTo (y.threshold));
            // Same ascending sort for the weather levels, so after this runs the lowest threshold
            // sits at index 0.
            weatherLevelsSorted?.Sort ((x, y) => x.threshold.CompareTo (y.threshold));
        }
    }
}
