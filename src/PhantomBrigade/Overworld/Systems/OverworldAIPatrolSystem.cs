/*
 * Keeps the number of patrol squads in each awake, Invaders-held province near a quota chosen by
 * that province's escalation level. Whenever simulation time changes, the system counts down a
 * shared timer stored on the context. When the timer runs out, it resets it, counts the live
 * patrols per owning province, and then either queues one spawn request for a province below quota
 * or destroys unseen patrols in a province above it. A config flag chooses the spawning path: a
 * reworked one that cycles through tag-filtered blueprint keys, or a legacy one that does a
 * weighted pick among patrol profiles matched to site tags. Static blueprint-key and index caches
 * persist across updates until ResetLookups clears them.
 */
using System;
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using Random = UnityEngine.Random;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAIPatrolSystem: ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// When true, Execute returns before touching the timer, so spawning and despawning both
        /// stop and the countdown is frozen where it was.
        /// </summary>
        public static bool debugDisable = false;
        private OverworldContext overworld;
        private IGroup<OverworldEntity> patrols;
        private IGroup<OverworldEntity> provinces;
        bool debug;
        private string patrolSquadProfileKeyLast;
        /// <summary>
        /// Pairs a resident site with a legacy patrol profile. It is used as a dictionary key with
        /// default reference equality, so every matching site/profile pair becomes its own weighted
        /// entry.
        /// </summary>
        class PatrolRequest
        {
            public string profileKey;
            public string provinceOfOrigin;
            public OverworldEntity sourceSite;
        }
        /// <summary>
        /// Holds legacy candidates with their selection weights. RequestPatrolLegacy clears it at
        /// the start of each call, so entries never carry over between requests.
        /// </summary>
        private Dictionary<PatrolRequest, float> validPatrolRequests = new Dictionary<PatrolRequest, float>();
        /// <summary>
        /// Reused as the target of provinces.GetEntities each update so the province loop does not
        /// allocate a new array.
        /// </summary>
        private List<OverworldEntity> overworldEntityBuffer = new List<OverworldEntity>();

        // Fallback store of blueprint keys filtered by a set of tags for determining blueprints for patrols
        private static List<string> patrolBlueprintKeysFallback;
        // Store of blueprint keys filtered by another set of tags for determining blueprints for patrols
        //  - Only filled on first use per province, cleared when lookups are reset
        private static Dictionary<string, List<string>> patrolBlueprintKeysPerProvince = new Dictionary<string, List<string>>();
        // Count of patrols per province
        private static readonly Dictionary<string, int> patrolsPerProvince = new Dictionary<string, int>();
        // Storage of indexes to get the next patrol type for a given province
        //  - Only gets consulted when the province already has patrols
        private static readonly Dictionary<string, int> patrolLastIndexPerProvince = new Dictionary<string, int>();
        // IDs of entities that can produce the specific patrols of interest, if one has to be chosen from non-tagged ones
        private static readonly List<int> patrolOriginIDsFallback = new List<int>();
        // IDs of entities that can produce the specific patrols of interest, those are preferred over non-tagged ones
        private static readonly List<int> patrolOriginIDsTagged = new List<int>();

        /// <summary>
        /// The provinces group needs both the province key and the data link. The patrols group
        /// needs a blueprint link, the PatrolSquad flag, a position and a spawn owner. Both exclude
        /// Destroyed, so flagged entities stop being counted on the next update.
        /// </summary>
        public OverworldAIPatrolSystem(Contexts contexts): base(contexts.overworld)
        {
            overworld = contexts.overworld;
            provinces = overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.DataKeyOverworldProvince, OverworldMatcher.DataLinkOverworldProvince).NoneOf(OverworldMatcher.Destroyed));
            patrols = contexts.overworld.GetGroup(
                OverworldMatcher.AllOf(
                    OverworldMatcher.DataLinkOverworldEntityBlueprint,
                    OverworldMatcher.PatrolSquad,
                    OverworldMatcher.Position,
                    OverworldMatcher.ProvinceSpawnOwner
                )
                .NoneOf(OverworldMatcher.Destroyed)
            );
        }

        /// <summary>
        /// Setting the fallback list to null makes Execute rebuild it on the next update while the
        /// rework flag is on. patrolsPerProvince is left alone because Execute rebuilds it on every
        /// update anyway.
        /// </summary>
        public static void ResetLookups()
        {
            patrolBlueprintKeysFallback = null;
            patrolBlueprintKeysPerProvince.Clear();
            patrolLastIndexPerProvince.Clear();
        }

        /// <summary>
        /// Collects entities whose SimulationTime component is added or replaced, so the system
        /// reacts to time advancing rather than running every frame.
        /// </summary>
        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Returning here leaves the timer untouched, so no countdown happens before a game is
            // loaded.
            if (debugDisable || !IDUtility.IsGameLoaded())
                return;

            float simulationDeltaTime = overworld.simulationDeltaTime.f;

            // The timer is created at zero, so the first pass goes below zero right away and the
            // first spawn check runs on the first tick.
            if (!overworld.hasPatrolSpawningTimer)
                overworld.ReplacePatrolSpawningTimer(0f);

            // The component is a class, so decrementing timerLeft changes the stored value in
            // place without a Replace call and without raising reactive events.
            PatrolSpawningTimer patrolSpawnData = overworld.patrolSpawningTimer;
            patrolSpawnData.timerLeft -= simulationDeltaTime;

            if (patrolSpawnData.timerLeft > 0f)
                return;

            // The timer is reset rather than added to, so any overshoot is dropped. For example,
            // with an interval of 5 and a timer at -0.3, the next check comes a full 5 units
            // later.
            patrolSpawnData.timerLeft = DataShortcuts.overworld.aiPatrolUpdateInterval;

            if (debug)
                Debug.Log("Beginning update of patrol System");

            // Count patrols per province
            patrolsPerProvince.Clear();

            // Patrols are keyed by provinceNameInternal. A province with no patrols gets no entry
            // and is read as zero at the quota check.
            foreach (var patrol in patrols)
            {
                if (patrol.hasProvinceSpawnOwner)
                {
                    string province = patrol.provinceSpawnOwner.provinceNameInternal;
                    if (!patrolsPerProvince.ContainsKey(province))
                        patrolsPerProvince[province] = 1;
                    else
                        patrolsPerProvince[province] += 1;
                }
            }

            // Fallback list of blueprint keys for filtering patrols (only fills on first use per run)
            if (DataShortcuts.overworld.aiPatrolRework && patrolBlueprintKeysFallback == null)
            {
                // Built at most once until ResetLookups runs. If no tags are configured or none
                // match, it stays an empty, non-null list, so the rebuild is not retried on every
                // update.
                patrolBlueprintKeysFallback = new List<string>();
                SortedDictionary<string, bool> tags = DataShortcuts.overworld.aiPatrolReworkFallbackTags;
                if (tags != null)
                {
                    List<string> blueprintKeys = DataMultiLinkerOverworldEntityBlueprint.data.GetKeysWithTags(tags, true, false, true, 0);
                    if (blueprintKeys != null)
                    {
                        foreach (string blueprintKey in blueprintKeys)
                        {
                            patrolBlueprintKeysFallback.Add(blueprintKey);
                        }
                    }
                }
            }

            // Patrol squad quotas per escalation level
            List<int> patrolsQuota = DataShortcuts.overworld.aiPatrolQuotasPerEscalation;

            // Request more patrols if there are not enough of them or despawn some if there are too many

            foreach (OverworldEntity province in provinces.GetEntities(overworldEntityBuffer))
            {
                // Sleeping provinces are skipped entirely, so their patrols are neither topped up
                // nor trimmed.
                if (!province.isProvinceSimulationAwake || !province.hasDataKeyOverworldProvince)
                    continue;

                PersistentEntity provinceLinked = province.GetLinkedPersistentEntity();

                // Only provinces whose linked persistent entity belongs to the "Invaders" faction
                // are managed.
                if (provinceLinked == null || !provinceLinked.hasFaction || provinceLinked.faction.s != "Invaders")
                    continue;

                // Provinces with escalation disabled are left as they are, even if they hold
                // patrols over any quota.
                if (province.dataLinkOverworldProvince.data.escalationDisabled)
                    continue;

                string provinceKey = province.dataKeyOverworldProvince.s;
                // A missing entry means the province has no live patrols this update, so the count
                // falls back to zero.
                if (!patrolsPerProvince.TryGetValue(provinceKey, out int patrolsAssignedToProvince))
                    patrolsAssignedToProvince = 0;

                // Example: with quotas [0, 1, 2, 3], level 2 gives a quota of 2. A level past the
                // end of the list, or a province with no level (treated as 0) against an empty
                // list, gives 0, which marks every patrol there as excess.
                int escalationLevel = province.hasProvinceEscalationLevel ? province.provinceEscalationLevel.level : 0;
                int patrolQuotaAtLevel = UtilityMath.IsValidIndex(escalationLevel, patrolsQuota) ? patrolsQuota[escalationLevel] : 0;

                // At most one patrol is requested per province per update. With a quota of 3 and
                // no patrols, it takes at least three timer cycles to fill, and the result of the
                // request is ignored.
                if (patrolsAssignedToProvince < patrolQuotaAtLevel)
                {
                    // The same province serves as both origin and target, so patrols are drawn
                    // from and sent within their own province.
                    RequestPatrol(province, province);
                }
                else if (patrolsAssignedToProvince > patrolQuotaAtLevel)
                {
                    // Too many patrols spawned for the province, remove some of those that are out of the player's sight

                    int excess = patrolsAssignedToProvince - patrolQuotaAtLevel;

                    // Example: a quota of 1 with 4 patrols gives an excess of 3. The loop destroys
                    // up to three patrols that qualify and stops early once the excess reaches
                    // zero.
                    var provincePatrols = overworld.GetEntitiesWithProvinceSpawnOwner(provinceKey);

                    foreach (OverworldEntity patrolEntity in provincePatrols)
                    {
                        // War objectives and patrols the player can currently see are kept unless
                        // the visibility cheat is on. If too few patrols qualify, the remainder is
                        // trimmed on later updates.
                        if (!patrolEntity.isWarObjective && patrolEntity.isPatrolSquad && (!patrolEntity.isInPlayerVisionRange || OverworldRangeSystem.cheatVisibilityOn))
                        {
                            // Flagging Destroyed removes the entity from the patrols group through
                            // its NoneOf filter, so the next count already excludes it.
                            patrolEntity.isDestroyed = true;
                            excess -= 1;

                            if (excess <= 0)
                                break;
                        }
                    }
                }

            }
        }

        bool RequestPatrol(OverworldEntity originProvince, OverworldEntity targetProvince)
        {
            // The same config flag also controls whether Execute builds the fallback blueprint
            // list, so both paths stay consistent.
            if (DataShortcuts.overworld.aiPatrolRework)
                return RequestPatrolReworked(originProvince, targetProvince);

            return RequestPatrolLegacy(originProvince, targetProvince);
        }

        /// <summary>
        /// Returns false without queuing anything when the province has no residents, no valid
        /// origin site, or no blueprint keys. Returns true once a spawn request is queued, which
        /// does not mean the patrol has spawned.
        /// </summary>
        bool RequestPatrolReworked(OverworldEntity originProvince, OverworldEntity targetProvince)
        {
            string provinceKey = originProvince.dataKeyOverworldProvince.s;
            DataContainerOverworldProvinceBlueprint provinceData = originProvince.dataLinkOverworldProvince.data;

            float spawnDistMin = DataShortcuts.overworld.aiSpawnDistanceMin;
            // Squared distances avoid a square root. For example, a minimum of 50 is compared
            // against 2500.
            float spawnDistMin2 = spawnDistMin * spawnDistMin;
            Vector3 playerPos = IDUtility.playerBaseOverworld.position.v;

            // Find list of sites in the province that can produce enemies and are either
            //  - tagged with tags which enable production of certain patrol kind
            //  - need to be added to the fallback pool (always make up the whole list unless there's a shortage of tagged)

            SortedDictionary<string, bool> originTags = DataShortcuts.overworld.aiPatrolReworkOriginTags;

            var residents = overworld.GetEntitiesWithProvinceResidentStatic(provinceKey);
            if (residents == null || residents.Count == 0)
                return false;

            // These static lists are shared scratch buffers, so each call must clear them before
            // filling them again.
            patrolOriginIDsFallback.Clear();
            patrolOriginIDsTagged.Clear();

            foreach (OverworldEntity resident in residents)
            {
                if (resident == null)
                    continue;

                if (resident.isDestroyed || !resident.hasPosition || !resident.hasDataLinkOverworldEntityBlueprint)
                    continue;

                var residentPersistent = resident.GetLinkedPersistentEntity();
                // Residents must belong to the Invaders faction and lie at least the minimum spawn
                // distance from the player base, so patrols never appear right next to the player.
                if (!residentPersistent.hasFaction || residentPersistent.faction.s != "Invaders")
                    continue;

                var distSqr = Vector3.SqrMagnitude(resident.position.v - playerPos);
                if (distSqr < spawnDistMin2)
                    continue;

                var blueprintData = resident.dataLinkOverworldEntityBlueprint.data;
                if (blueprintData == null || blueprintData.hidden || blueprintData.tagsProcessed == null)
                    continue;

                // Every eligible resident goes into the fallback pool. Residents whose blueprint
                // matches all the origin tags also go into the tagged pool.
                patrolOriginIDsFallback.Add(resident.id.id);

                if (blueprintData.AreContainerTagsMatchingFilter(originTags, EntityCheckMethod.RequireAll, true))
                {
                    patrolOriginIDsTagged.Add(resident.id.id);
                }
            }

            int patrolOriginID = IDUtility.invalidID;

            // A tagged site is always preferred. The fallback pool is used only when no resident
            // carries the origin tags.
            if (patrolOriginIDsTagged.Count > 0)
                patrolOriginID = patrolOriginIDsTagged.GetRandomEntry();
            else if (patrolOriginIDsFallback.Count > 0)
                patrolOriginID = patrolOriginIDsFallback.GetRandomEntry();

            if (patrolOriginID == IDUtility.invalidID)
                return false;

            // Fetch the blueprint key of the patrol to spawn

            List<string> blueprintKeys = patrolBlueprintKeysFallback;

            // If the province has a tag filter and no cached list, the failed TryGetValue sets
            // blueprintKeys to null. That province then gets no patrol instead of the fallback
            // keys. Since nothing is cached in that case, the lookup runs again on the next
            // request.
            if (provinceData.tagFilterPatrol != null && !patrolBlueprintKeysPerProvince.TryGetValue(provinceKey, out blueprintKeys))
            {
                // Get blueprints tagged as patrol spawning province first time province processes patrols

                List<string> blueprintKeysRaw = DataMultiLinkerOverworldEntityBlueprint.data.GetKeysWithTags(provinceData.tagFilterPatrol, true, false, true, 0);
                if (blueprintKeysRaw != null && blueprintKeysRaw.Count > 0)
                {
                    blueprintKeys = new List<string>();
                    patrolBlueprintKeysPerProvince.Add(provinceKey, blueprintKeys);

                    foreach (string blueprintKeyRaw in blueprintKeysRaw)
                    {
                        blueprintKeys.Add(blueprintKeyRaw);
                    }
                }
            }

            // This also covers a fallback list that was configured but matched no blueprints.
            if (blueprintKeys == null || blueprintKeys.Count == 0)
                return false;

            // Find the patrol to spawn: offset from the last one if the province already has patrols, otherwise pick a random one

            int indexFromLast = -1;
            if (patrolLastIndexPerProvince.TryGetValue(provinceKey, out int indexFromLastProcessed))
                indexFromLast = indexFromLastProcessed;

            // patrolsLow is true when the province already has at least one live patrol in this
            // update's count.
            bool patrolsLow = patrolsPerProvince.TryGetValue(provinceKey, out int value) && value > 0;
            int blueprintIndex;

            // A province that already has patrols and a stored index steps on from that index.
            // Otherwise a random index is taken; the int overload of Random.Range excludes its
            // upper bound, so the index stays in [0, Count).
            if (indexFromLast >= 0 && patrolsLow)
                blueprintIndex = UtilityMath.OffsetAndWrap(indexFromLast, true, blueprintKeys);
            else
                blueprintIndex = Random.Range(0, blueprintKeys.Count);

            // The chosen index is stored on both branches, so the next request for this province
            // can step on from it.
            patrolLastIndexPerProvince[provinceKey] = blueprintIndex;
            string blueprintKey = blueprintKeys[blueprintIndex];

            OverworldEntity originEnt = IDUtility.GetOverworldEntity(patrolOriginID);
            // If no navigable point is found, the patrol is sent to its origin site's position
            // instead.
            Vector3 navTargetPos = provinceData.GetRandomPointNavigable(5, out bool navTargetPosValid);

            // The start point is the origin position plus a unit vector rotated by a random yaw
            // around the Y axis, placing it one unit away in a random horizontal direction. This
            // path sends a blueprint key and no tags.
            OverworldSpawningUtility.QueueSpawnRequest(new EntitySpawningManager.SpawnRequest
            {
                entType = EntitySpawningManager.SpawnType.Patrol,
                tags = null,
                blueprintKey = blueprintKey,
                provinceKey = provinceKey,
                fromEntId = patrolOriginID,
                fromPos = originEnt.position.v + Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward,
                toPos = navTargetPosValid ? navTargetPos : originEnt.position.v,
                checkFromEntFaction = "Invaders",
                checkProvinceSimAwake = true,
                checkProvinceFaction = "Invaders"
            });

            return true;
        }

        /// <summary>
        /// Builds a candidate for every resident/profile pair whose spawn-location tags match the
        /// resident's processed tags. Each candidate is weighted by the profile's weight at the
        /// province's escalation level, and one is picked at random by weight. Residents are looked
        /// up by nameInternal here, not by the province data key.
        /// </summary>
        bool RequestPatrolLegacy(OverworldEntity originProvince, OverworldEntity targetProvince)
        {
            float spawnDistMin = DataShortcuts.overworld.aiSpawnDistanceMin;
            float spawnDistMin2 = spawnDistMin * spawnDistMin;

            Vector3 playerPos = IDUtility.playerBaseOverworld.position.v;
            validPatrolRequests.Clear();

            var residents = overworld.GetEntitiesWithProvinceResidentStatic(originProvince.nameInternal.s);
            var patrolBlueprintEntries = DataMultiLinkerOverworldPatrol.data;
            foreach (OverworldEntity resident in residents)
            {
                PersistentEntity residentPersistent = resident.GetLinkedPersistentEntity();
                if (!residentPersistent.hasFaction || residentPersistent.faction.s != "Invaders")
                    continue;

                float distSqr = Vector3.SqrMagnitude(resident.position.v - playerPos);
                if (distSqr < spawnDistMin2)
                    continue;

                foreach (var patrolBlueprintEntry in patrolBlueprintEntries)
                {
                    string profileKey = patrolBlueprintEntry.Key;
                    DataBlockOverworldPatrol profile = patrolBlueprintEntry.Value;

                    var tags = profile.spawnLocationTags;
                    var tagSet = resident.dataLinkOverworldEntityBlueprint.data.tagsProcessed;

                    bool valid = OverworldSpawningUtility.VerifyTags(tags, tagSet);

                    if (valid)
                    {
                        var patrolRequest = new PatrolRequest()
                        {
                            sourceSite = resident,
                            profileKey = profileKey,
                            provinceOfOrigin = originProvince.nameInternal.s
                        };

                        int provinceLevel = originProvince.hasProvinceEscalationLevel ? originProvince.provinceEscalationLevel.level : 0;
                        // A level with no configured weight leaves the weight at the default of 0.
                        profile.selectionWeightPerLevel.TryGetValue(provinceLevel, out float weight);
                        validPatrolRequests[patrolRequest] = weight;
                    }
                }
            }

            if (validPatrolRequests.Count > 0)
            {
                var validPatrolRequestPair = validPatrolRequests.GetRandomWeighted();
                PatrolRequest validPatrolRequest = validPatrolRequestPair;
                // If the chosen profile key has no entry, nothing is queued.
                var blueprint = DataMultiLinkerOverworldPatrol.GetEntry(validPatrolRequest.profileKey, true);

                if (blueprint == null)
                    return false;

                patrolSquadProfileKeyLast = validPatrolRequest.profileKey;

                Vector3 navTargetPos = originProvince.dataLinkOverworldProvince.data.GetRandomPointNavigable(5, out bool navTargetPosValid);

                // Unlike the reworked path, this request passes the profile's patrol tags and no
                // blueprint key. It starts from, and falls back to, the chosen source site.
                OverworldSpawningUtility.QueueSpawnRequest(new EntitySpawningManager.SpawnRequest
                {
                    entType = EntitySpawningManager.SpawnType.Patrol,
                    tags = blueprint.patrolTags,
                    provinceKey = validPatrolRequest.provinceOfOrigin,
                    fromEntId = validPatrolRequest.sourceSite.id.id,
                    fromPos = validPatrolRequest.sourceSite.position.v + Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward,
                    toPos = navTargetPosValid ? navTargetPos : validPatrolRequest.sourceSite.position.v,
                    checkFromEntFaction = "Invaders",
                    checkProvinceSimAwake = true,
                    checkProvinceFaction = "Invaders"
                });

                return true;
            }

            return false;
        }
    }
}
