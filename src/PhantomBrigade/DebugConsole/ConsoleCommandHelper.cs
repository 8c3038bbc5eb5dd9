/*
 * Registers debug console commands in three static groups, and each group's prefix is prepended to
 * its method names to form the typed command. The first group shows, hides or toggles overworld
 * debug gizmo overlays and drives the terrain debug layer. The second reads and writes Unity time
 * and ambient lighting settings and lists the lights in the scene. The third prints and edits
 * terrain properties through the overworld scene helper. Most commands write their result to the
 * console instance, and the graphics reports share one static StringBuilder that is cleared before
 * each use.
 */
using QFSW.QC;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.DebugConsole
{
    /// <summary>
    /// Commands here are typed with the "viz." prefix, for example "viz.ProvinceSim true".
    /// </summary>
    [CommandPrefix("viz.")]
    public static class ConsoleCommandsDebugViz
    {
        /// <summary>
        /// This bool form sets the overlay state directly: true creates or shows the gizmos and
        /// false hides them, with no console message. The overload with no argument below flips the
        /// current state instead.
        /// </summary>
        [Command]
        public static void ProvinceSim(bool visible)
        {
            if (visible)
            {
                DebugGizmosProvinceSim.Create();
            }
            else
            {
                DebugGizmosProvinceSim.Hide();
            }
        }
        
        [Command]
        public static void ProvinceSim()
        {
            // The value returned by Toggle is taken as the new visibility, so it is logged as
            // "Enabled" when true and "Disabled" when false.
            bool result = DebugGizmosProvinceSim.Toggle();
            QuantumConsole.Instance.LogToConsole(result ? "Enabled" : "Disabled");
        }
        
        [Command]
        public static void DetectionMeters(bool visible)
        {
            if (visible)
            {
                // Showing goes through Create, the same call the other bool commands use for their
                // overlays.
                DebugGizmosDetectionMeters.Create();
            }
            else
            {
                DebugGizmosDetectionMeters.Hide();
            }
        }
        
        [Command]
        public static void DetectionMeters()
        {
            // This works the same as the ProvinceSim toggle: the return value of Toggle decides
            // which word is logged.
            bool result = DebugGizmosDetectionMeters.Toggle();
            QuantumConsole.Instance.LogToConsole(result ? "Enabled" : "Disabled");
        }
        
        [Command]
        public static void EntityPaths(bool visible)
        {
            if (visible)
            {
                DebugGizmosOverworldPath.Create();
            }
            else
            {
                DebugGizmosOverworldPath.Hide();
            }
        }
        
        [Command]
        public static void EntityPaths()
        {
            // The bool overload above sets an explicit state, while this one only flips whatever
            // the current state is.
            bool result = DebugGizmosOverworldPath.Toggle();
            QuantumConsole.Instance.LogToConsole(result ? "Enabled" : "Disabled");
        }
        
        [Command]
        public static void TerrainDebugLayer(bool visible)
        {
            // When no overworld scene helper instance exists, the command returns without changing
            // or printing anything.
            if (OverworldSceneHelper.ins == null) return;
            
            OverworldSceneHelper.ins.SetDebugLayerActive(visible);
            QuantumConsole.Instance.LogToConsole("Terrain debug visualization " + (visible ? "enabled" : "disabled"));
        }

        [Command]
        public static void TerrainDebugLayerMode(int mode)
        {
            if (OverworldSceneHelper.ins == null) return;

            // The mode is passed on unchecked. The label is only for the message: 2 gives
            // "provinces", 1 gives "seasons", and any other value, such as 0, 3 or -4, is labelled
            // "rain".
            OverworldSceneHelper.ins.SetDebugLayerMode(mode);
            QuantumConsole.Instance.LogToConsole($"Terrain debug layer mode set to {mode} ({(mode == 2 ? "provinces" : mode == 1 ? "seasons" : "rain")})");
        }

        [Command]
        public static void TerrainDebugLayerSelection(bool selection)
        {
            if (OverworldSceneHelper.ins == null) return;

            // True asks the helper to display selections on the debug layer, and false hides them.
            OverworldSceneHelper.ins.SetDebugLayerSelection(selection);
            QuantumConsole.Instance.LogToConsole("Terrain debug layer set to " + (selection ? "display" : "hide") + " selections");
        }
    }
    
    /// <summary>
    /// Commands here are typed with the "render." prefix.
    /// </summary>
    [CommandPrefix("render.")]
    public static class ConsoleCommandsGraphics
    {
        [Command]
        static public void TimeMaximumDeltaGet()
        {
            QuantumConsole.Instance.LogToConsole($"Max delta time: {Time.maximumDeltaTime:0.###}");
        }

        [Command]
        static public void TimeMaximumDeltaSet(float value)
        {
            // The old value is read before the assignment below, so the message reads "old > new",
            // for example "0.333 > 0.1".
            QuantumConsole.Instance.LogToConsole($"Max delta time set to: {Time.maximumDeltaTime:0.###} > {value:0.###}");
            Time.maximumDeltaTime = value;
        }
        
        [Command]
        static public void TimeCaptureFramerateGet()
        {
            QuantumConsole.Instance.LogToConsole($"Capture frame rate: {Time.captureFramerate:0.###}");
        }

        [Command]
        static public void TimeCaptureFramerateSet(int frameRate)
        {
            // Negative input is clamped to 0, which in Unity turns off fixed capture timing. For
            // example, -5 becomes 0.
            if (frameRate < 0)
                frameRate = 0;

            // Values above 120 are rejected rather than clamped, so an input of 200 leaves
            // Time.captureFramerate unchanged and only prints the warning.
            if (frameRate > 120)
            {
                QuantumConsole.Instance.LogToConsole("Framerate above 120 is not supported");
                return;
            }

            // As with the maximum delta, the message shows the current value before it is
            // overwritten.
            QuantumConsole.Instance.LogToConsole($"Capture frame rate set to: {Time.captureFramerate:0.###} > {frameRate}");
            Time.captureFramerate = frameRate;
        }

        [Command]
        static public void SetAmbientIntensity(float value)
        {
            // The value is applied with no console feedback; GetValues can be used to confirm it.
            RenderSettings.ambientIntensity = value;
        }

        [Command]
        static public void SetAmbientMode(int value)
        {
            // Flat is the fallback, so the mapping is 1 to Trilight, 2 to Skybox, 3 to Custom, and
            // any other value, such as 0 or 9, to Flat. These inputs are this command's own
            // numbering, not the enum's numeric values.
            UnityEngine.Rendering.AmbientMode target = UnityEngine.Rendering.AmbientMode.Flat;
            if (value == 1) target = UnityEngine.Rendering.AmbientMode.Trilight;
            else if (value == 2) target = UnityEngine.Rendering.AmbientMode.Skybox;
            else if (value == 3) target = UnityEngine.Rendering.AmbientMode.Custom;

            RenderSettings.ambientMode = target;
            QuantumConsole.Instance.LogToConsole($"Ambient mode: {target}");
        }

        [Command]
        static public void SetAmbientColor(string mode, Color value)
        {
            // Matching ignores case, so "Sky", "SKY" and "sky" all select the sky color.
            var comparer = System.StringComparison.OrdinalIgnoreCase;

            if (string.Equals(mode, "flat", comparer))
            {
                RenderSettings.ambientLight = value;
                QuantumConsole.Instance.LogToConsole($"Ambient color (flat) set to: {value}");
            }
            else if (string.Equals(mode, "sky", comparer))
            {
                RenderSettings.ambientSkyColor = value;
                QuantumConsole.Instance.LogToConsole($"Ambient color (sky) set to: {value}");
            }
            else if (string.Equals(mode, "equator", comparer))
            {
                RenderSettings.ambientEquatorColor = value;
                QuantumConsole.Instance.LogToConsole($"Ambient color (equator) set to: {value}");
            }
            else if (string.Equals(mode, "ground", comparer))
            {
                RenderSettings.ambientGroundColor = value;
                QuantumConsole.Instance.LogToConsole($"Ambient color (ground) set to: {value}");
            }
            else
            {
                // An unrecognized mode changes no setting and only logs the name it received.
                QuantumConsole.Instance.LogToConsole($"Unrecognized ambient light color type: {mode}");
            }
        }

        /// <summary>
        /// This builder is shared by GetValues, GetDirectionalLights and GetLights, and each of
        /// them clears it first so earlier text never leaks into a report.
        /// </summary>
        private static System.Text.StringBuilder sb = new System.Text.StringBuilder();
        
        [Command]
        static public void GetValues()
        {
            sb.Clear();
            sb.Append("\nAmbient mode: ");
            sb.Append(RenderSettings.ambientMode);
            sb.Append("\nAmbient intensity: ");
            sb.Append(RenderSettings.ambientIntensity);
            sb.Append("\nAmbient colors (flat, sky, equator, ground, probe): ");
            // Each color line starts with a rich text color tag that wraps block characters as a
            // visual swatch, followed by the Color's own text form.
            sb.Append("\n - <color=#"); sb.Append(UtilityColor.ToHexRGB(RenderSettings.ambientLight)); sb.Append(">███</color> "); sb.Append(RenderSettings.ambientLight);
            sb.Append("\n - <color=#"); sb.Append(UtilityColor.ToHexRGB(RenderSettings.ambientSkyColor)); sb.Append(">███</color> "); sb.Append(RenderSettings.ambientSkyColor);
            sb.Append("\n - <color=#"); sb.Append(UtilityColor.ToHexRGB(RenderSettings.ambientEquatorColor)); sb.Append(">███</color> "); sb.Append(RenderSettings.ambientEquatorColor);
            sb.Append("\n - <color=#"); sb.Append(UtilityColor.ToHexRGB(RenderSettings.ambientGroundColor)); sb.Append(">███</color> "); sb.Append(RenderSettings.ambientGroundColor);
            // The probe entry builds a color from coefficient 0 of the red, green and blue
            // channels of the spherical harmonics probe. This is the raw constant term, not a
            // scaled or rendered ambient value.
            sb.Append("\n - "); sb.Append(new Color(RenderSettings.ambientProbe[0, 0], RenderSettings.ambientProbe[1, 0], RenderSettings.ambientProbe[2, 0]));
            sb.Append("\nReflection mode: ");
            sb.Append(RenderSettings.defaultReflectionMode);
            sb.Append("\nReflection intensity: ");
            sb.Append(RenderSettings.reflectionIntensity);
            sb.Append("\n");
            
            QuantumConsole.Instance.LogToConsole(sb.ToString());
        }

        [Command]
        static public void SetFromSky()
        {
            TOD_Sky sky = TOD_Sky.Instance;
            // When no sky instance exists, the command logs the failure and stops before touching
            // any refresh.
            if (sky == null)
            {
                QuantumConsole.Instance.LogToConsole("Failed to find sky");
                return;
            }

            QuantumConsole.Instance.LogToConsole("Triggering ambient/reflection refresh from sky system");
            // Ambient lighting and reflections are refreshed as two separate calls, and nothing
            // here checks whether either succeeds.
            sky.UpdateAmbient();
            sky.UpdateReflection();
        }
        
        [Command]
        static public void GetDirectionalLights()
        {
            List<Light> lights = new List<Light>();
            // The default FindObjectsOfType overload skips objects whose GameObject is inactive,
            // so lights under disabled hierarchies do not appear in this list.
            foreach (Light go in Object.FindObjectsOfType<Light>())
            {
                if (go.type == LightType.Directional)
                {
                    lights.Add(go);
                }
            }

            // The lights are collected first so the total count can head the report before the
            // per-light details.
            sb.Clear();
            sb.Append($"Total directional lights: {lights.Count}");
            int index = 0;
            
            foreach (Light light in lights)
            {
                string targetString = light.name;
                Transform targetTransform = light.transform;

                // The loop walks up to the root and prepends each parent name to build a full
                // hierarchy path. For example, a light "Sun" under "Lighting" under "World"
                // becomes "World/Lighting/Sun".
                while (targetTransform.parent != null)
                {
                    targetTransform = targetTransform.parent;
                    targetString = targetTransform.name + "/" + targetString;
                }

                sb.Append("\n");
                // The index is only the light's position within this report, not an identifier
                // that stays the same between calls.
                sb.Append(index);
                sb.Append(": ");
                sb.Append(targetString);
                sb.Append("\n- Color, shadows, intensity: ");
                sb.Append("<color=#"); sb.Append(UtilityColor.ToHexRGB(light.color)); sb.Append(">███</color>, ");
                sb.Append(light.shadows);
                sb.Append(", ");
                sb.Append(light.intensity);
                sb.Append("\n- Active in hierarchy, active self: ");
                sb.Append(light.gameObject.activeInHierarchy);
                sb.Append(", ");
                sb.Append(light.gameObject.activeSelf);
                sb.Append("\n - Position, rotation:");
                sb.Append(light.transform.position);
                sb.Append(", ");
                // Rotation is printed as Euler angles in degrees, as derived by Unity from the
                // quaternion.
                sb.Append(light.transform.rotation.eulerAngles);
                index++;
            }
            
            QuantumConsole.Instance.LogToConsole(sb.ToString());
        }
        
        [Command]
        static public void GetLights()
        {
            List<Light> lights = new List<Light>();
            // Unlike GetDirectionalLights, there is no type filter here, so the light type is
            // added to each entry below.
            foreach (Light go in Object.FindObjectsOfType<Light>())
            {
                lights.Add(go);
            }

            sb.Clear();
            sb.Append($"Total lights: {lights.Count}");
            int index = 0;
            
            foreach (Light light in lights)
            {
                string targetString = light.name;
                Transform targetTransform = light.transform;

                while (targetTransform.parent != null)
                {
                    targetTransform = targetTransform.parent;
                    targetString = targetTransform.name + "/" + targetString;
                }

                sb.Append("\n");
                sb.Append(index);
                sb.Append(": ");
                sb.Append(targetString);
                sb.Append("\n- Color, type, shadows, intensity: ");
                sb.Append("<color=#"); sb.Append(UtilityColor.ToHexRGB(light.color)); sb.Append(">███</color>, ");
                sb.Append(light.type);
                sb.Append(", ");
                sb.Append(light.shadows);
                sb.Append(", ");
                sb.Append(light.intensity);
                sb.Append("\n- Active in hierarchy, active self: ");
                sb.Append(light.gameObject.activeInHierarchy);
                sb.Append(", ");
                sb.Append(light.gameObject.activeSelf);
                sb.Append("\n - Position, rotation:");
                sb.Append(light.transform.position);
                sb.Append(", ");
                sb.Append(light.transform.rotation.eulerAngles);
                index++;
            }
            
            QuantumConsole.Instance.LogToConsole(sb.ToString());
        }
    }
    
    /// <summary>
    /// Commands here are typed with the "ovtr." prefix, and each one is a thin wrapper that does
    /// nothing when the overworld scene helper instance is absent.
    /// </summary>
    [CommandPrefix("ovtr.")]
    public static class ConsoleCommandsOverworldTerrain
    {
        [Command]
        static public void PrintAll()
        {
            if (OverworldSceneHelper.ins == null) return;

            // The three flags follow the order used by PrintFloats, PrintVectors and
            // PrintTextures, so all three set to true with a null filter requests everything.
            string text = OverworldSceneHelper.ins.GetTerrainPropertyText(true, true, true, null);
            // Null or empty text is not printed, so a missing result produces no console line at
            // all.
            if (!string.IsNullOrEmpty(text))
            {
                QuantumConsole.Instance.LogToConsole(text);
            }
        }
        
        [Command]
        static public void PrintFiltered(string filter)
        {
            if (OverworldSceneHelper.ins == null) return;

            // The filter string is passed straight to the helper, and any matching rules live
            // there.
            string text = OverworldSceneHelper.ins.GetTerrainPropertyText(true, true, true, filter);
            if (!string.IsNullOrEmpty(text))
            {
                QuantumConsole.Instance.LogToConsole(text);
            }
        }
        
        [Command]
        static public void PrintFloats()
        {
            if (OverworldSceneHelper.ins == null) return;

            // Only the first flag is set, matching the float-only request.
            string text = OverworldSceneHelper.ins.GetTerrainPropertyText(true, false, false, null);
            if (!string.IsNullOrEmpty(text))
            {
                QuantumConsole.Instance.LogToConsole(text);
            }
        }
        
        [Command]
        static public void PrintVectors()
        {
            if (OverworldSceneHelper.ins == null) return;

            // Only the second flag is set, matching the vector-only request.
            string text = OverworldSceneHelper.ins.GetTerrainPropertyText(false, true, false, null);
            if (!string.IsNullOrEmpty(text))
            {
                QuantumConsole.Instance.LogToConsole(text);
            }
        }
        
        [Command]
        static public void PrintTextures()
        {
            if (OverworldSceneHelper.ins == null) return;

            // Only the third flag is set, matching the texture-only request.
            string text = OverworldSceneHelper.ins.GetTerrainPropertyText(false, false, true, null);
            if (!string.IsNullOrEmpty(text))
            {
                QuantumConsole.Instance.LogToConsole(text);
            }
        }
        
        [Command]
        static public void SetFloat(string id, float value)
        {
            if (OverworldSceneHelper.ins == null) return;

            string text;
            // The helper reports success or failure through the out text, and the command echoes
            // it only when that text is non-empty.
            OverworldSceneHelper.ins.SetTerrainFloat(id, value, out text);
            if (!string.IsNullOrEmpty(text))
            {
                QuantumConsole.Instance.LogToConsole(text);
            }
        }

        [Command]
        static public void SetVector(string id, Vector4 value)
        {
            if (OverworldSceneHelper.ins == null) return;
            
            string text;
            // This overload replaces all four components of the vector at once.
            OverworldSceneHelper.ins.SetTerrainVector(id, value, out text);
            if (!string.IsNullOrEmpty(text))
            {
                QuantumConsole.Instance.LogToConsole(text);
            }
        }

        [Command]
        static public void SetVector(string id, string channel, float value)
        {
            if (OverworldSceneHelper.ins == null) return;
            
            string text;
            // This overload changes one component picked by the channel string, which the helper
            // interprets.
            OverworldSceneHelper.ins.SetTerrainVector(id, channel, value, out text);
            if (!string.IsNullOrEmpty(text))
            {
                QuantumConsole.Instance.LogToConsole(text);
            }
        }

        [Command]
        static public void Revert(string id)
        {
            if (OverworldSceneHelper.ins == null) return;
            
            string text;
            // Revert goes through the helper by property id and reports back through the same out
            // text pattern as the setters.
            OverworldSceneHelper.ins.RevertTerrainProperty(id, out text);
            if (!string.IsNullOrEmpty(text))
            {
                QuantumConsole.Instance.LogToConsole(text);
            }
        }
    }
}
