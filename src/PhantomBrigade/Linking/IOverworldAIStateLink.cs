/*
 * Callback receiving an agent AI state description from overworld components.
 */
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Linking
{
    public interface IOverworldAIStateLink
    {
        void OnAIState(AgentAIState.StateDescription state);
    }
}
