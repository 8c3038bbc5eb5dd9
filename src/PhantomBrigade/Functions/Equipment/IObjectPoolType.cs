namespace PhantomBrigade.Functions.Equipment
{
    /// <summary>
    /// Pooled objects reset their state in these hooks on every reuse.
    /// </summary>
    public interface IObjectPoolType
    {
        // Called after object is retrieved from the pool
        void OnRetrieval();

        // Called before object is returned onto the pool
        void OnReturn();
    }
}
