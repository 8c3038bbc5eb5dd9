/*
 * Stores named poses as lists of joint-name and local-rotation pairs, and applies them to the
 * joints found under a target object. TransformToPose matches each stored orientation to a joint
 * by name. In edit mode it sets the rotations and the target position at once; at play time it
 * tweens the rotations with LeanTween and corrects the target position every frame until a
 * coroutine clears the busy flag after duration. BakePose writes the current joint rotations back
 * into the pose named poseNameCurrent. UpdateJoints rebuilds the joint list from the PoseJoint
 * components under target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0649

public class PoseManager : MonoBehaviour
{
    [System.Serializable]
    public class PoseJointContainer
    {
        public string name;
        public Transform transform;
    }

    [System.Serializable]
    public class PosePrimaryContainer
    {
        public string name;
        public List<PoseOrientationContainer> orientations;
    }

    [System.Serializable]
    public class PoseOrientationContainer
    {
        public string name;
        public Quaternion rotation;
    }

    public List<PoseJointContainer> joints;
    public List<PosePrimaryContainer> poses;

    public string poseNameCurrent = "";
    public int poseIDCurrent = -1;
    public float duration = 1f;

    /// <summary>
    /// While this is true, TransformToPose ignores new requests. At play time it is cleared only by
    /// the cooldown coroutine.
    /// </summary>
    public bool busy;
    public bool updatePosition;

    public Transform target;

    public Transform surfaceTarget;
    public Transform surfaceTouchpoint;

    /// <summary>
    /// poseID must be a valid index into poses. Requests for the pose already current are ignored.
    /// Joints with no matching orientation, and orientations with no matching joint, are left
    /// untouched.
    /// </summary>
    public void TransformToPose(int poseID)
    {
        if (busy == true || poseIDCurrent == poseID)
        {
            return;
        }

        busy = true;

        poseIDCurrent = poseID;
        poseNameCurrent = poses[poseID].name;

        for (int i = 0; i < poses[poseID].orientations.Count; i++)
        {
            for (int j = 0; j < joints.Count; j++)
            {
                if (string.Equals(poses[poseID].orientations[i].name, joints[j].name))
                {
                    if (Application.isPlaying == false)
                    {
                        joints[j].transform.localRotation = poses[poseID].orientations[i].rotation;
                    }
                    else
                    {
                        Vector3 targetRotation = poses[poseID].orientations[i].rotation.eulerAngles;

                        // eulerAngles returns values from 0 to 360, so angles above 180 are
                        // shifted down by 360 before being passed to the tween. For example, 350
                        // becomes -10.
                        if(targetRotation.x > 180f)
                        {
                            targetRotation = new Vector3(targetRotation.x - 360f, targetRotation.y, targetRotation.z);
                        }

                        if (targetRotation.y > 180f)
                        {
                            targetRotation = new Vector3(targetRotation.x, targetRotation.y - 360f, targetRotation.z);
                        }

                        if (targetRotation.z > 180f)
                        {
                            targetRotation = new Vector3(targetRotation.x, targetRotation.y, targetRotation.z - 360f);
                        }

                        LeanTween.rotateLocal(joints[j].transform.gameObject, targetRotation, this.duration).setEase(LeanTweenType.easeInOutBack);
                    }
                }
            }
        }

        // This moves the target by the gap between surfaceTouchpoint and surfaceTarget, so that
        // the touchpoint lands on surfaceTarget. At play time the same correction is instead
        // applied each frame by Update.
        Vector3 targetPosition = this.target.position - (this.surfaceTouchpoint.position - this.surfaceTarget.position);

        if(Application.isPlaying == false)
        {
            this.target.position = targetPosition;
        }
        else
        {
            updatePosition = true;
        }

        if(Application.isPlaying == true)
        {
            StartCoroutine(TransformToPoseCooldown(this.duration));
        }
        else
        {
            busy = false;
        }
    }

    private void Update()
    {
        if(updatePosition == true)
        {
            this.target.position = this.target.position - (this.surfaceTouchpoint.position - this.surfaceTarget.position);
        }
    }

    private IEnumerator TransformToPoseCooldown(float time)
    {
        yield return new WaitForSeconds(time);

        busy = false;
        updatePosition = false;
    }

    /// <summary>
    /// Does nothing when poseNameCurrent is empty. If several poses share that name, all of them
    /// are emptied and the last one receives the new rotations. If none matches, a new pose is
    /// appended.
    /// </summary>
    public void BakePose()
    {
        if(string.IsNullOrEmpty(poseNameCurrent))
        {
            return;
        }

        int targetPose = -1;

        for(int i = 0; i < poses.Count; i++)
        {
            if(string.Equals(poseNameCurrent, poses[i].name))
            {
                targetPose = i;

                poses[i].orientations.Clear(); //Cleaning here

                Debug.Log($"Pose named " + poseNameCurrent + " found at index " + targetPose);
            }
        }

        if (targetPose < 0)
        {
            Debug.Log($"Pose not found, creating new one");

            PoseManager.PosePrimaryContainer newPose = new PoseManager.PosePrimaryContainer();
            newPose.name = this.poseNameCurrent;
            newPose.orientations = new List<PoseManager.PoseOrientationContainer>();

            poses.Add(newPose);

            targetPose = poses.Count - 1;
        }

        // One entry is stored for each joint currently in the joints list, in that list's order.
        for(int i = 0; i < joints.Count; i++)
        {
            PoseManager.PoseOrientationContainer orientation = new PoseManager.PoseOrientationContainer();
            orientation.name = joints[i].name;
            orientation.rotation = joints[i].transform.localRotation;

            poses[targetPose].orientations.Add(orientation);
        }
    }

    /// <summary>
    /// Clears and refills joints from every PoseJoint on target or below it, using each object's
    /// name as the key that poses are matched against.
    /// </summary>
    public void UpdateJoints()
    {
        if (this.target == null)
        {
            return;
        }

        this.joints.Clear();
        PoseJoint[] marks = this.target.GetComponentsInChildren<PoseJoint>();

        for (int i = 0; i < marks.Length; i++)
        {
            PoseManager.PoseJointContainer container = new PoseManager.PoseJointContainer();
            container.name = marks[i].gameObject.name;
            container.transform = marks[i].transform;

            this.joints.Add(container);
        }
    }
}
