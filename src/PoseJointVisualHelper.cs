/*
 * Aims pairs of visual transforms at a point fixed relative to a source joint, either every frame
 * when rotateOnUpdate is set or whenever RotateJoints is called. For each joint set, the target
 * point is the source's position plus targetOffset measured along the source's own axes. Each
 * visual resets its local rotation, takes the direction to the target in its parent's space,
 * multiplies it by a flattening mask to confine the aim to a plane, and then looks along it. The
 * up vector comes from jointVisualZ's parent, and an optional extra local rotation is applied
 * afterwards. The Y visual is processed before the Z visual.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0649

public class PoseJointVisualHelper : MonoBehaviour
{
    [System.Serializable]
    public class JointReferences
    {
        public Transform jointSource;
        public Transform jointVisualY;
        public Transform jointVisualZ;
        public Transform jointTargetVisual;

        public bool swapReferenceFrame;
        public bool negativeScaleFix;
        
        public Vector3 flatteningY = new Vector3(1f, 0f, 1f);
        public Vector3 flatteningZ = new Vector3(1f, 0f, 1f);
        public Vector3 targetOffset = new Vector3(1f, 0f, 0f);
        public Vector3 rotationAdditionalY = Vector3.zero;
        public Vector3 rotationAdditionalZ = Vector3.zero;
    }

    public List<JointReferences> jointSets = new List<JointReferences>();

    public bool rotateOnUpdate;

    private void Update()
    {
        if(rotateOnUpdate == true)
        {
            RotateJoints();
        }
    }

    public void RotateJoints()
    {
        if(jointSets == null)
        {
            return;
        }

        for (int i = 0; i < jointSets.Count; i++)
        {
            JointReferences set = jointSets[i];

            // A set is skipped entirely unless its source and both of its visuals are assigned.
            if (set.jointSource == null)
            {
                continue;
            }

            if(set.jointVisualY == null)
            {
                continue;
            }

            if (set.jointVisualZ == null)
            {
                continue;
            }

            if (set.jointVisualY != null)
            {
                {
                    set.jointVisualY.localRotation = Quaternion.Euler(Vector3.zero);

                    Vector3 targetPosition = set.jointSource.position + (set.jointSource.right * set.targetOffset.x) + (set.jointSource.up * set.targetOffset.y) + (set.jointSource.forward * set.targetOffset.z);

                    Vector3 rotationDirectionY = set.jointVisualY.parent.InverseTransformDirection(targetPosition - set.jointVisualY.position);

                    // The flattening mask zeroes out chosen axes. For example, with a mask of (1,
                    // 0, 1) a direction of (2, 3, 4) becomes (2, 0, 4), so the visual only turns
                    // within its parent's XZ plane.
                    rotationDirectionY = new Vector3(set.flatteningY.x * rotationDirectionY.x, set.flatteningY.y * rotationDirectionY.y, set.flatteningY.z * rotationDirectionY.z);

                    // negativeScaleFix reverses the aim direction, and the up vector below, for
                    // visuals under a mirrored parent.
                    Vector3 directedTargetPositionY = set.jointVisualY.position + (set.jointVisualY.parent.TransformDirection(rotationDirectionY) * (set.negativeScaleFix ? -1f : 1f));
                    
                    // The up vector for the Y visual is taken from jointVisualZ's parent, not from
                    // its own parent. swapReferenceFrame chooses that parent's forward axis
                    // instead of its up axis.
                    set.jointVisualY.LookAt(directedTargetPositionY, set.swapReferenceFrame ? set.jointVisualZ.parent.forward * (set.negativeScaleFix ? -1f : 1f) : set.jointVisualZ.parent.up * (set.negativeScaleFix ? -1f : 1f));

                    if(set.jointTargetVisual != null)
                    {
                        set.jointTargetVisual.position = directedTargetPositionY;
                    }

                    // The additional rotation is applied in self space after LookAt, so it offsets
                    // the aimed orientation rather than the parent frame.
                    set.jointVisualY.Rotate(set.rotationAdditionalY, Space.Self);
                }
            }

            if (set.jointVisualZ != null)
            {
                {
                    set.jointVisualZ.localRotation = Quaternion.Euler(Vector3.zero);

                    Vector3 targetPosition = set.jointSource.position + (set.jointSource.right * set.targetOffset.x) + (set.jointSource.up * set.targetOffset.y) + (set.jointSource.forward * set.targetOffset.z);

                    Vector3 rotationDirectionZ = set.jointVisualZ.parent.InverseTransformDirection(targetPosition - set.jointVisualZ.position);

                    rotationDirectionZ = new Vector3(set.flatteningZ.x * rotationDirectionZ.x, set.flatteningZ.y * rotationDirectionZ.y, set.flatteningZ.z * rotationDirectionZ.z);

                    Vector3 directedTargetPositionZ = set.jointVisualZ.position + (set.jointVisualZ.parent.TransformDirection(rotationDirectionZ) * (set.negativeScaleFix ? -1f : 1f));

                    set.jointVisualZ.LookAt(directedTargetPositionZ, set.swapReferenceFrame ? set.jointVisualZ.parent.forward * (set.negativeScaleFix ? -1f : 1f) : set.jointVisualZ.parent.up * (set.negativeScaleFix ? -1f : 1f));

                    if (set.jointTargetVisual != null)
                    {
                        // The Z pass runs second, so when both passes execute the target marker
                        // ends up at the Z visual's aim point.
                        set.jointTargetVisual.position = directedTargetPositionZ;
                    }

                    set.jointVisualZ.Rotate(set.rotationAdditionalZ, Space.Self);
                }
            }
        }
    }

    /// <summary>
    /// The search includes parent itself, stops descending at a node whose name matches, and
    /// returns the last match in depth-first order. If parent has no children, it returns null.
    /// </summary>
    private Transform FindInChildren(Transform parent, string targetName)
    {
        Transform result = null;

        for (int i = 0; i < parent.childCount; i++)
        {
            FindInChildRecursive(parent, targetName, ref result);
        }

        return result;
    }

    private void FindInChildRecursive(Transform parent, string targetName, ref Transform result)
    {
        if (parent.name == targetName)
        {
            result = parent;
            return;
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            FindInChildRecursive(parent.GetChild(i), targetName, ref result);
        }
    }
}
