/*
 * Moves this object each late update toward a goal point: the target plus an offset, a point
 * relative to a fallback transform, or a position set from outside. It can snap there, move at a
 * fixed speed, or, in orbital mode, steer around the fallback point with the help of a hidden
 * helper transform.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour
{
	public Transform target;
	public Transform fallbackTransform;
	public Vector3 fallbackOffset;

    public Vector3 offset = new Vector3(0, 7.5f, 0);
	public bool orbital;
	public float orbitRadius = 30;
	public float orbitRadiusCorrection = 0.5f;
	public float orbitRotationSpeed = 10f;
	public float followSpeed;
	public bool immediate = true;
	public bool useTargetTransform = true;

	private Vector3 targetPosition;
	private Vector3 orbitTarget;
	private Transform helper;

	private static Transform helperParent;

    public void SetTargetPosition (Vector3 position)
    {
        targetPosition = position + offset;
    }

    public void LateUpdate()
	{
		// Check if helpers are created

		if (helperParent == null)
        {
			helperParent = new GameObject("FollowTarget_Helpers_Holder").transform;
        }

		if (helper == null)
        {
			helper = new GameObject("FollowTarget_helper").transform;
			helper.parent = helperParent;
        }

		if (useTargetTransform)
        {
			if (target != null)
			{
				targetPosition = target.position + offset;
			}
			else
			{
				if (fallbackTransform == null)
				{
					fallbackTransform = this.transform;
				}

				// With no separate fallback the goal stays as it is, keeping the last value from
				// SetTargetPosition.
				if (fallbackTransform != this.transform)
				{
					targetPosition = fallbackTransform.TransformPoint(fallbackOffset);
				}
			}			
        }

		if (immediate)
		{
			transform.position = targetPosition;
			return;
		}

		if (orbital && target != null)
		{
			helper.position = (fallbackTransform != null ? fallbackTransform : transform).TransformPoint(0.0f, fallbackOffset.y, 0.0f);
			Vector3 diff = helper.InverseTransformPoint(target.position);
			float angle_y = Mathf.Atan2 (diff.x, diff.z) * Mathf.Rad2Deg;
			// Each frame the helper turns a fraction of the way toward the target, scaled by
			// orbitRotationSpeed. The goal is the point orbitRadius units ahead of the helper.
			helper.Rotate(0, angle_y * Time.deltaTime * orbitRotationSpeed, 0);
			orbitTarget = helper.transform.position + helper.transform.forward * orbitRadius;

			transform.position = Vector3.MoveTowards(transform.position, orbitTarget, Time.deltaTime * orbitRadiusCorrection);
		}
		else
        {
			transform.position = Vector3.MoveTowards(transform.position, targetPosition, Time.deltaTime * followSpeed);
		}
	}
}
