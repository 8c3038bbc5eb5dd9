/*
 * Builds, once, a static library of the props found in the resources under propsPath. Each prefab
 * becomes a prototype keyed by its id, and its usable mesh children become sub-objects posed
 * relative to the prefab root. Each distinct mesh and material pair they draw with gets one
 * instanced model, keyed by a 64-bit id. Both lookups call CheckResources first, so whichever call
 * comes first builds the library, and it is kept while propsPrototypesList stays non-null.
 */
using System.Collections.Generic;
using CustomRendering;
using UnityEngine;

namespace Area
{
    /// <summary>
    /// The prop library: a prototype for each prop prefab in the resources, its mesh children as
    /// sub-objects (posed relative to the prefab's root), and one instanced model for each mesh and
    /// material pair they draw with.
    /// </summary>
    public static class AreaAssetHelper
    {
        public const string propsPath = "Content/Props";

        public static List<AreaPropPrototypeData> propsPrototypesList;
        private static Dictionary<int, AreaPropPrototypeData> propsPrototypes;
        private static Dictionary<long, InstancedMeshRenderer> instancedModels;

        /// <summary>
        /// Builds the library on first use; later calls keep it.
        /// </summary>
        public static void CheckResources()
        {
            // propsPrototypesList doubles as the built flag; it is assigned together with both
            // dictionaries, so they are non-null whenever it is.
            if (propsPrototypesList != null)
                return;

            propsPrototypesList = new List<AreaPropPrototypeData>();
            propsPrototypes = new Dictionary<int, AreaPropPrototypeData>();
            instancedModels = new Dictionary<long, InstancedMeshRenderer>();

            foreach (AreaProp prefab in Resources.LoadAll<AreaProp>(propsPath))
            {
                // The first prefab loaded with a given id wins; later ones with the same id are
                // left out of both the dictionary and the list.
                if (propsPrototypes.ContainsKey(prefab.id))
                {
                    Debug.LogWarning("AreaAssetHelper | Skipping prop " + prefab.name + " due to collision of its ID with an existing prop: " + prefab.id);
                    continue;
                }

                var prototype = new AreaPropPrototypeData
                {
                    id = prefab.id,
                    name = prefab.name,
                    prefab = prefab,
                    prefabCollider = prefab.GetComponent<Collider>(),
                    subObjects = new List<AreaPropSubObject>()
                };

                Transform root = prefab.transform;
                MeshFilter[] filters = prefab.GetComponentsInChildren<MeshFilter>();
                for (int i = 0; i < filters.Length; i++)
                {
                    MeshFilter filter = filters[i];
                    MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
                    // A skipped filter still uses up its index i, so contextIndex counts over the
                    // full filters array, not over subObjects.
                    if (filter.sharedMesh == null || renderer == null || renderer.sharedMaterial == null)
                        continue;

                    // The mesh instance id fills the high 32 bits and the material id the low 32;
                    // the uint cast stops a negative material id from sign-extending over the mesh
                    // bits, e.g. mesh 5 with material -1 gives 0x00000005FFFFFFFF.
                    long modelID = ((long)filter.sharedMesh.GetInstanceID() << 32) | (uint)renderer.sharedMaterial.GetInstanceID();
                    // Assigning by key rather than adding means a pair shared by several props
                    // keeps a single model instead of throwing.
                    instancedModels[modelID] = new InstancedMeshRenderer { mesh = filter.sharedMesh, material = renderer.sharedMaterial };

                    // Position and rotation are made relative to the root, while scale is the
                    // world lossy scale, so the root's own scale is included.
                    Transform t = filter.transform;
                    prototype.subObjects.Add(new AreaPropSubObject
                    {
                        name = t.name,
                        contextIndex = i,
                        modelID = modelID,
                        position = root.InverseTransformPoint(t.position),
                        rotation = Quaternion.Inverse(root.rotation) * t.rotation,
                        scale = t.lossyScale,
                        customTransformIndex = -1
                    });
                }

                propsPrototypes.Add(prototype.id, prototype);
                propsPrototypesList.Add(prototype);
            }
        }

        public static AreaPropPrototypeData GetPropPrototype(int id)
        {
            CheckResources();
            // An id that no prototype has yields null.
            return propsPrototypes.TryGetValue(id, out var prototype) ? prototype : null;
        }

        public static InstancedMeshRenderer GetInstancedModel(long modelID)
        {
            CheckResources();
            return instancedModels.TryGetValue(modelID, out var model) ? model : default;
        }
    }
}
