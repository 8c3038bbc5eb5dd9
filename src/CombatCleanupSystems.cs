/// <summary>
/// Groups the combat context's cleanup systems into one feature, which Entitas runs in the order
/// they are added. The first three target trigger enter, stay and exit data, and the middle eleven
/// strip collision and spawn-request components.
/// </summary>
public sealed class CombatCleanupSystems : Feature
{
    public CombatCleanupSystems(Contexts contexts)
    {
        Add(new DestroyTriggerEnterCombatSystem(contexts));
        Add(new DestroyTriggerStayCombatSystem(contexts));
        Add(new DestroyTriggerExitCombatSystem(contexts));
        Add(new RemoveCollisionPenetratingCombatSystem(contexts));
        Add(new RemoveCollisionDamageScaleCombatSystem(contexts));
        Add(new RemoveCollisionEnterCombatSystem(contexts));
        Add(new RemoveCollisionSourceCombatSystem(contexts));
        Add(new RemoveCollidedEntityCombatSystem(contexts));
        Add(new RemoveCollisionContactPointCombatSystem(contexts));
        Add(new RemoveCollisionImpulseCombatSystem(contexts));
        Add(new RemoveCollisionImpactVectorCombatSystem(contexts));
        Add(new RemoveCollisionRelativeVelocityCombatSystem(contexts));
        Add(new RemoveCollisionOtherCombatSystem(contexts));
        Add(new RemoveSpawnRequestCombatSystem(contexts));
        // Added last, so destroyed-flagged entities are destroyed only after every removal system
        // above has run in the same cleanup pass.
        Add(new DestroyDestroyedCombatSystem(contexts));
    }
}
