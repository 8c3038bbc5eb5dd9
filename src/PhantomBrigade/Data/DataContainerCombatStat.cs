using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A statistic tracked in combat and shown on the debriefing: the value is multiplied by
    /// valueMultiplier, formatted with format and followed by textSuffix.
    /// </summary>
    public class DataContainerCombatStat : DataContainerWithText
    {
        public float valueMultiplier = 1f;
        public string format = "0";
        public string textSuffix;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textSubtitle;

        [YamlIgnore]
        public string textTooltip;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("combat_stats", key + "__header", false);
            textSubtitle = DataManagerText.GetText ("combat_stats", key + "__subtitle", false);
            textTooltip = DataManagerText.GetText ("combat_stats", key + "__text", false);
        }
    }
}
