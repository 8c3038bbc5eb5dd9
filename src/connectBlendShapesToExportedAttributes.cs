/*
 * Drives blend shape weights on a skinned mesh from animator parameters every frame. Start caches
 * the parameter list. Update prefixes each parameter name with the deformer name and a dot, then
 * finds that blend shape in pilotMesh. It sets the renderer's weight to the parameter's value
 * times 100 and logs any name it cannot find.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class connectBlendShapesToExportedAttributes : MonoBehaviour
{
    public string blendShapeDeformerName                        = "femalePilot";
    public SkinnedMeshRenderer pilotSkinnedMeshRenderer;
    public Animator pilotAnimator;
    public Mesh pilotMesh;
    AnimatorControllerParameter[] pilotAnimatorParameters;
    float  mayaToUnityBlendshapeWeightMultiplier = 100f;


    // Start is called before the first frame update
    void Start()
    {
        pilotAnimatorParameters         = pilotAnimator.parameters;
    }

    // Update is called once per frame
    void Update()
    {
        for(int i = 0; i < pilotAnimatorParameters.Length; i++)
        {
            string blendShapeName   = blendShapeDeformerName + "." + pilotAnimatorParameters[i].name;
            int     blendShapeIndex = pilotMesh.GetBlendShapeIndex(blendShapeName);
            if(blendShapeIndex != -1)
            {
                // Indices come from pilotMesh but are applied to the renderer, so both must be the
                // same mesh. A value of 0.5 becomes weight 50.
                pilotSkinnedMeshRenderer.SetBlendShapeWeight(blendShapeIndex , pilotAnimator.GetFloat(pilotAnimatorParameters[i].name) * mayaToUnityBlendshapeWeightMultiplier);
            }
            else
            {
                Debug.Log("\nCan't find " + blendShapeName);
            }
        }
    }
}
