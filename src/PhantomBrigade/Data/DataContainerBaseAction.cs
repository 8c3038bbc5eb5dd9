using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An ability of the mobile base: the function keys called to unlock it, to check its
    /// availability, and on its start and end; its targeting; the resource it draws on; and how the
    /// interface shows it, with an optional confirmation dialog.
    /// </summary>
    public class DataContainerBaseAction : DataContainerWithText
    {
        public int priority;
        public string group;

        /// <summary>
        /// While an ability of the group runs, the other abilities of the group are blocked.
        /// </summary>
        public bool groupActivationBlock;
        public bool instant;

        public string inputKey;
        public string resourceKeyLinked;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;
        public Color color = new Color (1f, 1f, 1f, 1f);

        public DataBlockBaseActionTargeting targeting;

        public List<string> callsForUnlock;
        public List<string> callsForAvailability;
        public List<string> callsOnStart;
        public List<string> callsOnEnd;

        public bool dialog;

        [YamlIgnore] public string textName;
        [YamlIgnore] public string textDesc;
        [YamlIgnore] public string textDialogHeader;
        [YamlIgnore] public string textDialogContent;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("base_actions", key + "__header", false);
            textDesc = DataManagerText.GetText ("base_actions", key + "__text", false);
            if (dialog)
            {
                textDialogHeader = DataManagerText.GetText ("base_actions", key + "__dialog_header", false);
                textDialogContent = DataManagerText.GetText ("base_actions", key + "__dialog_text", false);
            }
        }
    }
}
