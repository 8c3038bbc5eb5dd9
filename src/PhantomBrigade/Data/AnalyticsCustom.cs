/*
 * Sends gameplay analytics events to a web endpoint as multipart form posts. The static entry
 * points work only in play mode and after Awake has stored the component instance. UploadEvent
 * adds a prefix to the key and forwards to UploadEventFinal. UploadEventFinal validates the key
 * and arguments, sends nothing while mods are active, and adds version, developer, device and
 * session fields. It serializes everything to JSON through one shared static dictionary, then
 * posts either synchronously or through a coroutine run on the instance. UploadEventTest merges
 * the inspector test dictionaries and sends them under the test key as written.
 */
using UnityEngine;
using UnityEngine.Networking;

using Rewired;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using PhantomBrigade.Mods;

namespace PhantomBrigade.Data
{
    public class AnalyticsCustom : MonoBehaviour
    {
        private static AnalyticsCustom ins;
        private const string token = "YOUR_ANALYTICS_TOKEN";
        private static string url = "https://analytics.game.example/v1/log";
        /// <summary>
        /// Scratch map shared by every UploadEventFinal call. It is cleared, filled and serialized
        /// within a single call, so its contents matter only until the JSON string has been built.
        /// </summary>
        private static Dictionary<string, object> data = new Dictionary<string, object>();
        /// <summary>
        /// UploadEventTest sends under this key unchanged, without the prefix that UploadEvent
        /// adds. The four typed dictionaries below supply its arguments.
        /// </summary>
        public string testKey = "PB-Test-Arguments";
        public Dictionary<string, string> testArgumentsString = new Dictionary<string, string>()
        {
            {"stringTest", "test" },
        };
        public Dictionary<string, bool> testArgumentsBool = new Dictionary<string, bool>()
        {
            {"boolTest", true },
        };
        public Dictionary<string, int> testArgumentsInt = new Dictionary<string, int>()
        {
            {"intTest", -5 },
        };
        public Dictionary<string, float> testArgumentsFloat = new Dictionary<string, float>()
        {
            {"floatTest", 0.123f },
        };
        private static bool logPrettify = true;

        void Awake()
        {
            // The most recently woken instance receives all static calls. Before any Awake has
            // run, every upload is refused with a warning.
            ins = this;
        }

        public static void UploadEventTest()
        {
            if (!Application.isPlaying || ins == null)
            {
                Debug.LogWarning("Can't send events outside of play mode or when instance is null!");
                return;
            }

            if (string.IsNullOrEmpty(ins.testKey))
            {
                Debug.LogWarning("Received null or empty event key, can't send an event!");
                return;
            }

            // All four typed maps merge into one map. Dictionary.Add throws if a key appears in
            // two of them, for example "intTest" in both the int and float maps.
            Dictionary<string, object> arguments = new Dictionary<string, object>();
            if (ins.testArgumentsString != null)
            {
                foreach (var kvp in ins.testArgumentsString)
                {
                    arguments.Add(kvp.Key, kvp.Value);
                }
            }
            if (ins.testArgumentsBool != null)
            {
                foreach (var kvp in ins.testArgumentsBool)
                {
                    arguments.Add(kvp.Key, kvp.Value);
                }
            }
            if (ins.testArgumentsInt != null)
            {
                foreach (var kvp in ins.testArgumentsInt)
                {
                    arguments.Add(kvp.Key, kvp.Value);
                }
            }
            if (ins.testArgumentsFloat != null)
            {
                foreach (var kvp in ins.testArgumentsFloat)
                {
                    arguments.Add(kvp.Key, kvp.Value);
                }
            }

            UploadEventFinal(ins.testKey, arguments, false, true);
        }

        public static void UploadEvent(string key, Dictionary<string, object> arguments = null, bool blocking = false, bool attachTime = true)
        {
            if (string.IsNullOrEmpty(key))
            {
                Debug.LogWarning("Received null or empty event key, can't send an event!");
                return;
            }

            // Every event sent this way is namespaced, so key "Kill" goes out as table "PB_Kill".
            key = "PB_" + key;

            UploadEventFinal(key, arguments, blocking, true);
        }

        public static void UploadEventFinal(string key, Dictionary<string, object> arguments = null, bool blocking = false, bool attachTime = true)
        {
            if (!Application.isPlaying || ins == null)
            {
                Debug.LogWarning("Can't send events outside of play mode or when instance is null!");
                return;
            }

            if (string.IsNullOrEmpty(key))
            {
                Debug.LogWarning("Received null or empty event key, can't send an event!");
                return;
            }

            // Only keys are validated, and null values pass through to the JSON. A single empty
            // key aborts the whole event before anything is built.
            if (arguments != null)
            {
                foreach (var kvp in arguments)
                {
                    if (string.IsNullOrEmpty(kvp.Key))
                    {
                        Debug.LogWarning("Received null or empty argument collection entry key or value, can't send an event!");
                        return;
                    }
                }
            }

            // When the mod manager reports active mods, no form is built and nothing is sent.
            if (ModManager.AreModsActive(out _))
            {
                Debug.LogWarning("Skipping analytics event generation due to mods");
                return;
            }

            List<IMultipartFormSection> form = new List<IMultipartFormSection>();
            form.Add(new MultipartFormDataSection("token", token));
            form.Add(new MultipartFormDataSection("table", key));

            // Base fields

            string versionAnalytics = "";
            {
                string buildVersion = Content.Code.Utility.BuildInfoHelper.GetBuildInfo();
                if (!string.IsNullOrEmpty(buildVersion))
                {
                    // The hash and branch come from dash-separated parts 4 and 5 of the build
                    // info. For example, "a-b-c-d-f00d-main" yields "f00d-main". With fewer parts,
                    // or empty build info, the version falls back to "unknown".
                    string[] suffixParts = buildVersion.Split('-');
                    if (UtilityMath.IsValidIndex(4, suffixParts) && UtilityMath.IsValidIndex(5, suffixParts))
                    {
                        string hash = suffixParts[4];
                        string branch = suffixParts[5];
                        versionAnalytics = hash + "-" + branch;
                    }
                }
                if (string.IsNullOrEmpty(versionAnalytics))
                {
                    versionAnalytics = "unknown";
                }
            }

            bool developer = DataShortcuts.debug.developerMode;

            // Device ID

            string deviceID = SystemInfo.deviceUniqueIdentifier;

            // Session ID

            const string sessionIDKey = "sessionID";

            // A missing key gives 0, and a stored negative value is clamped to 0. For example, a
            // stored -3 is sent as 0.
            int sessionID = PlayerPrefs.HasKey(sessionIDKey) ? Mathf.Max(0, PlayerPrefs.GetInt(sessionIDKey)) : 0;

            // Local field collection sent to server

            data.Clear();
            // The base fields go in first, so an argument that reuses one of these four keys is
            // dropped with a warning instead of overriding it.
            data.Add("int_version", versionAnalytics);
            data.Add("int_developer", developer);
            data.Add("int_id_user", deviceID);
            data.Add("int_id_session", sessionID);

            // Append the extra fields

            if (arguments != null)
            {
                foreach (var kvp in arguments)
                {
                    if (!data.ContainsKey(kvp.Key))
                    {
                        data.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        Debug.LogWarning($"Failed to add argument with key {kvp.Key} to event request: this key was already added with value {data[kvp.Key]}");
                    }
                }
            }

            // The result is one flat JSON object, for example
            // {"int_version":"unknown","int_developer":false,"int_id_user":"…","int_id_session":0,"intTest":-5}.
            // It is sent as the "data" part next to "token" and "table".
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            form.Add(new MultipartFormDataSection("data", json, "application/json"));

            if (blocking)
            {
                // Blocking mode spins the calling thread until the request completes. It then logs
                // either the failure result and error, or success.
                using (UnityWebRequest request = UnityWebRequest.Post(url, form))
                {
                    request.SendWebRequest();
                    while (!request.isDone) { }

                    if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.DataProcessingError || request.result == UnityWebRequest.Result.ProtocolError)
                    {
                        Debug.LogWarning($"Blocking analytics web request failed | Result: {request.result} | Error: {request.error}");
                        return;
                    }
                    else
                    {
                        Debug.LogWarning($"Blocking analytics web request successful");
                    }
                }
            }
            else
            {
                // Non-blocking mode hands the finished form to a coroutine, so the post runs on
                // the instance's coroutine scheduler over later frames.
                ins.StartCoroutine(UploadEventToServer(form));
            }
        }

        /// <summary>
        /// Re-emits a JSON string with indented formatting by streaming its tokens from a reader
        /// into a writer.
        /// </summary>
        static string JsonPrettify(string json)
        {
            using (var stringReader = new StringReader(json))
            using (var stringWriter = new StringWriter())
            {
                var jsonReader = new Newtonsoft.Json.JsonTextReader(stringReader);
                var jsonWriter = new Newtonsoft.Json.JsonTextWriter(stringWriter) { Formatting = Newtonsoft.Json.Formatting.Indented };
                jsonWriter.WriteToken(jsonReader);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Waits for the post to finish and logs only connection, data-processing or protocol
        /// failures. Success is silent.
        /// </summary>
        static IEnumerator UploadEventToServer(List<IMultipartFormSection> form)
        {
            UnityWebRequest request = UnityWebRequest.Post(url, form);
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.DataProcessingError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogWarning($"Analytics web request failed | Result: {request.result} | Error: {request.error}");
            }
        }
    }
}
