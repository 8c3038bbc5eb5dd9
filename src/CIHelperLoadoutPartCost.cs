using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;

/// <summary>
/// Row of salvage resource counters laid out right to left. Only positive amounts get a counter.
/// </summary>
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
		float cachedStatForPart = DataHelperStats.GetCachedStatForPart("scrap_value", part);
		float cachedStatForPart2 = DataHelperStats.GetCachedStatForPart("comp2_value", part);
		float cachedStatForPart3 = DataHelperStats.GetCachedStatForPart("comp3_value", part);
		Redraw(cachedStatForPart, cachedStatForPart2, cachedStatForPart3);
	}

	public void RedrawForSubsystem(EquipmentEntity subsystem)
	{
		float valueStat = DataHelperStats.GetFinalStatForSubsystem("scrap_value", subsystem, out var _);
		float valueStat2 = DataHelperStats.GetFinalStatForSubsystem("comp2_value", subsystem, out var _);
		float valueStat3 = DataHelperStats.GetFinalStatForSubsystem("comp3_value", subsystem, out var _);
		Redraw(valueStat, valueStat2, valueStat3);
	}

	/// <summary>
	/// Resources are applied in a fixed order: supplies, then uncommon, then rare.
	/// </summary>
	private void Redraw(float scrapValueSupplies, float scrapValueUncommon, float scrapValueRare)
	{
		blockIndex = 0;
		blockOffset = 0;
		if (scrapValueSupplies > 0f)
		{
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
		// Hides every counter past the last one used, so counters from a previous redraw do not
		// linger.
		for (int num = helpers.Count - 1; num >= blockIndex; num--)
		{
			if (UtilityMath.IsValidIndex(num, helpers))
			{
				helpers[num].gameObject.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// A stat key with no data entry is skipped and does not use up a counter. The helpers list
	/// needs at least as many entries as resources shown.
	/// </summary>
	private void ApplyResource(string resourceKey, int amount)
	{
		DataContainerUnitStat entry = DataMultiLinker<DataContainerUnitStat>.GetEntry(resourceKey);
		if (entry != null)
		{
			Color uiColor = entry.uiColor;
			CIHelperResourceCounter cIHelperResourceCounter = helpers[blockIndex];
			cIHelperResourceCounter.gameObject.SetActive(value: true);
			cIHelperResourceCounter.gameObject.name = entry.key;
			// Each counter is moved left by the total width of the earlier ones.
			cIHelperResourceCounter.transform.localPosition = new Vector3(-blockOffset, 0f, 0f);
			cIHelperResourceCounter.button.tooltipHeader = entry.textName;
			cIHelperResourceCounter.button.tooltipContent = entry.textDesc;
			cIHelperResourceCounter.spriteIcon.spriteName = entry.uiIcon;
			cIHelperResourceCounter.spriteIcon.color = UtilityColor.WithAlpha(uiColor, cIHelperResourceCounter.spriteIcon.alpha);
			cIHelperResourceCounter.label.text = amount.ToString();
			cIHelperResourceCounter.label.color = UtilityColor.WithAlpha(uiColor);
			cIHelperResourceCounter.button.tooltipColorCustom = true;
			cIHelperResourceCounter.button.tooltipColor = UtilityColor.WithAlpha(uiColor, 0.3f);
			// The width is the label text width plus offsetBase. For example, a 30 px label with
			// the default 54 gives 84.
			int width = cIHelperResourceCounter.label.width + offsetBase;
			cIHelperResourceCounter.spriteBackground.width = width;
			cIHelperResourceCounter.widget.width = width;
			blockOffset += width;
			blockIndex++;
		}
	}
}
