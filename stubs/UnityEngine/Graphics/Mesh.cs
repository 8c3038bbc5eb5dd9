// Stand-in for the engine's Mesh: keeps its vertices, triangles and other arrays and works out its bounds; uploads nothing.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector3[] normalArray = new Vector3[0];
        private Vector4[] tangentArray = new Vector4[0];
        private Vector2[] uv2Array = new Vector2[0], uv3Array = new Vector2[0];
        private BoneWeight[] boneWeightArray = new BoneWeight[0];
        private Matrix4x4[] bindposeArray = new Matrix4x4[0];
        private int[][] subMeshes = { new int[0] };

        public Bounds bounds { get; set; }
        public int vertexCount => vertexArray.Length;

        public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = Copy(value); }
        public Vector3[] normals { get => (Vector3[])normalArray.Clone(); set => normalArray = Copy(value); }
        public Vector4[] tangents { get => (Vector4[])tangentArray.Clone(); set => tangentArray = Copy(value); }
        public Vector2[] uv2 { get => (Vector2[])uv2Array.Clone(); set => uv2Array = Copy(value); }
        public Vector2[] uv3 { get => (Vector2[])uv3Array.Clone(); set => uv3Array = Copy(value); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])boneWeightArray.Clone(); set => boneWeightArray = Copy(value); }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])bindposeArray.Clone(); set => bindposeArray = Copy(value); }

        public int subMeshCount => subMeshes.Length;

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();

        /// <summary>Arrays are replaced, never changed in place, so a copied mesh shares nothing that changes.</summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            var next = (int[][])subMeshes.Clone();
            // A sub-mesh index past the end grows the list with empty sub-meshes here; the engine
            // reports an error unless subMeshCount was raised first.
            if (submesh >= next.Length)
            {
                int old = next.Length;
                Array.Resize(ref next, submesh + 1);
                for (int i = old; i < next.Length; i++) next[i] = new int[0];
            }
            // Bounds stay as they were; the engine recalculates them when triangles are assigned,
            // so here RecalculateBounds has to be called.
            next[submesh] = Copy(triangles);
            subMeshes = next;
        }

        /// <summary>Meshes here carry no blend shapes (none are loaded from model files), so no name is found: -1, as for an unknown name.</summary>
        public int GetBlendShapeIndex(string blendShapeName) => -1;

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = vertexArray[0], max = vertexArray[0];
            foreach (var v in vertexArray)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void Clear()
        {
            vertexArray = new Vector3[0]; normalArray = new Vector3[0]; tangentArray = new Vector4[0];
            uv2Array = new Vector2[0]; uv3Array = new Vector2[0];
            boneWeightArray = new BoneWeight[0];
            subMeshes = new[] { new int[0] };
            bounds = default;
        }

        private static T[] Copy<T>(T[] value) => value != null ? (T[])value.Clone() : new T[0];
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }
}
