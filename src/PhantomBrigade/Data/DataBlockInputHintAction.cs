namespace PhantomBrigade.Data
{
    /// <summary>
    /// One input action listed by an input hint; newline starts it on a new line of the list.
    /// </summary>
    public class DataBlockInputHintAction
    {
        public string action;
        public bool newline;
    }
}
