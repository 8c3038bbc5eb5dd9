/*
 * Bundles the five input cleanup systems into one Feature, so a single Cleanup call on it runs
 * each in the order added.
 */
using Entitas;

public sealed class InputCleanupSystems : Feature {
    public InputCleanupSystems(Contexts contexts) {
        Add(new DestroyUnitToSensorProximityInputSystem(contexts));
        Add(new DestroyActionSelectInputSystem(contexts));
        Add(new DestroyActionCancelInputSystem(contexts));
        Add(new DestroyActionCameraMoveInputSystem(contexts));
        Add(new DestroyActionConfirmInputSystem(contexts));
    }
}
