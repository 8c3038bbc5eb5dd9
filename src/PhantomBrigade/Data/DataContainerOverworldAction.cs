namespace PhantomBrigade.Data
{
    /// <summary>
    /// An overworld action (repairs, production, scouting...): how long it takes and what speeds
    /// it up, its cost and limits, what halts it, what happens on each stage, and how it is shown.
    /// </summary>
    public class DataContainerOverworldAction : DataContainerWithText
    {
        public DataBlockOverworldActionTime time;
        public int cost;
        public int limitPerOwner;

        /// <summary>
        /// Progress of the action is sped up by the stats named here, shared within progressGroup.
        /// </summary>
        public int progressGroup;
        public string progressSpeedStat;
        public string progressJobsStat;

        public bool requiresDeployment;
        public bool haltedByLock;
        public bool haltedByMovementModes;
        public bool cancellationAllowed = true;
        public bool refundOnCancellation;
        public bool refundOnTermination;
        public bool refreshTargetOnTermination;
        public bool discardOnWorldChange;

        /// <summary>
        /// Actions tied to a combat: completed by a victory, terminated by a defeat, and needing
        /// the owner to take part.
        /// </summary>
        public bool requireCombatParticipation;
        public bool completeOnCombatVictory;
        public bool terminateOnCombatDefeat;

        public DataBlockOverworldActionChange changesOnStart;
        public DataBlockOverworldActionChange changesOnCompletion;
        public DataBlockOverworldActionChange changesOnCancellation;
        public DataBlockOverworldActionChange changesOnTermination;

        public DataBlockOverworldActionUI ui;
        public DataBlockOverActionAudio audio;

        public override void ResolveText ()
        {
            if (ui == null)
                return;
            ui.textName = DataManagerText.GetText ("overworld_actions", key + "__header", false);
            ui.textDesc = DataManagerText.GetText ("overworld_actions", key + "__text", false);
            ui.textContext = DataManagerText.GetText ("overworld_actions", key + "__context", false);
            ui.textStart = DataManagerText.GetText ("overworld_actions", key + "__start", false);
            ui.textEnd = DataManagerText.GetText ("overworld_actions", key + "__end", false);
            ui.textCancel = DataManagerText.GetText ("overworld_actions", key + "__cancel", false);
        }
    }
}
