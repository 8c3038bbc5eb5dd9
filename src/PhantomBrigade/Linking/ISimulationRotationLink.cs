/*
 * Callback receiving a simulation rotation as a Quaternion.
 */
using UnityEngine;

namespace PhantomBrigade.Linking
{
    public interface ISimulationRotationLink
    {
        void OnSimulationRotation(Quaternion rotation);
    }
}
