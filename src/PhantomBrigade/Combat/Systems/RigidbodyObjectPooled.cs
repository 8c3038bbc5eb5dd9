/*
 * Pooled wrapper around a Rigidbody on its own GameObject: the first retrieval creates it, later
 * retrievals reactivate the same object, and returning it deactivates the object.
 */
using PhantomBrigade.Functions.Equipment;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class RigidbodyObjectPooled : IObjectPoolType
    {
        public bool initialized;
        public Rigidbody rb;

        public void OnRetrieval()
        {
            // The Rigidbody is created lazily, once, with interpolation on, gravity off and Z
            // rotation frozen.
            if (!initialized)
            {
                initialized = true;
                rb = new GameObject().AddComponent<Rigidbody>();
                rb.interpolation = RigidbodyInterpolation.Interpolate;
                rb.useGravity = false;
                rb.constraints = RigidbodyConstraints.FreezeRotationZ;
            }
            rb.gameObject.SetActive(true);
        }

        public void OnReturn()
        {
            rb.gameObject.SetActive(false);
        }
    }
}
