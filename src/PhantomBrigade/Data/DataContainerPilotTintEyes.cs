using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An eye tint of pilots, with its main and secondary colours; only selectable tints are
    /// offered in the editor.
    /// </summary>
    public class DataContainerPilotTintEyes
    {
        public bool selectable = true;
        public Color colorMain = new Color (1f, 1f, 1f, 1f);
        public Color colorSecondary = new Color (1f, 1f, 1f, 1f);
    }
}
