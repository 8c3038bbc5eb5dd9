using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Allows a particle system to be shaped by the renderer on this asset.
/// </summary>
public class FXRendererLinker : MonoBehaviour
{
	/// <summary>
	/// The linked particle systems and the required material for each.
	/// </summary>
	public List<Link> links;
	public Renderer r;

	/// <summary>
	/// Apply the current renderer to all the particle systems.
	/// </summary>
	public void ApplyRenderer()
	{
		ApplyRenderer(r);
	}

	/// <summary>
	/// Apply the specified renderer to all the particle systems.
	/// </summary>
	/// <param name="r">The renderer.</param>
	public void ApplyRenderer(Renderer r)
	{
		this.r = r;
		if (links == null || r == null)
		{
			return;
		}

		bool isSkinnedMesh = r is SkinnedMeshRenderer;

		// Shared materials are read, so the comparison below checks the asset references
		// themselves.
		var mats = r.sharedMaterials;

		for (int i = 0; i < links.Count; i++)
		{
			var l = links[i];
			if (l == null || l.particleSystem == null)
			{
				continue;
			}

            var shm = l.particleSystem.shape;
            // The shape type must match the renderer kind, or the assigned renderer would be
            // ignored.
            shm.shapeType = isSkinnedMesh ? ParticleSystemShapeType.SkinnedMeshRenderer : ParticleSystemShapeType.MeshRenderer;
            if (isSkinnedMesh)
            {
                shm.skinnedMeshRenderer = r as SkinnedMeshRenderer;
            }
            else
            {
                shm.meshRenderer = r as MeshRenderer;
            }

            // Without an exclusive material, particles emit from the whole mesh.
            shm.useMeshMaterialIndex = (l.exclusiveMaterial != null);

            if (l.exclusiveMaterial != null)
			{
				// The first material slot that matches is used; if none match, the previous index
				// is kept while useMeshMaterialIndex stays on.
				for (int m = 0; m < mats.Length; m++)
				{
					if (mats[m] == l.exclusiveMaterial)
					{
                        shm.meshMaterialIndex = m;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Defines the particle system and required material.
	/// </summary>
	[System.Serializable]
	public class Link
	{
		public ParticleSystem particleSystem;
		public Material exclusiveMaterial;
	}
}
