/*
 * Callback receiving a new scale as a Vector3.
 */
using UnityEngine;

namespace PhantomBrigade.Linking
{
    public interface IScaleLink
    {
        void OnScale(Vector3 newScale);
    }
}
