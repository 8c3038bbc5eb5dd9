using Entitas;

/// <summary>
/// Marks which asset an entity should be linked to, in both contexts.
/// </summary>
[Overworld, Combat]
public sealed class AssetKey : IComponent
{
    public string key;
}
