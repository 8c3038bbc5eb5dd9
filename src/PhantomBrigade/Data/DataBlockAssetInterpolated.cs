using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An effect placed between a host and a target: at interpolation along the way from host to
    /// target (0 at the host, 1 at the target) plus an offset, facing the target, after a delay.
    /// </summary>
    public class DataBlockAssetInterpolated
    {
        public string key;
        public float delay = -1f;
        public float interpolation;
        public Vector3 offset;
        public Vector3 scale = Vector3.one;

        public void GetFXTransform (Vector3 positionHost, Vector3 positionTarget, out Vector3 position, out Vector3 direction, out Vector3 scaleResult)
        {
            Vector3 difference = positionTarget - positionHost;
            position = positionHost + difference * Mathf.Clamp01 (interpolation) + offset;
            direction = difference.sqrMagnitude > 0.0001f ? difference.normalized : Vector3.forward;
            scaleResult = scale;
        }
    }
}
