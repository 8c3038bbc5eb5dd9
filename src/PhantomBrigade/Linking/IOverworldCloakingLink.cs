/*
 * Callback taking a boolean for whether the object is cloaked.
 */
using UnityEngine;

namespace PhantomBrigade.Linking
{
    public interface IOverworldCloakingLink
    {
        void OnCloaking(bool cloaked);
    }
}
