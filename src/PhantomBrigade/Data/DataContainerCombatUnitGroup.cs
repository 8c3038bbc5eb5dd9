using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A group of units that scenarios spawn, with one list of units for each grade.
    /// </summary>
    public class DataContainerCombatUnitGroup : DataContainer
    {
        public bool hidden;
        public bool listed = true;
        public bool factionAllied;
        public string factionBranchDefault;
        public HashSet<string> tags;
        public List<DataBlockUnitGroupGrade> unitsPerGrade;

        /// <summary>
        /// Every unit resolver learns the group that holds it.
        /// </summary>
        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);

            if (unitsPerGrade == null)
                return;

            foreach (var grade in unitsPerGrade)
            {
                if (grade?.units == null)
                    continue;

                foreach (var unit in grade.units)
                {
                    if (unit != null)
                        unit.parentContainer = this;
                }
            }
        }
    }
}
