/*
 * Groups the overworld camera systems, which run in the order they are added.
 */
namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldCameraSystems : Feature
    {
        public OverworldCameraSystems(Contexts contexts) 
        {
            Add(new OverworldCameraMovementSystem());
            Add(new OverworldCameraFollowingSystem(contexts));
            Add(new OverworldCameraFocusRequestSystem(contexts));
        } 
    }
}
