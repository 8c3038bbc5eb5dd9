using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A part of the mobile base: where it sits in the upgrade tree (parents and children), what
    /// it costs and needs to unlock, how many can be installed, and the effects it has, once and
    /// per installed instance.
    /// </summary>
    public class DataContainerBasePart : DataContainerWithText
    {
        public bool hidden;
        public bool preinstalled;
        public bool removable = true;
        public int limit = 1;

        public List<DataBlockBasePartParent> parents;
        public List<DataBlockBasePartChild> children;

        public DataBlockBasePartUnlock unlock;
        public DataBlockBasePartCost cost;
        public DataBlockBasePartAudio audio;
        public DataBlockBasePartUI ui;

        public DataBlockBasePartEffect effect;

        /// <summary>
        /// Effects applied when the given number of instances is reached.
        /// </summary>
        public SortedDictionary<int, DataBlockBasePartEffect> effectPerInstance;

        public override void ResolveText ()
        {
            if (ui == null)
                return;
            ui.textName = DataManagerText.GetText ("base_parts", key + "__header", false);
            ui.textDesc = DataManagerText.GetText ("base_parts", key + "__text", false);
            if (ui.group != null)
                ui.group.textName = DataManagerText.GetText ("base_parts", key + "__group", false);
        }
    }
}
