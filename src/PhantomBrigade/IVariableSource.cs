namespace PhantomBrigade
{
    /// <summary>
    /// The common base of the behavior trees' typed variable sources (IVariableSource&lt;T&gt;), so a
    /// node can hold a source without knowing its value type.
    /// </summary>
    public interface IVariableSource
    {
    }
}
