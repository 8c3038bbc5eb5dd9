using System;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A saved value that moves towards a target: the current value and the target it eases to.
    /// </summary>
    [Serializable]
    public class DataBlockFloatCurrentTarget
    {
        public float current;
        public float target;
    }
}
