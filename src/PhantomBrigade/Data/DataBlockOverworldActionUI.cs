using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// How an overworld action is shown: its colour, whether its location comes from the target
    /// rather than the owner, and its texts.
    /// </summary>
    public class DataBlockOverworldActionUI
    {
        public Color color = new Color (1f, 1f, 1f, 1f);
        public bool locationFromTarget;

        [YamlIgnore] public string textName;
        [YamlIgnore] public string textDesc;
        [YamlIgnore] public string textContext;
        [YamlIgnore] public string textStart;
        [YamlIgnore] public string textEnd;
        [YamlIgnore] public string textCancel;
    }
}
