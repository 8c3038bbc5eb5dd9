/// <summary>
/// Builds matchers over UI entities by passing each call on to the Entitas Matcher for UIEntity.
/// </summary>
public sealed class UIMatcher {

    /// <summary>
    /// The indices are component positions from UIComponentsLookup, so with zero components none is
    /// currently valid.
    /// </summary>
    public static Entitas.IAllOfMatcher<UIEntity> AllOf(params int[] indices) {
        return Entitas.Matcher<UIEntity>.AllOf(indices);
    }

    /// <summary>
    /// These overloads combine existing matchers instead of component indices.
    /// </summary>
    public static Entitas.IAllOfMatcher<UIEntity> AllOf(params Entitas.IMatcher<UIEntity>[] matchers) {
        return Entitas.Matcher<UIEntity>.AllOf(matchers);
    }

    public static Entitas.IAnyOfMatcher<UIEntity> AnyOf(params int[] indices) {
        return Entitas.Matcher<UIEntity>.AnyOf(indices);
    }

    public static Entitas.IAnyOfMatcher<UIEntity> AnyOf(params Entitas.IMatcher<UIEntity>[] matchers) {
        return Entitas.Matcher<UIEntity>.AnyOf(matchers);
    }
}
