// Stand-in for Mesh Baker's single-mesh combiner: joins the vertex data, bone weights and bones of the given objects into one skinned mesh.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalOpus.MB.Core
{
    public enum MB_RenderType { meshRenderer, skinnedMeshRenderer }

    public enum MB2_LogLevel { none }

    public class MB3_MeshCombinerSingle
    {
        /// <summary>
        /// doCol, doUV and doUV4 are read nowhere in this stub, so the combined mesh gets no vertex
        /// colours, first UVs or fourth UVs. Mesh Baker combines those channels when the flags are
        /// set.
        /// </summary>
        public bool doNorm, doTan, doCol, doUV, doUV1, doUV3, doUV4;
        public MB_RenderType renderType;
        public MB2_LogLevel LOG_LEVEL;
        public GameObject resultSceneObject;

        private readonly List<GameObject> objectsInCombined = new List<GameObject>();
        private readonly List<Transform> bones = new List<Transform>();
        private Mesh mesh;

        public bool AddDeleteGameObjects(GameObject[] gos, GameObject[] deleteGOs, bool disableRendererInSource)
        {
            if (deleteGOs != null)
                foreach (var go in deleteGOs) objectsInCombined.Remove(go);
            if (gos != null)
            {
                foreach (var go in gos)
                {
                    if (go == null || objectsInCombined.Contains(go)) continue;
                    objectsInCombined.Add(go);
                    var renderer = go.GetComponent<Renderer>();
                    if (disableRendererInSource && renderer != null) renderer.enabled = false;
                }
            }
            return true;
        }

        public void Apply()
        {
            if (mesh == null) mesh = new Mesh();
            mesh.Clear();
            bones.Clear();
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var tangents = new List<Vector4>();
            var uv2 = new List<Vector2>();
            var uv3 = new List<Vector2>();
            var weights = new List<BoneWeight>();
            var bindposes = new List<Matrix4x4>();
            var triangles = new List<int>();

            foreach (var go in objectsInCombined)
            {
                if (go == null) continue;
                Mesh source;
                Transform[] sourceBones;
                Matrix4x4[] sourceBindposes;
                BoneWeight[] sourceWeights;
                var skinned = go.GetComponent<SkinnedMeshRenderer>();
                if (skinned != null && skinned.sharedMesh != null)
                {
                    source = skinned.sharedMesh;
                    sourceBones = skinned.bones;
                    sourceBindposes = source.bindposes;
                    sourceWeights = source.boneWeights;
                }
                else
                {
                    // A plain mesh moves with its own object: every vertex is bound wholly to that transform.
                    var filter = go.GetComponent<MeshFilter>();
                    if (filter == null || filter.sharedMesh == null) continue;
                    source = filter.sharedMesh;
                    sourceBones = new[] { go.transform };
                    sourceBindposes = new[] { Matrix4x4.identity };
                    sourceWeights = new BoneWeight[source.vertexCount];
                    for (int i = 0; i < sourceWeights.Length; i++) sourceWeights[i].weight0 = 1f;
                }

                // Source bone i becomes combined bone boneMap[i]; a bone shared by several sources is listed once.
                var boneMap = new int[sourceBones.Length];
                for (int i = 0; i < sourceBones.Length; i++)
                {
                    int index = bones.IndexOf(sourceBones[i]);
                    if (index < 0)
                    {
                        index = bones.Count;
                        bones.Add(sourceBones[i]);
                        bindposes.Add(i < sourceBindposes.Length ? sourceBindposes[i] : Matrix4x4.identity);
                    }
                    boneMap[i] = index;
                }

                int offset = vertices.Count;
                int count = source.vertexCount;
                vertices.AddRange(source.vertices);
                AddChannel(normals, doNorm ? source.normals : null, count);
                AddChannel(tangents, doTan ? source.tangents : null, count);
                AddChannel(uv2, doUV1 ? source.uv2 : null, count);
                AddChannel(uv3, doUV3 ? source.uv3 : null, count);
                for (int i = 0; i < count; i++)
                {
                    BoneWeight w = i < sourceWeights.Length ? sourceWeights[i] : new BoneWeight { weight0 = 1f };
                    w.boneIndex0 = Remap(boneMap, w.boneIndex0);
                    w.boneIndex1 = Remap(boneMap, w.boneIndex1);
                    w.boneIndex2 = Remap(boneMap, w.boneIndex2);
                    w.boneIndex3 = Remap(boneMap, w.boneIndex3);
                    weights.Add(w);
                }
                for (int s = 0; s < source.subMeshCount; s++)
                    foreach (int t in source.GetTriangles(s)) triangles.Add(t + offset);
            }

            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.tangents = tangents.ToArray();
            mesh.uv2 = uv2.ToArray();
            mesh.uv3 = uv3.ToArray();
            mesh.boneWeights = weights.ToArray();
            mesh.bindposes = bindposes.ToArray();
            // Every submesh of every source lands in submesh 0, so the result has a single
            // material slot. Mesh Baker keeps one submesh per material of its bake results.
            mesh.SetTriangles(triangles.ToArray(), 0);
            mesh.RecalculateBounds();

            if (resultSceneObject == null)
                resultSceneObject = new GameObject("CombinedMesh");
            var result = resultSceneObject.GetComponent<SkinnedMeshRenderer>();
            if (result == null) result = resultSceneObject.AddComponent<SkinnedMeshRenderer>();
            result.sharedMesh = mesh;
            result.bones = bones.ToArray();
        }

        public Transform[] GetBones() => bones.ToArray();

        public void DestroyMesh()
        {
            if (mesh != null) mesh.Clear();
            objectsInCombined.Clear();
            bones.Clear();
        }

        private static int Remap(int[] boneMap, int index) => index >= 0 && index < boneMap.Length ? boneMap[index] : 0;

        // A channel the source lacks, or that is switched off, is filled with zeros so it keeps one entry per vertex.
        private static void AddChannel<T>(List<T> target, T[] values, int count)
        {
            for (int i = 0; i < count; i++)
                target.Add(values != null && i < values.Length ? values[i] : default);
        }
    }
}
