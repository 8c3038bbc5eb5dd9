/*
 * Holds one language's display settings: its name, flag icon and font, visibility and group,
 * subtitle timing and width, UI text sizes, and switches for pseudolocalization, newline insertion
 * and italics.
 */
using System;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerTextLibraryCore : DataContainerUnique
    {
        public string name = "English";
        public string flag = "icon_flag_english";
        public string font = "default";
        public bool hidden;
        public int group;
        /// <summary>
        /// Both sector containers read this through their parent's core; italics are stripped when
        /// allowItalic is false.
        /// </summary>
        public bool insertNewLines;
        public string subtitleBuffer = string.Empty;
        public float subtitleFadeoutTime = 2f;
        public int widthSubtitle = 360;
        public int sizeSubtitle = 16;
        public int sizeHint = 16;
        public int sizeTooltipHeader = 16;
        public int sizeTooltipContent = 12;
        public int spacingTooltipHeader = 2;
        public bool pseudolocMode;
        public bool allowItalic = true;
    }
}
