using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A part socket of units (body, arms, legs, equipment...): whether it is the body, whether its
    /// part's level is critical, and how the loadout shows it.
    /// </summary>
    public class DataContainerPartSocket : DataContainerWithText
    {
        public bool hidden;
        public bool body;
        public bool levelCritical;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;
        public bool iconFlip;

        [YamlIgnore]
        public string textName;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("equipment_sockets", key + "__header", false);
        }
    }
}
