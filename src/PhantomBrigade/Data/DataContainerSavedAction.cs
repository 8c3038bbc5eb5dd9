/*
 * Holds a serializable snapshot of one action, covering its blueprint, owner, timing, target,
 * path, interpolants and blueprint-specific extras, plus small wrapper classes for single saved
 * values.
 */
using System;

using PhantomBrigade.Action.Components;

using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Entries live in the save's combatActions dictionary, and each receives its dictionary key
    /// after deserialization.
    /// </summary>
    [Serializable]
    public class DataContainerSavedAction : DataContainer
    {
        // Misc metadata for configuration reconstruction
        public string blueprint;

        // Owner
        public string ownerName;

        // Status
        public float startTime;
        public float duration;
        /// <summary>
        /// The flag tells whether the vector beside it holds a target, since a zero vector alone
        /// looks the same as a real point at the origin.
        /// </summary>
        public bool targetedPointUsed;
        public Vector3 targetedPoint;
        public bool targetedDirectionUsed;
        public Vector3 targetedDirection;

        // Targeted entity
        public string targetedEntityName;
        public string targetedSocketName;
        public string targetedHardpointName;

        // Path
        public MovementPath movementPath;

        // Interpolants
        public DataBlockSavedFloat directionInterpolant;
        public DataBlockSavedFloat offsetInterpolant;

        // Blueprint-specific data
        public DataBlockSavedActionMelee melee;
        public DataBlockSavedActionDash dash;
    }

    [Serializable]
    public class DataBlockSavedActionMelee
    {
        public bool isOffsetRight;
        public string shockwaveKey;
        public bool partUsed;
    }

    [Serializable]
    public class DataBlockSavedActionDash
    {
        public float durationDashOut;
        public float durationDashAlign;
    }

    /// <summary>
    /// Wrapping a value in a class lets it be left null; each wrapper keeps a parameterless
    /// constructor so a deserializer can create it before setting the field.
    /// </summary>
    [Serializable]
    public class DataBlockSavedInt
    {
        public int i;
        public DataBlockSavedInt(int i) => this.i = i;
        public DataBlockSavedInt() { }
    }

    [Serializable]
    public class DataBlockSavedFloat
    {
        public float f;
        public DataBlockSavedFloat(float f) => this.f = f;
        public DataBlockSavedFloat() { }
    }

    [Serializable]
    public class DataBlockSavedFloatNormalized
    {
        public float f;
        /// <summary>
        /// Clamps on construction, so 1.4 is stored as 1 and -0.2 as 0; the parameterless path and
        /// direct writes to f are not clamped.
        /// </summary>
        public DataBlockSavedFloatNormalized(float f) => this.f = Mathf.Clamp01(f);
        public DataBlockSavedFloatNormalized() { }
    }

    [Serializable]
    public class DataBlockSavedVector3
    {
        public Vector3 v;
        public DataBlockSavedVector3(Vector3 v) => this.v = v;
        public DataBlockSavedVector3() { }
    }
}
