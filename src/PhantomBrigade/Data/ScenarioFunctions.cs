/*
 * Handlers run when a scenario ends, registered by key in ScenarioFunctionUtility. The tutorial
 * intro handler is a callback chain. It hides the gameplay UI, waits two frames, then sets up
 * camera, squad, memory flags, view and time scale. It then plays two cutscenes in turn, each
 * resuming in the next step, and ends by forcing a notification event. The mountain base handler
 * unlocks progress on victory and starts a short repair action on defeat.
 */
using UnityEngine;

using PhantomBrigade.Overworld;

namespace PhantomBrigade.Data
{
    public static class ScenarioFunctions
    {
        public static void OnEndTutorialIntro(OverworldEntity host, DataContainerScenario scenario, bool victory)
        {
            CIViewLoader.SetGameplayUIVisible(false);
            // Two-frame delay before step 1. The same hide-and-wait pattern repeats in step 2
            // before step 3.
            Co.DelayFrames(2, OnEndTutorialIntroStep1);
        }

        private static void OnEndTutorialIntroStep1()
        {
            GameCameraSystem.SetNewGameCameraState();
            OverworldUtility.AutofillPlayerSquad(2);

            var pb = IDUtility.playerBasePersistent;
            OverworldUtility.SetMemoryFloat(pb, "feature_check", 1f);
            OverworldUtility.SetMemoryFloat(pb, "feature_nav", 2f);

            var pbOverworld = IDUtility.playerBaseOverworld;
            OverworldIndirectFunctions.ChangeTargetView(pbOverworld, "Squad_MobileBase_Early");

            var overworldContext = Contexts.sharedInstance.overworld;
            overworldContext.ReplaceSimulationTimeScaleBackUp(1f); // on completion of intro, switch to normal speed
            // The replace ensures the selection component exists before it is removed, so
            // afterwards no entity is selected.
            overworldContext.ReplaceSelectedEntity(pbOverworld.id.id);
            overworldContext.RemoveSelectedEntity();

            // Step 2 runs as the callback of this cutscene.
            CutsceneService.TryPlayingCutsceneVideo("start_reveal", true, OnEndTutorialIntroStep2);
        }

        private static void OnEndTutorialIntroStep2()
        {
            CIViewLoader.SetGameplayUIVisible(false);
            Co.DelayFrames(2, OnEndTutorialIntroStep3);
        }

        private static void OnEndTutorialIntroStep3()
        {
            CutsceneService.TryPlayingCutsceneVideo("start_flyover", true, OnEndTutorialIntroStep4);
        }

        private static void OnEndTutorialIntroStep4()
        {
            // Dredge tutorial popup - force it even if the game isn't in overworld currently
            OverworldEventUtility.TryEnterEvent("ftue_notification_new", null, true, true);
        }

        public static void OnEndCapital(OverworldEntity host, DataContainerScenario scenario, bool victory)
        {
        }

        public static void OnEndCapitalDelayed()
        {
        }

        public static void OnEndMountainBase(OverworldEntity host, DataContainerScenario scenario, bool victory)
        {
            if (victory)
            {
                Debug.Log("Player won the mountain base fight. Unlocking next step of the tutorial...");

                var pb = IDUtility.playerBasePersistent;
                var pbOverworld = IDUtility.playerBaseOverworld;

                OverworldUtility.SetMemoryFloat(pb, "feature_base_available", 1f);
                OverworldUtility.SetMemoryFloat(pb, "feature_nav", 2f);

                OverworldIndirectFunctions.ChangeTargetView(pbOverworld, "Squad_MobileBase");
            }
            else 
            {
                Debug.Log("Player lost the mountain base fight. Initiating resupply to avoid soft lock...");

                var pb = IDUtility.playerBaseOverworld;
                // Positional arguments mean no targets, no event data, not restored from a save,
                // and a duration override of 1. If the blueprint is timed, the resupply action
                // therefore lasts 1 instead of the blueprint duration.
                OverworldActionUtility.InstantiateOverworldAction(pb, "resupply_repair", null, null, null, false, 1f);

                OverworldUtility.OffsetFromInteraction(pb, host);

                var overworldContext = Contexts.sharedInstance.overworld;
                // Runs the simulation at scale 3 while keeping 1 as the backup scale.
                overworldContext.ReplaceSimulationTimeScale(3f);
                overworldContext.ReplaceSimulationTimeScaleBackUp(1f);
            }
        }
    }
}
