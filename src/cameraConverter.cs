/*
 * Each LateUpdate copies a Transform's local scale onto the cameras: x is near clip, y far clip,
 * and z is field of view for the Camera but focal length for the Cinemachine lens.
 */
using Cinemachine;
using Unity;
using UnityEngine;


public class cameraConverter : MonoBehaviour {
	[SerializeField]
	public Camera cam;
	public CinemachineVirtualCamera vCam;
	public Transform camSettings;
	public bool debug;
	void LateUpdate () {
		if(camSettings != null){
			if(cam != null){
				cam.nearClipPlane = camSettings.localScale.x;
				cam.farClipPlane = camSettings.localScale.y;
				cam.fieldOfView = camSettings.localScale.z;
			}

			if(vCam != null){
				vCam.m_Lens.NearClipPlane = camSettings.localScale.x;
				vCam.m_Lens.FarClipPlane = camSettings.localScale.y;
				vCam.m_Lens.FieldOfView = FocalLengthToVerticalFOV(_focalLength: camSettings.localScale.z, sensorSize: vCam.m_Lens.SensorSize.y);
			}

			// Logged even when debug is off.
			if(cam == null && vCam == null){
				Debug.Log("\n"+"No camera allocated. Please check "+this);
			}

		}else{
			if(debug){Debug.Log("\n"+"camSettings is null. Please check "+this);}
		}
	}

	float FocalLengthToVerticalFOV(float _focalLength, float sensorSize)
    {
        if (_focalLength < 0.001f)
        {
            return 180f;
        }

        // 360/π turns the arctangent into a full vertical angle in degrees: focal 24 with sensor
        // 24 gives 2·atan(0.5) ≈ 53.1°; a focal length under 0.001 returns 180.
        return 114.59156f * Mathf.Atan(sensorSize * 0.5f / _focalLength);
    }
}
