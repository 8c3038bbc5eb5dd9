using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A resource of the inventory (supplies, batteries...): its limit (fixed, or read from a base
    /// stat), the unit stats converted into it with their multipliers, and how the interface
    /// shows it.
    /// </summary>
    public class DataContainerResource : DataContainerWithText
    {
        public int priority;
        public bool hidden;
        public bool showCounter = true;

        public DataBlockFloat constantLimit;
        public string baseStatLimit;

        /// <summary>
        /// Unit stat keys and how much of this resource one point of the stat gives.
        /// </summary>
        public SortedDictionary<string, float> statConversions;

        public int debugAmount = 100;
        public string format = "0.##";

        [DataEditor.SpriteName (true, 32f)]
        public string icon;
        public bool colorOverrideUsed;
        public Color colorOverride = new Color (1f, 1f, 1f, 1f);

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("resources", key + "__header", false);
            textDesc = DataManagerText.GetText ("resources", key + "__text", false);
        }
    }
}
