using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A status a unit can carry (burning, stagger...): how it builds up, decays and overflows,
    /// how long it lasts, whether it stacks, the stat offsets it applies, the effects run on its
    /// start, update and end, and how it is shown.
    /// </summary>
    public class DataContainerUnitStatus : DataContainerWithText
    {
        /// <summary>
        /// The hash of the key, compared instead of the key in the states kept on units and saves.
        /// </summary>
        [YamlIgnore]
        public int keyHash;

        public bool hidden;
        public bool debug;
        public bool restartOnRefresh;

        public DataBlockFloatComposite buildupThreshold;
        public DataBlockFloatComposite buildupDecayRate;
        public DataBlockFloatComposite buildupOverflow;

        public DataBlockFloat durationFull;
        public DataBlockFloat durationUpdate;

        public DataBlockUnitStatusStackable stackable;

        /// <summary>
        /// Fractional offsets of unit stats: -0.25 takes a quarter off the stat.
        /// </summary>
        public SortedDictionary<string, float> statOffsets;

        public List<DataBlockUnitStatusEffectConditional> effectsOnStart;
        public List<DataBlockUnitStatusEffectOnUpdate> effectsOnUpdate;
        public List<DataBlockUnitStatusEffectOnEnd> effectsOnEnd;

        public DataBlockAsset fxAttached;
        public DataBlockUnitStatusAudio audio;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;
        public Color color = new Color (1f, 1f, 1f, 1f);
        public Color colorHighlight = new Color (1f, 1f, 1f, 1f);
        public Color colorHighlightMax = new Color (1f, 1f, 1f, 1f);

        /// <summary>
        /// The markup color tag (without brackets) put around the name in text.
        /// </summary>
        public string colorTagHighlight;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);
            keyHash = GetStableHash (key);
        }

        /// <summary>
        /// FNV-1a over the characters: the same key gives the same hash in every run, so hashes
        /// kept in saves stay valid.
        /// </summary>
        private static int GetStableHash (string text)
        {
            if (string.IsNullOrEmpty (text))
                return 0;

            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in text)
                {
                    hash ^= c;
                    hash *= 16777619;
                }
                return (int)hash;
            }
        }

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("unit_status", key + "__header", false);
            textDesc = DataManagerText.GetText ("unit_status", key + "__text", false);
        }
    }
}
