/*
 * Callback receiving a simulation position as a Vector3.
 */
using UnityEngine;

namespace PhantomBrigade.Linking
{
    public interface ISimulationPositionLink
    {
        void OnSimulationPosition(Vector3 position);
    }
}
