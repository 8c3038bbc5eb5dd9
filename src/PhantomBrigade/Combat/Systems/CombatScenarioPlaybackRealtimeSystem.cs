/*
 * During the combat game state, outside cutscenes and scenario intros, and once a step start time
 * exists, this system runs at most about every 0.1 seconds of unscaled time. It shows the real
 * time elapsed since the step started, then fires queued audio events, audio states and audio sync
 * updates whose time has come. Each fired item is removed, and each queue component is removed
 * once it is empty. When comms are not active, it then runs and clears the scenario function
 * queue.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using UnityEngine;
using PhantomBrigade.Game.Systems;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatScenarioPlaybackRealtimeSystem : IExecuteSystem
    {
        private readonly CombatContext combat;
        private readonly GameContext game;

        public CombatScenarioPlaybackRealtimeSystem(Contexts contexts)
        {
            combat = contexts.combat;
            game = contexts.game;
        }

        /// <summary>
        /// timeLast starts at 0, so the first eligible frame always passes the throttle.
        /// </summary>
        private float timeLast = 0f;
        private float timeShift = 0f;
        private float threshold = 0.1f;

        public void Execute()
        {
            if (!IDUtility.IsGameState("combat"))
            {
                return;
            }
        
            if (game.isCutsceneInProgress || combat.isScenarioIntroInProgress)
                return;
        
            if (!combat.hasRealTimeAtStepStart) 
                return;

            // With threshold 0.1 and timeLast 5.00, a frame at 5.07 returns early, while a frame
            // at 5.12 runs and sets timeLast to 5.12.
            float tt = TimeCustom.unscaledTime;
            if (tt - timeLast < threshold)
                return;
            timeLast = tt;

            var scenario = ScenarioUtility.GetCurrentScenarioAndStep(out DataBlockScenarioStep step);
            if (scenario == null || step == null)
                return;

            float timeStart = combat.realTimeAtStepStart.f;

            // Real seconds since the current step began, shown with one decimal.
            float time = tt - timeStart;
            CIViewCombatScenarioStatus.ins.OnTime(time.ToString("F1"));

            int turn = (int)combat.currentTurn.i;
            // Simulation time within the current turn. For example, simulationTime 23.5 on turn 4
            // with a turn length of 5 gives 3.5.
            float time2 = combat.simulationTime.f - turn * combat.turnLength.i;

            if (combat.hasScenarioPlaybackQueueAudioEvent)
            {
                var group = combat.scenarioPlaybackQueueAudioEvent;
                var queue = group.queue;
                // The loop walks backwards so RemoveAt does not shift unvisited items. Realtime
                // items are compared with the elapsed step time, all others with the time inside
                // the turn.
                for (int i = queue.Count - 1; i >= 0; i--)
                {
                    var item = queue[i];
                    if (item.realtime)
                    {
                        if (time < item.time) 
                            continue;
                    }
                    else
                    {
                        if (time2 < item.time)
                            continue;
                    }

                    queue.RemoveAt(i);
                    AudioUtility.CreateAudioEvent(item.key);
                }

                // Removing the empty queue component makes the has check skip this block until a
                // new queue is added.
                if (queue.Count == 0)
                {
                    combat.RemoveScenarioPlaybackQueueAudioEvent();
                }
            }

            if (combat.hasScenarioPlaybackQueueAudioState)
            {
                var group = combat.scenarioPlaybackQueueAudioState;
                var queue = group.queue;
                for (int i = queue.Count - 1; i >= 0; i--)
                {
                    var item = queue[i];
                    if (item.realtime)
                    {
                        if (time < item.time) 
                            continue;
                    }
                    else
                    {
                        if (time2 < item.time)
                            continue;
                    }

                    queue.RemoveAt(i);
                    AudioUtility.CreateAudioStateEvent(item.key, item.state);
                }

                if (queue.Count == 0)
                {
                    combat.RemoveScenarioPlaybackQueueAudioState();
                }
            }

            if (combat.hasScenarioPlaybackQueueAudioSync)
            {
                var group = combat.scenarioPlaybackQueueAudioSync;
                var queue = group.queue;
                for (int i = queue.Count - 1; i >= 0; i--)
                {
                    var item = queue[i];
                    if (item.realtime)
                    {
                        if (time < item.time) 
                            continue;
                    }
                    else
                    {
                        if (time2 < item.time)
                            continue;
                    }

                    queue.RemoveAt(i);
                    AudioUtility.CreateAudioSyncUpdate(item.key, item.value);
                }

                if (queue.Count == 0)
                {
                    combat.RemoveScenarioPlaybackQueueAudioSync();
                }
            }

            if (!CIViewCombatComms.AreCommsActive() && ScenarioUtility.functionQueue != null && ScenarioUtility.functionQueue.Count > 0)
            {
                // Functions run in list order and the list is then cleared; while comms are
                // active, they wait in the queue.
                for (int i = 0; i < ScenarioUtility.functionQueue.Count; i++)
                {
                    var f = ScenarioUtility.functionQueue[i];
                    f.Run();
                }

                ScenarioUtility.functionQueue.Clear();
            }
        }

    }
}
