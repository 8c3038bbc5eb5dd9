/*
 * Holds one equipment group's type, sort priority, two sprite names and three visibility flags
 * from the data files, and fills its name and description from the equipment_groups table under
 * the key plus __header and __text.
 */
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A group of equipment (manufacturer, trait, category...) used to filter and describe parts
    /// and subsystems.
    /// </summary>
    public class DataContainerEquipmentGroup : DataContainerWithText
    {
        public string type;
        public int priority;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;

        [DataEditor.SpriteName (true, 32f)]
        public string iconSmall;

        public bool visibleAsPerk;
        public bool visibleInDesc;
        public bool visibleInFilters;

        /// <summary>
        /// Not read from or written to YAML; ResolveText sets both text fields.
        /// </summary>
        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("equipment_groups", key + "__header", false);
            textDesc = DataManagerText.GetText ("equipment_groups", key + "__text", false);
        }
    }
}
