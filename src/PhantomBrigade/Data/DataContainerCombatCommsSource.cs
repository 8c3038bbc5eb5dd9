/*
 * A comms source entry carrying an image and a color, plus a header text resolved from the
 * scenario_comms text group.
 */
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataContainerCombatCommsSource : DataContainerWithText
    {
        public string image;
        public Color color = new Color(1, 1, 1, 1);

        [YamlIgnore]
        public string text;
        
        public override void ResolveText()
        {
            // The text key is built from the entry key, so key alpha reads src_alpha_header.
            text = DataManagerText.GetText("scenario_comms", $"src_{key}_header", false);
        }
    }
}
