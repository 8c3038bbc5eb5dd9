/*
 * Callback receiving the player detection state enumeration from overworld components.
 */
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Linking
{
    public interface IOverworldPlayerDetectionStateLink
    {
        void OnPlayerDetectionState(PlayerDetectionStatus.DetectionState detectionState);
    }
}
