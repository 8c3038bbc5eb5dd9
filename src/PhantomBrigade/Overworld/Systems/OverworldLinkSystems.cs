/*
 * Bundles twenty-three overworld link systems into one Entitas feature so they are registered and
 * run as a single unit. A Feature runs its child systems in the order they were added, so each
 * pass starts with position linking and ends with persistent garrison linking.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldLinkSystems : Feature
    {
        public OverworldLinkSystems(Contexts contexts)
        {
            // Order here is execution order: a system that reads state another one sets must be
            // added after it.
            Add(new PositionLinkSystem(contexts));
            Add(new RotationLinkSystem(contexts));
            Add(new DestructionLinkSystem(contexts));
            Add(new ScaleLinkSystem(contexts));
            Add(new CloakingLinkSystem(contexts));
            Add(new DeploymentLinkSystem(contexts));
            Add(new SelectionLinkSystem(contexts));
            Add(new HoverLinkSystem(contexts));
            Add(new VisibilityLinkSystem(contexts));
            Add(new PlayerKnownLinkSystem(contexts));
            Add(new PlayerRecognizedLinkSystem(contexts));
            Add(new WarObjectiveLinkSystem(contexts));
            Add(new WarBattleSiteLinkSystem(contexts));
            Add(new RecaptureLinkSystem(contexts));
            Add(new ThreatLevelLinkSystem(contexts));
            Add(new AIStateLinkSystem(contexts));
            Add(new PlayerDetectionStatusLinkSystem(contexts));
            Add(new AIAudioLinkSystem(contexts));
            Add(new InPlayerVisionRangeLinkSystem(contexts));
            Add(new InPlayerInteractionRangeLinkSystem(contexts));
            Add(new EventsAvailableLinkSystem(contexts));
            Add(new PersistentFactionLinkSystem(contexts));
            Add(new PersistentGarrisonLinkSystem(contexts));
        }
    }
}
