/*
 * On enable, points the game camera at the player base's overworld position, found through the
 * single persistent PlayerBase entity, and does nothing if either entity or the position is
 * missing.
 */
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldCameraEnablingSystem : IEnableSystem
    {
        public void Enable()
        {
            PersistentEntity playerBasePersistent = Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.PlayerBase).GetSingleEntity();

            if (playerBasePersistent == null)
                return;

            OverworldEntity playerBaseOverworld = playerBasePersistent.GetLinkedOverworldEntity();

            if (playerBaseOverworld?.hasPosition == true)
                GameCameraSystem.SetTarget(playerBaseOverworld.position.v);
        }
    }
}
