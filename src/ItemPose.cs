using System;

/// <summary>
/// One named pose of an item; its pose data links back to it after loading.
/// </summary>
[Serializable]
public class ItemPose
{
	/// <summary>
	/// Not serialized, so it is reassigned when the owning data registers its poses.
	/// </summary>
	[NonSerialized]
	public ItemPoseData parent;
}
