/*
 * Data for changes a scenario step applies to units: control and visibility flags, delayed
 * destruction, a position and rotation, scripted actions and targeted functions.
 * DataBlockScenarioUnitChangeChecked adds a unit name and a subcheck on top. Each action carries
 * start time, duration, targeting and movement settings, plus functions run on the action and
 * timed functions. SortFunctions orders the timed functions by normalized time.
 */
using UnityEngine;
using PhantomBrigade.Functions;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioUnitChangeFlags
    {
        public bool playerControllable;
        public bool aiControllable;
        public bool aiControllableNextTurn;
        /// <summary>
        /// Visible defaults to true; the control flags default to false.
        /// </summary>
        public bool visible = true;
    }

    public class DataBlockScenarioUnitChangeDestruction
    {
        public float delay;
    }

    public class DataBlockScenarioUnitChangeTransform
    {
        /// <summary>
        /// Defaults to the origin with a rotation of 0.
        /// </summary>
        public Vector3 position = Vector3.zero;
        public float rotation;
    }

    public class DataBlockActionFunctionTimed
    {
        public float timeNormalized;
        public DataBlockActionFunctionRepeat repeat;
        public List<ICombatFunctionTargeted> functions;
    }

    public class DataBlockActionFunctionRepeat
    {
        public float timeNormalizedEnd = 0.05f;
        /// <summary>
        /// Count defaults to 1, with an end time of 0.05 in normalized time.
        /// </summary>
        public int count = 1;
    }
    
    public class DataBlockScenarioUnitTargetFiltered
    {
        /// <summary>
        /// Starts as an empty filter rather than null, so an unconfigured target still has a filter
        /// object.
        /// </summary>
        public DataBlockScenarioSubcheckUnit filter = new DataBlockScenarioSubcheckUnit();

        public bool average;
        public bool directional;
        public bool relative;
    }

    public class TargetFromSourceLocal
    {
        public bool grounded;
        public float groundOffset;
    }

    public class MovementActionCustomization
    {
        /// <summary>
        /// Align and raycast default to on, with a raycast pitch of 90.
        /// </summary>
        public bool align = true;
        public bool raycast = true;
        public bool raycastDrop;
        public float raycastOffset;
        public float raycastPitch = 90f;
    }
    
    public class DataBlockScenarioUnitChangeAction
    {
        public string key;
        public float startTime;
        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool startTimeIsLocal = true;
        public bool locked;
        
        public DataBlockFloat durationVariable;
        public TargetFromSourceLocal targetLocal;
        public TargetFromSource target;
        public TargetFromSourceInterpolated targetSecondary;
        public DataBlockScenarioUnitTargetFiltered targetUnitFiltered;
        public TargetUnitLocalOffsets targetUnitLocalOffsets;
        public MovementActionCustomization movementCustom;
        
        public List<DataBlockActionFunctionTimed> functionsTimed;
        public List<ICombatActionExecutionFunction> functionsOnAction;
        
        /// <summary>
        /// Sorts functionsTimed in place by ascending timeNormalized; for example, 0.8, 0.2, 0.5
        /// becomes 0.2, 0.5, 0.8. List.Sort is not stable, so entries with equal times may change
        /// order. Every entry must be non-null for its time to be read.
        /// </summary>
        public void SortFunctions()
        {
            if (functionsTimed != null)
            {
                functionsTimed.Sort((x, y) => x.timeNormalized.CompareTo(y.timeNormalized));
            }
        }
    }

    public class DataBlockScenarioUnitChange 
    {
        public DataBlockScenarioUnitChangeFlags flags;
        public DataBlockScenarioUnitChangeDestruction destruction;
        public DataBlockScenarioUnitChangeTransform transform;
        public List<DataBlockScenarioUnitChangeAction> actions;
        public List<ICombatFunctionTargeted> functions;
    }
    
    public class DataBlockScenarioUnitChangeChecked : DataBlockScenarioUnitChange
    {
        public string nameInternal;
        /// <summary>
        /// Subcheck paired with the unit name, carried alongside the inherited change data.
        /// </summary>
        public DataBlockScenarioSubcheckUnit check;
    }
}
