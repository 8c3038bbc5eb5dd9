namespace PhantomBrigade.Data
{
    /// <summary>
    /// The durations of actions under the names the path code compares with: a variable duration
    /// is the time the painted path takes at the unit's speed.
    /// </summary>
    public static class ActionDurationType
    {
        public const DurationType DependsOnPath = DurationType.Variable;
    }
}
