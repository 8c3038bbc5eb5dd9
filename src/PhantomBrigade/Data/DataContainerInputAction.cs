using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An input action of the input library: its action ID, its kind, its group for conflict checks,
    /// and the element bound by default on each device (-1 for none).
    /// </summary>
    public class DataContainerInputAction : DataContainerWithText
    {
        public int actionID;
        public int priority;

        /// <summary>
        /// Hidden actions are not listed in the input options; each device list can hide it too.
        /// </summary>
        public bool visible = true;
        public bool visibleForMKB = true;
        public bool visibleForGamepad = true;
        public InputActionType type;

        /// <summary>
        /// Bindings only conflict with actions of the same group and subgroup.
        /// </summary>
        public string group;
        public string subGroup;

        public int defaultValueKeyboard = -1;
        public int defaultValueMouse = -1;
        public int defaultValueGamepad = -1;

        public bool removableValueKeyboard;
        public bool removableValueMouse;
        public bool removableValueGamepad;

        /// <summary>
        /// On a gamepad, a button action is bound as a full axis instead.
        /// </summary>
        public bool buttonAsAxisGamepad;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("ui_input_actions", key + "__header", false);
            textDesc = DataManagerText.GetText ("ui_input_actions", key + "__text", false);
        }
    }
}
