/*
 * Serializable cycle settings: clip, root object, contact position, stride length and contact
 * effect key.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemVisualCycle
{
	public AnimationClip clip;

	public GameObject root;

	public Vector3 positionContact;

	public float strideLength;

	public string fxContact = "fx_podejection_shockwave";
}
