using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A livery: three colors whose alpha is the blend factor, three material vectors (smoothness
    /// in x to z, metalness in w) and an effect vector, all handed to the unit shaders.
    /// </summary>
    public class DataContainerEquipmentLivery : DataContainer
    {
        public bool hidden;
        public int rating = 1;

        public Color colorPrimary = new Color (1f, 1f, 1f, 1f);
        public Color colorSecondary = new Color (1f, 1f, 1f, 1f);
        public Color colorTertiary = new Color (1f, 1f, 1f, 1f);

        public Vector4 materialPrimary = Vector4.zero;
        public Vector4 materialSecondary = Vector4.zero;
        public Vector4 materialTertiary = Vector4.zero;

        public Vector4 effect = Vector4.zero;
    }
}
