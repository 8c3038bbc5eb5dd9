using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A stat of the mobile base: its start value and limits, the parts it depends on, and how it
    /// is shown (group, format, suffix, visual multiplier, whether more is better).
    /// </summary>
    public class DataContainerBaseStat : DataContainerWithText
    {
        public string group;
        public float valueStart;
        public DataBlockFloat min;
        public DataBlockFloat max;
        public bool positive = true;

        public List<DataBlockBasePartDependency> partDependencies;

        public string valueFormat = "0.##";
        public DataBlockFloat valueMultiplierVisual;
        public string textSuffix;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("base_stats", key + "__header", false);
            textDesc = DataManagerText.GetText ("base_stats", key + "__text", false);
        }
    }
}
