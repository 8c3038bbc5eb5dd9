/*
 * Serializable pose data holding a root, a parent, a clip, a joint list and poses that point back
 * to this object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemPoseData
{
	public Transform root;

	public Transform parent;

	public AnimationClip clip;

	public List<Transform> joints;

	public List<ItemPose> poses;

	/// <summary>
	/// Skips null entries, so each non-null pose gets this object as its parent.
	/// </summary>
	private void RegisterPoses()
	{
		if (poses == null)
		{
			return;
		}
		foreach (ItemPose pose in poses)
		{
			if (pose != null)
			{
				pose.parent = this;
			}
		}
	}

	private void FindJoints()
	{
		if (parent != null)
		{
			// Passing true includes inactive descendants and the parent itself; the list is only
			// rebuilt when parent is set.
			Transform[] componentsInChildren = parent.GetComponentsInChildren<Transform>(true);
			joints = new List<Transform>(componentsInChildren.Length);
			joints.AddRange(componentsInChildren);
		}
	}
}
