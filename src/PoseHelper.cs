/*
 * Finds pose joints in this object's hierarchy by name, records each joint's rest local position
 * and rotation, and keeps named pose presets that offset those joints. FindPoseJoints fills a
 * serialized list and a dictionary keyed by name. Checks rebuilds the dictionary from the list on
 * load, because Unity does not serialize dictionaries. CreateNewPose, ApplyCurrentPose and
 * SetDefaultsOnCurrentPose work on the preset at posePresetCurrent, where -1 means none.
 * AnimateToPose builds per-joint transitions in shared fields and either tweens them with
 * LeanTween in play mode or applies the target preset at once in the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class PoseHelper : MonoBehaviour
{
    public int                                  depthLimit                      = 8;
    /// <summary>
    /// Joints in hierarchy-walk order; each description's index equals its position in this list.
    /// </summary>
    public List<PoseJointDescription>           jointDescriptionsSerialized     = new List<PoseJointDescription>();
    /// <summary>
    /// Keyed by transform name, which must be unique among joints. Rebuilt from the serialized list
    /// in Checks.
    /// </summary>
    public Dictionary<string, PoseJointDescription> jointDescriptions           = new Dictionary<string, PoseJointDescription>();
    public List<PoseContainer>                  posePresets                     = new List<PoseContainer>();
    /// <summary>
    /// Index into posePresets; -1 means no preset is selected, and ReturnToBasePose sets it back to
    /// -1.
    /// </summary>
    public int                                  posePresetCurrent               = -1;
    
    public Transform                            poseHolder;

    /// <summary>
    /// Scratch flags, recomputed on every GetFinalRotation call from the joint's rotation mode.
    /// </summary>
    private bool    isXYZ;
    private bool    isXY;
    private bool    isX;
    private bool    isY;
    private bool    isZ;

    /// <summary>
    /// Scratch vector, overwritten on each GetFinalRotation call and returned by value.
    /// </summary>
    private Vector3 rotationBase;

    /// <summary>
    /// Built by AnimateToPose and read by UpdateAnimation on every tween frame.
    /// </summary>
    private List<PoseTransition> transitions;
    private Action transitionActionOnComplete;

    [Serializable]
    public class PoseJointDescription
    {
        /// <summary>
        /// Chooses which Euler axes a pose may offset. Axes that are not chosen are set to zero in
        /// GetFinalRotation.
        /// </summary>
        public enum RotationMode
        {
            None,
            XYZ,
            XY,
            X,
            Y,
            Z
        }

        /// <summary>
        /// Hierarchy level below this object, counting every level whether or not it is a joint;
        /// the root is 0.
        /// </summary>
        public int      depth;
        public int      index;
        public Transform transform;
        public string   transformName;

        /// <summary>
        /// Only joints with this set get position offsets in ApplyInstructionToJoint.
        /// </summary>
        public  bool        move;

        /// <summary>
        /// The rest local transform captured at discovery, which pose offsets are added to.
        /// </summary>
        public  Vector3     positionBase = Vector3.zero;
        public  Quaternion  rotationBase = Quaternion.identity;

        public RotationMode rotationMode = RotationMode.XYZ;
    }

    [Serializable]
    public class PoseContainer
    {
        public string name = "idle";
        public List<PoseInstruction> instructions = new List<PoseInstruction>();
    }

    [Serializable]
    public class PoseInstruction
    {
        /// <summary>
        /// Must match a key in jointDescriptions, or the instruction is skipped or removed.
        /// </summary>
        public string   jointName = string.Empty;
        /// <summary>
        /// Added to positionBase; rotation holds Euler degrees added per axis to the base Euler
        /// angles.
        /// </summary>
        public Vector3  position;
        public Vector3  rotation;
    }

    /// <summary>
    /// The start values come from the joint's current transform and the end values from the target
    /// pose.
    /// </summary>
    public class PoseTransition
    {
        public PoseJointDescription description;
        
        public Vector3      positionFrom;
        public Vector3      positionTo;
        public Quaternion   rotationFrom;
        public Quaternion   rotationTo;
    }

    void Awake()
    {
        Checks();
    }

    void OnEnable()
    {
        Checks();
    }

    public void Checks()
    {
        if(Utilities.isPlaymodeChanging)
            return;

        // Fills only when empty, so repeated Awake and OnEnable calls don't Add an existing key,
        // which would throw.
        if (jointDescriptions.Count == 0)
        {
            for (int i = 0; i < jointDescriptionsSerialized.Count; i++)
            {
                jointDescriptions.Add(jointDescriptionsSerialized[i].transformName, jointDescriptionsSerialized[i]);
            }
        }
    }

    public void CreateNewPose()
    {
        PoseContainer container = new PoseContainer();
        container.instructions  = new List<PoseInstruction>();
        posePresets.Add(container);

        // With no preset selected, the new preset gets a zero instruction for each known joint.
        if (posePresetCurrent == -1 || posePresets.Count == 0)
        {
            container.name = "idle";

            foreach (KeyValuePair<string, PoseJointDescription> pair in jointDescriptions)
            {
                PoseInstruction instruction = new PoseInstruction();
                container.instructions.Add(instruction);
                instruction.jointName = pair.Value.transform.name;
                instruction.position  = Vector3.zero;
                instruction.rotation  = Vector3.zero;
            }
        }
        else
        {
            // Otherwise the new preset copies the offsets of the current preset.
            PoseContainer source = posePresets[posePresetCurrent];

            // Prunes the source in place first, so every name being copied exists in the
            // dictionary and the sort below can look it up.
            FilterUnusedJoints(source);

            container.name = source.name + "_copy";

            for (int i = 0; i < source.instructions.Count; i++)
            {
                PoseInstruction source_instruction    = source.instructions[i];

                PoseInstruction target_instruction      = new PoseInstruction();
                target_instruction.jointName            = source_instruction.jointName;
                target_instruction.position             = source_instruction.position;
                target_instruction.rotation             = source_instruction.rotation;

                container.instructions.Add(target_instruction);
            }
        }

        // The preset just added becomes the current one.
        posePresetCurrent = posePresets.Count - 1;

        // Sorts by discovery index so instruction order follows the hierarchy walk. AnimateToPose
        // pairs instructions by position, so presets made here line up. A name missing from the
        // dictionary makes this lookup throw.
        container.instructions.Sort(delegate (PoseInstruction a, PoseInstruction b) {
            return jointDescriptions[a.jointName].index.CompareTo(jointDescriptions[b.jointName].index);
        });
    }

    public void FilterUnusedJoints(PoseContainer pose)
    {
        // Walks backwards so that RemoveAt doesn't shift entries not yet visited.
        for (int i = pose.instructions.Count - 1; i >= 0; i--)
        {
            PoseInstruction instruction = pose.instructions[i];

            if (!jointDescriptions.ContainsKey(instruction.jointName))
            {
                Debug.Log("Removing instruction for missing joint " + instruction.jointName);

                pose.instructions.RemoveAt(i);
            }
        }
    }

    public void FindPoseJoints()
    {
        // Restores the joints to their stored rest pose first, so the new positionBase and
        // rotationBase record the rest pose and not a posed one.
        ReturnToBasePose();

        jointDescriptionsSerialized = new List<PoseJointDescription>();
        jointDescriptions           = new Dictionary<string, PoseJointDescription>();
        FindPoseJointsRecursive(transform, 0);
    }

    private void FindPoseJointsRecursive(Transform parent, int depth)
    {
        if (parent == null)
            return;

        // Matches names starting with "joint_" unless they contain "_auto_" or "weapon". Children
        // are searched either way.
        if (parent.name.StartsWith("joint_") && !parent.name.Contains("_auto_") && !parent.name.Contains("weapon"))
        {
            PoseJointDescription description = new PoseJointDescription();
            description.positionBase         = parent.localPosition;
            description.rotationBase         = parent.localRotation;
            description.transformName        = parent.name;
            description.transform            = parent;
            description.depth                = depth;
            // Taken before the Add below, so it equals this description's position in the list.
            description.index                = jointDescriptionsSerialized.Count;

            // The longer suffixes are tested first because "_xyz" also contains "_xy" and "_x"; a
            // name ending "_xyz" would otherwise get XY.
            if (description.transform.name.Contains("_xyz"))
            {
                description.rotationMode = PoseJointDescription.RotationMode.XYZ;
            }
            else if (description.transform.name.Contains("_xy"))
            {
                description.rotationMode = PoseJointDescription.RotationMode.XY;
            }
            else if (description.transform.name.Contains("_x"))
            {
                description.rotationMode = PoseJointDescription.RotationMode.X;
            }
            else if (description.transform.name.Contains("_y"))
            {
                description.rotationMode = PoseJointDescription.RotationMode.Y;
            }
            else if(description.transform.name.Contains("_z"))
            {
                description.rotationMode = PoseJointDescription.RotationMode.Z;
            }
            else
            {
                Debug.Log("Unknown joint format encountered: " + description.transform.name);
                description.rotationMode = PoseJointDescription.RotationMode.None;
            }

            if (description.transform.name.Contains("_thigh_") || description.transform.name.Contains("_arm_"))
            {
                description.move = true;
            }
            else
            {
                description.move = false;
            }

            // Add throws on a second joint with the same name.
            jointDescriptions.Add(parent.name, description);
            jointDescriptionsSerialized.Add(description);
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            FindPoseJointsRecursive(parent.GetChild(i), depth + 1);
        }
    }

    public void ApplyCurrentPose()
    {
        if (posePresetCurrent == -1 || posePresets[posePresetCurrent] == null)
            return;

        PoseContainer poseCurrent = posePresets[posePresetCurrent];

        // FILL MISSING INSTRUCTIONS

        int count_joints           = jointDescriptionsSerialized.Count;

        // Marks each joint that already has an instruction in the current preset.
        bool[] added                = new bool[count_joints];

        for (int joint = 0; joint < count_joints; joint++)
        {
            for (int instruction = 0; instruction < poseCurrent.instructions.Count; instruction++)
            {
                if(string.Equals(poseCurrent.instructions[instruction].jointName, jointDescriptionsSerialized[joint].transformName))
                {
                    added[joint] = true;
                    break;
                }
            }
        }

        // Appends a zero instruction for each unmarked joint at the end of the list, after any
        // entries already in index order.
        for (int joint = 0; joint < count_joints; joint++)
        {
            if (!added[joint])
            {
                PoseInstruction instruction = new PoseInstruction();
                instruction.jointName       = jointDescriptionsSerialized[joint].transformName;
                instruction.position        = Vector3.zero;
                instruction.rotation        = Vector3.zero;

                poseCurrent.instructions.Add(instruction);
            }
        }

        // APPLY INSTRUCTIONS

        for (int i = 0; i < poseCurrent.instructions.Count; i++)
        {
            PoseInstruction instruction = poseCurrent.instructions[i];

            // Instructions for unknown joints are skipped here but stay in the preset.
            if (!string.IsNullOrEmpty(instruction.jointName) && jointDescriptions.ContainsKey(instruction.jointName) == true)
            {
                PoseJointDescription description = jointDescriptions[instruction.jointName];

                if (description != null)
                {
                    ApplyInstructionToJoint(description, instruction.position, instruction.rotation);
                }
            }
        }
    }

    private void ApplyInstructionToJoint(PoseJointDescription description, Vector3 position, Vector3 rotation)
    {
        // Resets to the base position before adding the offset, so repeated applies don't add up.
        description.transform.localPosition = description.positionBase;
        if (description.move == true)
        {
            description.transform.localPosition += position;
        }

        // Rotating from identity in local space gives the same rotation as Quaternion.Euler of the
        // result, which AnimateToPose uses for its targets.
        description.transform.localRotation = Quaternion.identity;
        description.transform.Rotate(GetFinalRotation(description, rotation));
    }

    private Vector3 GetFinalRotation(PoseJointDescription description, Vector3 rotation)
    {
        // Starts from the rest rotation as Euler angles in degrees, each in the range 0 to 360.
        rotationBase                = description.rotationBase.eulerAngles;
        PoseJointDescription.RotationMode rotationMode       = description.rotationMode;

        isXYZ = (rotationMode == PoseJointDescription.RotationMode.XYZ);
        isXY  = (rotationMode == PoseJointDescription.RotationMode.XY);
        isX   = (rotationMode == PoseJointDescription.RotationMode.X);
        isY   = (rotationMode == PoseJointDescription.RotationMode.Y);
        isZ   = (rotationMode == PoseJointDescription.RotationMode.Z);

        // Example: a base of (0, 90, 0) with mode X and offset (30, 10, 5) becomes (30, 0, 0); the
        // base Y angle is dropped because Y isn't an allowed axis.
        if(isXYZ || isXY || isX)
        {
            rotationBase.x += rotation.x;
        }
        else
        {
            rotationBase.x =  0f;
        }

        if (isXYZ || isXY || isY)
        {
            rotationBase.y += rotation.y;
        }
        else
        {
            rotationBase.y =  0f;
        }

        // Only XYZ and Z keep the Z axis, so XY mode sets it to zero.
        if (isXYZ || isZ)
        {
            rotationBase.z += rotation.z;
        }
        else
        {
            rotationBase.z =  0f;
        }

        return rotationBase;
    }

    public void SetDefaultsOnCurrentPose()
    {
        if (posePresetCurrent == -1 || posePresets[posePresetCurrent] == null)
            return;

        PoseContainer pose = posePresets[posePresetCurrent];
        for (int i = 0; i < pose.instructions.Count; i++)
        {
            PoseInstruction instruction = pose.instructions[i];
            // Zeroes the offsets but keeps the instructions, then shows the result at once.
            instruction.position        = Vector3.zero;
            instruction.rotation        = Vector3.zero;
        }

        ApplyCurrentPose();
    }

    public void ReturnToBasePose()
    {
        // Clears the selection as well as the transforms.
        posePresetCurrent = -1;

        foreach(KeyValuePair<string, PoseJointDescription> pair in jointDescriptions)
        {
            PoseJointDescription description = pair.Value;

            // Skips joints whose transform has been destroyed.
            if(description.transform != null)
            {
                description.transform.localPosition = description.positionBase;
                description.transform.localRotation = description.rotationBase;
            }
        }
    }

    public void AnimateToPoseAndBack(PoseContainer poseTo, float time, Action onComplete = null)
    {
        // Uses the current preset as the start when posePresetCurrent is a valid index for
        // posePresets; otherwise the call only logs a warning.
        if (UtilityMath.IsValidIndex<PoseContainer>(posePresetCurrent, posePresets))
        {
            AnimateToPoseAndBack(posePresets[posePresetCurrent], poseTo, time, onComplete);
            return;
        }

        Debug.LogWarning("PoseHelper | AnimateToPoseAndBack | No current pose index available, can't start animation with just destination container provided");
    }

    public void AnimateToPoseAndBack(PoseContainer poseFrom, PoseContainer poseTo, float time, Action onComplete = null)
    {
        // The return leg starts from the forward leg's completion callback, and only the return
        // leg gets onComplete.
        AnimateToPose(poseFrom, poseTo, time, delegate ()
        {
            AnimateToPose(poseTo, poseFrom, time, onComplete);
        });
    }

    public void AnimateToPose(PoseContainer poseTo, float time, Action onComplete = null)
    {
        if (UtilityMath.IsValidIndex<PoseContainer>(posePresetCurrent, posePresets))
        {
            AnimateToPose(posePresets[posePresetCurrent], poseTo, time, onComplete);
            return;
        }

        Debug.LogWarning("PoseHelper | AnimateToPose | No current pose index available, can't start animation with just destination container provided");
    }

    public void AnimateToPose(PoseContainer poseFrom, PoseContainer poseTo, float time, Action onComplete = null)
    {
        if(poseFrom == null || poseTo == null)
        {
            Debug.LogWarning("PoseHelper | AnimateToPose | One of the poses is null | Pose A: " + poseFrom.ToStringNullCheck() + " | Pose B: " + poseTo.ToStringNullCheck());
            return;
        }

        // Instructions are paired by position, so both presets need the same count and the same
        // joint order. Presets sorted by CreateNewPose meet this.
        if(poseFrom.instructions.Count != poseTo.instructions.Count)
        {
            Debug.LogWarning("PoseHelper | AnimateToPose | Pose pair has a different number of instructions: " + poseFrom.instructions.Count + " / " + poseTo.instructions.Count);
            return;
        }

        for (int i = 0; i < poseFrom.instructions.Count; i++)
        {
            PoseInstruction instruction_a = poseFrom.instructions[i];
            PoseInstruction instruction_b = poseTo.instructions[i];

            if (!string.Equals(instruction_a.jointName, instruction_b.jointName))
            {
                Debug.LogWarning("PoseHelper | AnimateToPose | Mismatched joint names at instruction " + i + ": " + instruction_a.jointName + " / " + instruction_b.jointName);
                return;
            }
        }

        transitions            = new List<PoseTransition>(poseFrom.instructions.Count);

        for (int i = 0; i < poseFrom.instructions.Count; i++)
        {
            PoseInstruction instruction_a   = poseFrom.instructions[i];
            PoseInstruction instruction_b   = poseTo.instructions[i];

            // A joint missing from the dictionary is logged and skipped, so transitions can hold
            // fewer entries than instructions.
            if (jointDescriptions.ContainsKey(instruction_a.jointName))
            {
                PoseTransition transition   = new PoseTransition();

                PoseJointDescription description    = jointDescriptions[instruction_a.jointName];
                transition.description              = description;
                // The start is the joint's live transform, not poseFrom's values; poseFrom is used
                // only for the checks above.
                transition.positionFrom             = description.transform.localPosition;
                transition.positionTo               = description.positionBase + instruction_b.position;
                transition.rotationFrom             = description.transform.localRotation;
                // Goes through the same axis masking as ApplyInstructionToJoint.
                transition.rotationTo               = Quaternion.Euler(GetFinalRotation(description, instruction_b.rotation));

                transitions.Add(transition);
            }
            else
            {
                Debug.LogWarning("PoseHelper | AnimateToPose | Instruction " + i + " contains joint name not present in the dictionary: " + instruction_a.jointName);
            }
        }

        // Finds poseTo by reference; if it isn't a stored preset, posePresetCurrent keeps its old
        // value.
        for (int i = 0; i < posePresets.Count; i++)
        {
            if(posePresets[i] == poseTo)
            {
                posePresetCurrent = i;
                break;
            }
        }

        transitionActionOnComplete = onComplete;

        if (Application.isPlaying)
        {
            // Stops any running tween on this object, so two tweens don't write the same joints.
            LeanTween.cancelIfTweening(gameObject);
            // Tweens a value from 0 to 1 over time seconds with a sine ease; UpdateAnimation gets
            // the eased value each frame.
            LeanTween.value(gameObject, 0f, 1f, time).setEase(LeanTweenType.easeInOutSine).setOnUpdate(UpdateAnimation).setOnComplete(FinishAnimation);
        }
        else
        {
            // In the editor, applies the preset at posePresetCurrent straight away, with no tween,
            // and the stored callback is not called here.
            ApplyCurrentPose();
        }
    }

    private void UpdateAnimation(float value)
    {
        for (int i = 0; i < transitions.Count; i++)
        {
            PoseTransition transition       = transitions[i];
            PoseJointDescription description = transition.description;

            // Interpolates from the captured start to the target; a value of 1 gives exactly the
            // target pose.
            description.transform.localPosition = Vector3.Lerp(transition.positionFrom, transition.positionTo, value);
            description.transform.localRotation = Quaternion.Lerp(transition.rotationFrom, transition.rotationTo, value);
        }
    }

    private void FinishAnimation()
    {
        // Runs the callback stored by the most recent AnimateToPose call.
        if (transitionActionOnComplete != null)
        {
            transitionActionOnComplete();
        }
    }
}
