/*
 * Stores a placed point with a rotation and a footprint that is either a circle or a rectangle,
 * and reduces that footprint to one radius.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockAreaLocation
    {
        public Vector3 point;
        public float rotation;
        [HideInInspector]
        public bool rect;
        public float sizeX = 9f;
        public float sizeY = 9f;

        private void Toggle() { rect = !rect; }

        /// <summary>
        /// For a circle, sizeX is already the radius. For a rectangle, the radius is half the
        /// longer side: 9 by 12 gives 6.
        /// </summary>
        public float GetRadius()
        {
            if (!rect)
                return sizeX;

            return Mathf.Max(sizeX, sizeY) * 0.5f;
        }
    }

}
