/*
 * Callback taking a boolean for whether the object is deployed.
 */
using UnityEngine;

namespace PhantomBrigade.Linking
{
    public interface IOverworldDeploymentLink
    {
        void OnDeployment(bool deployed);
    }
}
