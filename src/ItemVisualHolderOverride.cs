using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holders an item visual provides in place of the default holders of one hardpoint group in a
/// socket, in the same order.
/// </summary>
[Serializable]
public class ItemVisualHolderOverride
{
	public string socket;

	public string hardpointGroup;

	public List<Transform> visualHolders = new List<Transform>();
}
