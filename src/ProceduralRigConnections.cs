/*
 * Runs in edit mode. On enable, or when UpdateVisibility is called, it shows or hides the
 * constrained top node and two groups of control mesh renderers to match three flags.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ProceduralRigConnections : MonoBehaviour
{
	public bool controlsPrimaryVisible;

	public bool controlsSecondaryVisible;

	public bool constrainedTopNodeVisible;

	public GameObject constrainedTopNode;

	public List<MeshRenderer> controlsMeshRendererPrimary;

	public List<MeshRenderer> controlsMeshRendererSecondary;

	private void OnEnable()
	{
		UpdateVisibility();
	}

	public void UpdateVisibility()
	{
		// Each state is changed only when it differs from its flag. The node and both lists must
		// be assigned.
		if (constrainedTopNodeVisible != constrainedTopNode.activeSelf)
		{
			constrainedTopNode.SetActive(constrainedTopNodeVisible);
		}
		for (int i = 0; i < controlsMeshRendererPrimary.Count; i++)
		{
			MeshRenderer meshRenderer = controlsMeshRendererPrimary[i];
			if (controlsPrimaryVisible != meshRenderer.enabled)
			{
				meshRenderer.enabled = controlsPrimaryVisible;
			}
		}
		for (int j = 0; j < controlsMeshRendererSecondary.Count; j++)
		{
			MeshRenderer meshRenderer2 = controlsMeshRendererSecondary[j];
			if (controlsSecondaryVisible != meshRenderer2.enabled)
			{
				meshRenderer2.enabled = controlsSecondaryVisible;
			}
		}
	}
}
