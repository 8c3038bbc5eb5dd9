using System.Collections.Generic;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;
using PhantomBrigade.Functions;
using PhantomBrigade.Data.DataEditor;
using Unity;
#if UNITY_EDITOR
using Entitas.VisualDebugging.Unity;
#endif
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockUnitBlueprintSocket
    {
        public string presetDefault;
        public bool presetFiltered = true;
        public bool critical;
        public bool stabilizing;
        [HideInInspector] [YamlIgnore]
        public string socket;
        [YamlIgnore] [HideInInspector]
        public DataContainerUnitBlueprint parent;
        public DataBlockUnitSocketUI ui;
    }

    [System.Serializable]
    public class DataBlockUnitSocketUI
    {
        [SpriteName(true, 32f)]
        public string blueprintSpriteName;
        public bool textOverride;
        [YamlIgnore]
        public string textName;
        [TextArea(1, 10), YamlIgnore]
        public string textDesc;
    }

    [System.Serializable]
    public class DataBlockUnitBlueprintTrainingSocket
    {
        public HashSet<string> hardpointBlocklist = new HashSet<string>();
        public Dictionary<string, string> subsystemOverrides = new Dictionary<string, string>();
    }

    [System.Serializable]
    public class DataBlockUnitDestructionFragments
    {
        public string key = "fx_projectile_debris";
        public int count = 10;
        public float lifetime = 2f;
        public float speed = 30f;
        public float gravity = 0.66f;
        public float damage = 0.1f;
        public float impact = 10f;
        public float scatterVertical = 0.2f;
    }
}
