using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A page of a tutorial: its depth offsets, background, whether it can be skipped and whether
    /// the camera can move, its central text or hint, and the effects it runs the first time it
    /// is shown.
    /// </summary>
    public class DataBlockViewTutorialPage
    {
        public string id;
        public int depthBackground;
        public int depthForeground;

        public bool skippable = true;
        public bool cameraInputPermitted;

        public bool backgroundUsed = true;
        public bool backgroundBlur;
        public Color backgroundColor = new Color (0f, 0f, 0f, 0.5f);

        public DataBlockViewTutorialText center;
        public DataBlockViewTutorialHint hint;

        public DataBlockViewTutorialEffectsCombat effectsCombat;
        public DataBlockViewTutorialEffectsOverworld effectsOverworld;
    }
}
