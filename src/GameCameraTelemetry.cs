/*
 * Each LateUpdate, measures how far this transform moved and how many degrees it turned since the
 * previous frame. When smoothing is on, it eases the published values toward those measurements at
 * a rate read from the camera settings data and snaps tiny results to zero.
 */
using PhantomBrigade.Data;
using UnityEngine;

public class GameCameraTelemetry : MonoBehaviour
{
	public float movementSpeed;
	public float angularSpeed;

	public bool linkToWWise = true;
	public bool smoothedAverage = true;

    Vector3 lastPosition;
    Vector3 positionDelta;
    Quaternion lastRotation;

	float currentMovement;
	float currentAngular; 

	void LateUpdate()
    {
		positionDelta = transform.position - lastPosition; 
		lastPosition = transform.position;

		// This is distance per frame, not per second, so the same camera motion reads larger at
		// lower frame rates.
		movementSpeed = Mathf.Abs(positionDelta.magnitude);

		angularSpeed = Quaternion.Angle(transform.rotation, lastRotation);
		lastRotation = transform.rotation;

		if (smoothedAverage)
        {
			float smoothing = DataLinker<DataContainerSettingsCamera>.data.cameraTelemetrySmoothing;
			// The blend factor is smoothing times frame time: smoothing 10 at 0.016 s gives t =
			// 0.16, and Mathf.SmoothStep clamps t to 0..1.
			currentAngular = Mathf.SmoothStep(currentAngular, angularSpeed, smoothing * Time.deltaTime);
			currentMovement = Mathf.SmoothStep(currentMovement, movementSpeed, smoothing * Time.deltaTime);

			// Without this cutoff the eased value only creeps toward zero and never settles at
			// exactly 0 when the camera stops.
			if (currentAngular < 0.001f)
				currentAngular = 0;
			
			if (currentMovement < 0.001f)
				currentMovement = 0;

			movementSpeed = currentMovement;
			angularSpeed = currentAngular;
		}
    }
}
