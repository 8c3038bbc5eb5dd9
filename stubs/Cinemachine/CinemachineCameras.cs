// Stand-in for Cinemachine's virtual cameras and brain: keeps the settings the game sets; the brain puts its camera where the live virtual camera is, with its field of view, and blends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        void UpdateCameraState(Vector3 worldUp, float deltaTime);
    }

    public struct LensSettings
    {
        public float FieldOfView;
        public float NearClipPlane;
        public float FarClipPlane;
        public Vector2 SensorSize;
    }

    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut }

        public Style m_Style;
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        // Enabled cameras in the order they came on; the brain treats the latest as the live one.
        internal static readonly List<CinemachineVirtualCameraBase> enabledCameras = new List<CinemachineVirtualCameraBase>();

        public Transform m_LookAt;
        public Transform m_Follow;
        public bool PreviousStateIsValid { get; set; }

        protected virtual void OnEnable()
        {
            enabledCameras.Remove(this);
            enabledCameras.Add(this);
        }

        protected virtual void OnDisable()
        {
            enabledCameras.Remove(this);
            PreviousStateIsValid = false;
        }

        // Nothing is computed: the stand-in has no camera state to blend.
        public virtual void UpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            PreviousStateIsValid = true;
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        // The lens as a camera in the scene holds it: the field of view the game resets to.
        public LensSettings m_Lens = new LensSettings { FieldOfView = 40f };

        // The pipeline stages live on this camera's object or below it.
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            return GetComponentInChildren<T>();
        }
    }

    public class CinemachineClearShot : CinemachineVirtualCameraBase { }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain;
        public float m_FrequencyGain;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend;

        private Camera outputCamera;

        public Camera OutputCamera
        {
            get
            {
                if (outputCamera == null)
                    outputCamera = GetComponent<Camera>();
                return outputCamera;
            }
        }

        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                var cameras = CinemachineVirtualCameraBase.enabledCameras;
                return cameras.Count > 0 ? cameras[cameras.Count - 1] : null;
            }
        }

        // Each frame while on, after the game has moved its cameras: the output camera cut to the live one.
        private void LateUpdate()
        {
            if (!(ActiveVirtualCamera is CinemachineVirtualCameraBase live))
                return;
            transform.SetPositionAndRotation(live.transform.position, live.transform.rotation);
            if (live is CinemachineVirtualCamera lens && OutputCamera != null)
                OutputCamera.fieldOfView = lens.m_Lens.FieldOfView;
        }
    }
}
