/*
 * Serialized switches and inputs for an area's slice shading, background terrain and altitude
 * checks. The last two are on by default.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockAreaCore
    {
        public bool sliceShadingUsed;

        public Vector4 sliceShadingInputs = new Vector4(0f, 0f, 0f, 0f);

        public bool backgroundTerrainUsed = true;

        public bool altitudeChecked = true;
    }
}
