/*
 * Groups the Action context's cleanup work into one Feature that registers
 * DestroyDestroyedActionSystem, built from the shared Contexts.
 */
#pragma warning disable 219
#pragma warning disable 1591

public sealed class ActionCleanupSystems : Feature {

    public ActionCleanupSystems(Contexts contexts) {
        Add(new DestroyDestroyedActionSystem(contexts));
    }
}
#pragma warning restore 219
#pragma warning restore 1591
