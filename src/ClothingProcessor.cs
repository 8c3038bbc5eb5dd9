using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Editor helper that skins a static clothing mesh to the body rig by copying each cloth vertex's
/// weights from the nearest body vertex.
/// </summary>
public class ClothingProcessor : MonoBehaviour
{
    // This is the original source mesh
    public SkinnedMeshRenderer sourceMesh;
    public MeshFilter mfCloth;
    // This is the transfer mesh that we are pushing all of the new bind data onto
    public SkinnedMeshRenderer destinationSkinnedMesh;

    // This is the target prefab for the outfit
    public GameObject targetObject;

    
	public Mesh meshClothOriginal;
    public Mesh temporaryMesh;
    public Material testMaterial;
    public Vector3 scalarOffset;
    BoneWeight[] weightsDestination;
    Matrix4x4[] bindPoses;
    Transform[] bones; 
    [ContextMenu("Transfer")]
    void Transfer()
    {

        // If there is no source mesh, return early
        if (sourceMesh == null || sourceMesh.sharedMesh == null || mfCloth == null || mfCloth.sharedMesh == null)
        {

            return;

        }

        Debug.Log("ClothingProcessor | Transfer");
        // Create a new GameObject and add a SkinnedMeshRenderer component to it
        GameObject newGameObject = new GameObject("New Clothing");
        // targetObject must be set, since the early return above does not check it.
        newGameObject.transform.parent = targetObject.transform;
        // Zero position and unit scale give the new object targetObject's space, and BindBones
        // builds bind poses from this transform.
        newGameObject.transform.localPosition = Vector3.zero;
        newGameObject.transform.localScale = Vector3.one;
        destinationSkinnedMesh = newGameObject.AddComponent<SkinnedMeshRenderer>();
        destinationSkinnedMesh.material = testMaterial;
        // Copy the cloth's mesh into a new usable mesh
        meshClothOriginal = mfCloth.sharedMesh;
        temporaryMesh = Instantiate(mfCloth.sharedMesh);
        temporaryMesh.name = meshClothOriginal + "_new";
        
        temporaryMesh = CopyMesh(temporaryMesh);
        // Bind the skin of each SkinnedMeshRenderer component

        BindSkin(sourceMesh.sharedMesh, temporaryMesh, sourceMesh.transform, destinationSkinnedMesh.transform);

        BindBones(sourceMesh.bones, destinationSkinnedMesh, temporaryMesh);

        // Set the new mesh's bone weights
        temporaryMesh.boneWeights = weightsDestination;
        temporaryMesh.bindposes = bindPoses;

        temporaryMesh.RecalculateBounds();

        destinationSkinnedMesh.bones = bones;
        destinationSkinnedMesh.sharedMesh = temporaryMesh;

    }
    public void BindSkin(Mesh sourceMesh, Mesh destinationMesh, Transform sourceTransform, Transform destinationTransform)
    {
        // Create a new set of bone weights
        int excludedVertCount = 0;

        BoneWeight[] weightsSource = sourceMesh.boneWeights;

        // Vertices left unmatched keep a default BoneWeight with all weights zero.
        weightsDestination = new BoneWeight[destinationMesh.vertices.Length];
        Vector3[] sourceVertices = sourceMesh.vertices;
        Vector3[] destVertices = destinationMesh.vertices;
        // Loop through the vertices of the destination mesh
        for (int i = 0; i < weightsDestination.Length; i++)
        {

            int closestVertIndex = -1;
            // Find the closest vertex in the source mesh
            float closestDistance = float.MaxValue;

            // Looping over the weights while reading sourceVertices assumes one weight per source
            // vertex.
            for (int j = 0; j < weightsSource.Length; j++)
            {
                // Check the distance between the two vertices


                float distance = Vector3.Distance(sourceTransform.TransformPoint(sourceVertices[j]), destinationTransform.TransformPoint(destVertices[i]));
                // The strict comparison keeps the first of equally close vertices.
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestVertIndex = j;
                }
            }

            // This test fails only when the source has no weights.
            if (closestVertIndex != -1)
            {
                BoneWeight blendWeight = new BoneWeight();

                blendWeight.boneIndex0 = weightsSource[closestVertIndex].boneIndex0;
                blendWeight.boneIndex1 = weightsSource[closestVertIndex].boneIndex1;
                blendWeight.boneIndex2 = weightsSource[closestVertIndex].boneIndex2;
                blendWeight.boneIndex3 = weightsSource[closestVertIndex].boneIndex3;

                blendWeight.weight0 = weightsSource[closestVertIndex].weight0;
                blendWeight.weight1 = weightsSource[closestVertIndex].weight1;
                blendWeight.weight2 = weightsSource[closestVertIndex].weight2;
                blendWeight.weight3 = weightsSource[closestVertIndex].weight3;


                weightsDestination[i] = blendWeight;
            }
            else
            {
                excludedVertCount++;
            }
        }
    }
      void BindBones(Transform[] sourceBones, SkinnedMeshRenderer targetMesh, Mesh bindMesh)
    {
        // The same bone Transforms are shared, so the clothing follows the body's skeleton rather
        // than a copy.
        bones = new Transform[sourceBones.Length];
        bindPoses = new Matrix4x4[sourceBones.Length];
        for (int i = 0; i < sourceBones.Length; i++)
        {
            bones[i] = sourceBones[i];
            // Each bind pose is captured from the current pose, and bone indices copied in
            // BindSkin stay valid because the bone order is kept.
            bindPoses[i] = sourceBones[i].worldToLocalMatrix * targetMesh.gameObject.transform.localToWorldMatrix;
        }
    }
    
    Mesh CopyMesh(Mesh mesh)
    {
        Vector3[] copyVerts = new Vector3[mesh.vertices.Length];
        for (int i = 0; i < mesh.vertices.Length; i++)
        {
            copyVerts[i] = mesh.vertices[i];
        }
        mesh.vertices = copyVerts;
        return mesh;
    }
}
