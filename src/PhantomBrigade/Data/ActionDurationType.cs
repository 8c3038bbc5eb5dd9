namespace PhantomBrigade.Data
{
    /// <summary>
    /// Whether an action lasts the duration its data gives, or as long as its painted path takes
    /// at the unit's speed.
    /// </summary>
    public enum ActionDurationType
    {
        Fixed,
        DependsOnPath,
    }
}
