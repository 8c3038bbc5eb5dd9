using System.Collections.Generic;
using PhantomBrigade.Functions;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A step of an overworld event: its text and image, the options it offers, the changes it
    /// applies when reached (war score, hope, memory, functions) and which actors it refreshes.
    /// Among steps an option may lead to, the check picks the valid ones and priority orders them.
    /// </summary>
    public class DataBlockOverworldEventStep
    {
        [YamlIgnore, HideInInspector]
        public string key;

        public int priority;
        public DataBlockOverworldEventCheck check;

        public string image;
        public bool colorCustom;
        public Color color = new Color (1f, 1f, 1f, 1f);
        public string colorKey;
        public EventOptionMood eventMood;
        public bool resourceDisplay;

        [YamlIgnore] public string textName;
        [YamlIgnore] public string textDesc;

        /// <summary>
        /// Text variants written by hand; those marked generated are kept apart in
        /// textVariantsGenerated after loading.
        /// </summary>
        public SortedDictionary<string, DataBlockEventTextVariant> textVariants;

        [YamlIgnore]
        public SortedDictionary<string, DataBlockEventTextVariant> textVariantsGenerated;

        public DataBlockOverworldEventActorRefresh actorRefresh;
        public List<DataBlockOverworldEventOptionLink> options;

        public DataBlockOverworldEventWarScoreChange warScoreChange;
        public DataBlockOverworldEventHopeChange hopeChange;
        public List<DataBlockMemoryChangeGroupEvent> memoryChanges;
        public List<IOverworldEventFunction> functions;
    }
}
