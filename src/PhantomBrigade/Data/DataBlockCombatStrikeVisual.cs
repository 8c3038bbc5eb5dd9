/*
 * Groups a combat strike's visual setup: timed functions, a linker asset, an animation clip, and a
 * local start position and rotation.
 */
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockCombatStrikeVisual
    {
        /// <summary>
        /// Has no initializer, so it stays null unless the data sets it.
        /// </summary>
        public List<DataBlockStrikeFunctionTimed> functionsTimed;
        public DataBlockResourceStrikeLinker linker = new DataBlockResourceStrikeLinker();
        public DataBlockResourceAnimationClip animation = new DataBlockResourceAnimationClip();
        public Vector3 startPositionLocal = new Vector3(0f, 100f, -200f);
        public Vector3 startRotationLocal = new Vector3(0f, 0f, 0f);
    }
}
