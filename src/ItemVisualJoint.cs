using System;
using UnityEngine;

/// <summary>
/// A transform of an item visual that animation drives by key.
/// </summary>
[Serializable]
public class ItemVisualJoint
{
	public string key;

	public Transform transform;
}
