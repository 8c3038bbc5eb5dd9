/*
 * Shows a livery slot as full or empty, depending on whether the key resolves to livery data.
 * SetOffset narrows the name label and the background by the same amount.
 */
using System;
using PhantomBrigade.Data;
using UnityEngine;

public class CIHelperLoadoutLiverySlot : MonoBehaviour
{
	public CIButton button;

	public CIHelperLoadoutLivery helper;

	public GameObject holderEmpty;

	public GameObject holderFull;

	public UILabel labelName;

	public UISprite spriteIcon;

	public UISprite spriteBackground;

	[NonSerialized]
	public Vector3 socketPositionLast;

	[NonSerialized]
	public Vector3 targetPosition;

	[NonSerialized]
	public float targetAlpha;

	public void RedrawForKey(string liveryKey)
	{
		// A null or empty key skips the lookup entirely. Both that case and a lookup that returns
		// null leave the slot in its empty state.
		DataContainerEquipmentLivery liveryData = (string.IsNullOrEmpty(liveryKey) ? null : DataMultiLinker<DataContainerEquipmentLivery>.GetEntry(liveryKey));
		bool hasLivery = liveryData != null;
		holderFull.SetActive(hasLivery);
		holderEmpty.SetActive(!hasLivery);
		if (hasLivery)
		{
			// Slots always draw as unlocked, unselected and not favorite, so the frame follows the
			// livery's rating.
			helper.Redraw(liveryData, unlocked: true, selected: false, favorite: false);
		}
	}

	public void SetOffset(int offset)
	{
		// For example, an offset of 20 gives a label 166 wide and a background 260 wide.
		labelName.width = 186 - offset;
		spriteBackground.width = 280 - offset;
	}
}
