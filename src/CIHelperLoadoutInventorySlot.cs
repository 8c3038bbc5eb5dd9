/*
 * Holds references for one inventory slot button, along with runtime-only position and alpha
 * fields. SetWidth keeps the clickable widget and the background sprite at the same width so the
 * hit area matches what is drawn.
 */
using System;
using UnityEngine;

public class CIHelperLoadoutInventorySlot : MonoBehaviour
{
	public CIButton button;

	public UILabel labelName;

	public UILabel labelCount;

	public UISprite spriteBackground;

	public GameObject holderHighlight;

	[NonSerialized]
	public Vector3 socketPositionLast;

	[NonSerialized]
	public Vector3 targetPosition;

	[NonSerialized]
	public float targetAlpha;

	public void SetWidth(int width)
	{
		button.widget.width = width;
		spriteBackground.width = width;
	}
}
