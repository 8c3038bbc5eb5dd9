/*
 * Marks components as belonging to the Persistent context. It also groups that context's cleanup
 * work, currently one destroy system, into a single Feature.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

public sealed class PersistentAttribute : ContextAttribute {
    public PersistentAttribute() : base("Persistent") {}
}

public sealed class PersistentCleanupSystems : Feature {
    public PersistentCleanupSystems(Contexts contexts) {
        Add(new DestroyDestroyedPersistentSystem(contexts));
    }
}
