using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Settings of pilots: the libraries of their looks (models, skins, hair, tints, accessories,
    /// blend presets, overlays, appearance presets), animation speeds, and the helpers that step
    /// through, index and randomize those libraries for the pilot editor.
    /// </summary>
    public class DataContainerSettingsPilot : DataContainerUnique
    {
        public float pilotAnimationSpeedBase = 1f;
        public float pilotAnimationSpeedCombat = 1f;
        public float pilotAnimationSpeedEditor = 1f;
        public string pilotPersonalityOverrideEditing;
        public bool overlaySupport;
        public float blendPresetMultiplierNose = 1f;
        public float blendPresetMultiplierJaw = 1f;

        /// <summary>
        /// The pilot models by key, with their descriptions.
        /// </summary>
        public SortedDictionary<string, string> models = new SortedDictionary<string, string> ();

        public SortedDictionary<string, DataBlockPilotAsset<CharacterSkinTexturesData>> skinsMain = new SortedDictionary<string, DataBlockPilotAsset<CharacterSkinTexturesData>> ();
        public SortedDictionary<string, DataBlockPilotAsset<CharacterSkinTexturesData>> skinsOverlays = new SortedDictionary<string, DataBlockPilotAsset<CharacterSkinTexturesData>> ();
        public SortedDictionary<string, DataBlockPilotAsset<CharacterHairData>> hairMain = new SortedDictionary<string, DataBlockPilotAsset<CharacterHairData>> ();
        public SortedDictionary<string, DataBlockPilotAsset<CharacterHairData>> hairFacial = new SortedDictionary<string, DataBlockPilotAsset<CharacterHairData>> ();
        public SortedDictionary<string, DataContainerPilotEyebrows> hairEyebrows = new SortedDictionary<string, DataContainerPilotEyebrows> ();

        public SortedDictionary<string, DataContainerPilotTintSkin> skinTints = new SortedDictionary<string, DataContainerPilotTintSkin> ();
        public SortedDictionary<string, DataContainerPilotTintHair> hairTints = new SortedDictionary<string, DataContainerPilotTintHair> ();
        public SortedDictionary<string, DataContainerPilotTintEyes> eyeTints = new SortedDictionary<string, DataContainerPilotTintEyes> ();

        public SortedDictionary<string, DataContainerPilotAccessoryHeadTop> accessoriesHeadTop = new SortedDictionary<string, DataContainerPilotAccessoryHeadTop> ();
        public SortedDictionary<string, DataContainerPilotAccessoryHeadFront> accessoriesHeadFront = new SortedDictionary<string, DataContainerPilotAccessoryHeadFront> ();

        public SortedDictionary<string, DataBlockPilotBlendPresetSplit> blendPresetsArchetypes = new SortedDictionary<string, DataBlockPilotBlendPresetSplit> ();
        public SortedDictionary<string, DataBlockPilotBlendPresetUnified> blendPresetsBuilds = new SortedDictionary<string, DataBlockPilotBlendPresetUnified> ();
        public SortedDictionary<string, DataBlockPilotBlendPresetUnified> blendPresetsFaceVariationNose = new SortedDictionary<string, DataBlockPilotBlendPresetUnified> ();
        public SortedDictionary<string, DataBlockPilotBlendPresetUnified> blendPresetsFaceVariationJaw = new SortedDictionary<string, DataBlockPilotBlendPresetUnified> ();

        public SortedDictionary<string, DataBlockOverlayVariant> overlayVariants = new SortedDictionary<string, DataBlockOverlayVariant> ();
        public SortedDictionary<string, DataContainerPilotAppearancePreset> appearancePresets = new SortedDictionary<string, DataContainerPilotAppearancePreset> ();

        /// <summary>
        /// Loads the assets of every look and links the accessories to their keys.
        /// </summary>
        public override void OnAfterDeserialization ()
        {
            base.OnAfterDeserialization ();
            LoadAssets (skinsMain);
            LoadAssets (skinsOverlays);
            LoadAssets (hairMain);
            LoadAssets (hairFacial);

            if (accessoriesHeadTop != null)
            {
                foreach (var kvp in accessoriesHeadTop)
                    kvp.Value?.OnAfterDeserialization (kvp.Key);
            }

            if (accessoriesHeadFront != null)
            {
                foreach (var kvp in accessoriesHeadFront)
                    kvp.Value?.OnAfterDeserialization (kvp.Key);
            }
        }

        private static void LoadAssets<T> (SortedDictionary<string, DataBlockPilotAsset<T>> assets) where T : UnityEngine.Object
        {
            if (assets == null)
                return;
            foreach (var kvp in assets)
                kvp.Value?.Load ();
        }

        /// <summary>
        /// The key after (or before) the given one among the keys whose entries pass the filter,
        /// wrapping around. With allowEmpty, no key (null) is one of the choices.
        /// </summary>
        public string GetShiftedKey<T> (string key, bool forward, bool allowEmpty, IDictionary<string, T> entries, Func<T, bool> filter)
        {
            var keys = new List<string> ();
            if (allowEmpty)
                keys.Add (null);
            if (entries != null)
            {
                foreach (var kvp in entries)
                {
                    if (filter == null || filter (kvp.Value))
                        keys.Add (kvp.Key);
                }
            }
            return GetShifted (keys, key, forward, 1);
        }

        /// <summary>
        /// As GetShiftedKey, stepping over step entries at a time, for looks that are prefabs.
        /// </summary>
        public string GetShiftedPrefabKey<T> (string key, bool forward, bool allowEmpty, int step, IDictionary<string, T> entries)
        {
            var keys = new List<string> ();
            if (allowEmpty)
                keys.Add (null);
            if (entries != null)
                keys.AddRange (entries.Keys);
            return GetShifted (keys, key, forward, step);
        }

        /// <summary>
        /// As GetShiftedPrefabKey, for looks that are assets: only the assets fitting the model are
        /// stepped through. With a randomChance of 0 to 1, that share of the calls picks one of
        /// them at random instead.
        /// </summary>
        public string GetShiftedResourceKey<T> (string key, bool forward, bool allowEmpty, int step, string model, float randomChance, IDictionary<string, DataBlockPilotAsset<T>> entries) where T : UnityEngine.Object
        {
            var keys = new List<string> ();
            if (allowEmpty)
                keys.Add (null);
            if (entries != null)
            {
                foreach (var kvp in entries)
                {
                    if (kvp.Value != null && kvp.Value.IsCompatible (model))
                        keys.Add (kvp.Key);
                }
            }

            if (randomChance >= 0f && keys.Count > 0 && UnityEngine.Random.value < randomChance)
                return keys[UnityEngine.Random.Range (0, keys.Count)];
            return GetShifted (keys, key, forward, step);
        }

        private static string GetShifted (List<string> keys, string key, bool forward, int step)
        {
            if (keys.Count == 0)
                return key;

            int index = keys.IndexOf (key);
            if (index < 0)
                return keys[forward ? 0 : keys.Count - 1];

            int shift = Mathf.Max (1, step) * (forward ? 1 : -1);
            index = ((index + shift) % keys.Count + keys.Count) % keys.Count;
            return keys[index];
        }

        /// <summary>
        /// The position of the key among the keys, as "3 / 12"; a dash when the key isn't there.
        /// </summary>
        public string GetKeyIndexFormatted<T> (string key, IDictionary<string, T> entries)
        {
            if (entries == null || string.IsNullOrEmpty (key) || !entries.ContainsKey (key))
                return "—";

            int index = 0;
            foreach (var entryKey in entries.Keys)
            {
                index += 1;
                if (entryKey == key)
                    break;
            }
            return $"{index} / {entries.Count}";
        }

        /// <summary>
        /// A short label for the key: the label of the first prefix in the map that the key starts
        /// with, followed by the rest of the key; the key itself when no prefix fits.
        /// </summary>
        public string GetKeyAdjusted (string key, Dictionary<string, string> prefixLabels)
        {
            if (string.IsNullOrEmpty (key))
                return "—";
            if (prefixLabels != null)
            {
                foreach (var kvp in prefixLabels)
                {
                    if (!string.IsNullOrEmpty (kvp.Key) && key.StartsWith (kvp.Key, StringComparison.Ordinal))
                        return kvp.Value + key.Substring (kvp.Key.Length);
                }
            }
            return key;
        }

        /// <summary>
        /// Picks every look of the appearance at random from the libraries, for the given model
        /// (the appearance's own when none is given); with keepModel the model stays, otherwise it
        /// is picked too. Tints are only picked among the selectable ones.
        /// </summary>
        public void RandomizePilotAppearance (DataBlockPilotAppearance appearance, bool keepModel, string modelOverride)
        {
            if (appearance == null)
                return;

            if (!string.IsNullOrEmpty (modelOverride))
                appearance.model = modelOverride;
            else if (!keepModel || string.IsNullOrEmpty (appearance.model))
                appearance.model = GetRandomKey (models, null);

            string model = appearance.model;
            appearance.skinMain = GetRandomKey (skinsMain, x => x != null && x.IsCompatible (model));
            appearance.skinTintPreset = GetRandomKey (skinTints, x => x != null && x.selectable);
            appearance.hairMain = GetRandomKey (hairMain, x => x != null && x.IsCompatible (model));
            appearance.hairMainTintPreset = GetRandomKey (hairTints, x => x != null && x.selectable);
            appearance.hairFacial = GetRandomKey (hairFacial, x => x != null && x.IsCompatible (model));
            appearance.hairFacialTintPreset = appearance.hairMainTintPreset;
            appearance.hairEyebrows = GetRandomKey (hairEyebrows, null);
            appearance.eyesTintPreset = GetRandomKey (eyeTints, x => x != null && x.selectable);
            appearance.blendPresetArchetype = GetRandomKey (blendPresetsArchetypes, null);
            appearance.blendPresetBuild = GetRandomKey (blendPresetsBuilds, null);
            appearance.blendPresetFaceVariationNose = GetRandomKey (blendPresetsFaceVariationNose, null);
            appearance.blendPresetFaceVariationJaw = GetRandomKey (blendPresetsFaceVariationJaw, null);
        }

        private static string GetRandomKey<T> (IDictionary<string, T> entries, Func<T, bool> filter)
        {
            if (entries == null || entries.Count == 0)
                return null;

            var keys = new List<string> ();
            foreach (var kvp in entries)
            {
                if (filter == null || filter (kvp.Value))
                    keys.Add (kvp.Key);
            }
            return keys.Count > 0 ? keys[UnityEngine.Random.Range (0, keys.Count)] : null;
        }
    }
}
