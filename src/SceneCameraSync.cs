/*
 * A camera behaviour that also runs in edit mode. It registers itself as a static instance and
 * publishes its up direction to a global shader vector on every Update. In play mode, with in-game
 * control and developer mode on, it offers free-flight mouse and keyboard control. It can also
 * record two poses and tween between them with LeanTween. It keeps a list of saved frames (local
 * position, rotation and field of view) that can be added, overwritten and loaded. Heading and
 * pitch live in their own fields, seeded in Start, and each rotation change rebuilds the Euler
 * angles from them.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

using PhantomBrigade.Data;

[ExecuteInEditMode]
public class SceneCameraSync : MonoBehaviour
{
    //Basic
    public static SceneCameraSync instance;
    public float sensitivityX = 4.0f;
    public float sensitivityY = 4.0f;
    public float sensitivityXGamepad = 4.0f;
    public float sensitivityYGamepad = 4.0f;
    public float moveSpeed = 1.0f;
    public float moveSpeedMultiplierGamepad = 1f;

    private bool cameraUpdatedFirstTime = false;
    private bool limitMovement = false;

    /// <summary>
    /// Shifts the angle by one turn only when it leaves the ±360 range: 370 becomes 10 and -365
    /// becomes -5, while values inside are left alone.
    /// </summary>
    public static void WrapAngle(ref float angle)
    {
        if (angle < -360f)
        {
            angle += 360f;
        }
        if (angle > 360f)
        {
            angle -= 360f;
        }
    }

    //Saved frames
    [System.Serializable]
    public class CameraFrame
    {
        public string name;
        public Vector3 position = Vector3.zero;
        public Quaternion rotation = Quaternion.identity;
        /// <summary>
        /// Field of view restored to the Camera when the frame loads.
        /// </summary>
        public float fov = 35;
    }
    public List<CameraFrame> frames = new List<CameraFrame> {};
    /// <summary>
    /// Stays -1 until LoadFrame succeeds.
    /// </summary>
    public int frameSelectedLast = -1;

    //Shader
    private string shaderName = "_CameraUpForBillboards";
    private bool shaderIDSetup = false;
    /// <summary>
    /// Filled lazily on the first Update from shaderName, then reused.
    /// </summary>
    private int shaderID = 0;

    //Initialization
    void Awake()
    {
        // Entering play mode turns scene-camera mirroring off unless bypassDisableOnPlay is set,
        // and re-enables a disabled CinemachineBrain.
        if (Application.isPlaying)
        {
            if (mirrorSceneCamera && !bypassDisableOnPlay)
            {
                mirrorSceneCamera = false;
            }

            CinemachineBrain brain = gameObject.GetComponent<CinemachineBrain>();
            if (brain != null && !brain.enabled)
            {
                brain.enabled = true;
            }
        }   

        // Each Awake overwrites the static, so the last camera to wake is the one registered.
        instance = this;
        cameraUpdatedFirstTime = false;
    }

    private void OnEnable()
    {
        bool playmodeChanging = Utilities.isPlaymodeChanging;
    }
    
    void UpdateInEditor()
    {
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
    }

    //Dev Mode
    public bool mirrorSceneCamera = false;
    public bool mirrorAA = false;
    public bool mirrorAO = false;
    public bool mirrorSSR = false;
    public bool mirrorSceneCameraSetDirty = false;
    public bool enableIngameControl = false;
    public bool bypassDisableOnPlay;

    //HDG / PITCH - helper for keeping the camera rotation linear when wrapping on y axis
    private float mHdg = 0;
    private float mPitch = 0;

    void Start()
    {        
        //Set up initial rotation and fields
        mPitch = transform.localEulerAngles.x;
        mHdg = transform.localEulerAngles.y;
    }

    /// <summary>
    /// Saves the local pose and field of view of this object's Camera, leaves the name unset and
    /// appends the frame. Like the other frame methods, it turns mirroring off.
    /// </summary>
    public void SaveFrame()
    {
        CameraFrame frame = new CameraFrame();

        frame.position = transform.localPosition;
        frame.rotation = transform.localRotation;

        Camera camComponent = transform.GetComponent<Camera>();
        frame.fov = camComponent.fieldOfView;

        mirrorSceneCamera = false;

        frames.Add(frame);
    }

    public void OverwriteFrame(int index)
    {
        // The index must be within frames, since the List indexer throws otherwise.
        CameraFrame frame = frames[index];
        frame.position = transform.localPosition;
        frame.rotation = transform.localRotation;

        Camera camComponent = transform.GetComponent<Camera>();
        frame.fov = camComponent.fieldOfView;

        mirrorSceneCamera = false;
    }

    public void LoadFrame(int index)
    {
        // Out-of-range indexes are ignored and leave frameSelectedLast as it was; with an empty
        // list, Count - 1 is -1 and every index is rejected.
        if (index < 0 || index > frames.Count - 1)
        {
            return;
        }

        frameSelectedLast = index;
        transform.localPosition = frames[index].position;
        transform.localRotation = frames[index].rotation;

        Camera camComponent = transform.GetComponent<Camera>();
        camComponent.fieldOfView = frames[index].fov;

        mirrorSceneCamera = false;
    }

    public void UpdateImageEffects()
    {
    }

    void Update()
    {
        //Delete this instance if the camera is deleted
        if (transform == null)
        {
            OnDestroy();
        }

        //Set shader
        if (!shaderIDSetup)
        {
            shaderIDSetup = true;
            shaderID = Shader.PropertyToID(shaderName);
        }

        // Sends the camera's world-space up vector every Update, in edit mode too because of
        // ExecuteInEditMode.
        Shader.SetGlobalVector(shaderID, transform.TransformDirection(Vector3.up));

        //Free flight
        DataContainerSettingsDebug debugSettings = DataShortcuts.debug;
        // Missing debug settings count as developer mode.
        bool developerMode = debugSettings != null ? debugSettings.developerMode : true;

        if (Application.isPlaying && enableIngameControl && developerMode)
        {
            // While a tween runs, only Keypad5 is read, to cancel it, and manual flight is
            // ignored.
            if (LeanTween.isTweening(gameObject) == true)
            {
                //skip tween
                if (Input.GetKeyDown(KeyCode.Keypad5))
                {
                    LeanTween.cancel(gameObject);
                }
            }
            else
            {
                //move speed modifier
                float moveMultiplier = 1f;
                
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    moveMultiplier = 5f;
                }

                if (Input.GetKeyDown(KeyCode.Equals))
                {
                    // Plus and minus change speed by 1, or by 5 with Shift, floored at 0.1: speed
                    // 3 minus 5 gives 0.1.
                    moveSpeed = Mathf.Max(0.1f, moveSpeed + (Input.GetKey(KeyCode.LeftShift) ? 5 : 1));
                }

                if (Input.GetKeyDown(KeyCode.Minus))
                {
                    moveSpeed = Mathf.Max(0.1f, moveSpeed - (Input.GetKey(KeyCode.LeftShift) ? 5 : 1));
                }

                if (Input.GetKeyDown(KeyCode.Alpha0))
                {
                    transform.position = Vector3.zero;
                }

                //rotation control
                if (Input.GetMouseButton(1)) {
                    float x = Input.GetAxis("Mouse X") * sensitivityX;
                    float y = Input.GetAxis("Mouse Y") * sensitivityY;

                    ChangeHeading(x);
                    ChangePitch(-y);
                }

                //position control
                if (Input.GetKey(KeyCode.D))
                {
                    // Scaled by smoothDeltaTime, so moveSpeed is in units per second: speed 2 with
                    // Shift moves 10 units per second.
                    Strafe(moveMultiplier * moveSpeed * Time.smoothDeltaTime);
                }

                if (Input.GetKey(KeyCode.A))
                {
                    Strafe(-moveMultiplier * moveSpeed * Time.smoothDeltaTime);
                }

                if (Input.GetKey(KeyCode.W))
                {
                    MoveForwards(moveMultiplier * moveSpeed * Time.smoothDeltaTime);
                }

                if (Input.GetKey(KeyCode.S))
                {
                    MoveForwards(-moveMultiplier * moveSpeed * Time.smoothDeltaTime);
                }


                //- Save tween start
                if (Input.GetKeyDown(KeyCode.Keypad1))
                {
                    // Tween poses are stored in world space, unlike the saved frames, which are
                    // local.
                    tweenPositionFrom = transform.position;
                    tweenRotationFrom = transform.rotation;
                }

                //- Save tween end
                if (Input.GetKeyDown(KeyCode.Keypad2))
                {
                    tweenPositionTo = transform.position;
                    tweenRotationTo = transform.rotation;
                }

                //- Swap current cam position/rotation with tween start/end
                if (Input.GetKeyDown(KeyCode.Keypad3))
                {
                    Vector3 tempPos = tweenPositionFrom;
                    Quaternion tempRot = tweenRotationFrom;
                    tweenPositionFrom = tweenPositionTo;
                    tweenRotationFrom = tweenRotationTo;
                    tweenPositionTo = tempPos;
                    tweenRotationTo = tempRot;
                }

                //- Play tween
                if (Input.GetKeyDown(KeyCode.Keypad4))
                {
                    // Replays from the recorded start to the recorded end.
                    Tween();
                }
            }
        }
    }

    private void Tween()
    {
        if (LeanTween.isTweening(gameObject) == true)
        {
            LeanTween.cancel(gameObject);
        }


        // Duration is distance divided by moveSpeed, clamped to 0.5 to 20 seconds. For example, 30
        // units at speed 3 take 10 seconds, 100 units at speed 1 take 20, and a rotation-only
        // tween takes 0.5.
        float time = Mathf.Clamp(Vector3.Distance(tweenPositionFrom, tweenPositionTo) / moveSpeed, 0.5f, 20);
        LeanTween.value(gameObject, 0f, 1f, time).setEase(LeanTweenType.easeInOutSine).setOnUpdate(AnimateTween);
    }

    /// <summary>
    /// Receives the eased 0 to 1 value and blends position and rotation by the same fraction.
    /// </summary>
    void AnimateTween(float value)
    {
        transform.position = Vector3.Lerp(tweenPositionFrom, tweenPositionTo, value);
        transform.rotation = Quaternion.Lerp(tweenRotationFrom, tweenRotationTo, value);
    }

    Vector3 tweenPositionFrom;
    Vector3 tweenPositionTo;
    Quaternion tweenRotationFrom;
    Quaternion tweenRotationTo;

    void MoveForwards(float aVal)
    {
        // Moves along the camera's facing, so looking down also lowers the camera.
        transform.position += aVal * transform.forward;
    }

    void Strafe(float aVal)
    {
        transform.position += aVal * transform.right;
    }

    void ChangeHeight(float aVal)
    {
        transform.position += aVal * Vector3.up;
    }

    void ChangeHeading(float aVal)
    {
        mHdg += aVal;
        WrapAngle(ref mHdg);
        // Rebuilt from the stored angles with roll set to zero, so any existing roll is dropped on
        // the first mouse turn.
        transform.localEulerAngles = new Vector3(mPitch, mHdg, 0f);
    }

    void ChangePitch(float aVal)
    {
        mPitch += aVal;
        WrapAngle(ref mPitch);
        transform.localEulerAngles = new Vector3(mPitch, mHdg, 0f);
    }
}
