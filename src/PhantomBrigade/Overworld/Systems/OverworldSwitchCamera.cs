/*
 * Puts the game camera into overworld mode when this system is enabled and back into combat mode
 * when it is disabled; the constructor takes the contexts but keeps nothing.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Game.Systems;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldSwitchCamera : IEnableSystem, IDisableSystem
    {
        public OverworldSwitchCamera(Contexts contexts)
        {
            
        }

        public void Enable()
        {
            GameCameraSystem.EnableOverworldCameraMode();
        }

        public void Disable()
        {
            GameCameraSystem.EnableCombatCameraMode();
        }
    }
}
