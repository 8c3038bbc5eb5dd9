/*
 * Each LateUpdate sets this object's local Z to the controller's local Z times amplifier, clamped
 * to ±drivenRange. X and Y are kept.
 */
using UnityEngine;

public class localPositionConstraint : MonoBehaviour
{
	public Transform controller;

	public float amplifier = -10f;

	public float drivenRange = 10f;

	public Transform driven;

	private void Start()
	{
		// Overrides any driven value set in the inspector.
		driven = base.transform;
	}

	private void LateUpdate()
	{
		if (controller != null && driven != null)
		{
			// With the defaults, a controller Z of 0.3 gives -3, and 1.5 gives -15, which is
			// clamped to -10.
			float drivenZ = Mathf.Clamp(controller.localPosition.z * amplifier, 0f - drivenRange, drivenRange);
			Vector3 localPosition = new Vector3(driven.localPosition.x, driven.localPosition.y, drivenZ);
			driven.localPosition = localPosition;
		}
	}
}
