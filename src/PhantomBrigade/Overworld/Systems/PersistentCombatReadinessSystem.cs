/*
 * Recomputes whether the player can launch combat when the readiness check flag is added. Execute
 * clears the flag and then calls ForceExecute, which other code can also call directly.
 * ForceExecute needs a save data key and a player base. It refreshes combat stats, stores the
 * ready flag, requests base ability refreshes and updates the roster and selection views.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;
using Entitas;
using PhantomBrigade.Game;

namespace PhantomBrigade.Overworld.Systems
{
    public class PersistentCombatReadinessSystem : ReactiveSystem<PersistentEntity>
    {
        private readonly PersistentContext persistent;

        public PersistentCombatReadinessSystem(Contexts context) : base(context.persistent)
        {
            persistent = context.persistent;
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.PlayerCombatReadinessChecked.Added());
        }

        protected override bool Filter(PersistentEntity entity)
        {
            return true;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            // Cleared first so that a later check request adds the flag again and retriggers this
            // system.
            persistent.isPlayerCombatReadinessChecked = false;
            ForceExecute();
        }

        public static void ForceExecute()
        {
            PersistentContext contextP = Contexts.sharedInstance.persistent;

            // Without save data or a player base nothing is refreshed, including the views.
            if (!contextP.hasDataKeySave)
                return;

            if (IDUtility.playerBasePersistent == null)
                return;

            OverworldUtility.RefreshPlayerCombatStats();

            PlayerCombatStats stats = contextP.playerCombatStats;

            // Can't launch combat if player overworld base doesn't have at least 1 pilot and unit
            bool combatReady = stats.pilotCountReady > 0 && stats.unitCountReady > 0;

            if (combatReady != contextP.isPlayerCombatReady)
            {
                Debug.LogWarning($"Refreshed combat ready status of the player: {contextP.isPlayerCombatReady} -> {combatReady} | Pilots ready: {stats.pilotCountReady} | Units ready: {stats.unitCountReady}");
            }

            // PersistentCombatReadinessUILinkSystem collects this flag being added or removed.
            contextP.isPlayerCombatReady = combatReady;

            OverworldContext contextO = Contexts.sharedInstance.overworld;
            // Both refresh requests are raised on every run, whether readiness changed or not.
            contextO.isBaseAbilitiesUnlockedRefresh = true;
            contextO.isBaseAbilitiesAvailableRefresh = true;
            CIViewOverworldRoster.ins.OnUnitListChange();
            CIViewOverworldRoster.ins.OnPilotCountChange(stats.pilotCountReady);
            CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfHostileGarrison();
        }


    }
}
