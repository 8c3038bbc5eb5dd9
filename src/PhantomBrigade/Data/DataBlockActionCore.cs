using System;
using System.Collections.Generic;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The core of an action: its track, how it is painted, how long it lasts, the heat it makes,
    /// the checks that make it available, and the events and functions run at each stage of its
    /// life (creation, validation, start, update, modification, end, disposal).
    /// </summary>
    [Serializable]
    public class DataBlockActionCore
    {
        public TrackType trackType;
        public PaintingType paintingType;
        public bool secondaryDirection;
        public bool locking;

        public DurationType durationType = DurationType.Data;
        public float duration = 1f;

        /// <summary>
        /// A unit stat that gives the duration instead, when set.
        /// </summary>
        public string durationUnitStat;

        /// <summary>
        /// heatChange is added once (DataConstant) or per second (DataConstantRate), as heatType says.
        /// </summary>
        public HeatType heatType;
        public float heatChange;

        public DataBlockScenarioSubcheckUnit unitCheck;
        public DataBlockActionCheck check;

        public List<string> eventsOnCreation;
        public List<string> eventsOnValidation;
        public List<string> eventsOnStart;
        public List<string> eventsOnModification;
        public List<string> eventsOnEnd;
        public List<string> eventsOnDispose;

        public List<ICombatActionExecutionFunction> functionsOnCreation;
        public List<ICombatActionValidationFunction> functionsOnValidation;
        public List<ICombatActionExecutionFunction> functionsOnStart;
        public List<ICombatActionExecutionFunction> functionsOnUpdate;
        public List<ICombatActionExecutionFunction> functionsOnEnd;
        public List<ICombatActionExecutionFunction> functionsOnModification;
        public List<ICombatActionExecutionFunction> functionsOnDispose;
    }
}
