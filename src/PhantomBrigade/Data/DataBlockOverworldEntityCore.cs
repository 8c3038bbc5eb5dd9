namespace PhantomBrigade.Data
{
    /// <summary>
    /// The core behaviour of an overworld entity: whether it can be detected, recognised, selected, interacted with and captured, and how it turns.
    /// </summary>
    public class DataBlockOverworldEntityCore
    {
        public string faction;
        public bool detectable = true;
        public bool recognizable = true;
        public bool observable = true;
        public bool intelLocked;
        public bool selectable = true;
        public bool interactable;
        public float interactionRange = 10f;
        public bool inventory;
        public bool permanent;

        /// <summary>
        /// Generated entities are discarded when the world is regenerated.
        /// </summary>
        public bool generated;
        public bool capturable;
        public bool recapturable;
        public bool destroyOnDefeat;
        public bool factionChangesWithProvince;
        public bool refreshEventsOnEntry;
        public bool refreshEventsOnExit;
    }
}
