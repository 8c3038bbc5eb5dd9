using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An issue a unit can have before deployment, with how severe it is and its text.
    /// </summary>
    public class DataContainerUnitCheck : DataContainerWithText
    {
        public EntityCheckSeverity severity;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("unit_checks", key + "__header", false);
            textDesc = DataManagerText.GetText ("unit_checks", key + "__text", false);
        }
    }
}
