/*
 * Callback receiving a new projected position as a Vector3.
 */
using UnityEngine;

namespace PhantomBrigade.Linking
{
    public interface IProjectedPositionLink
    {
        void OnProjectedPosition(Vector3 newPosition);
    }
}
