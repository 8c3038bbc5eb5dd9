using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A subsystem hardpoint of a part: whether it holds a real subsystem or only a visual, whether
    /// the player sees and edits it, and how its visual takes damage.
    /// </summary>
    public class DataContainerSubsystemHardpoint : DataContainerWithText
    {
        public int sortPriority;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;

        public bool editable;
        public bool exposed;
        public bool isInternal;
        public bool workshopObscured;

        /// <summary>
        /// A visual hardpoint holds only a look, not a subsystem with stats.
        /// </summary>
        public bool visual;
        public string visualGroup;
        public bool forceVisualRoot;

        /// <summary>
        /// How many of this hardpoint a part may hold copies of; 0 or less for none.
        /// </summary>
        public int duplication = 1;

        public float damageWeight = 1f;
        public float damageToAlpha;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("equipment_hardpoints", key + "__header", false);
            textDesc = DataManagerText.GetText ("equipment_hardpoints", key + "__text", false);
        }
    }
}
