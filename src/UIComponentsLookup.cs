/// <summary>
/// Declares that the UI context has no components: the count is zero and both the name and type
/// arrays are empty.
/// </summary>
public static class UIComponentsLookup {
    public const int TotalComponents = 0;

    public static readonly string[] componentNames = { };

    public static readonly System.Type[] componentTypes = { };
}
