using UnityEngine;

namespace PhantomBrigade
{
    /// <summary>
    /// Launch solutions for projectiles that fly an arc under gravity instead of a straight line.
    /// </summary>
    public static class BallisticsUtility
    {
        /// <summary>
        /// Finds the launch velocity and the gravity that carry a projectile from start to target
        /// at a fixed horizontal speed, rising to arcPeak above the higher of the two points before
        /// coming down on the target. Gravity is a positive downward acceleration. Fails when the
        /// lateral speed is not positive, the target is straight above or below the start, or the
        /// peak lies below the target.
        /// </summary>
        public static bool SolveBallisticArcLateral(Vector3 start, float lateralSpeed, Vector3 target, float arcPeak, out Vector3 fireVelocity, out float gravity)
        {
            fireVelocity = Vector3.zero;
            gravity = 0f;

            Vector3 lateral = new Vector3(target.x - start.x, 0f, target.z - start.z);
            float lateralDistance = lateral.magnitude;
            if (lateralSpeed <= 0f || lateralDistance < 1e-4f)
                return false;

            float time = lateralDistance / lateralSpeed;
            float peak = Mathf.Max(start.y, target.y) + arcPeak;
            float rise = peak - start.y;
            float drop = peak - target.y;
            if (rise < 0f || drop < 0f)
                return false;

            // With y(t) = start.y + vy * t - gravity * t * t / 2, the peak height gives
            // vy = sqrt(2 * gravity * rise); landing on the target at the flight time then gives
            // sqrt(gravity) = (sqrt(2 * rise) + sqrt(2 * drop)) / time, the root whose peak comes
            // before the landing.
            float gravityRoot = (Mathf.Sqrt(2f * rise) + Mathf.Sqrt(2f * drop)) / time;
            gravity = gravityRoot * gravityRoot;
            float verticalSpeed = gravityRoot * Mathf.Sqrt(2f * rise);

            fireVelocity = lateral / lateralDistance * lateralSpeed + Vector3.up * verticalSpeed;
            return true;
        }
    }
}
