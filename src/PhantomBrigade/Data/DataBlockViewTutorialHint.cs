using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A hint frame of a tutorial page: where the frame sits and how big it is, whether it blocks
    /// input, its text (own or reused, with input actions) and where that goes, its button, colour,
    /// and what it points at or highlights.
    /// </summary>
    public class DataBlockViewTutorialHint
    {
        public string id;

        public CIViewTutorialHint.FrameLocation frameLocation;
        public int framePositionX;
        public int framePositionY;
        public int frameSizeX = 256;
        public int frameSizeY = 128;
        public bool frameBlocksInput;
        public bool frameBoundary = true;
        public CIViewTutorialHint.FrameGradientMode frameGradientMode;
        public DataBlockTutorialHintHighlight frameHighlight;

        public string text;
        public DataBlockLocString textReused;
        public List<string> textInputActions;
        public CIViewTutorialHint.TextLocation textLocation;
        public int textWidth = -1;

        public CIViewTutorialHint.ButtonLocation buttonLocation;
        public Color color = new Color (1f, 1f, 1f, 1f);

        public DataBlockTutorialHintWorldAnchor worldAnchor;
        public DataBlockTutorialHintArrowCustom arrowCustom;
    }
}
