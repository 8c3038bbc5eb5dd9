/*
 * Swaps materials on mesh renderers by name. FindRenderers rebuilds the renderer list from every
 * target's children, inactive ones included. ReplaceMaterials walks that list, replaces each
 * shared material whose name contains a rule's mask, and writes the array back only when something
 * changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class MaterialReplacementHelper : MonoBehaviour
{
	[System.Serializable]
	public class MaterialReplacement
	{
		public Material replacement;
		public string mask;
	}

	public List<Transform> targets = new List<Transform>();
	/// <summary>
	/// Not serialized, so this list stays empty until FindRenderers fills it.
	/// </summary>
	[NonSerialized] public List<MeshRenderer> renderers = new List<MeshRenderer>();

	public List<MaterialReplacement> replacementRules = new List<MaterialReplacement>();
	public List<Material> replacementMaterials;

	void FindRenderers()
	{
		renderers = new List<MeshRenderer>();

		for (int i=0; i<targets.Count; i++)
		{
			Transform targetTransform = targets[i];
			if (targetTransform == null) continue;

			MeshRenderer[] targetRenderers = targetTransform.GetComponentsInChildren<MeshRenderer>(true);
			if (targetRenderers != null) renderers.AddRange(targetRenderers);
		}
	}

	void ReplaceMaterials()
	{
		int rulesCount = replacementRules.Count;

		for (int i=0; i<renderers.Count; i++)
		{
			MeshRenderer renderer = renderers[i];
			if (renderer == null) continue;

			Material[] rendererMaterials = renderer.sharedMaterials;
			if (rendererMaterials == null) continue;

			Debug.Log($"Replacing mats in a size {rendererMaterials.Length} material list on renderer {renderer.gameObject.name}");

			bool replacedAny = false;
			for (int j=0; j<rendererMaterials.Length; j++)
			{
				Material mat = rendererMaterials[j];
				if (mat == null) continue;

				Debug.Log($"Looking at material {j}: {mat.name}");

				// Materials already among the replacements are left alone, so running the pass
				// again does not replace them a second time.
				if (replacementMaterials.Contains(mat))
				{
					continue;
				}

				string matName = mat.name;

				if (string.IsNullOrEmpty(this.name)) continue;

				// Every rule is tested against the original name, so when several masks match, the
				// last matching rule wins.
				for (int k=0; k<rulesCount; k++)
				{
					MaterialReplacement rule = replacementRules[k];
					if (rule.replacement == null) continue;
					if (string.IsNullOrEmpty(rule.mask)) continue;

					if (matName.Contains(rule.mask))
					{
						Debug.Log($"Found a replacement matching rule {k} with mask {rule.mask}: {rule.replacement.name}");

						replacedAny = true;
						rendererMaterials[j] = rule.replacement;
					}
				}
			}

			if (replacedAny)
			{
				Debug.Log("Replacing materials");
				// Assigning sharedMaterials sets the materials without creating per-renderer
				// instances.
				renderer.sharedMaterials = rendererMaterials;
			}
		}
	}
}
