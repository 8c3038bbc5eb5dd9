using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A group of base stats shown together, with the stats in it (children) and the base parts it
    /// depends on.
    /// </summary>
    public class DataContainerBaseStatGroup : DataContainerWithText
    {
        public List<string> children = new List<string> ();
        public List<DataBlockBasePartDependency> partDependencies;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("base_stats", key + "__group_header", false);
            textDesc = DataManagerText.GetText ("base_stats", key + "__group_text", false);
        }
    }
}
