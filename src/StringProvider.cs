using Unity.Entities;

/// <summary>
/// Strings for entities: their components hold no managed strings, so a name is kept by the
/// entity manager against the entity.
/// </summary>
public static class StringProvider
{
    public static void SetOnEntity(Entity entity, EntityManager entityManager, string value)
    {
        entityManager.SetName(entity, value);
    }
}
