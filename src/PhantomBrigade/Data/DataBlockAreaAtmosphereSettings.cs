/*
 * Holds an area's atmosphere settings: a ground height and a four-component destruction mapping
 * vector.
 */
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockAreaAtmosphereSettings
    {
        public float groundHeight = 0f;
        public Vector4 destructionMapping = new Vector4(10f, 20f, 0f, 1f);
    }
}
