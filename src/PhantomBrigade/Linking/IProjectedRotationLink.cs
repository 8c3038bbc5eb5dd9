/*
 * Callback receiving a new projected rotation as a Quaternion.
 */
using UnityEngine;

namespace PhantomBrigade.Linking
{
    public interface IProjectedRotationLink
    {
        void OnProjectedRotation(Quaternion newRotation);
    }
}
