using System.Collections.Generic;

using PhantomBrigade.Functions;

using UnityEngine;
using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{
    // Option of facing that is supposed to take over (and block) vanilla facing update when functions trigger
    public class DataBlockUnitDirectorFacingOption : DataBlockUnitDirectorChecked
    {
        /// <summary>
        /// Both target fields default to null, so an option loaded without them carries no target.
        /// </summary>
        public TargetFromSource target;

        public DataBlockScenarioUnitTargetFiltered targetUnitFiltered;
    }

    // Collection of facing options that are processed or disabled in parallel with vanilla behaviors
    public class DataBlockUnitDirectorFacing
    {
        // !!! Currently enabled evaluation of facing will replace the default facing approach in the unit core processing!!!
        public bool enabled = true;

        // Possible directives to be processed but only one is supposed to trigger
        // Technically speaking multiple can trigger in a single frame but this mess is probably not desirable
        public List<DataBlockUnitDirectorFacingOption> options = new List<DataBlockUnitDirectorFacingOption>() { new DataBlockUnitDirectorFacingOption() };
    }
}
