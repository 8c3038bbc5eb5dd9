/*
 * Defines the credits data: a unique container holding named groups. Each group has free text and
 * a list of entries, and an entry's title text is filled at runtime rather than serialized.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

using UnityEngine;
using Random = System.Random;

namespace PhantomBrigade.Data
{
    public class DataContainerCredits : DataContainerUnique
    {
        public List<DataBlockCreditsGroup> groups;
        
        private void OnRedrawNeeded()
        {
            // Redraws only during play mode and only when a credits view instance exists, so data
            // changes outside play mode touch no view.
            if (Application.isPlaying && CIViewCredits.ins != null)
            {
                CIViewCredits.ins.Redraw(false);
            }
        }
    }

    public class DataBlockCreditsGroup
    {
        public string name;

        [Multiline(10)]
        public string text;

        public List<DataBlockCreditsEntry> entries;
    }

    public class DataBlockCreditsEntry
    {
        public string name;
        public string titleKey;

        [YamlIgnore]
        public string titleText;
        
        /// <summary>
        /// Fixed color from hue 0.55, half saturation and full value; it is computed on each read
        /// and never stored.
        /// </summary>
        private Color GetLocColor => Color.HSVToRGB(0.55f, 0.50f, 1.00f);
    }
}
