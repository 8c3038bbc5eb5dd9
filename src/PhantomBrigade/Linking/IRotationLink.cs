/*
 * Callback receiving a new rotation as a Quaternion.
 */
using UnityEngine;

namespace PhantomBrigade.Linking
{
    public interface IRotationLink
    {
        void OnRotation(Quaternion newRotation);
    }
}
