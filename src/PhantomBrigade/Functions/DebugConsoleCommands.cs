/*
 * Data-driven combat action functions together with Quantum Console debug commands.
 * CombatActionAddStatus gives a unit a status for the time its action has left, and unit stats can
 * override that time and split it into update intervals; CombatActionAddTargetWarning only flags
 * the action. Shared commands cover saving, loading, audio, printing the current selection and
 * scenario, weather and fog. Commands prefixed data. reload databases found by reflection, and
 * commands prefixed mods. load mods, inspect mod assets and register a command at runtime. Many
 * commands first check the current game state with IDUtility.IsGameState and log a notice instead
 * of acting when it does not match.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using Rewired;

using Entitas;
using QFSW.QC;

using PhantomBrigade.Mods;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Gives the unit the status named by key for the remaining time of the action that runs this
    /// function.
    /// </summary>
    [Serializable]
    public class CombatActionAddStatus : ICombatActionExecutionFunction
    {
        /// <summary>
        /// Key into DataMultiLinker&lt;DataContainerUnitStatus&gt;; when no entry is found, Run
        /// does nothing.
        /// </summary>
        public string key = string.Empty;

        /// <summary>
        /// Name of a unit stat; when set, its value in seconds replaces the remaining time computed
        /// from the action.
        /// </summary>
        public string durationFullOverrideStat;

        /// <summary>
        /// Name of a unit stat, rounded to an integer count; when it is positive, the status update
        /// interval becomes 1 divided by that count.
        /// </summary>
        public string updateCountOverrideStat;
        public void Run(CombatEntity unitCombat, ActionEntity action)
        {
            // The action needs both a duration and a start time, because the remaining time is
            // derived from them.
            if (unitCombat == null || action == null || !action.hasDuration || !action.hasStartTime)
                return;

            PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();
            if (unitPersistent == null)
                return;

            var dataStatus = DataMultiLinker<DataContainerUnitStatus>.GetEntry(key, true);
            if (dataStatus == null)
                return;

            var combatCtx = Contexts.sharedInstance.combat;
            float time = combatCtx.hasSimulationTime ? combatCtx.simulationTime.f : 0f;
            // Example: an action starting at 10 with duration 5, checked at simulation time 12,
            // has elapsed 2 and remaining 3.
            float timeElapsed = time - action.startTime.f;
            float timeTrueDuration = action.duration.f - timeElapsed;

            // Optionally override trueDuration to equal val(stat) seconds regardless of latency, in order to ensure the status always ties with the original duration value
            if (!String.IsNullOrEmpty(durationFullOverrideStat))
                timeTrueDuration = DataHelperStats.GetCachedStatForUnit(durationFullOverrideStat, unitPersistent, false, false);

            // Adds no status when the action is already over, or when the override stat yields
            // zero or less.
            if (timeTrueDuration <= 0f)
                return;

            // Optionally divide the duration by integer val(stat) to get how often to update the status (ex. every turn)
            float interval = -1f;
            if (!String.IsNullOrEmpty(updateCountOverrideStat))
            {
                // Example: a stat of 3.6 rounds to 4, giving an interval of 0.25. A count of 0 or
                // less leaves the interval at -1.
                int updateCount = Mathf.RoundToInt(DataHelperStats.GetCachedStatForUnit(updateCountOverrideStat, unitPersistent, false, false));
                if (updateCount > 0)
                    interval = 1f / updateCount;
            }

            UnitStatusUtility.AddStatus(unitCombat, key, UnitStatusSource.Action, timeTrueDuration, interval);
        }
    }

    [Serializable]
    public class CombatActionAddTargetWarning : ICombatActionExecutionFunction
    {
        /// <summary>
        /// Only sets the target-warning flag on the action; the unit argument is not read.
        /// </summary>
        public void Run(CombatEntity unitCombat, ActionEntity action)
        {
            if (action == null)
                return;

            action.isTargetWarningUsed = true;
        }
    }
}

namespace PhantomBrigade.DebugConsole
{
    public static class ConsoleCommandsShared
    {
        /// <summary>
        /// Wraps text in a colored rich-text link tagged "copy", followed by a faint arrow glyph in
        /// the same color.
        /// </summary>
        public static string ToLink(string text, string color = "#57e3ff")
        {
            return $"<color={color}><link=\"copy\">{text}</link> <alpha=#22>►</color>";
        }

        [Command]
        public static void ToggleWatermark()
        {
            // Toggles the build-info watermark by its entered state, and reports when no watermark
            // instance exists.
            var watermark = CIViewInternalBuildInfo.ins;
            if (watermark == null)
            {
                QuantumConsole.Instance.LogToConsole($"Couldn't find the watermark UI object");
                return;
            }

            if (watermark.IsEntered())
                watermark.TryExit();
            else
                watermark.TryEntry();
        }

        [Command]
        public static void SaveGame(string filename)
        {
            // CanSave runs before the name is checked, so a failed save check is reported even
            // when the name is empty.
            if (!DataManagerSave.CanSave(true))
            {
                QuantumConsole.Instance.LogToConsole($"DataManagerSave.CanSave check failed");
                return;
            }

            // Only the empty string is refused here; any other name goes on to DoSave.
            if (filename == "")
            {
                QuantumConsole.Instance.LogToConsole("filename cannot be empty");
                return;
            }

            DataManagerSave.DoSave(filename);
            QuantumConsole.Instance.LogToConsole("Done");
        }

        [Command]
        public static void LoadGame(string filename)
        {
            if (filename == "")
            {
                QuantumConsole.Instance.LogToConsole("filename cannot be empty");
                return;
            }

            DataHelperLoading.TryLoading(filename);
        }

        /// <summary>
        /// The autocomplete attribute suggests keys from DataContainerCutsceneVideo.
        /// </summary>
        [Command]
        public static void CutsceneVideoPlay([QFSW.QC.Suggestors.Tags.DataLinkerAutocomplete(typeof(DataContainerCutsceneVideo))] string key)
        {
            CutsceneService.TryPlayingCutsceneVideo(key);
        }

        /// <summary>
        /// This command and the two after it pass their arguments straight to AudioUtility: a named
        /// event, a group and state switch, and a named sync value.
        /// </summary>
        [Command]
        public static void AudiosEvent(string name)
        {
            AudioUtility.CreateAudioEvent(name);
        }
        
        [Command]
        public static void AudiosStateEvent(string group, string state)
        {
            AudioUtility.CreateAudioStateEvent(group, state);
        }

        [Command]
        public static void AudiosSyncUpdate(string name, float value)
        {
            AudioUtility.CreateAudioSyncUpdate(name, value);
        }

        /// <summary>
        /// In combat, prints the selected unit's combat and persistent entities, each part, and the
        /// pilot when one is linked. In overworld, prints the selected site and its persistent
        /// entity. Any other state prints a notice.
        /// </summary>
        [Command]
        public static void PrintSelectedEntities()
        {
            if (IDUtility.IsGameState("combat"))
            {
                var combatEntity = IDUtility.GetSelectedCombatEntity();
                var persistentEntity = combatEntity.GetLinkedPersistentEntity();
                if (combatEntity == null || persistentEntity == null)
                {
                    QuantumConsole.Instance.LogToConsole("No unit selected.");
                    return;
                }

                string logCombat = IDUtility.ToLog(combatEntity);
                string logPersistent = IDUtility.ToLog(persistentEntity);

                QuantumConsole.Instance.LogToConsole($"Selected unit | Combat: {logCombat} | Persistent: {logPersistent}");

                var parts = persistentEntity.GetPartsInUnit();

                foreach (var part in parts)
                {
                    // Each part line starts with the socket the part occupies in its parent unit.
                    QuantumConsole.Instance.LogToConsole($"- {part.partParentUnit.socket}: {IDUtility.ToLog(part)}");
                }

                var pilot = persistentEntity.GetLinkedPilot();
                if (pilot != null)
                {
                    QuantumConsole.Instance.LogToConsole($"Pilot: {IDUtility.ToLog(pilot)}");
                }
            }
            else if (IDUtility.IsGameState("overworld"))
            {
                var overworldContext = Contexts.sharedInstance.overworld;
                if (overworldContext.hasSelectedEntity)
                {
                    var overworldEntity = IDUtility.GetOverworldEntity(overworldContext.selectedEntity.id);
                    var persistentEntity = overworldEntity.GetLinkedPersistentEntity();

                    string logOverworld = IDUtility.ToLog(overworldEntity);
                    string logPersistent = IDUtility.ToLog(persistentEntity);

                    QuantumConsole.Instance.LogToConsole($"Selected site | Overworld: {logOverworld} | Persistent: {logPersistent}");
                }
                else
                {
                    QuantumConsole.Instance.LogToConsole("No entity selected.");
                }
            }
            else
            {
                QuantumConsole.Instance.LogToConsole("Not inside a valid context.");
            }
        }       
        
        [Command]
        public static void PrintCurrentScenario()
        {
            if (IDUtility.IsGameState("combat") || IDUtility.IsGameState("basecrawler"))
            {
                var persistentContext = Contexts.sharedInstance.persistent;

                // A dash is printed for a scenario or area whose key is absent.
                string scenarioText = "—";
                string areaText = "—";

                if (persistentContext.hasCombatScenarioKey)
                {
                    // The scenario text also shows the seed stored with the scenario key.
                    scenarioText = $"{persistentContext.combatScenarioKey.s} (seed {persistentContext.combatScenarioKey.seed})";
                }
                
                if (persistentContext.hasCombatAreaKey)
                {
                    areaText = persistentContext.combatAreaKey.s;
                }

                QuantumConsole.Instance.LogToConsole($"Scenario: {scenarioText} | Area: {areaText}");
            }
            else
            {
                QuantumConsole.Instance.LogToConsole("Invalid game state for command");
            }
        }

        [Command]
        public static void WeatherOverride(bool overrideWeather)
        {
            // Overworld, combat and basecrawler are the only states in which the weather and fog
            // commands act.
            if (IDUtility.IsGameState("overworld") || IDUtility.IsGameState("combat") || IDUtility.IsGameState("basecrawler"))
            {
                WeatherManager.instance.SetOverrideWeather(overrideWeather);
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Command only available from the overworld, combat, or basecrawler");
            }
        }

        [Command]
        public static void WeatherGetIntensity()
        {
            if (IDUtility.IsGameState("overworld"))
            {
                // Overworld reports intensity at both the camera and the crawler; combat and
                // basecrawler report the crawler only.
                QuantumConsole.Instance.LogToConsole("At camera: " + WeatherManager.instance.GetPrecipitationIntensity( WeatherManager.instance.GetWeatherAtCamera(), true ));
                QuantumConsole.Instance.LogToConsole("At basecrawler: " + WeatherManager.instance.GetPrecipitationIntensity( WeatherManager.instance.GetWeatherAtCrawler(), true ));
            }
            else if (IDUtility.IsGameState("combat") || IDUtility.IsGameState("basecrawler"))
            {
                QuantumConsole.Instance.LogToConsole("At basecrawler: " + WeatherManager.instance.GetPrecipitationIntensity( WeatherManager.instance.GetWeatherAtCrawler(), true ));
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Command only available from the overworld, combat, or basecrawler");
            }
        }

        [Command]
        public static void WeatherSetIntensity(float intensity)
        {
            if (IDUtility.IsGameState("overworld") || IDUtility.IsGameState("combat") || IDUtility.IsGameState("basecrawler"))
            {
                WeatherManager.instance.SetPrecipitationIntensity(intensity);
                // The weather system rewrites the value while the override flag is off, so a
                // warning is logged after setting it.
                if (!WeatherManager.instance.GetOverrideWeather())
                {
                    QuantumConsole.Instance.LogToConsole($"Warning: SetOverrideWeather is currently false, values will immediately be overwritten");
                }
                // Schedules UpdateAmbientDelayed two frames later instead of refreshing the sky
                // ambient and reflection right away.
                Co.DelayFrames(2, UpdateAmbientDelayed);

                if (IDUtility.IsGameState("combat"))
                {
                    // In combat, light visibility is recomputed on each enabled, non-destroyed
                    // unit that has a combat view and that ScenarioUtility reports as active.
                    var combats = Contexts.sharedInstance.combat.GetEntities();
                    foreach (var combat in combats)
                    {
                        if (!combat.isEnabled || combat.isDestroyed)
                            continue;
                        if (!combat.isUnitTag || !combat.hasCombatView)
                            continue;

                        var persistentEntity = combat.GetLinkedPersistentEntity();
                        if (combat.GetLinkedPersistentEntity() != null && ScenarioUtility.IsUnitActive(persistentEntity, combat))
                        {
                            var view = combat.combatView.view;
                            if (view != null)
                            {
                                view.UpdateLightVisibility();
                            }
                        }
                    }
                }
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Command only available from the overworld, combat, or basecrawler");
            }
        }

        [Command]
        public static void WeatherSetTemperature(float intensity)
        {
            if (IDUtility.IsGameState("overworld") || IDUtility.IsGameState("combat") || IDUtility.IsGameState("basecrawler"))
            {
                // Example: 2.5 is stored as 1 and -3 as -1; the console echoes the clamped value.
                WeatherManager.instance.temperature = Mathf.Clamp(intensity, -1f, 1f);
                QuantumConsole.Instance.LogToConsole($"Temperature set to {WeatherManager.instance.temperature}");
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Command only available from the overworld, combat, or basecrawler");
            }
        }

        [Command]
        public static void WeatherFogOverride(float densityGlobal, float densityDistance, float densityHeight, float heightOffset)
        {
            if (IDUtility.IsGameState("overworld") || IDUtility.IsGameState("combat") || IDUtility.IsGameState("basecrawler"))
            {
                // Custom fog is switched on before its values are set. The two leading zeros go to
                // SetFogCustomAnimation ahead of the three densities and the height offset.
                PostprocessingHelper.SetFogCustomActive(true);
                PostprocessingHelper.SetFogCustomAnimation(0f, 0f,
                    densityGlobal, densityDistance, densityHeight, heightOffset);
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Command only available from the overworld, combat, or basecrawler");
            }
        }

        [Command]
        public static void WeatherFogReset()
        {
            if (IDUtility.IsGameState("overworld") || IDUtility.IsGameState("combat") || IDUtility.IsGameState("basecrawler"))
            {
                // Only switches custom fog off; no other fog or weather value is touched here.
                PostprocessingHelper.SetFogCustomActive(false);
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Command only available from the overworld, combat, or basecrawler");
            }
        }

        /// <summary>
        /// Returns without effect when no TOD_Sky instance exists at the time it runs.
        /// </summary>
        static void UpdateAmbientDelayed()
        {
            TOD_Sky sky = TOD_Sky.Instance;
            if (sky == null)
            {
                return;
            }
            sky.UpdateAmbient();
            sky.UpdateReflection();
        }
    }
}

namespace PhantomBrigade.DebugConsole
{
    /// <summary>
    /// The prefix makes each command here run as data. followed by its name, for example data.Load.
    /// </summary>
    [QFSW.QC.CommandPrefix("data.")]
    public static class ConsoleCommandsData
    {
        [Command]
        public static void FlushAnalytics()
        {
            // Logs whatever FlushEvents returns alongside the confirmation.
            var response = UnityEngine.Analytics.Analytics.FlushEvents();
            QuantumConsole.Instance.LogToConsole($"Flushed all analytics events | Response: {response}");
        }

        /// <summary>
        /// Looks the interface up by name in this assembly, then lists its implementing types
        /// sorted by short name. In builds it reports only the count and the names.
        /// </summary>
        static void GenerateInterfaceManual(string interfaceTypeName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Type type = assembly.GetType(interfaceTypeName);
            if (type == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find interface with name {interfaceTypeName}");
                return;
            }

            List<Type> results = assembly.GetTypes().Where(t => t.GetInterface(interfaceTypeName) != null).ToList();
            results.Sort((Type x, Type y) => x.Name.CompareTo(y.Name));

            QuantumConsole.Instance.LogToConsole($"Full version of this command is not supported in builds, as it relies on Editor-only attribute data. Found {results.Count} inheritors:\n{results.ToStringFormatted(true, x => x.Name, true, "- ")}");
        }

        [Command]
        public static void ListMultiLinkerTypes()
        {
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            StringBuilder stringBuilder = new StringBuilder();

            Type typeGenericMultilinker = typeof(DataMultiLinker<>);
            // Only direct subclasses count: a type qualifies when its immediate base is a
            // constructed DataMultiLinker<T>, so deeper descendants are left out.
            var implementationsGenericMultilinker = types.Where(t => t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeGenericMultilinker);
            stringBuilder.Append("\n\n");
            // The query is evaluated once by Count and again by the foreach.
            stringBuilder.Append(implementationsGenericMultilinker.Count());
            stringBuilder.Append(" types inheriting from DataMultiLinker<T>:");
            foreach (Type type in implementationsGenericMultilinker)
            {
                stringBuilder.Append("\n- ");
                stringBuilder.Append(type.Name);
            }

            Type typeGenericLinker = typeof(DataLinker<>);
            var implementationsGenericLinker = types.Where(t => t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeGenericLinker);
            stringBuilder.Append("\n\n");
            stringBuilder.Append(implementationsGenericLinker.Count());
            stringBuilder.Append(" types inheriting from DataLinker<T>:");
            foreach (Type type in implementationsGenericLinker)
            {
                stringBuilder.Append("\n- ");
                stringBuilder.Append(type.Name);
            }
            
            QuantumConsole.Instance.LogToConsole($"{stringBuilder}", true);
        }

        [Command]
        public static void Load(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                Debug.LogWarning("Can't load database: null or empty type name provided");
                return;
            }

            // The name is resolved only in the PhantomBrigade.Data namespace of this assembly, so
            // it is given without a namespace: Foo is looked up as PhantomBrigade.Data.Foo.
            // Because false is passed, a miss returns null instead of throwing.
            var type = Assembly.GetExecutingAssembly().GetType($"PhantomBrigade.Data.{typeName}", false);
            if (type == null)
            {
                QuantumConsole.Instance.LogToConsole($"Can't load database: failed to find type with name {typeName}");
                return;
            }

            // FlattenHierarchy lets a public static LoadData declared on a generic base class be
            // found through the derived linker type.
            MethodInfo method = type.GetMethod("LoadData", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (method == null)
            {
                QuantumConsole.Instance.LogToConsole($"Can't load database: type {typeName} contains no LoadData method. Available methods:\n");
                QuantumConsole.Instance.LogToConsole(type.GetMethods().ToStringFormatted(false, x => x.Name));
                return;
            }

            QuantumConsole.Instance.LogToConsole($"Loading database {typeName}... (any config mods will be reapplied)");
            // LoadData is static and takes no parameters, so it is invoked with no target and no
            // arguments.
            method.Invoke(null, null);
        }

        [Command]
        public static void UpdateRoadmap()
        {
            // Reloads roadmap data, then redraws the roadmap view only if it is open, so a closed
            // view is not touched.
            DataLinker<DataContainerRoadmap>.LoadData();
            if (CIViewRoadmapV2.ins != null && CIViewRoadmapV2.ins.IsEntered())
            {
                CIViewRoadmapV2.ins.Redraw();
            }
        }

        [Command]
        public static void UpdateInfo()
        {
            // Same pattern for info pages: reload the data, then refresh the pause info view only
            // while it is entered.
            DataMultiLinker<DataContainerInfoPage>.LoadData();
            if (CIViewPauseInfoPages.ins != null && CIViewPauseInfoPages.ins.IsEntered())
            {
                CIViewPauseInfoPages.ins.RefreshContent();
            }
        }
    }
}

namespace PhantomBrigade.DebugConsole 
{
    /// <summary>
    /// The prefix makes each command here run as mods. followed by its name.
    /// </summary>
    [QFSW.QC.CommandPrefix("mods.")]
    public static class ConsoleCommandsMods
    {
        /// <summary>
        /// Blocks a second registration of test-command. It is static and nothing here resets it,
        /// so it holds until the domain reloads.
        /// </summary>
        static bool testCommandRegistered = false;

        [Command]
        public static void LoadEverything()
        {
            QuantumConsole.Instance.LogToConsole("Loading mods (except for library mods)");
            // Passes false, which the log line describes as skipping library mods.
            ModManager.LoadEverything(false);
        }

        [Command]
        public static void PreloadModList()
        {
            QuantumConsole.Instance.LogToConsole("Preloading mod list");
            ModManager.PreloadModList();
        }

        [Command]
        public static void LoadMods()
        {
            QuantumConsole.Instance.LogToConsole("Loading mods");
            ModManager.LoadMods(false);
        }

        [Command]
        public static void TestCommandInjection()
        {
            if (testCommandRegistered)
            {
                QuantumConsole.Instance.LogToConsole("Test command already registered");
                return;
            }

            // The lookup goes by name and binding flags, so renaming the method or making it
            // non-public breaks registration.
            var method = typeof(ConsoleCommandsMods).GetMethod("TestCommandImplementation", BindingFlags.Static | BindingFlags.Public);
            if (method == null)
            {
                QuantumConsole.Instance.LogToConsole("Failed to find method ConsoleCommandsMods.TestCommandImplementation, test command can't be registered");
                return;
            }

            // Registers the method with the console processor at runtime under the name
            // test-command.
            if (!QuantumConsoleProcessor.TryAddCommand(new QFSW.QC.CommandData(method, "test-command", 0)))
            {
                QuantumConsole.Instance.LogToConsole("Failed to register test command");
                return;
            }

            testCommandRegistered = true;
            QuantumConsole.Instance.LogToConsole("Successfully registered test command, run it with test-command");
        }
        /// <summary>
        /// Carries no Command attribute, so the console reaches it only after TestCommandInjection
        /// has registered it.
        /// </summary>
        public static void TestCommandImplementation()
        {
            QuantumConsole.Instance.LogToConsole("Successfully executed test command using ConsoleCommandsMods.TestCommandImplementation");
        }

        [Command]
        public static void AssetCheck(string modID, string assetBundleName, string assetName)
        {
            // Console logging is switched on only around the GetAsset call, so its diagnostics
            // show up in the console and not afterwards.
            DebugHelper.logToConsole = true;
            ModManager.GetAsset(modID, assetBundleName, assetName, true);
            DebugHelper.logToConsole = false;
        }

        [Command]
        public static void AssetPreviewClear()
        {
            HQHelperRoot.ClearAssetPreview();
        }

        [Command]
        public static void AssetPreviewPrefab(string modID, string assetBundleName, string assetName)
        {
            DebugHelper.logToConsole = true;
            var asset = ModManager.GetAsset(modID, assetBundleName, assetName, true);
            // An exact type comparison: only a plain GameObject is previewed, and any other asset
            // type gets a warning naming that type.
            if (asset.GetType() == typeof(GameObject))
            {
                HQHelperRoot.PreviewAssetPrefab(asset as GameObject);
                DebugHelper.Log("Previewing asset " + asset.name);
            }
            else
            {
                DebugHelper.LogWarning("Wrong type on asset " + asset.name + ": " + asset.GetType().Name);
            }
            DebugHelper.logToConsole = false;
        }
    }
}

namespace PhantomBrigade.DebugConsole
{
    public class ConsoleDestroyIfNotDevMode : MonoBehaviour
    {
        private QFSW.QC.QuantumConsole m_console;

        private void Awake()
        {
            // Destroys the console object when debug data is missing or developer mode is off.
            if (DataShortcuts.debug == null || !DataShortcuts.debug.developerMode)
            {
                Destroy(gameObject);
            }
        }
    }
}
