using System;
using UnityEngine;

/// <summary>
/// A part of an item visual that moves on activation: the transform effects are played from and
/// the one that kicks back between two local positions when it fires.
/// </summary>
[Serializable]
public class ItemActivationLink
{
	public Transform visualTransform;

	public Transform recoilTransform;

	public Vector3 recoilPositionFrom;

	public Vector3 recoilPositionTo;
}
