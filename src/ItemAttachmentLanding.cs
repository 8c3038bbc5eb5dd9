/*
 * Serializable holder and visual key; the linked instance isn't saved.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemAttachmentLanding
{
	public Transform holder;

	[NonSerialized]
	public AssetLinker instance;

	public string visualKey = "acs_landing_engine_mech";
}
