/*
 * Builds named analytics events from game moments (startup, settings, hardware, campaign start and
 * exit, overworld events, resupply, wars, base upgrades, workshop projects, combat start, unit
 * deployment, combat outcome, equipment use and salvage) and passes them to
 * AnalyticsCustom.UploadEvent. Most public methods first check the debug and user switches in
 * IsAnalyticsEnabled and then read values from the entity contexts and data helpers. They then
 * clear one parameter dictionary owned by a lazily created single instance, stamp it with common
 * campaign and timing fields through AttachCampaignData, add their own fields and upload. Because
 * every event shares that dictionary, each method uploads before the next one clears it. The exit
 * path chains combat outcome, campaign stats and the exit event in that order, and a combat
 * outcome also emits one equipment event for each qualifying used part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;

namespace PhantomBrigade
{
    /// <summary>
    /// Callers only ever use the static methods; the instance exists only to own the reusable
    /// parameter dictionary.
    /// </summary>
    public class AnalyticsWrapper
    {
        /// <summary>
        /// Backing field for the single instance; it stays null until the first event method asks
        /// for the parameter dictionary.
        /// </summary>
        private static AnalyticsWrapper _ins;
        
        /// <summary>
        /// Creates the instance on first read and returns that same object for the rest of the run.
        /// </summary>
        private static AnalyticsWrapper ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new AnalyticsWrapper();
                }
                
                return _ins;
            }
        }

        /// <summary>
        /// This is the second gate in IsAnalyticsEnabled, checked after the debug settings. It
        /// starts true, so events are sent until other code sets it false.
        /// </summary>
        public static bool enabledFromUserSettings = true;
        
        /// <summary>
        /// Scratch buffer shared by every event. Each method calls Clear, refills it and uploads,
        /// so its contents only ever describe the most recent event.
        /// </summary>
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// Combines two gates. Developer mode decides which debug flag applies: with developerMode
        /// true only enableAnalyticsInDevMode counts, otherwise only enableAnalytics does. For
        /// example, developerMode true, enableAnalyticsInDevMode false and enableAnalytics true
        /// yields false. If the debug gate passes, the user setting must also be true.
        /// </summary>
        private static bool IsAnalyticsEnabled()
        {
            DataContainerSettingsDebug debug = DataShortcuts.debug;
            
            bool enabledFromDebug = 
                (debug.developerMode && debug.enableAnalyticsInDevMode) ||
                (!debug.developerMode && debug.enableAnalytics);
            
            if (!enabledFromDebug)
            {
                return false;
            }            

            if (!enabledFromUserSettings)
            {
                return false;
            }

            return true;
        }

        private static bool IsUnityAnalyticsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Rounds each axis to the nearest integer before formatting, so positions are reported at
        /// whole-unit precision. For example, (12.6, -0.4, 7.2) is sent as the string form of (13,
        /// 0, 7).
        /// </summary>
        private static string GetRoundedVectorString(Vector3 input)
        {
            return new Vector3(Mathf.RoundToInt(input.x), Mathf.RoundToInt(input.y), Mathf.RoundToInt(input.z)).ToString();
        }

        /// <summary>
        /// Adds the fields shared by campaign events: campaign and load ids, real time since
        /// startup, real time since the campaign_load and campaign_creation stamps, and overworld
        /// simulation time. Each time is floored, so 93.8 becomes 93. It uses Add, so it must run
        /// on a freshly cleared dictionary before any of these keys exist, otherwise Add throws on
        /// the duplicate key.
        /// </summary>
        private static void AttachCampaignData(Dictionary<string, object> data)
        {
            // A null dictionary is ignored rather than filled.
            if (data == null)
            {
                return;
            }

            int campaignID = DataHelperLoading.campaignID;
            data.Add("int_id_campaign", campaignID);
            int loadID = DataHelperLoading.loadID;
            data.Add("int_id_load", loadID);

            double timeRealSinceStartup = Time.realtimeSinceStartupAsDouble;
            data.Add("time_game_rt", Math.Floor(timeRealSinceStartup));

            double timeRealSinceStampSessionStart = DataHelperLoading.GetTimeRealSinceStamp("campaign_load");
            data.Add("time_campaign_rt_session", Math.Floor(timeRealSinceStampSessionStart));
            
            double timeRealSinceStampCreationStart = DataHelperLoading.GetTimeRealSinceStamp("campaign_creation");
            data.Add("time_campaign_rt_total", Math.Floor(timeRealSinceStampCreationStart));

            // Simulation time falls back to 0 when there are no contexts or the overworld lacks a
            // simulation time component, so the field is always written.
            Contexts contexts = Contexts.sharedInstance;
            float timeSimulation = contexts != null && contexts.overworld.hasSimulationTime ? 
                contexts.overworld.simulationTime.f : 
                0f;
            float timeSimulationFloored = Mathf.Floor(timeSimulation);
            data.Add("time_campaign_sim", timeSimulationFloored);
        }

        /// <summary>
        /// Sends a bare event with no parameters and does not touch the shared dictionary.
        /// </summary>
        public static void GameStart()
        {   
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            AnalyticsCustom.UploadEvent("GameStart");
        }
        
        /// <summary>
        /// Forwards each current setting selection as one key/value pair. Keys come from a sorted
        /// dictionary, so they are unique and Add cannot collide after the Clear. A null or empty
        /// selection set sends nothing.
        /// </summary>
        public static void GameSettingsApplied()
        {   
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            SortedDictionary<string, string> selections = SettingUtility.GetSelections();
            if (selections == null || selections.Count == 0)
            {
                return;
            }
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();

            foreach (KeyValuePair<string, string> selection in selections)
            {
                parameters.Add(selection.Key, selection.Value);
            }

            AnalyticsCustom.UploadEvent("GameSettings", parameters);
        }
        
        /// <summary>
        /// Cleanup rules for the operating system string, applied in turn by AddSystemInfo. For
        /// example, "Windows 10  (10.0.0) 64bit" loses its double space and becomes "Windows 10
        /// (10.0.0) x64".
        /// </summary>
        private static Dictionary<string, string> textReplacementsOS = new Dictionary<string, string>
        {
            { "  ", " " },
            
            { "32bit", "x32" },
            { "64bit", "x64" }
        };
        
        /// <summary>
        /// Cleanup rules for the processor name. Tracing "Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz":
        /// there is no double space, (TM) is removed, (R) is removed, then " CPU @" is removed,
        /// giving "Intel Core i7-8700 3.20GHz".
        /// </summary>
        private static Dictionary<string, string> textReplacementsCPU = new Dictionary<string, string>
        {
            { "  ", " " }, 
            { "(TM)", "" }, 
            { "(R)", "" }, 
            { " CPU @", "" }         
        };
        
        /// <summary>
        /// Cleanup rules for the graphics API string. "Direct3D 11.0 [level 11.1]" first becomes
        /// "D3D 11.0 [level 11.1]". The opening bracket then turns into a parenthesis, "level " is
        /// dropped and the closing bracket is replaced, giving "D3D 11.0 (11.1)". Both Direct3D
        /// spellings collapse to D3D.
        /// </summary>
        private static Dictionary<string, string> textReplacementsAPI = new Dictionary<string, string>
        {
            { "  ", " " }, 
            
            { "Direct 3D", "D3D" }, 
            { "Direct3D", "D3D" }, 
            
            { "[", "(" }, 
            { "level ", "" }, 
            { "]", ")" }
        };
        
        /// <summary>
        /// Scratch tally mapping body part group keys to part counts, used by CombatUnitDeployed.
        /// It is static and cleared at the start of each unit, so it carries nothing from one unit
        /// to the next.
        /// </summary>
        private static Dictionary<string, int> partGroupsBody = new Dictionary<string, int>();
        
        /// <summary>
        /// Reports the machine profile. The OS, CPU and API text go through AddSystemInfo with
        /// their cleanup tables, and the GPU name is added without cleanup. ram and vram are
        /// written directly as the integer sizes SystemInfo reports.
        /// </summary>
        public static void GameHardwareDetected()
        {
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();

            AddSystemInfo(parameters, "os", SystemInfo.operatingSystem, textReplacementsOS);
            AddSystemInfo(parameters, "cpu", SystemInfo.processorType, textReplacementsCPU);
            parameters["ram"] = SystemInfo.systemMemorySize;
            AddSystemInfo(parameters, "gpu", SystemInfo.graphicsDeviceName);
            AddSystemInfo(parameters, "api", SystemInfo.graphicsDeviceVersion, textReplacementsAPI);
            parameters["vram"] = SystemInfo.graphicsMemorySize;
            
            AnalyticsCustom.UploadEvent("GameHardware", parameters);
        }
        
        /// <summary>
        /// Adds one cleaned-up text field. It does nothing if the key is empty or already present,
        /// so the first value stored for a key wins, or if the value is empty. Replacement pairs
        /// are applied one after another, each to the output of the previous one, and pairs with a
        /// null side are skipped.
        /// </summary>
        private static void AddSystemInfo(
            Dictionary<string, object> parameters, 
            string key, 
            string value, 
            Dictionary<string, string> textReplacements = null)
        {
            if (string.IsNullOrEmpty(key) || parameters.ContainsKey(key))
            {
                return;
            }

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            if (textReplacements != null)
            {
                foreach (KeyValuePair<string, string> textReplacement in textReplacements)
                {
                    string textOld = textReplacement.Key;
                    string textNew = textReplacement.Value;
                    
                    if (textOld == null || textNew == null)
                    {
                        continue;
                    }
                    
                    // The containment check makes each rule a no-op for values that lack its text.
                    if (UtilityString.Contains(value, textOld, StringComparison.Ordinal))
                    {
                        value = value.Replace(textOld, textNew);
                    }
                }
            }

            parameters.Add(key, value);
        }
        
        /// <summary>
        /// Reports how the campaign was entered. The start type and context read from
        /// DataHelperLoading must both be non-empty, otherwise nothing is sent. loadIDLast is
        /// supplied by the caller and is sent next to the current load id that AttachCampaignData
        /// adds.
        /// </summary>
        public static void CampaignStart(int loadIDLast)
        {   
            if (!IsAnalyticsEnabled())
            {
                return;
            }

            string startType = DataHelperLoading.loadingStartType;
            string gameContext = DataHelperLoading.loadingStartContext;

            if (string.IsNullOrEmpty(startType) || string.IsNullOrEmpty(gameContext))
            {
                return;
            }
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();
            
            AttachCampaignData(parameters);
            
            parameters["start_type"] = startType;
            parameters["game_context"] = gameContext;
            parameters["int_id_load_last"] = loadIDLast;
            AnalyticsCustom.UploadEvent("CampaignStart", parameters);
        }

        /// <summary>
        /// Reports the end of an overworld event with its step, chosen option, optional target, and
        /// the player's province and position. Only eventKey is required; null step and option keys
        /// are sent as empty strings so every field is present.
        /// </summary>
        public static void OverworldEventEnd(string eventKey, string stepKey, string optionKey, OverworldEntity targetOverworld)
        {   
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            if (string.IsNullOrEmpty(eventKey))
            {
                return;
            }

            // A target counts only if it is alive and has a blueprint key. Otherwise it is
            // dropped, which leaves targetKey empty and switches the time stamp used below to the
            // standalone one.
            if (targetOverworld != null)
            {
                if (targetOverworld.isDestroyed || !targetOverworld.hasDataKeyOverworldEntityBlueprint)
                {
                    targetOverworld = null;
                }
            }
            
            OverworldEntity playerBaseOverworld = IDUtility.playerBaseOverworld;
            // Without a player base, the position falls back to the origin.
            Vector3 position = playerBaseOverworld != null ? playerBaseOverworld.position.v : Vector3.zero;

            string keyTarget = string.Empty;
            if (targetOverworld != null)
            {
                keyTarget = targetOverworld.dataKeyOverworldEntityBlueprint.s;
            }
            
            if(stepKey == null)
            {
                stepKey = string.Empty;
            }

            if(optionKey == null)
            {
                optionKey = string.Empty;
            }
            
            OverworldEntity playerBaseOW = IDUtility.playerBaseOverworld;
            PersistentEntity playerProvince = playerBaseOW.hasProvinceCurrent ? IDUtility.GetPersistentEntity(playerBaseOW.provinceCurrent.persistentID) : null;
            string keyProvince = playerProvince != null ? playerProvince.nameInternal.s : string.Empty;
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();

            AttachCampaignData(parameters);
            
            // Elapsed simulation and real times are measured from a stamp chosen by whether a
            // valid target remained, event_targeted or event_standalone.
            string timeStampID = targetOverworld != null ? "event_targeted" : "event_standalone";
            float timeSimulationSinceLast = DataHelperLoading.GetTimeSimulationSinceStamp(timeStampID);
            double timeRealSinceLast = DataHelperLoading.GetTimeRealSinceStamp(timeStampID);
            
            parameters["time_campaign_sim_since_last"] = Mathf.Floor(timeSimulationSinceLast);
            parameters["time_campaign_rt_since_last"] = Math.Floor(timeRealSinceLast);
            
            parameters["eventKey"] = eventKey;
            parameters["stepKey"] = stepKey;
            parameters["optionKey"] = optionKey;
            parameters["targetKey"] = keyTarget;
            parameters["provinceKey"] = keyProvince;
            parameters["position"] = GetRoundedVectorString(position);
            
            AnalyticsCustom.UploadEvent("OverworldEventEnd", parameters);
        }

        /// <summary>
        /// Reports a resupply with squad readiness, repair resource stock, time since the
        /// resupply_end stamp and the loop counters from the player base memory. It needs a player
        /// base on both the overworld and persistent sides and a valid target, otherwise nothing is
        /// sent.
        /// </summary>
        public static void OverworldResupplyStart(OverworldEntity targetOverworld)
        {   
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            OverworldEntity playerBaseOW = IDUtility.playerBaseOverworld;
            PersistentEntity playerBase = IDUtility.playerBasePersistent;
            PersistentContext persistentContext = Contexts.sharedInstance.persistent;
            
            if (targetOverworld != null)
            {
                if (targetOverworld.isDestroyed || !targetOverworld.hasDataKeyOverworldEntityBlueprint)
                {
                    targetOverworld = null;
                }
            }
            
            if (playerBaseOW == null || playerBase == null || targetOverworld == null)
            {
                return;
            }

            // The province key comes from the target's static province residency, not from the
            // player base, and is empty when the target has none.
            string keyProvince = targetOverworld.hasProvinceResidentStatic ? targetOverworld.provinceResidentStatic.provinceNameInternal : string.Empty;
            Vector3 position = playerBaseOW.position.v;
            string keyTarget = targetOverworld.dataKeyOverworldEntityBlueprint.s;
            
            int squadPilotReady = 0;
            int squadUnitReady = 0;
            int squadUnitLevel = 0;
            int squadUnitThreat = 0;
            // Squad figures stay 0 when the persistent context has no combat stats; level and
            // threat are rounded from floats.
            PlayerCombatStats combatStats = persistentContext.hasPlayerCombatStats ? persistentContext.playerCombatStats : null;
            if (combatStats != null)
            {
                squadPilotReady = combatStats.pilotCountReady;
                squadUnitReady = combatStats.unitCountReady;
                squadUnitLevel = Mathf.RoundToInt(combatStats.unitTopLevel);
                squadUnitThreat = Mathf.RoundToInt(combatStats.unitThreat);
            }
            
            int resourceRepairJuice = EquipmentUtility.GetResourceInInventoryRounded(playerBase, "repair_juice");
            
            float timeSimulationSinceEnd = DataHelperLoading.GetTimeSimulationSinceStamp("resupply_end");
            double timeRealSinceEnd = DataHelperLoading.GetTimeRealSinceStamp("resupply_end");
            
            // One out variable is reused for every memory read. Each call assigns it before its
            // value is stored, so no value carries over from one key to the next.
            int loopStat = 0;
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();
            
            AttachCampaignData(parameters);

            parameters["provinceKey"] = keyProvince;
            parameters["targetKey"] = keyTarget;
            parameters["position"] = GetRoundedVectorString(position);

            parameters["time_campaign_sim_away"] = Mathf.Floor(timeSimulationSinceEnd);
            parameters["time_campaign_rt_away"] = Math.Floor(timeRealSinceEnd);

            parameters["res_repair"] = resourceRepairJuice;
            
            parameters["squad_pilots_ready"] = squadPilotReady;
            parameters["squad_units_ready"] = squadUnitReady;
            parameters["squad_units_level"] = squadUnitLevel;
            parameters["squad_units_threat"] = squadUnitThreat;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_encounters_loop", out loopStat);
            parameters["loop_combat_encounter"] = loopStat;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_victory_loop", out loopStat);
            parameters["loop_combat_victory"] = loopStat;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_defeat_loop", out loopStat);
            parameters["loop_combat_defeat"] = loopStat;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_friendly_pilot_death_loop", out loopStat);
            parameters["loop_combat_friendly_pilot_death"] = loopStat;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_friendly_unit_loss_loop", out loopStat);
            parameters["loop_combat_friendly_unit_loss"] = loopStat;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_enemy_pilot_death_loop", out loopStat);
            parameters["loop_combat_enemy_pilot_death"] = loopStat;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_enemy_unit_loss_loop", out loopStat);
            parameters["loop_combat_enemy_unit_loss"] = loopStat;
            
            AnalyticsCustom.UploadEvent("OverworldResupplyStart", parameters);
        }

        /// <summary>
        /// Reports a war starting in a province, with its escalation level and the elapsed times
        /// since both the war_start and war_end stamps. Both the province, looked up by key, and
        /// the player base must exist.
        /// </summary>
        public static void OverworldWarStart(string provinceKey)
        {
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            OverworldContext overworldContext = Contexts.sharedInstance.overworld;
            PersistentContext persistentContext = Contexts.sharedInstance.persistent;
            OverworldEntity playerBase = IDUtility.playerBaseOverworld;
            OverworldEntity province = IDUtility.GetOverworldEntity(provinceKey);
            
            if (playerBase == null || province == null)
            {
                return;
            }

            string position = GetRoundedVectorString(playerBase.position.v);
            // Escalation defaults to 0 when the province entity lacks that component.
            int escalationLevel = province.hasProvinceEscalationLevel ? province.provinceEscalationLevel.level : 0;

            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();
            
            AttachCampaignData(parameters);

            parameters["provinceKey"] = provinceKey;
            parameters["position"] = position;
            parameters["escalationLevel"] = escalationLevel;

            float timeSimulationSinceStart = DataHelperLoading.GetTimeSimulationSinceStamp("war_start");
            parameters["time_campaign_sim_since_start"] = Mathf.Floor(timeSimulationSinceStart);
            
            double timeRealSinceStart = DataHelperLoading.GetTimeRealSinceStamp("war_start");
            parameters["time_campaign_rt_since_start"] = Math.Floor(timeRealSinceStart);
            
            float timeSimulationSinceEnd = DataHelperLoading.GetTimeSimulationSinceStamp("war_end");
            parameters["time_campaign_sim_since_end"] = Mathf.Floor(timeSimulationSinceEnd);
            
            double timeRealSinceEnd = DataHelperLoading.GetTimeRealSinceStamp("war_end");
            parameters["time_campaign_rt_since_end"] = Math.Floor(timeRealSinceEnd);
            
            AnalyticsCustom.UploadEvent("OverworldWarStart", parameters);
        }
        
        /// <summary>
        /// Reports a war ending with its outcome key and the province war counters from the player
        /// base memory. It sends the same four elapsed-time fields as OverworldWarStart.
        /// </summary>
        public static void OverworldWarEnd(string provinceKey, string outcomeKey)
        {
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            OverworldEntity playerBase = IDUtility.playerBaseOverworld;
            PersistentEntity playerBasePersistent = IDUtility.playerBasePersistent;
            OverworldEntity province = IDUtility.GetOverworldEntity(provinceKey);
            
            if (playerBase == null || playerBasePersistent == null || province == null)
            {
                return;
            }

            string position = GetRoundedVectorString(playerBase.position.v);
            // Reused as the out target for every counter read below; each read assigns it before
            // it is stored.
            int statRef = 0;
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();
            
            AttachCampaignData(parameters);
            
            parameters["provinceKey"] = provinceKey;
            parameters["outcome"] = outcomeKey;
            parameters["position"] = position;

            float timeSimulationSinceStart = DataHelperLoading.GetTimeSimulationSinceStamp("war_start");
            parameters["time_campaign_sim_since_start"] = Mathf.Floor(timeSimulationSinceStart);
            
            double timeRealSinceStart = DataHelperLoading.GetTimeRealSinceStamp("war_start");
            parameters["time_campaign_rt_since_start"] = Math.Floor(timeRealSinceStart);
            
            float timeSimulationSinceEnd = DataHelperLoading.GetTimeSimulationSinceStamp("war_end");
            parameters["time_campaign_sim_since_end"] = Mathf.Floor(timeSimulationSinceEnd);
            
            double timeRealSinceEnd = DataHelperLoading.GetTimeRealSinceStamp("war_end");
            parameters["time_campaign_rt_since_end"] = Math.Floor(timeRealSinceEnd);
            
            // Each counter is read by memory key from the persistent player base and rounded to an
            // integer before being stored.
            OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_auto_province_war_objectives_created", out statRef);
            parameters["province_war_objectives_created"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_auto_province_war_objectives_won", out statRef);
            parameters["province_war_objectives_won"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_auto_province_war_battles_created", out statRef);
            parameters["province_war_battles_created"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_auto_province_war_battles_won", out statRef);
            parameters["province_war_battles_won"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_auto_province_war_battles_lost", out statRef);
            parameters["province_war_battles_lost"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_auto_province_war_combat_entered", out statRef);
            parameters["province_war_combat_entered"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_auto_province_war_combat_won", out statRef);
            parameters["province_war_combat_won"] = statRef;

            AnalyticsCustom.UploadEvent("OverworldWarEnd", parameters);
        }
        
        /// <summary>
        /// Records one base upgrade with its key and count; an empty key sends nothing.
        /// </summary>
        public static void OverworldBaseUpgrade(string upgradeKey, int upgradeCount)
        {
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            if (string.IsNullOrEmpty(upgradeKey))
            {
                return;
            }
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();
            
            AttachCampaignData(parameters);

            parameters["upgradeKey"] = upgradeKey;
            parameters["upgradeCount"] = upgradeCount;

            AnalyticsCustom.UploadEvent("OverworldBaseUpgrade", parameters);
        }
        
        /// <summary>
        /// Records a workshop project starting. The project key is required, while missing variant
        /// keys are sent as empty strings so both fields are always present.
        /// </summary>
        public static void OverworldWorkshopStart(string projectKey, string variantPrimaryKey, string variantSecondaryKey)
        {
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            if (string.IsNullOrEmpty(projectKey))
            {
                return;
            }
            
            if (variantPrimaryKey == null)
            {
                variantPrimaryKey = string.Empty;
            }

            if (variantSecondaryKey == null)
            {
                variantSecondaryKey = string.Empty;
            }
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();
            
            AttachCampaignData(parameters);

            parameters["projectKey"] = projectKey;
            parameters["variantPrimaryKey"] = variantPrimaryKey;
            parameters["variantSecondaryKey"] = variantSecondaryKey;

            AnalyticsCustom.UploadEvent("OverworldWorkshopStart", parameters);
        }

        /// <summary>
        /// Reports a combat's setup: its province, the faction branch of the site, the site's role,
        /// and an estimate of enemy versus friendly strength. It needs a player base with a current
        /// province and both the persistent and overworld views of the site.
        /// </summary>
        public static void CombatStart(PersistentEntity combatSitePersistent, OverworldEntity combatSiteOverworld, 
            string scenarioKey, string areaKey)
        {
            // When analytics is off, nothing below is gathered or uploaded.
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            PersistentContext persistentContext = Contexts.sharedInstance.persistent;
            OverworldEntity playerBase = IDUtility.playerBaseOverworld;

            if (playerBase == null || !playerBase.hasProvinceCurrent || combatSitePersistent == null || combatSiteOverworld == null)
            {
                return;
            }

            // -- Gathering parameters

            OverworldEntity provinceEntity = IDUtility.GetLinkedOverworldEntity(IDUtility.GetPersistentEntity(playerBase.provinceCurrent.persistentID));

            // The province key comes from the player's current province, not from the combat site.
            string keyProvince = provinceEntity.dataLinkOverworldProvince.data.key;

            // Branch lookup prefers a branch set directly on the site, then the branch named by
            // the site's province-of-origin blueprint. If neither resolves to a known branch
            // entry, the key stays "unknown".
            string provinceOfOriginKey = null;
            
            if (combatSitePersistent.hasFactionBranch)
            {
                provinceOfOriginKey = combatSitePersistent.factionBranch.s;
            }
            else if (combatSitePersistent.hasProvinceOfOrigin)
            {
                DataContainerOverworldProvinceBlueprint po = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(combatSitePersistent.provinceOfOrigin.s);
                if (po != null)
                {
                    provinceOfOriginKey = po.factionBranch;
                }
            }
            
            string keyBranch = "unknown";
            DataContainerOverworldFactionBranch factionBranchData = DataMultiLinker<DataContainerOverworldFactionBranch>.GetEntry(provinceOfOriginKey);
            if (factionBranchData != null)
            {
                keyBranch = factionBranchData.key;
            }

            string streamedEntityKey = combatSiteOverworld.dataKeyOverworldEntityBlueprint.s;
            int escalationLevel = provinceEntity.hasProvinceEscalationLevel ? provinceEntity.provinceEscalationLevel.level : 0;
            
            // Site role code: 1 for a war objective or battle site, otherwise 2 when it has
            // recapture progress, otherwise 0. The first matching test wins, so a war objective
            // that also has recapture progress reports 1.
            int entityState = 0;
            if (combatSiteOverworld.isWarObjective || combatSiteOverworld.hasBattleSite)
            {
                entityState = 1;
            }
            else if (combatSiteOverworld.hasRecaptureProgress)
            {
                entityState = 2;
            }

            Vector3 position = playerBase.position.v;
            
            // Enemy level defaults to 1 and enemy threat rating to 0 when the site lacks those
            // components.
            int threatEnemy = combatSitePersistent.hasCombatUnitLevel ? combatSitePersistent.combatUnitLevel.i : 1;
            int statEnemy = combatSitePersistent.hasThreatRatingEscalated ? combatSitePersistent.threatRatingEscalated.f : 0;
            
            // Scales enemy threat up by 25 percent per enemy level. A rating of 40 at level 4
            // becomes 40 * (1 + 0.25 * 4) = 80, and at the default level 1 it becomes 50.
            const float ratio = 0.25f;
            statEnemy = Mathf.RoundToInt(statEnemy * (1 + ratio * threatEnemy));
            
            // Friendly totals cover each squad slot whose unit entity exists: the number of such
            // units, the sum of their average levels, and the sum of the threat derived from each
            // average level.
            int threatFriendlyLevel = 0;
            float threatFriendlyLevels = 0f;
            float threatFriendlyRawSum = 0f;
            List<SquadSlot> squads = persistentContext.squadComposition.slots;
            for (int i = 0; i < squads.Count; i++)
            {
                PersistentEntity unitEntity = IDUtility.GetPersistentEntity(squads[i].unitNameInternal);
                if (unitEntity != null)
                {
                    float levelAverage = DataHelperStats.GetAverageUnitLevel(unitEntity);
                    float unitThreat = DataHelperStats.GetUnitThreat(levelAverage);
                    threatFriendlyLevels += levelAverage;
                    threatFriendlyRawSum += unitThreat;
                    threatFriendlyLevel += 1;
                }
            }

            // The average stays 0 when no unit resolves, avoiding a division by zero; levels 3 and
            // 5 average to 4.
            float threatFriendlyLevelAverage = 0f;
            if (threatFriendlyLevel > 0)
            {
                threatFriendlyLevelAverage = threatFriendlyLevels / threatFriendlyLevel;
            }
            
            // A positive delta means the scaled enemy threat exceeds the summed friendly threat;
            // 80 against 65 gives 15.
            float statDelta = statEnemy - threatFriendlyRawSum;
            
            // -- Registering event
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();

            AttachCampaignData(parameters);
            
            // Time since the last fight is measured from the combat_end stamp.
            float timeSimulationSinceLast = DataHelperLoading.GetTimeSimulationSinceStamp("combat_end");
            parameters["time_campaign_sim_since_last"] = Mathf.Floor(timeSimulationSinceLast);
            
            double timeRealSinceLast = DataHelperLoading.GetTimeRealSinceStamp("combat_end");
            parameters["time_campaign_rt_since_last"] = Math.Floor(timeRealSinceLast);

            parameters["provinceKey"] = keyProvince;
            
            parameters["scenarioKey"] = scenarioKey;
            parameters["areaKey"] = areaKey;
            
            parameters["entityKey"] = streamedEntityKey;
            
            parameters["branchKey"] = keyBranch;
            
            parameters["escalationLevel"] = escalationLevel;
            
            parameters["entityState"] = entityState;
            
            parameters["position"] = GetRoundedVectorString(position);

            parameters["stat_friendly_units_level"] = Mathf.RoundToInt(threatFriendlyLevelAverage);
            parameters["stat_friendly_units_threat"] = Mathf.RoundToInt(threatFriendlyRawSum);

            parameters["stat_enemy_units_level"] = Mathf.RoundToInt(threatEnemy);
            parameters["stat_enemy_units_threat"] = Mathf.RoundToInt(statEnemy);

            parameters["stat_threat_delta"] = Mathf.RoundToInt(statDelta);

            AnalyticsCustom.UploadEvent("CombatStart", parameters);
        }

        /// <summary>
        /// Sends one CombatUnitDeployed event per usable slot, so four valid slots yield four
        /// uploads through the shared dictionary. A slot is skipped if it has no unit name, if its
        /// unit is missing, destroyed, not tagged as a unit or wrecked, or if its pilot is missing,
        /// destroyed, not tagged as a pilot or deceased.
        /// </summary>
        public static void CombatUnitDeployed(List<SquadSlot> squadSlots)
        {
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            if (squadSlots == null || squadSlots.Count == 0)
            {
                return;
            }

            for (int i = 0; i < squadSlots.Count; i++)
            {
                SquadSlot squadSlot = squadSlots[i];
                if (string.IsNullOrEmpty(squadSlot.unitNameInternal))
                {
                    continue;
                }

                PersistentEntity unitEntity = IDUtility.GetPersistentEntity(squadSlot.unitNameInternal);
                if (unitEntity == null || unitEntity.isDestroyed || !unitEntity.isUnitTag || unitEntity.isWrecked)
                {
                    continue;
                }
                
                PersistentEntity pilotEntity = IDUtility.GetPersistentEntity(squadSlot.pilotNameInternal);
                if (pilotEntity == null || pilotEntity.isDestroyed || !pilotEntity.isPilotTag || pilotEntity.isDeceased)
                {
                    continue;
                }
                
                // -- Gathering data
                
                Dictionary<string, object> parameters = ins.parameters;
                // Cleared for each unit, so every event carries only that unit's data plus the
                // common campaign fields.
                parameters.Clear();
                
                AttachCampaignData(parameters);

                // Movement and heat values come from the per-unit stat cache by stat key.
                float mass = DataHelperStats.GetCachedStatForUnit("mass", unitEntity);
                parameters["mass"] = mass;
                
                float speed = DataHelperStats.GetCachedStatForUnit("drv_speed", unitEntity);
                parameters["speed"] = speed;
                
                float dissipation = DataHelperStats.GetCachedStatForUnit("heat_dissipation", unitEntity);
                parameters["dissipation"] = dissipation;
                
                float dash = DataHelperStats.GetCachedStatForUnit("drv_dash_distance", unitEntity);
                parameters["dashDistance"] = dash;
                
                // The divisor is at least 1 and the result is clamped to 0 to 1, so a zero base
                // value does not divide by zero.
                float barrier = DataHelperStats.GetCachedStatForUnit("hp", unitEntity);
                float barrierModified = DataHelperStats.GetCachedStatForUnit("hp", unitEntity);
                float barrierProportion = Mathf.Clamp01(barrierModified / Mathf.Max(1f, barrier));
                parameters["barrierProportion"] = barrierProportion;

                // -- Gathering range info

                float rangePrimary = 0f;
                // Primary range is the midpoint of the part's minimum and maximum range. These
                // come from the effectiveness data's y and z when present, and from the cached
                // part stats otherwise; y 100 and z 300 give 200. A missing part, or one tagged
                // defensive, reports 0.
                EquipmentEntity primary = EquipmentUtility.GetPartInUnit(unitEntity, "equipment_right");
                if (primary != null && !EquipmentUtility.IsPartTaggedAs(primary, "type_defensive"))
                {
                    if (primary.hasEffectivenessData)
                    {
                        Vector4 ranges = primary.effectivenessData.ranges;
                        float rangeMin = ranges.y;
                        float rangeMax = ranges.z;
                        rangePrimary = (rangeMin + rangeMax) * 0.5f;
                    }
                    else
                    {
                        float rangeMin = DataHelperStats.GetCachedStatForPart("wpn_range_min", primary);
                        float rangeMax = DataHelperStats.GetCachedStatForPart("wpn_range_max", primary);
                        rangePrimary = (rangeMin + rangeMax) * 0.5f;
                    }
                }

                // Same midpoint rule for the part in the left equipment socket.
                float rangeSecondary = 0f;
                EquipmentEntity secondary = EquipmentUtility.GetPartInUnit(unitEntity, "equipment_left");
                if (secondary != null && !EquipmentUtility.IsPartTaggedAs(secondary, "type_defensive"))
                {
                    if (secondary.hasEffectivenessData)
                    {
                        Vector4 ranges = secondary.effectivenessData.ranges;
                        float rangeMin = ranges.y;
                        float rangeMax = ranges.z;
                        rangeSecondary = (rangeMin + rangeMax) * 0.5f;
                    }
                    else
                    {
                        float rangeMin = DataHelperStats.GetCachedStatForPart("wpn_range_min", secondary);
                        float rangeMax = DataHelperStats.GetCachedStatForPart("wpn_range_max", secondary);
                        rangeSecondary = (rangeMin + rangeMax) * 0.5f;
                    }
                }

                parameters["rangePrimary"] = rangePrimary;
                parameters["rangeSecondary"] = rangeSecondary;
                
                // -- Gathering part group info

                string groupKeyRight = string.Empty;
                // Each usable part gets one group key: its first filter key containing body_set,
                // else its main group key. The right and left socket parts set the primary and
                // secondary group directly, a later part in the same socket replacing an earlier
                // one. Every other part adds one to its key's tally.
                string groupKeyLeft = string.Empty;
                string groupKeyBodyFilter = string.Empty;
                partGroupsBody.Clear();

                IEnumerable<EquipmentEntity> equipmentCollection = EquipmentUtility.GetPartsInUnit(unitEntity);
                foreach (EquipmentEntity equipmentEntity in equipmentCollection)
                {
                    if (equipmentEntity == null)
                    {
                        continue;
                    }

                    // Parts without a preset link, and parts that are destroyed or wrecked, are
                    // left out of the tally.
                    if (!equipmentEntity.hasDataLinkPartPreset)
                    {
                        continue;
                    }
                    
                    if (equipmentEntity.isDestroyed || equipmentEntity.isWrecked)
                    {
                        continue;
                    }
                    
                    DataContainerPartPreset data = equipmentEntity.dataLinkPartPreset.data;

                    // A part without filter keys is skipped even if it has a main group key.
                    if (data.groupFilterKeys == null || data.groupFilterKeys.Count == 0)
                    {
                        continue;
                    }

                    string groupKey = data.groupMainKey;
                    
                    foreach (string groupFilterKey in data.groupFilterKeys)
                    {
                        if (!groupFilterKey.Contains("body_set"))
                        {
                            continue;
                        }
                        
                        groupKey = groupFilterKey;
                        break;
                    }
                    
                    // With an empty main key and no body_set filter key there is nothing to
                    // record.
                    if (string.IsNullOrEmpty(groupKey))
                    {
                        continue;
                    }

                    if (equipmentEntity.partParentUnit.socket == "equipment_right")
                    {
                        groupKeyRight = groupKey;
                    }
                    else if (equipmentEntity.partParentUnit.socket == "equipment_left")
                    {
                        groupKeyLeft = groupKey;
                    }
                    else if (!partGroupsBody.ContainsKey(groupKey))
                    {
                        partGroupsBody.Add(groupKey, 1);
                    }
                    else
                    {
                        partGroupsBody[groupKey] += 1;
                    }
                }
                
                // The body group is the most frequent tallied key: with body_set_a at 3 and
                // body_set_b at 1, the result is body_set_a. The sort is stable, so ties go to
                // whichever tied key the dictionary enumerates first. With no tallied parts the
                // field stays empty.
                int partGroupsCount = partGroupsBody.Count;
                if (partGroupsCount == 1)
                {
                    groupKeyBodyFilter = partGroupsBody.FirstOrDefault().Key;
                }
                else if (partGroupsCount > 1)
                {
                    groupKeyBodyFilter = partGroupsBody.OrderByDescending(x => x.Value).FirstOrDefault().Key;
                }
                
                parameters["partGroupPrimary"] = groupKeyRight;
                parameters["partGroupSecondary"] = groupKeyLeft;
                parameters["partGroupBody"] = groupKeyBodyFilter;

                // -- Uploading
                
                AnalyticsCustom.UploadEvent("CombatUnitDeployed", parameters);
            }
        }
    
        /// <summary>
        /// Collects the same site description as CombatStart plus the shared combat stats, then
        /// hands everything to the detailed overload. This overload has no enabled check of its
        /// own; that check runs in the overload it calls, after the lookups here.
        /// </summary>
        public static void CombatOutcome(
            string outcomeAnalyticsKey, 
            PersistentEntity combatSitePersistent, OverworldEntity combatSiteOverworld, 
            string scenarioKey, string areaKey)
        {
            PersistentContext persistentContext = Contexts.sharedInstance.persistent;
            OverworldEntity playerBase = IDUtility.playerBaseOverworld;

            if (playerBase == null || !playerBase.hasProvinceCurrent || combatSitePersistent == null || combatSiteOverworld == null)
            {
                return;
            }

            // -- Gathering parameters

            OverworldEntity provinceEntity = IDUtility.GetLinkedOverworldEntity(IDUtility.GetPersistentEntity(playerBase.provinceCurrent.persistentID));

            string provinceKey = provinceEntity.dataLinkOverworldProvince.data.key;

            string provinceOfOriginKey = null;
            
            if (combatSitePersistent.hasFactionBranch)
            {
                provinceOfOriginKey = combatSitePersistent.factionBranch.s;
            }
            else if (combatSitePersistent.hasProvinceOfOrigin)
            {
                DataContainerOverworldProvinceBlueprint po = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(combatSitePersistent.provinceOfOrigin.s);
                if (po != null)
                {
                    provinceOfOriginKey = po.factionBranch;
                }
            }
            
            string branchKey = "unknown";
            DataContainerOverworldFactionBranch factionBranchData = DataMultiLinker<DataContainerOverworldFactionBranch>.GetEntry(provinceOfOriginKey);
            if (factionBranchData != null)
            {
                branchKey = factionBranchData.key;
            }

            string entityKey = combatSiteOverworld.dataKeyOverworldEntityBlueprint.s;
            int escalationLevel = provinceEntity.hasProvinceEscalationLevel ? provinceEntity.provinceEscalationLevel.level : 0;
            
            int entityState = 0;
            if (combatSiteOverworld.isWarObjective || combatSiteOverworld.hasBattleSite)
            {
                entityState = 1;
            }
            else if (combatSiteOverworld.hasRecaptureProgress)
            {
                entityState = 2;
            }

            Vector3 position = playerBase.position.v;
            
            // Stats are null when the persistent context has no shared combat stats, and the
            // detailed overload then reports every stat as 0.
            Dictionary<string, float> stats = persistentContext.hasCombatStatsShared ? persistentContext.combatStatsShared.stats : null;
            
            CombatOutcome(outcomeAnalyticsKey, provinceKey, scenarioKey, areaKey, entityKey, branchKey, escalationLevel, entityState, position, stats);
        }
        
        // Provide stats from combat simulation if you have them
        public static void CombatOutcome(
            string outcomeAnalyticsKey, 
            string provinceKey, 
            string scenarioKey, string areaKey, 
            string entityKey, string branchKey, 
            int escalationLevel, int entityState, 
            Vector3 position, 
            Dictionary<string, float> stats)
        {
            // The outcome key is required. The outcome event is uploaded first; then, for each
            // friendly participant unit, each part's usage goes to CombatEquipmentUsed. That call
            // clears the shared dictionary, so the outcome upload has to stay ahead of the loop.
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            if (string.IsNullOrEmpty(outcomeAnalyticsKey))
            {
                return;
            }
        
            // -- Registering outcome event
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();

            AttachCampaignData(parameters);
            
            // Total combat time runs from the combat_start stamp, and execution time comes from a
            // separate helper. The remainder is reported as planning time, clamped at 0: a total
            // of 600 with 250 execution gives 350, while execution above total gives 0.
            double timeRealSinceCombatStart = DataHelperLoading.GetTimeRealSinceStamp("combat_start");
            parameters["time_combat_rt_total"] = Math.Floor(timeRealSinceCombatStart);
            
            double timeRealCombatExecution = DataHelperLoading.GetTimeRealInCombatExecution();
            parameters["time_combat_rt_execution"] = Math.Floor(timeRealCombatExecution);
            
            double timeRealSinceCombatEnd = Math.Max(0.0, (timeRealSinceCombatStart - timeRealCombatExecution));
            parameters["time_combat_rt_planning"] = Math.Floor(timeRealSinceCombatEnd);
            
            // Simulated duration is read from the stats under duration and rounded; it is 0 when
            // stats are null or lack the key.
            int timeSimulation = GetStatRounded(stats, "duration");
            parameters["time_combat_sim"] = Mathf.Floor(timeSimulation);
            
            parameters["outcome"] = outcomeAnalyticsKey;
            
            parameters["provinceKey"] = provinceKey;
            
            parameters["scenarioKey"] = scenarioKey;
            parameters["areaKey"] = areaKey;
            
            parameters["entityKey"] = entityKey;
            
            parameters["branchKey"] = branchKey;
            
            parameters["escalationLevel"] = escalationLevel;
            
            parameters["entityState"] = entityState;
            
            parameters["position"] = GetRoundedVectorString(position);

            // Each stat is written under a stat_ prefix, so friendly_units_count becomes
            // stat_friendly_units_count, with 0 for missing stats.
            TryAddStatRounded(stats, parameters, "friendly_units_count", true);
            TryAddStatRounded(stats, parameters, "friendly_units_lost", true);
            TryAddStatRounded(stats, parameters, "friendly_units_level", true);
            TryAddStatRounded(stats, parameters, "friendly_units_threat", true);
            
            TryAddStatRounded(stats, parameters, "enemy_units_count", true);
            TryAddStatRounded(stats, parameters, "enemy_units_lost", true);
            TryAddStatRounded(stats, parameters, "enemy_units_level", true);
            TryAddStatRounded(stats, parameters, "enemy_units_threat", true);

            // The delta is enemy threat minus friendly threat, each rounded first: 80.4 and 64.6
            // round to 80 and 65, giving 15.
            int statFriendlyThreat = GetStatRounded(stats, "friendly_units_threat");
            int statEnemyThreat = GetStatRounded(stats, "enemy_units_threat");
            int statDelta = statEnemyThreat - statFriendlyThreat;
            parameters["stat_threat_delta"] = statDelta;
            
            AnalyticsCustom.UploadEvent("CombatOutcome", parameters);
            
            // -- Registering equipment stats
            
            foreach (PersistentEntity unitEntity in ScenarioUtility.GetCombatParticipantUnits())
            {
                // Only friendly units are reported. Each used part needs a usage component and
                // filter keys, and its main group key and preset key are forwarded with its
                // activation and turn counts.
                if (!CombatUIUtility.IsUnitFriendly(unitEntity))
                {
                    continue;
                }
                
                IEnumerable<EquipmentEntity> equipmentCollection = EquipmentUtility.GetPartsInUnit(unitEntity);

                foreach (EquipmentEntity equipmentEntity in equipmentCollection)
                {
                    if (equipmentEntity == null)
                    {
                        continue;
                    }
        
                    if (!equipmentEntity.hasPartUsage)
                    {
                        continue;
                    }
                    
                    DataContainerPartPreset data = equipmentEntity.dataLinkPartPreset.data;

                    if (data.groupFilterKeys == null || data.groupFilterKeys.Count == 0)
                    {
                        continue;
                    }

                    string groupKey = data.groupMainKey;
                    string partPresetKey = data.key;
                    int partActivations = equipmentEntity.partUsage.activations;
                    int partTurns = equipmentEntity.partUsage.turns;
                    
                    CombatEquipmentUsed(
                        provinceKey, scenarioKey, 
                        entityKey, branchKey, 
                        groupKey, partPresetKey, 
                        partActivations, partTurns
                    );
                }
            }
        }
        
        /// <summary>
        /// Returns the stat rounded to the nearest integer, or 0 for an empty key, null stats or a
        /// missing key, so absent data reads as zero.
        /// </summary>
        private static int GetStatRounded(Dictionary<string, float> stats, string key)
        {
            if (string.IsNullOrEmpty(key) || stats == null || !stats.ContainsKey(key))
            {
                return 0;
            }
            
            return Mathf.RoundToInt(stats[key]);
        }
        
        /// <summary>
        /// Writes through the indexer, so repeating a key overwrites instead of throwing. With
        /// prefix true the value is stored under "stat_" plus the key.
        /// </summary>
        private static void TryAddStatRounded(Dictionary<string, float> stats, Dictionary<string, object> parameters, string key, bool prefix)
        {
            int summary = GetStatRounded(stats, key);
    
            if (prefix)
            {
                string keyPrefixed = "stat_" + key;
                parameters[keyPrefixed] = summary;
            }
            else
            {
                parameters[key] = summary;
            }
        }
        
        // NOTE: This happens during combat analytics registration, so no need to log the sim and rt time as it would be the same
        public static void CombatEquipmentUsed(string provinceKey, 
            string scenarioKey, 
            string entityKey, string branchKey, 
            string partGroupKey, string partPresetKey, 
            int activations, int turns)
        {
            // Parts never activated, or lacking a group or preset key, send nothing. Only
            // activations must be positive; turns may be 0.
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            if (string.IsNullOrEmpty(partGroupKey) || string.IsNullOrEmpty(partPresetKey) || activations <= 0)
            {
                return;
            }

            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();
            
            AttachCampaignData(parameters);

            parameters["provinceKey"] = provinceKey;
            
            parameters["scenarioKey"] = scenarioKey;
            
            parameters["entityKey"] = entityKey;
            
            parameters["branchKey"] = branchKey;
            
            parameters["partGroupKey"] = partGroupKey;
            
            parameters["partPresetKey"] = partPresetKey;
            
            parameters["activations"] = activations;
            
            parameters["turns"] = turns;
            
            AnalyticsCustom.UploadEvent("CombatEquipmentUsed", parameters);
        }

        /// <summary>
        /// Reports salvage results after a combat. Province, scenario and entity keys must all be
        /// non-empty; the budget and item counts are passed through unchanged.
        /// </summary>
        public static void CombatSalvage(string provinceKey, 
            string scenarioKey, string entityKey,
            Vector3 position,
            int budgetAvailable, int budgetSpent,
            int itemsAvailable, int itemsDismantled, int itemsRecovered, int unitsRecovered)
        {
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            if (string.IsNullOrEmpty(provinceKey) || string.IsNullOrEmpty(scenarioKey) || string.IsNullOrEmpty(entityKey))
            {
                return;
            }

            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();
            
            AttachCampaignData(parameters);

            parameters["provinceKey"] = provinceKey;
            parameters["scenarioKey"] = scenarioKey;
            parameters["entityKey"] = entityKey;
            parameters["position"] = GetRoundedVectorString(position);
            
            parameters["budgetAvailable"] = budgetAvailable;
            parameters["budgetSpent"] = budgetSpent;
            
            parameters["itemsAvailable"] = itemsAvailable;
            parameters["itemsDismantled"] = itemsDismantled;
            parameters["itemsRecovered"] = itemsRecovered;
            
            parameters["unitsRecovered"] = unitsRecovered;
            
            AnalyticsCustom.UploadEvent("CombatSalvage", parameters);
        }

        // NOTE: This is expected to be called either directly before CampaignExit or as part of that method
        public static void CampaignStats()
        {
            // Takes a snapshot of the lifetime campaign counters from the player base memory,
            // squad readiness and five resource stocks. It needs a persistent player base,
            // otherwise nothing is sent.
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            PersistentEntity playerBase = IDUtility.playerBasePersistent;
            if (playerBase == null)
            {
                return;
            }
            
            PersistentContext persistentContext = Contexts.sharedInstance.persistent;
            OverworldContext overworldContext = Contexts.sharedInstance.overworld;

            // Reassigned by every memory read, so each parameter gets the value from its own key.
            int statRef = 0;
            
            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();
            
            AttachCampaignData(parameters);
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_encounters", out statRef);
            parameters["combat_encounters"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_victory", out statRef);
            parameters["combat_victory"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_defeat", out statRef);
            parameters["combat_defeat"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_friendly_pilot_death", out statRef);
            parameters["combat_friendly_pilot_death"] = statRef;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_friendly_unit_loss", out statRef);
            parameters["combat_friendly_unit_loss"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_enemy_pilot_death", out statRef);
            parameters["combat_enemy_pilot_death"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_enemy_unit_loss", out statRef);
            parameters["combat_enemy_unit_loss"] = statRef;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_victory_streak", out statRef);
            parameters["combat_victory_streak"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_victory_level_record", out statRef);
            parameters["combat_victory_level_record"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_victory_threat_record", out statRef);
            parameters["combat_victory_threat_record"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_combat_victory_threat_scaled_record", out statRef);
            parameters["combat_victory_threat_scaled_record"] = statRef;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_workshop_build_part", out statRef);
            parameters["workshop_build_part"] = statRef;
            
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_workshop_build_unit", out statRef);
            parameters["workshop_build_unit"] = statRef;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_salvage_recovered", out statRef);
            parameters["salvage_recovered"] = statRef;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_salvage_dismantled", out statRef);
            parameters["salvage_dismantled"] = statRef;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_events_total", out statRef);
            parameters["events_total"] = statRef;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_province_visited", out statRef);
            parameters["province_visited"] = statRef;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_province_war", out statRef);
            parameters["province_war"] = statRef;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_province_war_victory", out statRef);
            parameters["province_war_victory"] = statRef;

            OverworldUtility.TryGetMemoryRounded(playerBase, "world_counter_auto_province_war_defeat", out statRef);
            parameters["province_war_defeat"] = statRef;
            
            int squadPilotReady = 0;
            int squadUnitReady = 0;
            int squadUnitLevel = 0;
            int squadUnitThreat = 0;
            // Squad figures default to 0 without combat stats, the same as in
            // OverworldResupplyStart.
            PlayerCombatStats combatStats = persistentContext.hasPlayerCombatStats ? persistentContext.playerCombatStats : null;
            if (combatStats != null)
            {
                squadPilotReady = combatStats.pilotCountReady;
                squadUnitReady = combatStats.unitCountReady;
                squadUnitLevel = Mathf.RoundToInt(combatStats.unitTopLevel);
                squadUnitThreat = Mathf.RoundToInt(combatStats.unitThreat);
            }
            
            parameters["squad_pilots_ready"] = squadPilotReady;
            parameters["squad_units_ready"] = squadUnitReady;
            parameters["squad_units_level"] = squadUnitLevel;
            parameters["squad_units_threat"] = squadUnitThreat;

            // Resource amounts are read from the player base inventory and come back already
            // rounded by the helper.
            int repairParts = EquipmentUtility.GetResourceInInventoryRounded(playerBase, "repair_juice");
            parameters["res_repair"] = repairParts;
            
            int equipmentJunk = EquipmentUtility.GetResourceInInventoryRounded(playerBase, "battery");
            parameters["res_battery"] = equipmentJunk;
            
            int supplies = EquipmentUtility.GetResourceInInventoryRounded(playerBase, "supplies");
            parameters["res_supplies"] = supplies;

            int partsR2 = EquipmentUtility.GetResourceInInventoryRounded(playerBase, "components_r2");
            parameters["res_components_r2"] = partsR2;
            
            int partsR3 = EquipmentUtility.GetResourceInInventoryRounded(playerBase, "components_r3");
            parameters["res_components_r3"] = partsR3;
            
            AnalyticsCustom.UploadEvent("CampaignStats", parameters);
        }
        
        // Generally it is expected that the value for gameContext here is IDUtility.gameState
        public static void CampaignExit(string exitType, string gameContext, bool blocking = false)
        {
            // Requires both an exit type and a game context. The order matters: a pending combat
            // outcome is reported first, then campaign stats, then the exit event, and each
            // refills the shared dictionary only after the previous upload.
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            if (string.IsNullOrEmpty(exitType) || string.IsNullOrEmpty(gameContext))
            {
                return;
            }

            const string combatOutcomeAnalyticsKeyOverride = "Exit";
            
            // Leaving during combat reports the fight as an outcome keyed Exit, so an abandoned
            // combat still produces a CombatOutcome event. Combat stats are compiled first so that
            // the outcome reads the current shared stats.
            if (IDUtility.IsGameState("combat"))
            {
                PersistentContext persistentContext = Contexts.sharedInstance.persistent;
                PersistentEntity combatSitePersistent = IDUtility.GetPersistentEntity(persistentContext.combatSiteLink.persistentID);
                OverworldEntity combatSiteOverworld = IDUtility.GetLinkedOverworldEntity(combatSitePersistent);
                // A missing scenario or area component is passed on as null.
                string scenarioKey = persistentContext.hasCombatScenarioKey ? persistentContext.combatScenarioKey.s : null;
                string areaKey = persistentContext.hasCombatAreaKey ? persistentContext.combatAreaKey.s : null;
                
                UnityEngine.Debug.LogWarning("Registering early exit from combat to analytics");
                
                OverworldCombatOutcomeProcessingSystem.CompileCombatStats(combatSitePersistent);

                CombatOutcome(combatOutcomeAnalyticsKeyOverride, combatSitePersistent, combatSiteOverworld, scenarioKey, areaKey);
            }

            CampaignStats();

            Dictionary<string, object> parameters = ins.parameters;
            parameters.Clear();
            
            AttachCampaignData(parameters);

            parameters["exit_type"] = exitType;
            parameters["game_context"] = gameContext;
            
            // The blocking flag from the caller is forwarded unchanged to the upload.
            AnalyticsCustom.UploadEvent("CampaignExit", parameters, blocking);
        }
        
        /// <summary>
        /// Outside the main menu, the campaign exit chain runs first with exit type
        /// to-desktop-forced and the current game state as context, passing blocking true. The
        /// GameExit event itself carries no parameters and is also uploaded with blocking true.
        /// </summary>
        public static void GameExit()
        {
            if (!IsAnalyticsEnabled())
            {
                return;
            }
            
            if (!IDUtility.IsGameState("mainmenu"))
            {
                CampaignExit("to-desktop-forced", IDUtility.gameState, blocking: true);
            }
            
            AnalyticsCustom.UploadEvent("GameExit", null, true);
        }
    }
}
