using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A pilot personality: the indices its animations are picked with, and the animator
    /// controllers that replace the default ones per pilot model.
    /// </summary>
    public class DataContainerPilotPersonality : DataContainerWithText
    {
        public float basePersonalityIndex;
        public int idlePersonalityIndex;

        /// <summary>
        /// Controllers keyed by pilot model, loaded from the resource paths in overrideControllerPaths.
        /// </summary>
        public Dictionary<string, string> overrideControllerPaths = new Dictionary<string, string> ();

        [YamlIgnore]
        public Dictionary<string, RuntimeAnimatorController> overrideControllers = new Dictionary<string, RuntimeAnimatorController> ();

        [YamlIgnore]
        public string textName;

        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);

            overrideControllers = new Dictionary<string, RuntimeAnimatorController> ();
            if (overrideControllerPaths == null)
                return;

            foreach (var kvp in overrideControllerPaths)
            {
                var controller = !string.IsNullOrEmpty (kvp.Value) ? Resources.Load<RuntimeAnimatorController> (kvp.Value) : null;
                if (controller == null)
                    Debug.LogWarning ($"Pilot personality {key} failed to load controller {kvp.Value} for model {kvp.Key}");
                overrideControllers[kvp.Key] = controller;
            }
        }

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("pilot_personalities", key + "__header", false);
        }
    }
}
