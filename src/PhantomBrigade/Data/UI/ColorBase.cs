/*
 * Serializable colour settings: a main colour and hue, plus hover, press and lock colours with
 * their blend factors.
 */
using System;

using UnityEngine;

namespace PhantomBrigade.Data.UI
{
    [Serializable]
    public class ColorBase
    {
        public Color basisMain;
        public float hueMain;
        public Color basisHover;
        public Color basisPress;
        public Color basisLock;
        public float factorHover = 0.25f;
        public float factorPress = 0.25f;
        public float factorLock = 0.25f;
    }
}
