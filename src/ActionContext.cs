/// <summary>
/// Builds the Entitas Action context: 76 component slots and names/types from
/// ActionComponentsLookup, creation indices from 0, SafeAERC reference counting.
/// </summary>
public sealed class ActionContext : Entitas.Context<ActionEntity> {

    public ActionContext() : base(
        ActionComponentsLookup.TotalComponents,
        0,
        new Entitas.ContextInfo(
            "Action",
            ActionComponentsLookup.componentNames,
            ActionComponentsLookup.componentTypes
        ),
        entity => new Entitas.SafeAERC(entity),
        () => new ActionEntity()
    )
    {
    }
}
