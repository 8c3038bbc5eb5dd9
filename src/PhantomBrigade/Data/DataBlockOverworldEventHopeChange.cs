/*
 * Holds one integer offset for hope, zero by default.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventHopeChange
    {
        public int offset;
    }
}
