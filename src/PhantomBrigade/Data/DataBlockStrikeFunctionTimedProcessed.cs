/*
 * Tracks the progress of one timed strike function: its source, normalized time and completion
 * flag.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockStrikeFunctionTimedProcessed
    {
        public bool completed = false;
        public float timeNormalized = 0f;
        public DataBlockStrikeFunctionTimed source;
    }
}
