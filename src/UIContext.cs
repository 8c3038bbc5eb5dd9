/// <summary>
/// Creates the UI entity context from UIComponentsLookup, which has zero components, with a start
/// index of 0. SafeAERC handles entity reference counting, and a factory creates new UIEntity
/// instances.
/// </summary>
public sealed class UIContext : Entitas.Context<UIEntity> {
    public UIContext()
        : base(UIComponentsLookup.TotalComponents,
               0,
               new Entitas.ContextInfo("UI",
                       UIComponentsLookup.componentNames,
                       UIComponentsLookup.componentTypes),
               entity => new Entitas.SafeAERC(entity),
               () => new UIEntity()) {
    }
}
