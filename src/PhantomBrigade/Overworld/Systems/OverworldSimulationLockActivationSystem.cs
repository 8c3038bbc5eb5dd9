/*
 * Switches the overworld UI and simulation between the locked and unlocked states of the
 * simulation lock countdown. While a countdown exists, the nav and selection panels are closed.
 * When the countdown is removed, for example by the progress system once it reaches zero, the
 * player base is revealed, the panels are reopened, the simulation is paused with a resume scale
 * of 1, and the camera is centred on the base. A resupply dialog may also be offered.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldSimulationLockActivationSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;

        public OverworldSimulationLockActivationSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // An add and a remove in the same tick land in one batch, so Execute checks the
            // current state rather than which event fired.
            return context.CreateCollector(OverworldMatcher.SimulationLockCountdown.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Every collected entity passes, and Execute ignores the list anyway because it reads
            // the context-level component.
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            bool toggle = overworld.hasSimulationLockCountdown;

            var playerBase = IDUtility.playerBaseOverworld;
            
            // While locked, the only change is hiding these panels.
            if (toggle)
            {
                // Close nav view
                CIViewOverworldNav.ins.TryExit(null);
                CIViewOverworldSelectionInfo.ins.TryExit(null);
                return;
            }
            else
            {
                playerBase.isCloaked = false;
                playerBase.isHidden = false;

                // Later steps in this branch leave the scale at 0 with a backup of 1, so the
                // simulation stays paused but resumes at normal speed.
                overworld.ReplaceSimulationTimeScale(0f);
                overworld.ReplaceSimulationTimeScale(1f);
                
                CIViewOverworldNav.ins.TryEntry();
                CIViewOverworldSelectionInfo.ins.TryEntry();
                CIViewOverworldRestart.ins.OnLockLifted();

                // These flags ask for the base abilities' unlocked and available states to be
                // recomputed.
                overworld.isBaseAbilitiesUnlockedRefresh = true;
                overworld.isBaseAbilitiesAvailableRefresh = true;

                overworld.ReplaceSimulationTimeScaleBackUp(1f);
                overworld.ReplaceSimulationTimeScale(0f);
                overworld.ReplaceCameraFocusRequest(IDUtility.playerBaseOverworld.position.v);

                // The dialog is offered only when the roster view exists. Confirming it calls
                // InitiateResupplyRepair.
                if (CIViewOverworldRoster.ins != null)
                {
                    CIViewDialogConfirmation.ins.Open(Txt.Get("ui_overworld", "dialog_resupply_header"),
                        Txt.Get("ui_overworld", "dialog_resupply_desc"), 
                        CIViewOverworldRoster.ins.InitiateResupplyRepair, 
                        null, null, 
                        null, 0.566f, 
                        true, true);
                }
            }
        }
    }
}
