/*
 * Wraps one cleanup system, built from the shared contexts, in an Entitas feature.
 */
using Entitas;

public sealed class AICleanupSystems : Feature {

    public AICleanupSystems(Contexts contexts) {
        Add(new DestroyDestroyedAISystem(contexts));
    }
}
