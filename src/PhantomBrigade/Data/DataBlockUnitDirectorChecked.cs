using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Something the unit director does only when its checks pass: the check on the unit itself,
    /// and an optional filter over the other combat units, which must match at least one. The
    /// units the filter found are handed on as links.
    /// </summary>
    public class DataBlockUnitDirectorChecked
    {
        public bool enabled = true;
        public DataBlockScenarioSubcheckUnit check;
        public DataBlockScenarioSubcheckUnit filter;

        public bool IsPassed (PersistentEntity unitPersistent, CombatEntity unitCombat, out List<PersistentEntity> links)
        {
            links = null;
            if (unitPersistent == null || unitCombat == null)
                return false;

            if (check != null && !ScenarioUtility.IsUnitMatchingCheck (unitPersistent, unitCombat, check))
                return false;

            if (filter == null)
                return true;

            links = new List<PersistentEntity> ();
            foreach (var unitOther in ScenarioUtility.GetCombatParticipantUnits ())
            {
                if (unitOther == null || unitOther == unitPersistent)
                    continue;

                var unitOtherCombat = IDUtility.GetLinkedCombatEntity (unitOther);
                if (unitOtherCombat != null && ScenarioUtility.IsUnitMatchingCheck (unitOther, unitOtherCombat, filter))
                    links.Add (unitOther);
            }

            return links.Count > 0;
        }
    }
}
