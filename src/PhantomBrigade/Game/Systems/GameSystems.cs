/*
 * Groups the game-context systems into one Feature that runs them in the order added. Cutscene
 * reactions and delayed actions come before cleanup, and campaign teardown runs last.
 */
using Entitas;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade.Game.Systems
{
    public sealed class GameSystems : Feature
    {
        public GameSystems(Contexts contexts)
        {
            Add(new DataLinkerInitSystem(contexts));

            Add(new CutsceneReactionSystem(contexts));
            Add(new DebugMessageSystem(contexts));
            Add(new DelayedActionSystem(contexts));
            Add(new AudioEventSystem(contexts));
            Add(new AnimationAudioSystem(contexts));
            Add(new GameCleanupSystems(contexts));

            Add(new RotationLinkSystem(contexts));

            Add(new GameCameraHeartbeatSystem());
            
            Add(new TeardownCampaignSystem(contexts));
        }
    }
}
