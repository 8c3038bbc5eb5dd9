/*
 * Merges three hover sources into a single targeted-unit component on the combat context. Each of
 * the three On* entry points stores the combat ID reported by its source, with the null combat ID
 * meaning nothing is hovered, and then calls RefreshTargetComponent. That method picks one ID by a
 * fixed priority and adds, replaces or removes the unitTargeted component to match. The static IDs
 * persist between calls, so a source that never reports a clear keeps winning over lower-priority
 * ones.
 */
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade
{
    public static class CombatUITargeting
    {
        /// <summary>
        /// Latest ID from each source; each one stays set until its own On* method is called again.
        /// </summary>
        public static int idFromWorldCollision = IDUtility.nullCombatID;
        public static int idFromWorldUI = IDUtility.nullCombatID;
        public static int idFromTimelineUI = IDUtility.nullCombatID;

        public static void RefreshTargetComponent()
        {
            var contextCombat = Contexts.sharedInstance.combat;

            int idPrioritized = IDUtility.nullCombatID;

            // Priority is world UI, then world collision, then timeline: with world UI 7 and
            // timeline 3 set, 7 wins, and the timeline ID only counts when both world sources hold
            // the null ID.
            if (idFromWorldUI != IDUtility.nullCombatID)
            {
                idPrioritized = idFromWorldUI;
            }
            else if (idFromWorldCollision != IDUtility.nullCombatID)
            {
                idPrioritized = idFromWorldCollision;
            }
            else if (idFromTimelineUI != IDUtility.nullCombatID)
            {
                idPrioritized = idFromTimelineUI;
            }

            var logTargeting = DataShortcuts.sim.logCombatTargeting;
            var combatEntity = idPrioritized.ToCombatEntity();
            var persistentEntity = combatEntity.GetLinkedPersistentEntity();

            // An ID that does not resolve to a combat entity is handled like no target, so any
            // existing component is removed.
            if (combatEntity != null)
            {
                if (!contextCombat.hasUnitTargeted)
                {
                    if (logTargeting)
                        Debug.Log($"Adding targeted unit: {persistentEntity.ToLog()} / {combatEntity.ToLog()} | C-ID from world collision, world UI, timeline UI: {idFromWorldCollision}, {idFromWorldUI}, {idFromTimelineUI} → {idPrioritized}");

                    contextCombat.ReplaceUnitTargeted(idPrioritized);
                }
                else
                {
                    // Replaces only on a change, so repeated refreshes with the same winner leave
                    // the component untouched.
                    if (contextCombat.unitTargeted.id != idPrioritized)
                    {
                        if (logTargeting)
                            Debug.Log($"Replacing targeted unit: {persistentEntity.ToLog()} / {combatEntity.ToLog()} | C-ID from world collision, world UI, timeline UI: {idFromWorldCollision}, {idFromWorldUI}, {idFromTimelineUI} → {idPrioritized}");

                        contextCombat.ReplaceUnitTargeted(idPrioritized);
                    }
                }
            }
            else
            {
                if (contextCombat.hasUnitTargeted)
                {
                    if (logTargeting)
                        Debug.Log("Removed targeted unit");

                    contextCombat.RemoveUnitTargeted();
                }
            }
        }

        public static void OnWorldCollision(int combatID)
        {
            // Logs only when this source's ID actually changes, while the other two sources log on
            // every call.
            if (idFromWorldCollision != combatID)
            {
                if (DataShortcuts.sim.logCombatTargeting)
                    Debug.Log("Changed UI target from world collision: " + (combatID == IDUtility.nullCombatID ? "none" : combatID.ToString()));
            }

            idFromWorldCollision = combatID;
            RefreshTargetComponent();
        }

        public static void OnWorldUI(int combatID)
        {
            if (DataShortcuts.sim.logCombatTargeting)
                Debug.Log("Changed UI target from overlay hover: " + (combatID == IDUtility.nullCombatID ? "none" : combatID.ToString()));

            idFromWorldUI = combatID;
            RefreshTargetComponent();
        }

        public static void OnTimelineUI(int combatID)
        {
            if (DataShortcuts.sim.logCombatTargeting)
                Debug.Log("Changed UI target from timeline: " + (combatID == IDUtility.nullCombatID ? "none" : combatID.ToString()));

            idFromTimelineUI = combatID;
            RefreshTargetComponent();
        }
    }
}
