/*
 * Gives each new entity an Id equal to its creation index, in every context whose component types
 * include Id, by hooking that context's entity-created event.
 */
using Entitas;
using PhantomBrigade.Components;

public static class ContextsIdExtensions
{
    public static void SubscribeToId(this Contexts contexts) {
        foreach (IContext context in contexts.allContexts) {
            int index = System.Array.FindIndex(context.contextInfo.componentTypes, (type) => type == typeof(Id));
            if (index >= 0) {
                context.OnEntityCreated += AddID;
            }
        }
    }

    /// <summary>
    /// The cast relies on entities of the subscribed contexts implementing IIdEntity, which the
    /// component-type check in SubscribeToId is meant to guarantee.
    /// </summary>
    public static void AddID(IContext context, IEntity entity) {
        ((IIdEntity)entity).ReplaceId((int)entity.creationIndex);
    }
}
