/*
 * Callback receiving a new position as a Vector3.
 */
using UnityEngine;

namespace PhantomBrigade.Linking
{
    public interface IPositionLink
    {
        void OnPosition(Vector3 newPosition);
    }
}
