using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A level of the threat comparison between the player and an enemy: applies up to its
    /// threshold, shown with its icon and name.
    /// </summary>
    public class DataBlockThreatComparisonLevel
    {
        public float threshold;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;

        public string textKey;

        [YamlIgnore]
        public string textName => DataManagerText.GetText ("ui_overworld", textKey, false);
    }
}
