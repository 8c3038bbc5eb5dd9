using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A hint of the input a screen takes: its overview, header and list texts, and the input
    /// actions it lists.
    /// </summary>
    public class DataContainerInputHint : DataContainerWithText
    {
        public List<DataBlockInputHintAction> actions;

        [YamlIgnore] public string textHeader;
        [YamlIgnore] public string textOverview;
        [YamlIgnore] public string textList;

        public override void ResolveText ()
        {
            textHeader = DataManagerText.GetText ("ui_input_hints", key + "__header", false);
            textOverview = DataManagerText.GetText ("ui_input_hints", key + "__overview", false);
            textList = DataManagerText.GetText ("ui_input_hints", key + "__list", false);
        }
    }
}
