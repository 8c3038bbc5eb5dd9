using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A modifier applied to combat, shown with its icon and color in the event views.
    /// </summary>
    public class DataContainerCombatModifier : DataContainerWithText
    {
        public bool hidden;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;
        public Color color = new Color (1f, 1f, 1f, 1f);

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("scenario_modifiers", key + "__header", false);
            textDesc = DataManagerText.GetText ("scenario_modifiers", key + "__text", false);
        }
    }
}
