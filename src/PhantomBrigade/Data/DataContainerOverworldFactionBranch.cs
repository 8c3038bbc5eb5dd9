using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A branch of a faction's forces, shown by name and description; training branches reward
    /// less equipment.
    /// </summary>
    public class DataContainerOverworldFactionBranch : DataContainerWithText
    {
        public bool training;

        /// <summary>
        /// Unit livery presets of the branch are named by this prefix and a tier, as "prefix_g1".
        /// </summary>
        public string liveryPrefix;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("overworld_faction_branches", key + "__header", false);
            textDesc = DataManagerText.GetText ("overworld_faction_branches", key + "__text", false);
        }
    }
}
