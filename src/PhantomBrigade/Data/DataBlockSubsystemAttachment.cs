using System;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An extra visual attached to a subsystem, placed relative to the subsystem's own visual.
    /// </summary>
    [Serializable]
    public class DataBlockSubsystemAttachment
    {
        public string key;
        public bool centered;
        public bool activated;

        public Vector3 position = Vector3.zero;
        public Vector3 rotation = Vector3.zero;
        public Vector3 scale = Vector3.one;

        /// <summary>
        /// Mode 0 sets the position, 1 the rotation, 2 the scale, and -1 the position in the
        /// attachment's rotated frame. With offset, the input is added to the current value instead
        /// of replacing it.
        /// </summary>
        public void SetVector (int mode, bool offset, Vector3 input)
        {
            if (mode == -1)
            {
                Vector3 inputLocal = Quaternion.Euler (rotation) * input;
                position = offset ? position + inputLocal : inputLocal;
            }
            else if (mode == 0)
                position = offset ? position + input : input;
            else if (mode == 1)
                rotation = offset ? rotation + input : input;
            else if (mode == 2)
                scale = offset ? scale + input : input;
        }

        /// <summary>
        /// Same as SetVector, for one axis named "x", "y" or "z".
        /// </summary>
        public void SetVectorAxis (int mode, bool offset, float input, string axis)
        {
            int index = GetAxisIndex (axis);
            if (index < 0)
                return;

            if (mode == -1)
            {
                var inputVector = Vector3.zero;
                inputVector[index] = input;
                SetVector (mode, offset, inputVector);
                return;
            }

            Vector3 value = mode == 0 ? position : mode == 1 ? rotation : mode == 2 ? scale : Vector3.zero;
            value[index] = offset ? value[index] + input : input;
            if (mode == 0 || mode == 1 || mode == 2)
                SetVector (mode, false, value);
        }

        /// <summary>
        /// Mirrors the attachment across the plane of the given axis. With global, the position is
        /// mirrored too; otherwise only the orientation flips, in place.
        /// </summary>
        public void Mirror (string axis, bool global = true)
        {
            int index = GetAxisIndex (axis);
            if (index < 0)
                return;

            if (global)
                position[index] = -position[index];

            // Mirroring across an axis plane negates the rotation around the two other axes.
            for (int i = 0; i < 3; ++i)
            {
                if (i != index)
                    rotation[i] = -rotation[i];
            }
        }

        private static int GetAxisIndex (string axis)
        {
            if (string.IsNullOrEmpty (axis))
                return -1;
            switch (axis.Trim ().ToLowerInvariant ())
            {
                case "x": return 0;
                case "y": return 1;
                case "z": return 2;
            }
            return -1;
        }
    }
}
