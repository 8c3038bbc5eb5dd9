namespace PhantomBrigade
{
    /// <summary>
    /// The saved state of one behavior tree node, read by GetState and written back by ApplyState.
    /// </summary>
    public interface IBTNodeData
    {
    }
}
