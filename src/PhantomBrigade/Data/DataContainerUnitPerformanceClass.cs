using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A performance class of units (a weight, speed or dash class, by group): the value from
    /// which it applies, its index for display, and what the weight classes do in combat.
    /// </summary>
    public class DataContainerUnitPerformanceClass : DataContainerWithText
    {
        public string group;
        public int index;
        public float threshold;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;

        public DataBlockUnitPerformanceWeight valuesWeight;

        [YamlIgnore] public string textName;
        [YamlIgnore] public string textRange;
        public DataBlockStringNonSerializedLong textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("unit_performance_classes", key + "__header", false);
            textRange = DataManagerText.GetText ("unit_performance_classes", key + "__range", false);
            if (textDesc != null)
                textDesc.s = DataManagerText.GetText ("unit_performance_classes", key + "__text", false);
        }
    }
}
