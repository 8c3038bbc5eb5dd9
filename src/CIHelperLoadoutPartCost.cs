/*
 * Shows the scrap return of a part or subsystem as a row of resource counters. Each entry method
 * reads three stat values and passes them to Redraw. Redraw lays out one counter per positive
 * value, growing leftward, and then hides every counter it did not use. blockIndex and blockOffset
 * carry the layout position between ApplyResource calls within a single Redraw.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;

public class CIHelperLoadoutPartCost : MonoBehaviour
{
	public UIWidget widget;

	public Transform holderFlipped;

	public List<CIHelperResourceCounter> helpers;

	public int offsetBase = 54;

	private int blockIndex;

	private int blockOffset;

	public void RedrawForPart(EquipmentEntity part)
	{
		// Parts read cached stats, while the subsystem path computes final stats and discards the
		// extra out values.
		float scrapValueSupplies = DataHelperStats.GetCachedStatForPart("scrap_value", part);
		float scrapValueUncommon = DataHelperStats.GetCachedStatForPart("comp2_value", part);
		float scrapValueRare = DataHelperStats.GetCachedStatForPart("comp3_value", part);
		Redraw(scrapValueSupplies, scrapValueUncommon, scrapValueRare);
	}

	public void RedrawForSubsystem(EquipmentEntity subsystem)
	{
		float scrapValueSupplies = DataHelperStats.GetFinalStatForSubsystem("scrap_value", subsystem, out var _);
		float scrapValueUncommon = DataHelperStats.GetFinalStatForSubsystem("comp2_value", subsystem, out var _);
		float scrapValueRare = DataHelperStats.GetFinalStatForSubsystem("comp3_value", subsystem, out var _);
		Redraw(scrapValueSupplies, scrapValueUncommon, scrapValueRare);
	}

	private void Redraw(float scrapValueSupplies, float scrapValueUncommon, float scrapValueRare)
	{
		// Both cursors reset so every redraw starts from the first counter at offset 0.
		blockIndex = 0;
		blockOffset = 0;
		if (scrapValueSupplies > 0f)
		{
			// The value is rounded only after the positive check, so a value like 0.3 still gets a
			// counter and shows 0.
			ApplyResource("scrap_value", Mathf.RoundToInt(scrapValueSupplies));
		}
		if (scrapValueUncommon > 0f)
		{
			ApplyResource("comp2_value", Mathf.RoundToInt(scrapValueUncommon));
		}
		if (scrapValueRare > 0f)
		{
			ApplyResource("comp3_value", Mathf.RoundToInt(scrapValueRare));
		}
		// Walks backward from the last counter down to blockIndex, hiding every counter this
		// redraw did not fill.
		for (int i = helpers.Count - 1; i >= blockIndex; i--)
		{
			if (UtilityMath.IsValidIndex(i, helpers))
			{
				helpers[i].gameObject.SetActive(value: false);
			}
		}
	}

	private void ApplyResource(string resourceKey, int amount)
	{
		DataContainerUnitStat entry = DataMultiLinker<DataContainerUnitStat>.GetEntry(resourceKey);
		// A stat key with no data entry consumes no counter, so the next resource takes that
		// counter and its position.
		if (entry != null)
		{
			Color uiColor = entry.uiColor;
			// helpers must hold at least as many counters as there are positive resources, which
			// is up to three.
			CIHelperResourceCounter counter = helpers[blockIndex];
			counter.gameObject.SetActive(value: true);
			counter.gameObject.name = entry.key;
			// Counters extend leftward. For example, a first label 30 wide with offsetBase 54
			// gives width 84, so the second counter sits at x -84.
			counter.transform.localPosition = new Vector3(-blockOffset, 0f, 0f);
			counter.button.tooltipHeader = entry.textName;
			counter.button.tooltipContent = entry.textDesc;
			counter.spriteIcon.spriteName = entry.uiIcon;
			counter.spriteIcon.color = UtilityColor.WithAlpha(uiColor, counter.spriteIcon.alpha);
			counter.label.text = amount.ToString();
			counter.label.color = UtilityColor.WithAlpha(uiColor);
			counter.button.tooltipColorCustom = true;
			counter.button.tooltipColor = UtilityColor.WithAlpha(uiColor, 0.3f);
			int width = counter.label.width + offsetBase;
			counter.spriteBackground.width = width;
			counter.widget.width = width;
			blockOffset += width;
			blockIndex++;
		}
	}
}
