using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A skin tint of pilots, with the alpha of its red and dark layers; only selectable tints are
    /// offered in the editor.
    /// </summary>
    public class DataContainerPilotTintSkin
    {
        public bool selectable = true;
        public Color color = new Color (1f, 1f, 1f, 1f);
        public float alphaRd = 1f;
        public float alphaDk = 1f;
    }
}
