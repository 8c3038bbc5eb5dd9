using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A combat action: its core, its presentation, and the optional blocks for the equipment it
    /// uses, movement, AI use, faction, custom values, visuals on start and timed functions.
    /// </summary>
    public class DataContainerAction : DataContainerWithText
    {
        public DataBlockActionCore dataCore = new DataBlockActionCore ();
        public DataBlockActionUI dataUI;
        public DataBlockActionEquipment dataEquipment;
        public DataBlockActionMovement dataMovement;
        public DataBlockActionAI dataAI;
        public DataBlockActionFactionCheck dataFactionCheck;
        public DataBlockActionCustom dataCustom;
        public DataBlockActionVisualsOnStart dataVisualsOnStart;
        public List<DataBlockActionFunctionTimed> functionsTimed;

        public bool IsFlagPresent (string flag)
        {
            return dataCustom != null && dataCustom.IsFlagPresent (flag);
        }

        /// <summary>
        /// The custom float under the key, or fallback when the action has none.
        /// </summary>
        public bool TryGetFloat (string floatKey, out float result, float fallback)
        {
            if (dataCustom != null && dataCustom.TryGetFloat (floatKey, out result))
                return true;
            result = fallback;
            return false;
        }

        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);
            dataCustom?.ValidateFlags ();
        }

        public override void ResolveText ()
        {
            if (dataUI == null)
                return;
            dataUI.textName = DataManagerText.GetText ("combat_actions", key + "__name", false);
            dataUI.textDesc = DataManagerText.GetText ("combat_actions", key + "__text", false);
        }
    }
}
