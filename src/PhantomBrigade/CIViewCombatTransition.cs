/*
 * Shows a banner with the in-game clock and turn number on each turn change, entering it one frame
 * later and scheduling its exit. The handle of the pending exit is kept in coroutineDelay and
 * replaced on every call.
 */
using PhantomBrigade.Data;

using UnityEngine;
using Sirenix.OdinInspector;

using System.Collections.Generic;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;
using UnityEngine.SceneManagement;

namespace PhantomBrigade
{
    public class CIViewCombatTransition : CIView
    {
        public static CIViewCombatTransition ins;

        private static bool IsSafe() => ins != null && Application.isPlaying;

        [Title("Components")]

        public List<GameObject> holders;

        public GameObject holderTurn;
        public UILabel labelTurnTime;
        public UILabel labelTurnIndex;

        /// <summary>
        /// Handle of the scheduled FadeOut; FadeOut sets it back to null when it runs.
        /// </summary>
        Coroutine coroutineDelay;

        protected override void Awake()
        {
            base.Awake();
            ins = this;
        }

        protected override void Start()
        {
            base.Start();
        }

        public override void TryEntry()
        {
            base.TryEntry();
        }

        public void OnTurnChanged(float time, int turn)
        {
            // Match MapTurnManager calculations for time
            int day = Mathf.FloorToInt(time / 24f);
            // Time is in hours: 30.5 gives hour 30 % 24 = 6 and minute 1830 % 60 = 30, shown as
            // "06:30".
            string hourMinute = string.Format("{0:00}:{1:00}", Mathf.FloorToInt(time) % 24, Mathf.FloorToInt(time * 60) % 60);
            string turnIndexLabel = string.Format("{0} {1}", Txt.Get("ui_combat", "turn_header"), turn);

            labelTurnTime.text = hourMinute;
            labelTurnIndex.text = turnIndexLabel;

            // Each animation needs frames to enter / exit, so running more than 1 at once can leave animations stuck between entry / exit states 
            Co.DelayFrames(1, FadeIn);
            if (coroutineDelay != null)
                Co.StopAndClear(ref coroutineDelay);
            // Any earlier handle is passed to StopAndClear before this one is stored, so repeated
            // turn changes keep a single pending FadeOut.
            coroutineDelay = Co.Delay(3f, FadeOut);
        }

        private void FadeIn()
        {
            TryEntry();
        }

        private void FadeOut()
        {
            coroutineDelay = null;

            TryExit();
        }
    }
}
