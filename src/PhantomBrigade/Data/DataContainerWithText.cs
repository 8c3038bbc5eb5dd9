using System;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A container whose display text lives in the text library: ResolveText reads it through
    /// DataManagerText, after loading and whenever the language changes.
    /// </summary>
    [Serializable]
    public abstract class DataContainerWithText : DataContainer
    {
        public abstract void ResolveText();
    }
}
