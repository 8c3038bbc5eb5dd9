using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A hair tint of pilots; only selectable tints are offered in the editor.
    /// </summary>
    public class DataContainerPilotTintHair
    {
        public bool selectable = true;
        public Color color = new Color (1f, 1f, 1f, 1f);
    }
}
