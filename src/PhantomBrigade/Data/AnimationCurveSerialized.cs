using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The plain form of an engine AnimationCurve that the YAML files hold: its keys and wrap modes.
    /// Converts both ways, so data blocks keep a curve for use and this copy for saving.
    /// </summary>
    public class AnimationCurveSerialized
    {
        public class Key
        {
            public float time;
            public float value;
            public float inTangent;
            public float outTangent;
        }

        public List<Key> keys = new List<Key>();
        public WrapMode preWrapMode = WrapMode.ClampForever;
        public WrapMode postWrapMode = WrapMode.ClampForever;

        public static implicit operator AnimationCurve(AnimationCurveSerialized source)
        {
            if (source == null)
                return null;

            var frames = new Keyframe[source.keys != null ? source.keys.Count : 0];
            for (int i = 0; i < frames.Length; i++)
            {
                var key = source.keys[i];
                frames[i] = new Keyframe(key.time, key.value, key.inTangent, key.outTangent);
            }

            return new AnimationCurve(frames) { preWrapMode = source.preWrapMode, postWrapMode = source.postWrapMode };
        }

        public static implicit operator AnimationCurveSerialized(AnimationCurve source)
        {
            if (source == null)
                return null;

            var result = new AnimationCurveSerialized { preWrapMode = source.preWrapMode, postWrapMode = source.postWrapMode };
            foreach (var frame in source.keys)
                result.keys.Add(new Key { time = frame.time, value = frame.value, inTangent = frame.inTangent, outTangent = frame.outTangent });
            return result;
        }
    }
}
