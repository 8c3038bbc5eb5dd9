using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A role units can have in a squad, shown with its icon, name and description.
    /// </summary>
    public class DataContainerUnitRole : DataContainerWithText
    {
        public bool hidden;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("unit_roles", key + "__header", false);
            textDesc = DataManagerText.GetText ("unit_roles", key + "__text", false);
        }
    }
}
