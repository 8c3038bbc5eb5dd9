/*
 * Reads exported analytics events from a file containing a stream of JSON objects. It groups them
 * by event name and turns "OverworldBattleOutcome" events into outcome records holding outcome,
 * province and world position. After a load, a post-render camera callback draws each record as a
 * vertical line with the Shapes library, coloured by victory or defeat and filtered by the
 * settings in VisualizationCombatOutcome.
 */
using UnityEngine;
using UnityEngine.Networking;

using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PhantomBrigade.Data
{
    [ExecuteAlways]
    public class AnalyticsExplorer : MonoBehaviour
    {
        
    }

    /// <summary>
    /// Field initializers act as defaults. Newtonsoft overwrites only the fields present in the
    /// JSON, so an event with no "name" keeps "OverworldBattleOutcome" and is grouped as a battle
    /// outcome.
    /// </summary>
    public class AnalyticsEventDeserialized
    {
        public string name = "OverworldBattleOutcome";
        public long ts = 1648636292909;
        public string userid = "0123456789abcdef0123456789abcdef";
        public string sessionid = "7649011088817271908";
        public string platform = "WindowsPlayer";
        public string sdk_ver = "u2019.4.15f1";
        public bool debug_device = true;
        public string user_agent = "UnityPlayer/2019.4.15f1 (UnityWebRequest/1.0; libcurl/7.52.0-DEV)";
        public long submit_time = 1648636591000;
        public string country = "SE";
        public string appid = "YOUR_APP_ID";
        public string type = "custom";
        public Dictionary<string, string> custom_params;
    }

    public class AnalyticsEventCombatOutcomeV1
    {
        public string outcome;
        /// <summary>
        /// Stays Vector3.zero when the "position" parameter is missing or fails to parse.
        /// </summary>
        public Vector3 position;
        public string provinceKey;
    }

    [Serializable]
    public class Visualization
    {
        public bool enabled = true;
    }

    [Serializable]
    public class VisualizationCombatOutcome : Visualization
    {
        public bool showVictory = true;
        public bool showDefeat = true;
        public float lineLength = 10f;
        public float lineThickness = 1f;
        public bool showText;
        public float textSize = 10f;
        public float textAngle;
        public Color colorVictory;
        public Color colorDefeat;
    }

    [ExecuteAlways]
    public class AnalyticsHeatmap : MonoBehaviour
    {
        public string localPath = "Tools/analytics_data/part-b95977a3-2d7f-4c0a-9139-f8654a346b77.json";

        public Camera cameraMain;

        /// <summary>
        /// All three lists are rebuilt on each successful load. The first holds every parsed event,
        /// the map groups them by name, and the last holds the converted outcome records.
        /// </summary>
        List<AnalyticsEventDeserialized> events = new List<AnalyticsEventDeserialized>(); 
        Dictionary<string, List<AnalyticsEventDeserialized>> eventsByType = new Dictionary<string, List<AnalyticsEventDeserialized>>();
        List<AnalyticsEventCombatOutcomeV1> eventsCombatOutcome = new List<AnalyticsEventCombatOutcomeV1>();

        public VisualizationCombatOutcome visualizationCombatOutcome;

        private void LoadEvents()
        {
            string path = DataPathHelper.GetCombinedCleanPath(DataPathHelper.GetApplicationFolder(), localPath);
            LoadEventsFromAbsolutePath(path);
        }

        private void LoadEventsFromLocalPath(string filePathAndName)
        {
            string path = DataPathHelper.GetCombinedCleanPath(DataPathHelper.GetApplicationFolder(), filePathAndName);
            LoadEventsFromAbsolutePath(path);
        }

        private void LoadEventsFromAbsolutePath(string absolutePathWithFilename)
        {
            // A missing file returns before anything is cleared, so the previously loaded data and
            // drawing remain.
            if (!File.Exists(absolutePathWithFilename))
            {
                Debug.Log("File doesn't exist: " + absolutePathWithFilename);
                return;
            }

            events.Clear();
            eventsByType.Clear();
            eventsCombatOutcome.Clear();

            try
            {
                Debug.Log("Utilities | ReadFromFile | Using path: " + absolutePathWithFilename);

                var sr = File.OpenText(absolutePathWithFilename);
                var json = new JsonSerializer();

                using (var jsonTextReader = new JsonTextReader(sr))
                {
                    // SupportMultipleContent lets the reader walk concatenated top-level objects,
                    // and each Read positions it at the next event to deserialize.
                    jsonTextReader.CloseInput = false;
                    jsonTextReader.SupportMultipleContent = true;

                    while (jsonTextReader.Read())
                    {
                        AnalyticsEventDeserialized jsonEvent = json.Deserialize<AnalyticsEventDeserialized>(jsonTextReader);
                        if (jsonEvent != null)
                        {
                            events.Add(jsonEvent);
                        }
                    }
                }

                // The reader leaves its input open, so the stream is closed here. A read error
                // returns before grouping, which leaves partial events and no callback
                // registration.
                sr.Close();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to read from file " + absolutePathWithFilename + " (no file access or read error), exception follows:");
                Debug.LogException(e);
                return;
            }

            foreach (var jsonEvent in events)
            {
                string eventType = jsonEvent.name;
                if (!string.IsNullOrEmpty(eventType))
                {
                    // Events with a null or empty name are left out of the grouping.
                    if (!eventsByType.ContainsKey(eventType))
                    {
                        eventsByType.Add(eventType, new List<AnalyticsEventDeserialized>());
                    }
                    eventsByType[eventType].Add(jsonEvent);
                }
            }

            if (eventsByType.ContainsKey("OverworldBattleOutcome"))
            {
                var eventsOfType = eventsByType["OverworldBattleOutcome"];

                foreach (var overworldBattleOutcome in eventsOfType)
                {
                    if (overworldBattleOutcome.custom_params != null)
                    {
                        // A record is added for every event that has parameters, even if "outcome"
                        // or "position" are absent.
                        AnalyticsEventCombatOutcomeV1 eventCombatOutcome = new AnalyticsEventCombatOutcomeV1();
                        eventsCombatOutcome.Add(eventCombatOutcome);

                        if (overworldBattleOutcome.custom_params.TryGetValue("outcome", out string outcome))
                        {
                            eventCombatOutcome.outcome = outcome;
                        }

                        if (overworldBattleOutcome.custom_params.TryGetValue("provinceKey", out string provinceKey))
                        {
                            eventCombatOutcome.provinceKey = provinceKey;
                        }

                        if (overworldBattleOutcome.custom_params.TryGetValue("position", out string position))
                        {
                            if (SettingUtility.TryParseVector3(position, out var positionParsed))
                            {
                                eventCombatOutcome.position = positionParsed;
                            }
                        }
                    }
                }
            }

            // Removing the handler before adding it keeps repeated loads from registering the
            // callback twice.
            Camera.onPostRender -= RenderCallback;
            Camera.onPostRender += RenderCallback;
        }

        private void RenderCallback(Camera cam)
        {
            // In play mode only the main camera draws, while in the editor every rendering camera
            // does.
            if (Application.isPlaying && cam != cameraMain)
            {
                return;
            }

            if (eventsCombatOutcome != null && visualizationCombatOutcome != null && visualizationCombatOutcome.enabled)
            {
                var vis = visualizationCombatOutcome;
                Shapes.Draw.BlendMode = Shapes.ShapesBlendMode.Additive;

                foreach (var entry in eventsCombatOutcome)
                {
                    // Only the exact string "Victory" counts as a win. Anything else, including
                    // null, is treated as defeat.
                    bool victory = entry.outcome == "Victory";
                    if (victory && !vis.showVictory)
                        continue;

                    if (!victory && !vis.showDefeat)
                        continue;

                    var p0 = entry.position;
                    // For example, p0 (10,0,5) with lineLength 10 gives a top point of (10,10,5),
                    // where the position text is placed.
                    var p1 = p0 + Vector3.up * vis.lineLength;

                    Shapes.Draw.Color = victory ? vis.colorVictory : vis.colorDefeat;
                    Shapes.Draw.LineThickness = vis.lineThickness;
                    Shapes.Draw.Line(p0, p1);

                    if (vis.showText)
                    {
                        Shapes.Draw.Text(p1, vis.textAngle, p0.ToString(), vis.textSize);
                    }
                }
            }
        }
    }
}
