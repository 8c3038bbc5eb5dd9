/*
 * Groups the overworld action systems into one feature, which runs its children in the order they
 * are added. Progress, cancellation, completion and termination run first, then the view links for
 * creation, activation, progress and destruction.
 */
using Entitas;
using Entitas.VisualDebugging.Unity;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldActionSystems : Feature
    {
        public OverworldActionSystems(Contexts contexts)
        {
            Add(new OverworldActionProgressSystem(contexts));
            Add(new OverworldActionCancellationEventSystem(contexts));
            Add(new OverworldActionCompletionEventSystem(contexts));
            Add(new OverworldActionTerminationSystem(contexts));
			
            Add(new OverworldActionCreationLink(contexts));

            Add(new OverworldActionActivationLink(contexts));
            Add(new OverworldActionProgressLink(contexts));
            Add(new OverworldActionDestructionLink(contexts));
        }
    }
}
