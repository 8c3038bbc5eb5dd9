using System.Collections.Generic;
using PhantomBrigade.Functions;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An option of an overworld event: shared in the option library or local to one event
    /// (parent). It leads to one of its steps (the valid one of highest priority, or one at random)
    /// or to a fallback, may start a combat or complete the event, and applies its changes.
    /// Injected options are offered in every event their injection block allows.
    /// </summary>
    public class DataContainerOverworldEventOption : DataContainerWithText
    {
        [YamlIgnore, HideInInspector]
        public DataContainerOverworldEvent parent;

        public bool injected;
        public DataBlockOverworldEventOptionInjection injection;

        public DataBlockOverworldEventCheck check;

        /// <summary>
        /// A failed check hides the option instead of showing it locked.
        /// </summary>
        public bool checkPreventsUnlock;

        public bool colorFromStep;
        public bool colorCustom;
        public Color color = new Color (1f, 1f, 1f, 1f);
        public string colorKey;
        public EventOptionMood optionMood;

        [YamlIgnore] public string textHeader;
        [YamlIgnore] public string textContent;
        public SortedDictionary<string, DataBlockEventTextVariant> textVariants;

        [YamlIgnore]
        public SortedDictionary<string, DataBlockEventTextVariant> textVariantsGenerated;

        public HashSet<string> steps;
        public bool stepByPriority;
        public OutcomeFallbackMode stepFallbackMode;
        public string stepFallbackKey;

        public DataBlockOverworldEventCombat combat;
        public bool completing;

        public DataBlockOverworldEventWarScoreChange warScoreChange;
        public DataBlockOverworldEventHopeChange hopeChange;
        public List<DataBlockMemoryChangeGroupEvent> memoryChanges;
        public List<IOverworldEventFunction> functions;

        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);
            DataContainerOverworldEvent.SplitTextVariants (ref textVariants, ref textVariantsGenerated);
        }

        public override void OnBeforeSerialization ()
        {
            base.OnBeforeSerialization ();
            DataContainerOverworldEvent.JoinTextVariants (ref textVariants, textVariantsGenerated);
        }

        /// <summary>
        /// Shared options read their text under their own key, local ones under their event's.
        /// </summary>
        public override void ResolveText ()
        {
            string textKey = parent != null ? parent.key + "__option_" + key : "option_" + key;
            textHeader = DataManagerText.GetText ("overworld_events", textKey + "__header", false);
            textContent = DataManagerText.GetText ("overworld_events", textKey + "__text", false);
            DataContainerOverworldEvent.ResolveVariantText (textVariants, textKey);
            DataContainerOverworldEvent.ResolveVariantText (textVariantsGenerated, textKey);
        }
    }
}
