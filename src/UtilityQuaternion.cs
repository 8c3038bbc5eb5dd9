using UnityEngine;

/// <summary>
/// Quaternion helpers.
/// </summary>
public static class UtilityQuaternion
{
    /// <summary>
    /// Eases a rotation toward the target like Mathf.SmoothDamp, damping the four components
    /// together; velocity carries the rate of change between calls. The target is taken on the
    /// same hemisphere as the current rotation, so it turns the short way round.
    /// </summary>
    public static Quaternion SmoothDamp(Quaternion current, Quaternion target, ref Quaternion velocity, float smoothTime, float maxSpeed, float deltaTime)
    {
        if (deltaTime <= 0f)
            return current;

        float dot = Quaternion.Dot(current, target);
        float sign = dot > 0f ? 1f : -1f;
        target.x *= sign;
        target.y *= sign;
        target.z *= sign;
        target.w *= sign;

        var result = new Vector4(
            Mathf.SmoothDamp(current.x, target.x, ref velocity.x, smoothTime, maxSpeed, deltaTime),
            Mathf.SmoothDamp(current.y, target.y, ref velocity.y, smoothTime, maxSpeed, deltaTime),
            Mathf.SmoothDamp(current.z, target.z, ref velocity.z, smoothTime, maxSpeed, deltaTime),
            Mathf.SmoothDamp(current.w, target.w, ref velocity.w, smoothTime, maxSpeed, deltaTime)).normalized;

        // Keeps the velocity tangent to the unit sphere, so it does not build up along the
        // rotation itself.
        var velocityVector = new Vector4(velocity.x, velocity.y, velocity.z, velocity.w);
        velocityVector -= Vector4.Dot(velocityVector, result) * result;
        velocity = new Quaternion(velocityVector.x, velocityVector.y, velocityVector.z, velocityVector.w);

        return new Quaternion(result.x, result.y, result.z, result.w);
    }
}
