/*
 * Serializable named group of legs that share one step configuration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemVisualLegGroup
{
	/// <summary>
	/// Back-reference to the owning visual, neither saved nor shown in the inspector.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
	public ItemVisual parent;

	public string key = "default";

	public ItemVisualLegStepConfig step = new ItemVisualLegStepConfig();

	public List<ItemVisualLeg> legs = new List<ItemVisualLeg>();
}
