/*
 * Copies float animator parameters onto matching blend shapes of a skinned mesh every frame. Setup
 * runs from Update and is retried each frame until an Animator is found on the same GameObject. At
 * that point the parameter list and the renderer's shared mesh are captured once. Each float
 * parameter's name, prefixed by the deformer name and a dot, is looked up in that mesh, and its
 * value times 100 becomes the weight.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class connectBlendShapesToExportedAttributesV2 : MonoBehaviour
{
    public string blendShapeDeformerName                        = "";
    public SkinnedMeshRenderer charSkinnedMeshRenderer;
    public bool log;

    string blendShapeName = "";
    string blendShapeNameSeparator = ".";
    int blendShapeIndex = -1;

    Animator charAnimator;
    Mesh charMesh;
    AnimatorControllerParameter[] charAnimatorParameters;
    float mayaToUnityBlendshapeWeightMultiplier = 100f;

    private bool init;
    void InitializeVariables()
    {
        charAnimator = this.GetComponent<Animator>();
        if(charAnimator != null)
        {
            charAnimatorParameters = charAnimator.parameters;
            charMesh = charSkinnedMeshRenderer.sharedMesh;

            // The dot is added only to a non-empty prefix, so with an empty deformer name the
            // blend shape names must equal the parameter names. Because init is set right after,
            // the dot is appended only once.
            if(blendShapeDeformerName != "")
            {
                blendShapeDeformerName += blendShapeNameSeparator;
            }

            init = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(!init)
        {
            InitializeVariables();
        }

        if (charAnimator == null)
        {
            Debug.LogWarning("Blendshapes From Exported Attributes: Couldn't find Animator Component");
            return;
        }

        if (charMesh == null)
        {
            Debug.LogWarning("Blendshapes From Exported Attributes: Couldn't find Mesh");
            return;
        }

        if (charAnimatorParameters.Length < 1)
        {
            Debug.LogWarning("Blendshapes From Exported Attributes: No animator parameters found");
            return;
        }

        for(int i = 0; i < charAnimatorParameters.Length; i++)
        {
            if(charAnimatorParameters[i].type == AnimatorControllerParameterType.Float)
            {
                blendShapeName   = blendShapeDeformerName + charAnimatorParameters[i].name;
                blendShapeIndex = charMesh.GetBlendShapeIndex(blendShapeName);
                if(blendShapeIndex != -1)
                {
                    // For example, deformer face and parameter blink at 0.3 write a weight of 30
                    // to face.blink.
                    charSkinnedMeshRenderer.SetBlendShapeWeight(blendShapeIndex , charAnimator.GetFloat(charAnimatorParameters[i].name) * mayaToUnityBlendshapeWeightMultiplier);
                }
                else if(log == true)
                {
                    Debug.LogWarning("Blendshapes From Exported Attributes: Can't find " + blendShapeName + " in character mesh");
                }
            }
        }
    }
}
