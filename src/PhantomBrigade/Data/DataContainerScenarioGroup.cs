using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A group of scenarios: the tags a scenario needs (true) or must not have (false) to be in
    /// it, and how the briefing shows it (icon, hue, order).
    /// </summary>
    public class DataContainerScenarioGroup : DataContainerWithText
    {
        public bool hidden;
        public int priority;
        public int priorityBriefing;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;

        /// <summary>
        /// Hue of the group's colour, in degrees.
        /// </summary>
        public float hue;

        public SortedDictionary<string, bool> tags;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("scenario_groups", key + "__header", false);
            textDesc = DataManagerText.GetText ("scenario_groups", key + "__text", false);
        }
    }
}
