using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A colour variant of a pilot accessory: hue, saturation and brightness offsets of its two
    /// colours, and the opacity of its glass.
    /// </summary>
    public class DataBlockPilotAccessoryVariant
    {
        public Vector3 hsvPrimary = new Vector3 (0f, 0.5f, 0.5f);
        public Vector3 hsvSecondary = new Vector3 (0f, 0.5f, 0.5f);
        public float glassOpacityOverride;
    }
}
