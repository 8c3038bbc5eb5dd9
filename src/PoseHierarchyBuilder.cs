/*
 * Reshapes the transform hierarchy under this component, finding every object by name and editing
 * it in place through steps configured in the inspector. The serializable instruction classes are
 * plain data: each private step reads its own list, or the shared suffix, prefix and exception
 * string lists, and moves, copies, renames, mirrors or destroys transforms to match. Transforms
 * listed in hardpoints are kept by the cleanup pass. The jointMeshes list is scratch state that
 * CollectJointMeshesRecursive fills and CollectAndSeparateJointMeshes then consumes. Steps that
 * destroy or reparent children first copy the child list so that iterating is not disturbed by the
 * changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


#pragma warning disable 0649

public class PoseHierarchyBuilder : MonoBehaviour
{
    [System.Serializable]
    public class HierarchyReparentingInstruction
    {
        /// <summary>
        /// When set, the found object stays where it is and an instantiated copy of it is moved
        /// instead.
        /// </summary>
        public bool copyTarget;
        public bool removeTargetChildren;
        public bool renameTarget;

        public string nameTarget = string.Empty;
        public string nameParent = string.Empty;

        public Vector3 localPosition = Vector3.zero;
        public Vector3 localRotation = Vector3.zero;
        public Vector3 localScale = Vector3.one;

        public string nameTargetNew = string.Empty;
    }

    [System.Serializable]
    public class HierarchyNamingInstruction
    {
        public string nameTarget = string.Empty;
        public string nameReplacement = string.Empty;
    }

    [System.Serializable]
    public class HierarchyCopyInstruction
    {
        /// <summary>
        /// When set, the copy goes under the source's own parent and nameCopyParent is ignored.
        /// </summary>
        public bool sameParent;
        /// <summary>
        /// When set, the copy is placed at the source's local position with x and z negated, and
        /// localPosition is ignored.
        /// </summary>
        public bool mirrorPosition;
        public bool renameChildren;

        public string nameSource = string.Empty;
        public string nameCopyParent = string.Empty;
        public string nameCopy = string.Empty;

        public Vector3 localPosition = Vector3.zero;
        public Vector3 localRotation = Vector3.zero;
        public Vector3 localScale = Vector3.one;

        public string nameChildren = string.Empty;
    }

    [System.Serializable]
    public class HierarchyHardpointInstruction
    {
        public GameObject optionalPrefabChild;

        public string nameParent = string.Empty;
        public string nameHardpoint = string.Empty;

        public bool usePrefab = true;

        public Vector3 position = Vector3.zero;
        public Vector3 rotation = Vector3.zero;
        public Vector3 scale = Vector3.one;
    }

    [System.Serializable]
    public class HierarchyTransformInstruction
    {
        public string nameTarget = string.Empty;
        public bool adjustPosition = true;
        public Vector3 localPosition = Vector3.zero;
        public bool adjustRotation = true;
        public Vector3 localRotation = Vector3.zero;
    }

    public List<GameObject> prefabs = new List<GameObject>();

    [Space(16)]
    public bool performReparenting = true;
    public List<HierarchyReparentingInstruction> reparentingInstructionsFirst = new List<HierarchyReparentingInstruction>();

    [Space(16)]
    public bool performRenaming = true;
    public List<HierarchyNamingInstruction> renameInstructions = new List<HierarchyNamingInstruction>();

    [Space(16)]
    public bool performComponentRecovery = true;

    [Space(16)]
    public bool performCleanup = true;

    public bool performCopying = true;
    public List<HierarchyCopyInstruction> copyInstructions = new List<HierarchyCopyInstruction>();

    [Space(16)]
    public bool performMeshSeparation = true;

    public bool performSuffixPropagation = true;
    public List<string> suffixesToPropagate = new List<string>();

    [Space(16)]
    public bool performTransformAdjustment = true;
    public List<HierarchyTransformInstruction> transformInstructions = new List<HierarchyTransformInstruction>();

    [Space(16)]
    public bool performHardpointCreation = true;
    public List<HierarchyHardpointInstruction> hardpointInstructions = new List<HierarchyHardpointInstruction>();

    public List<HierarchyReparentingInstruction> reparentingInstructionsSecond = new List<HierarchyReparentingInstruction>();

    [Space(16)]
    public bool performScaleFixing = true;
    public List<string> scalingExceptions = new List<string>();
    /// <summary>
    /// Selects how mirrored leaf objects are handled in FixNegativeScaleRecursive: a transform
    /// scale of (-1, 1, 1) when false, or mesh data flipped in place when true.
    /// </summary>
    public bool bakeScaleIntoMeshes;

    [Space(16)]
    public bool performMirroredJointMeshFixing = true;

    /// <summary>
    /// Names of the subtree roots that FixMirroredJointMeshes searches for.
    /// </summary>
    public List<string> mirroredJointHierarchies = new List<string>();
    /// <summary>
    /// Objects inside those subtrees whose names start with any of these prefixes are rotated 180
    /// degrees about their local x axis.
    /// </summary>
    public List<string> mirroredJointObjectPrefixes = new List<string>();

    [Space(16)]
    public bool performFloatImprecisionFixing = true;

    [Space(16)]
    public bool performFinalPosing = true;
    public List<HierarchyTransformInstruction> transformInstructionsFinal = new List<HierarchyTransformInstruction>();

    public bool updateOtherSystems;

    /// <summary>
    /// Transforms in this list are never destroyed by CollectUnusedObjectsRecursive, even when they
    /// are empty leaves.
    /// </summary>
    public List<Transform> hardpoints = new List<Transform>();

    /// <summary>
    /// Name prefix that marks joint objects for mesh separation. Separation assumes it is six
    /// characters long, and GeneratePosingInstructionsRecursive checks the same literal text on its
    /// own.
    /// </summary>
    private string jointPrefix = "joint_";
    /// <summary>
    /// Scratch list that is cleared and refilled on each CollectAndSeparateJointMeshes call.
    /// </summary>
    private List<Transform> jointMeshes = new List<Transform>();

    private void ClearElements()
    {
        UtilityGameObjects.ClearChildren(this.transform, false);
    }

    /// <summary>
    /// Instructions run in list order, so a later instruction can find a parent that an earlier one
    /// has just moved or renamed. Any instruction with an empty target or parent name, or whose
    /// target or parent is not found, is skipped.
    /// </summary>
    private void FindAndReparentElements(List<HierarchyReparentingInstruction> instructions)
    {   
        for (int i = 0; i < instructions.Count; i++)
        {
            HierarchyReparentingInstruction instruction = instructions[i];

            if (string.IsNullOrEmpty(instruction.nameTarget) == false && string.IsNullOrEmpty(instruction.nameParent) == false)
            {
                Transform target = this.FindInChildren(this.transform, instruction.nameTarget);
                Transform parent = this.FindInChildren(this.transform, instruction.nameParent);

                if (target != null && parent != null)
                {
                    // The copy is made from the found object with its current children.
                    // Instantiate gives it a changed name, so the original name is put back at
                    // once so that renaming and later lookups behave as they would for the
                    // original.
                    if (instruction.copyTarget == true)
                    {
                        string name = target.name;
                        target = Instantiate<GameObject>(target.gameObject).transform;
                        target.name = name;
                    }

                    if (instruction.renameTarget == true && string.IsNullOrEmpty(instruction.nameTargetNew) == false)
                    {
                        target.name = instruction.nameTargetNew;
                    }

                    if (instruction.removeTargetChildren == true)
                    {
                        UtilityGameObjects.ClearChildren(target, false);
                    }

                    // Setting parent keeps the world pose, but the three following lines overwrite
                    // the local pose, so the result depends only on the instruction values.
                    target.parent = parent;
                    target.localPosition = instruction.localPosition;
                    target.localRotation = Quaternion.Euler(instruction.localRotation);
                    target.localScale = instruction.localScale;
                }
            }
        }
    }

    /// <summary>
    /// Renames run one after another, so a later instruction can refer to the name an earlier one
    /// produced. Instructions whose target is not found, or that have an empty replacement, are
    /// skipped.
    /// </summary>
    private void RenameElements()
    {
        for (int i = 0; i < renameInstructions.Count; i++)
        {
            HierarchyNamingInstruction instruction = renameInstructions[i];

            Transform target = this.FindInChildren(this.transform, instruction.nameTarget);

            if (target != null && string.IsNullOrEmpty(instruction.nameReplacement) == false)
            {
                Debug.Log($"PoseHierarchyBuilder | Renaming " + target.name + " to " + instruction.nameReplacement);

                target.name = instruction.nameReplacement;
            }
        }
    }

    private void PerformComponentRecovery()
    {
        
    }

    /// <summary>
    /// Instructions whose source is not found are skipped. The copy is built from the source as it
    /// stands at that moment, including its children.
    /// </summary>
    private void CopyElements()
    {
        for (int i = 0; i < copyInstructions.Count; i++)
        {
            HierarchyCopyInstruction instruction = copyInstructions[i];

            Transform source = this.FindInChildren(this.transform, instruction.nameSource);

            if (source != null)
            {
                GameObject copy = Instantiate<GameObject>(source.gameObject);

                if(instruction.sameParent == false)
                {
                    // If nameCopyParent is not found, parent is null and the copy stays at the
                    // scene root.
                    Transform parent = this.FindInChildren(this.transform, instruction.nameCopyParent);
                    copy.transform.parent = parent;
                }
                else
                {
                    copy.transform.parent = source.parent;
                }

                // The mirrored position negates x and z. For example, a source at (0.2, 1, 0.3)
                // yields a copy at (-0.2, 1, -0.3).
                copy.transform.localPosition = instruction.mirrorPosition == true ? new Vector3(source.localPosition.x * -1, source.localPosition.y, source.localPosition.z * -1) : instruction.localPosition;
                copy.transform.localRotation = Quaternion.Euler(instruction.localRotation);
                copy.transform.localScale = instruction.localScale;
                copy.name = instruction.nameCopy;

                if(instruction.renameChildren == true)
                {
                    // Only direct children are renamed, and they all receive the same name.
                    for(int j = 0; j < copy.transform.childCount; j++)
                    {
                        copy.transform.GetChild(j).name = instruction.nameChildren;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the subtree depth first. The first node on a path with a negative x scale is reset to
    /// unit scale, and every node below it is then mirrored across its parent's YZ plane so that
    /// the visible shape stays the same without a negative scale. A name in scalingExceptions skips
    /// only that node; its children are still visited with the flag set.
    /// </summary>
    private void FixNegativeScaleRecursive(Transform parent, bool parentWasNegative)
    {
        // Above the first negative node, nothing changes. The node that sets the flag is not
        // itself mirrored; only its descendants are.
        if(parentWasNegative == false)
        {
            if (parent.localScale.x < 0f)
            {
                parentWasNegative = true;
                parent.localScale = Vector3.one;
            }
        }
        else 
        { 
            bool skip = false;

            for (int i = 0; i < scalingExceptions.Count; i++)
            {
                if (string.Equals(parent.name, scalingExceptions[i]))
                {
                    skip = true;
                    break;
                }
            }

            if (skip == false)
            {
                // Nodes that have children are mirrored through their pose, while leaf nodes carry
                // the mirror in their scale or their mesh.
                if (parent.childCount > 0)
                {
                    parent.localPosition = new Vector3(-parent.localPosition.x, parent.localPosition.y, parent.localPosition.z);
                    // Negating the quaternion's x and w equals (x, -y, -z, w) up to sign, which is
                    // the rotation reflected across the YZ plane.
                    parent.localRotation = new Quaternion(-parent.localRotation.x, parent.localRotation.y, parent.localRotation.z, -parent.localRotation.w);
                }
                else
                {
                    if (this.bakeScaleIntoMeshes == false)
                    {
                        parent.localScale = new Vector3(-1f, 1f, 1f);
                    }
                    else
                    {
                        // This branch expects a MeshFilter with a mesh on the leaf. It edits an
                        // instantiated copy of sharedMesh and then assigns that copy, so the
                        // original mesh asset is left unchanged.
                        MeshFilter mesh = parent.GetComponent<MeshFilter>();
                        
                        Mesh tempMesh = Instantiate<Mesh>(mesh.sharedMesh);
                        Vector3[] verts = tempMesh.vertices;

                        for (int i = 0; i < verts.Length; i++)
                        {
                            verts[i] = new Vector3(-verts[i].x, verts[i].y, verts[i].z);
                        }

                        Vector3[] normals = tempMesh.normals;

                        for (int i = 0; i < normals.Length; i++)
                        {
                            // Reflecting across Vector3.right negates the normal's x, which
                            // matches the vertex flip.
                            normals[i] = Vector3.Reflect(normals[i], Vector3.right);
                        }

                        // A reflection reverses the winding, so the first two indices of each
                        // triangle are swapped to keep the faces pointing outward. For example,
                        // the triangle (0, 1, 2) becomes (1, 0, 2).
                        for (int i = 0; i < tempMesh.subMeshCount; i++)
                        {
                            int[] tris = tempMesh.GetTriangles(i);

                            for (int j = 0; j < tris.Length; j += 3)
                            {
                                int temp = tris[j];
                                tris[j] = tris[j + 1];
                                tris[j + 1] = temp;
                            }

                            tempMesh.SetTriangles(tris, i);
                        }

                        tempMesh.vertices = verts;
                        tempMesh.normals = normals;

                        tempMesh.RecalculateBounds();

                        mesh.sharedMesh = tempMesh;
                    }
                }
            }
        }

        // Children are visited after the node itself, using the flag as it stands after this node
        // was processed.
        for (int i = 0; i < parent.childCount; i++)
        {
            FixNegativeScaleRecursive(parent.GetChild(i), parentWasNegative);
        }
    }

    /// <summary>
    /// Post-order cleanup: children are processed first, so a parent whose children were all
    /// removed becomes an empty leaf and is removed in turn. A node is destroyed when it has no
    /// MeshRenderer, no children left, is not this transform and is not in hardpoints.
    /// </summary>
    private void CollectUnusedObjectsRecursive(Transform parent)
    {
        // The children are copied first because DestroyImmediate detaches them, which shifts the
        // child indices while the loop is running.
        List<Transform> children = new List<Transform>();

        for (int i = 0; i < parent.childCount; i++)
        {
            children.Add(parent.GetChild(i));
        }

        for (int i = 0; i < children.Count; i++)
        {
            CollectUnusedObjectsRecursive(children[i]);
        }

        bool hasMesh = parent.GetComponent<MeshRenderer>() != null;
        bool hasChildren = parent.childCount > 0;

        if (!hasMesh && !hasChildren && parent != this.transform && hardpoints.Contains(parent) == false)
        {
            DestroyImmediate(parent.gameObject);
        }
    }

    /// <summary>
    /// Splits each joint-prefixed mesh object into a bare pivot that takes over the joint's name,
    /// parent and children, with the mesh moved under it at zero offset and renamed.
    /// </summary>
    private void CollectAndSeparateJointMeshes()
    {
        jointMeshes.Clear();
        CollectJointMeshesRecursive(this.transform);

        for (int i = 0; i < jointMeshes.Count; i++)
        {
            if (jointMeshes[i] != null)
            {
                Transform original = jointMeshes[i];
                Transform newParent = new GameObject().transform;
                newParent.name = original.name;

                // Parenting the new object to the original with an identity local pose copies the
                // original's world pose. Reparenting it to the original's parent keeps that world
                // pose.
                newParent.parent = original;

                newParent.localPosition = Vector3.zero;
                newParent.localRotation = Quaternion.identity;
                newParent.localScale = Vector3.one;

                newParent.parent = original.parent;

                List<Transform> children = new List<Transform>();

                for(int j = 0; j < original.childCount; j++)
                {
                    children.Add(original.GetChild(j));
                }

                // The children are moved through a copied list because reparenting removes them
                // from original while the loop is running.
                for (int j = 0; j < children.Count; j++)
                {
                    children[j].parent = newParent;
                }

                original.parent = newParent;

                original.localPosition = Vector3.zero;
                original.localRotation = Quaternion.identity;
                original.localScale = Vector3.one;

                // The first five characters are dropped, so "joint_arm" becomes "mesh" + "_arm" =
                // "mesh_arm". Names are at least six characters long because they start with
                // jointPrefix.
                original.name = "mesh" + original.name.Substring(5, original.name.Length - 5);
            }
        }
    }

    /// <summary>
    /// Collects depth first, with children added before their parent. Only objects that both start
    /// with jointPrefix and carry a MeshFilter are collected.
    /// </summary>
    private void CollectJointMeshesRecursive(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            CollectJointMeshesRecursive(parent.GetChild(i));
        }

        if (parent.name.StartsWith(jointPrefix) && parent.GetComponent<MeshFilter>() != null)
        {
            jointMeshes.Add(parent);
        }
    }

    /// <summary>
    /// An indexToAdd of -1 means no suffix has been found yet on this path. Once one is found, it
    /// is stripped from that node and inserted after the first underscore segment of that node and
    /// of every descendant.
    /// </summary>
    private void FindAndPropagateSuffixesRecursive(Transform parent, int indexToAdd)
    {
        if(indexToAdd == -1)
        {
            for(int i = 0; i < suffixesToPropagate.Count; i++)
            {
                if (parent.name.EndsWith(suffixesToPropagate[i]))
                {
                    indexToAdd = i;
                    // The suffix is removed together with one more character, the separator. For
                    // example, "joint_arm_L" with the suffix "L" becomes "joint_arm". If more than
                    // one suffix matches, the last match in the list wins, and each check runs
                    // against the already shortened name.
                    parent.name = parent.name.Substring(0, parent.name.Length - suffixesToPropagate[i].Length - 1);
                }
            }
        }

        if (indexToAdd != -1)
        {
            string[] splitNames = parent.name.Split('_');

            if (splitNames.Length > 1)
            {
                // The suffix is inserted after the first underscore segment. For example,
                // "joint_arm" becomes "joint_L_arm", and a child "joint_hand" becomes
                // "joint_L_hand". Names without an underscore are left unchanged. A descendant's
                // own suffix is not stripped, because the index is already set.
                int add = splitNames[0].Length + 1;

                string newName = splitNames[0] + "_" + suffixesToPropagate[indexToAdd] + "_" + parent.name.Substring(add, parent.name.Length - add);
                parent.name = newName;
            }
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            FindAndPropagateSuffixesRecursive(parent.GetChild(i), indexToAdd);
        }
    }

    /// <summary>
    /// Each instruction targets the last name match found by FindInChildren. Position and rotation
    /// are set only when their flags are on, and the scale is always normalised.
    /// </summary>
    private void AdjustTransforms(List<HierarchyTransformInstruction> instructions)
    {
        for (int i = 0; i < instructions.Count; i++)
        {
            HierarchyTransformInstruction instruction = instructions[i];

            if (string.IsNullOrEmpty(instruction.nameTarget) == false)
            {
                Transform target = this.FindInChildren(this.transform, instruction.nameTarget);

                if (target != null)
                {
                    if (instruction.adjustPosition == true)
                    {
                        target.localPosition = instruction.localPosition;
                    }

                    if (instruction.adjustRotation == true)
                    {
                        target.localRotation = Quaternion.Euler(instruction.localRotation);
                    }

                    // Scale becomes (1, 1, 1) or (-1, 1, 1), keeping only the sign of x. This
                    // drops any y or z scaling.
                    target.localScale = target.localScale.x > 0 ? Vector3.one : new Vector3(-1f, 1f, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Entries with an empty name, or whose subtree root is not found, are skipped.
    /// </summary>
    private void FixMirroredJointMeshes() 
    {
        for (int i = 0; i < mirroredJointHierarchies.Count; i++)
        {
            string name = mirroredJointHierarchies[i];

            if (string.IsNullOrEmpty(name) == false)
            {
                Transform parent = this.FindInChildren(this.transform, name);

                if (parent != null)
                {  
                    FixMirroredJointMeshesRecursive(parent);
                }
            }
        }
    }

    private void FixMirroredJointMeshesRecursive(Transform parent) 
    {
        for (int i = 0; i < mirroredJointObjectPrefixes.Count; i++)
        {
            if (parent.name.StartsWith(mirroredJointObjectPrefixes[i]))
            {
                // Rotate defaults to local space. The break makes sure a node is turned only once,
                // even if it matches several prefixes.
                parent.Rotate(new Vector3(180f, 0f, 0f));
                break;
            }
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            FixMirroredJointMeshesRecursive(parent.GetChild(i));
        }
    }

    /// <summary>
    /// Snaps each local position component that lies strictly between -0.001 and 0.001 to zero. For
    /// example, (0.0004, 1.2, -0.0009) becomes (0, 1.2, 0).
    /// </summary>
    private void FixFloatImprecisionRecursive(Transform parent)
    {
        if (parent.localPosition.x < 0.001f && parent.localPosition.x > -0.001f)
        {
            parent.localPosition = new Vector3(0f, parent.localPosition.y, parent.localPosition.z);
        }

        if (parent.localPosition.y < 0.001f && parent.localPosition.y > -0.001f)
        {
            parent.localPosition = new Vector3(parent.localPosition.x, 0f, parent.localPosition.z);
        }

        if (parent.localPosition.z < 0.001f && parent.localPosition.z > -0.001f)
        {
            parent.localPosition = new Vector3(parent.localPosition.x, parent.localPosition.y, 0f);
        }

        // Scale is reset to (1, 1, 1) or (-1, 1, 1). An x scale of exactly zero counts as
        // negative.
        float adjust = parent.localScale.x > 0f ? 1f : -1f;

        parent.localScale = new Vector3(adjust, 1f, 1f);

        for (int i = 0; i < parent.childCount; i++)
        {
            FixFloatImprecisionRecursive(parent.GetChild(i));
        }
    }

    /// <summary>
    /// The search includes parent itself and does not look below a node whose name matches. When
    /// several nodes match, the result is the last one in depth-first order. If parent has no
    /// children, the result is null.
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

    /// <summary>
    /// Each match overwrites result, so later matches in traversal order replace earlier ones.
    /// </summary>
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

    /// <summary>
    /// Replaces transformInstructionsFinal with a snapshot of the current local pose of every
    /// object whose name starts with "joint_" and does not contain "auto". Each entry has both the
    /// position flag and the rotation flag set.
    /// </summary>
    [ContextMenu("Generate posing instructions")]
    private void GeneratePosingInstructions()
    {
        this.transformInstructionsFinal = new List<HierarchyTransformInstruction>();

        GeneratePosingInstructionsRecursive(this.transform);
    }

    private void GeneratePosingInstructionsRecursive(Transform parent)
    {
        if (parent.name.StartsWith("joint_") && parent.name.Contains("auto") == false)
        {
            HierarchyTransformInstruction instruction = new HierarchyTransformInstruction();
            instruction.adjustPosition = true;
            instruction.adjustRotation = true;
            instruction.localPosition = parent.localPosition;
            // The rotation is stored as Euler angles, so it passes through Quaternion.Euler when
            // AdjustTransforms applies it.
            instruction.localRotation = parent.localRotation.eulerAngles;
            instruction.nameTarget = parent.name;

            transformInstructionsFinal.Add(instruction);
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            GeneratePosingInstructionsRecursive(parent.GetChild(i));
        }
    }
}
