// Stand-in for the engine's renderers and MeshFilter: keep their materials, property blocks, bounds and settings; draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] sharedMaterialList = new Material[0];
        private MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        /// <summary>Nothing is drawn, so no camera sees a renderer.</summary>
        public bool isVisible => false;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        /// <summary>Nothing is drawn, so the bounds are the local bounds placed at the transform's pose.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                var t = transform;
                if (t == null) return local;
                Vector3 c = local.center, e = local.extents;
                var result = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    result.Encapsulate(t.TransformPoint(c + corner));
                }
                return result;
            }
        }

        /// <summary>The mesh's own bounds where this renderer draws one, else empty.</summary>
        internal virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);

        public Material sharedMaterial
        {
            get => sharedMaterialList.Length > 0 ? sharedMaterialList[0] : null;
            set
            {
                // The list is replaced, never changed in place, so a copied renderer shares nothing that changes.
                var next = sharedMaterialList.Length == 0 ? new Material[1] : (Material[])sharedMaterialList.Clone();
                next[0] = value;
                sharedMaterialList = next;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])sharedMaterialList.Clone();
            set => sharedMaterialList = value != null ? (Material[])value.Clone() : new Material[0];
        }

        /// <summary>As in the engine, reading the instance materials gives this renderer its own copies first.</summary>
        public Material material
        {
            get { MakeInstances(); return sharedMaterial; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { MakeInstances(); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        private bool instanced;

        private void MakeInstances()
        {
            if (instanced) return;
            instanced = true;
            var next = (Material[])sharedMaterialList.Clone();
            for (int i = 0; i < next.Length; i++)
                if (next[i] != null) next[i] = new Material(next[i]) { name = next[i].name + " (Instance)" };
            sharedMaterialList = next;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { block = null; return; }
            block = new MaterialPropertyBlock();
            block.values.CopyFrom(properties.values);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (block != null) dest.values.CopyFrom(block.values);
        }

        private Dictionary<int, MaterialPropertyBlock> blocksPerMaterial = new Dictionary<int, MaterialPropertyBlock>();

        /// <summary>A block for one material slot, kept apart from the renderer-wide one; the map is replaced, never changed in place.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            var next = new Dictionary<int, MaterialPropertyBlock>(blocksPerMaterial);
            next.Remove(materialIndex);
            if (properties != null)
            {
                next[materialIndex] = new MaterialPropertyBlock();
                next[materialIndex].values.CopyFrom(properties.values);
            }
            blocksPerMaterial = next;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            dest.Clear();
            if (blocksPerMaterial.TryGetValue(materialIndex, out var slot)) dest.values.CopyFrom(slot.values);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds localBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.localBounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private Transform[] boneList = new Transform[0];
        private Owned<Dictionary<int, float>> own;
        private Dictionary<int, float> blendShapeWeights => Owned<Dictionary<int, float>>.Get(this, ref own, () => new Dictionary<int, float>(), d => new Dictionary<int, float>(d));

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        public Transform[] bones
        {
            get => (Transform[])boneList.Clone();
            set => boneList = value != null ? (Transform[])value.Clone() : new Transform[0];
        }

        internal override Bounds localBounds => sharedMesh != null ? sharedMesh.bounds : base.localBounds;

        /// <summary>Kept by index; nothing is deformed.</summary>
        public void SetBlendShapeWeight(int index, float value) => blendShapeWeights[index] = value;
    }

    public class ParticleSystemRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        private Mesh shared;
        private bool instanced;

        public Mesh sharedMesh
        {
            get => shared;
            set { shared = value; instanced = false; }
        }

        /// <summary>As in the engine, reading the mesh gives this filter its own copy of the shared one.</summary>
        public Mesh mesh
        {
            get
            {
                if (!instanced && shared != null)
                {
                    shared = Object.Instantiate(shared);
                    instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }
}
