using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Finds what keeps a unit or a pilot from deploying and records it on the entity as issue
    /// keys with the highest severity among them. Each condition has a check key; a condition is
    /// reported only when the unit or pilot check library defines its key, which gives its
    /// severity and text. No issues leaves severity at -1.
    /// </summary>
    public static class SquadValidation
    {
        public const string unitWrecked = "unit_wrecked";
        public const string unitPartMissing = "unit_part_missing";
        public const string unitPartWrecked = "unit_part_wrecked";
        public const string unitPilotMissing = "unit_pilot_missing";
        public const string unitDamaged = "unit_damaged";

        public const string pilotDeceased = "pilot_deceased";
        public const string pilotKnockedOut = "pilot_knocked_out";
        public const string pilotConcussed = "pilot_concussed";
        public const string pilotUnitMissing = "pilot_unit_missing";

        private static readonly HashSet<string> keysMissingReported = new HashSet<string>();

        public static void RunUnitChecks(PersistentEntity unit)
        {
            if (unit == null || !unit.isUnitTag)
                return;

            var keys = new HashSet<string>();

            if (unit.isWrecked)
                keys.Add(unitWrecked);

            var parts = EquipmentUtility.GetPartsInUnit(unit);
            foreach (var socket in DataHelperUnitEquipment.GetSocketsBodySet())
            {
                var part = EquipmentUtility.GetPartInUnit(unit, socket, false, parts);
                if (part == null)
                    keys.Add(unitPartMissing);
                else if (part.isWrecked || (part.hasIntegrityNormalized && part.integrityNormalized.f <= 0f))
                    keys.Add(unitPartWrecked);
            }

            var pilot = IDUtility.GetLinkedPilot(unit);
            if (pilot == null)
                keys.Add(unitPilotMissing);

            // Not yet repaired to full effective health.
            if (unit.hasRepairStatus && unit.repairStatus.ehpNormalized < 1f)
                keys.Add(unitDamaged);

            int severity = FilterAndRate(keys, true);
            unit.ReplaceUnitIssues(severity, keys);
        }

        public static void RunPilotChecks(PersistentEntity pilot)
        {
            if (pilot == null || !pilot.isPilotTag)
                return;

            var keys = new HashSet<string>();

            if (pilot.isDeceased || (pilot.hasPilotHealth && pilot.pilotHealth.f <= 0f))
                keys.Add(pilotDeceased);
            else if (pilot.isKnockedOut)
                keys.Add(pilotKnockedOut);
            else if (pilot.hasPilotHealth && pilot.hasPilotConcussionInputs && pilot.pilotHealth.f <= pilot.pilotConcussionInputs.concussionThreshold)
                keys.Add(pilotConcussed);

            var parent = pilot.hasEntityLinkPersistentParent ? IDUtility.GetPersistentEntity(pilot.entityLinkPersistentParent.persistentID) : null;
            if (parent == null || !parent.isUnitTag)
                keys.Add(pilotUnitMissing);

            int severity = FilterAndRate(keys, false);
            pilot.ReplacePilotIssues(severity, keys);
        }

        /// <summary>
        /// Drops the keys the check library doesn't define and returns the highest severity of
        /// the rest (-1 when none are left).
        /// </summary>
        private static int FilterAndRate(HashSet<string> keys, bool unit)
        {
            int severity = -1;
            keys.RemoveWhere(key =>
            {
                EntityCheckSeverity? checkSeverity = null;
                if (unit)
                {
                    var check = DataMultiLinker<DataContainerUnitCheck>.GetEntry(key, false);
                    if (check != null)
                        checkSeverity = check.severity;
                }
                else
                {
                    var check = DataMultiLinker<DataContainerPilotCheck>.GetEntry(key, false);
                    if (check != null)
                        checkSeverity = check.severity;
                }

                if (checkSeverity == null)
                {
                    if (keysMissingReported.Add(key))
                        Debug.LogWarning($"{(unit ? "Unit" : "Pilot")} check {key} is not defined in the check library and is not reported");
                    return true;
                }

                severity = Mathf.Max(severity, (int)checkSeverity.Value);
                return false;
            });

            return severity;
        }
    }
}
