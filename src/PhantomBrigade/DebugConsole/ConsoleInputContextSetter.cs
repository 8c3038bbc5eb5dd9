/*
 * Links the Quantum Console on the same GameObject to game input. Opening it sets the overworld
 * simulation time scale to 0 when the game is in that state, enters the DebugConsole input context
 * and makes the UI camera ignore events. Closing it exits that context and lets UI events through
 * again.
 */
using UnityEngine;
using Rewired;
using QFSW.QC;

using PhantomBrigade.Data;

namespace PhantomBrigade.DebugConsole
{
    public class ConsoleInputContextSetter : MonoBehaviour
    {
        private QFSW.QC.QuantumConsole m_console;

        private void Awake()
        {
            m_console = GetComponent<QFSW.QC.QuantumConsole>();

            // Unsubscribing before subscribing keeps the handler from being attached twice.
            m_console.OnActivate -= OnActivate;
            m_console.OnActivate += OnActivate;

            m_console.OnDeactivate -= OnDeactivate;
            m_console.OnDeactivate += OnDeactivate;
        }

        private void OnActivate()
        {
            if (IDUtility.IsGameState("overworld"))
            {
                Contexts.sharedInstance.overworld.ReplaceSimulationTimeScale(0f);
            }
            InputHelper.EnterInputContext("DebugConsole");
            UICamera.ignoreAllEvents = true;
        }

        private void OnDeactivate()
        {
            InputHelper.ExitInputContext("DebugConsole");
            UICamera.ignoreAllEvents = false;
        }
    }
}
