/*
 * Each frame copies one camera's field of view onto another, skipping while either is unassigned.
 */
using UnityEngine;

public class CameraInternals : MonoBehaviour {

	public Camera cameraToControl;
	public Camera cameraToReference;

	public void Update(){
		if (cameraToControl == null || cameraToReference == null)
			return;
		cameraToControl.fieldOfView = cameraToReference.fieldOfView;

	}

}
