/// <summary>
/// Bundles the six overworld cleanup systems into one Feature that runs them in the order added.
/// Entities flagged Destroyed are therefore removed last, after the request and trigger entities.
/// </summary>
public sealed class OverworldCleanupSystems : Feature {

    public OverworldCleanupSystems(Contexts contexts) {
        Add(new DestroyMovementAttemptRequestOverworldSystem(contexts));
        Add(new DestroyTargetingAttemptRequestOverworldSystem(contexts));
        Add(new DestroyGraphLoadRequestOverworldSystem(contexts));
        Add(new DestroyTriggerEnterOverworldSystem(contexts));
        Add(new DestroyTriggerExitOverworldSystem(contexts));
        Add(new DestroyDestroyedOverworldSystem(contexts));
    }
}
