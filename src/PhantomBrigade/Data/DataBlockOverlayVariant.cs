using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A variant of a portrait overlay: the colour and inputs of the filter drawn over it.
    /// </summary>
    public class DataBlockOverlayVariant
    {
        public Color filterColor = new Color (1f, 1f, 1f, 1f);
        public Vector4 filterInputs;
    }
}
