/*
 * Holds references for one hardpoint slot in the loadout view: its button, the equipped-entry row,
 * the empty-state widget and the name label. Other code sets the non-serialized root position,
 * target position and alpha at runtime.
 */
using System;
using UnityEngine;

public class CIHelperLoadoutHardpoint : MonoBehaviour
{
	public CIButton buttonBody;

	public CIHelperLoadoutEntry helperEquipped;

	public UIWidget widgetEmpty;

	public UILabel labelName;

	[NonSerialized]
	public Vector3 rootPosition;

	[NonSerialized]
	public Vector3 targetPosition;

	[NonSerialized]
	public float targetAlpha;
}
