/*
 * Builds a table of stat rows with up to three value columns, in a StartRedraw, Add calls,
 * FinishRedraw sequence. StartRedraw resets the row offset, prepares the pooled row blocks and
 * clears the column text. Each AddBlock call places one pooled row below the previous one.
 * AddToColumn appends one colored value line to a column. FinishRedraw hides unused rows, writes
 * the text into active labels, sizes the background and lines the columns up from right to left.
 */
using System.Collections.Generic;
using System.Text;
using PhantomBrigade.Data;
using UnityEngine;

public class CIHelperLoadoutPartOutputAlt : MonoBehaviour
{
	public UIWidget widget;

	public UISprite spriteBackground;

	public UILabel labelStatHint;

	public UILabel labelColumnHint;

	public UILabel labelColumnLeft;

	public UILabel labelColumnRight;

	public UILabel labelColumnMid;

	public CIHelperLoadoutPartStatOutput blockPrefab;

	public Transform blockHolder;

	/// <summary>
	/// The pool list is passed by ref to the pool helper and reused across redraws, with statOffset
	/// and the pool counters tracking progress within one redraw.
	/// </summary>
	private List<CIHelperLoadoutPartStatOutput> blockPool;

	public int columnSpacing = 10;

	private int statOffset;

	private int statIndex;

	private int poolSizeLast;

	private int poolInstanceIndex;

	private int poolInstancesUsed;

	private List<StringBuilder> builders;

	private List<UILabel> labels;

	private StringBuilder builderColumnLeft = new StringBuilder();

	private StringBuilder builderColumnMid = new StringBuilder();

	private StringBuilder builderColumnRight = new StringBuilder();

	private string colorTagEnd = "[-]";

	public void StartRedraw(string columnHint, int columnsActive)
	{
		// Both lists are built once, in right, mid, left order, so the same index selects a
		// column's builder and its label. Index 0 is the right column.
		if (builders == null)
		{
			builders = new List<StringBuilder> { builderColumnRight, builderColumnMid, builderColumnLeft };
			labels = new List<UILabel> { labelColumnRight, labelColumnMid, labelColumnLeft };
		}
		statOffset = 0;
		statIndex = 0;
		UIHelper.PrepareForPoolIteration(ref blockPool, out poolSizeLast, out poolInstanceIndex, out poolInstancesUsed);
		for (int i = 0; i < labels.Count; i++)
		{
			// columnsActive counts from the right: 1 shows only the right column, 2 adds the
			// middle and 3 shows all three.
			bool isActive = i < columnsActive;
			labels[i].gameObject.SetActive(isActive);
		}
		labelColumnHint.text = columnHint;
		foreach (StringBuilder builder in builders)
		{
			builder.Clear();
		}
	}

	public void SetColumnActive(int index, bool active)
	{
		// The index is checked against builders, which always has the same count as labels.
		if (UtilityMath.IsValidIndex(index, builders))
		{
			labels[index].gameObject.SetActive(active);
		}
	}

	public void AddBlock(DataContainerUnitStat statData)
	{
		CIHelperLoadoutPartStatOutput block = UIHelper.GetInstanceFromPool(blockPool, blockPrefab, blockHolder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
		// Each row sits 24 units below the previous one, so the third row lands at y -48.
		block.transform.localPosition = new Vector3(0f, -statOffset, 0f);
		statOffset += 24;
		statIndex++;
		block.button.tooltipContent = statData.textDesc;
		block.button.tooltipColorCustom = true;
		block.button.tooltipColor = UtilityColor.WithAlpha(statData.uiColorOutput, 0.3f);
		block.labelName.text = statData.textName;
		block.labelName.color = UtilityColor.WithAlpha(statData.uiColorOutput, block.labelName.alpha);
		block.spriteIcon.spriteName = statData.uiIconOutput;
		block.spriteIcon.MakePixelPerfect();
		block.spriteIcon.color = UtilityColor.WithAlpha(statData.uiColorOutput, block.spriteIcon.alpha);
	}

	public void AddBlockStatusBuildup(DataContainerUnitStatus status)
	{
		if (status == null)
		{
			return;
		}
		CIHelperLoadoutPartStatOutput block = UIHelper.GetInstanceFromPool(blockPool, blockPrefab, blockHolder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
		block.transform.localPosition = new Vector3(0f, -statOffset, 0f);
		statOffset += 24;
		statIndex++;
		Txt.Get("ui_base", "inventory_info_status_buildup_header");
		string text = Txt.Get("ui_base", "inventory_info_status_buildup_desc");
		string statusDescriptionEmbedded = UnitStatusUtility.GetStatusDescriptionEmbedded(status, true, true);
		// The tooltip is the build-up description, a blank line, then the status's embedded
		// description.
		block.button.tooltipContent = text + "\n\n" + statusDescriptionEmbedded;
		block.button.tooltipColorCustom = true;
		block.button.tooltipColor = UtilityColor.WithAlpha(status.colorHighlight, 0.3f);
		block.labelName.text = status.textName;
		block.labelName.color = UtilityColor.WithAlpha(status.colorHighlight, block.labelName.alpha);
		block.spriteIcon.spriteName = "s_text_24_insert_circ";
		block.spriteIcon.MakePixelPerfect();
		block.spriteIcon.color = UtilityColor.WithAlpha(status.colorHighlight, block.spriteIcon.alpha);
	}

	public void AddToColumn(int index, DataContainerUnitStat statData, float value, float delta)
	{
		AddToColumn(index, statData.uiColorOutput, value, delta);
	}

	public void AddToColumn(int index, Color color, float value, float delta, bool percentMode = false)
	{
		if (!UtilityMath.IsValidIndex(index, builders))
		{
			return;
		}
		StringBuilder builder = builders[index];
		if (percentMode)
		{
			// Percent mode scales before formatting, so 0.25 is shown as 25.
			value = Mathf.RoundToInt(value * 100f);
		}
		string colorTag = null;
		string valueText = DataHelperStats.GetValueText(value);
		// A near-zero delta counts as unchanged and uses the stat's own color. A positive delta
		// uses the gain tag, a negative one uses the loss tag, and only a changed value gets the
		// comparison symbol.
		bool isUnchanged = UtilityMath.RoughlyEqual(delta, 0f);
		bool isGain = !isUnchanged && delta > 0f;
		// A newline goes before every entry except the first, so each column holds one value per
		// line.
		if (builder.Length > 0)
		{
			builder.Append("\n");
		}
		if (isUnchanged)
		{
			colorTag = UtilityColor.ToHexTagRGB(color);
		}
		else if (isGain)
		{
			colorTag = "[81d3ff]";
		}
		else
		{
			colorTag = "[ff8181]";
		}
		builder.Append(colorTag);
		builder.Append(valueText);
		if (!isUnchanged)
		{
			builder.Append(DataHelperStats.GetComparedSymbol(isGain));
		}
		// Every entry closes its color tag, so each value's color applies only to that value.
		builder.Append(colorTagEnd);
	}

	public void FinishRedraw()
	{
		// This must follow StartRedraw, which builds the labels list and resets the pool counters
		// that decide what is hidden here.
		UIHelper.HideUnusedPoolInstances(blockPool, poolInstancesUsed);
		for (int i = 0; i < labels.Count; i++)
		{
			UILabel label = labels[i];
			if (label.gameObject.activeSelf)
			{
				// Only active labels receive text, so a hidden column's builder content is dropped
				// at the next StartRedraw.
				label.text = builders[i].ToString();
			}
		}
		// The height is the row offset plus 16 + 16 + 24 of padding. For example, three rows give
		// 72 + 56 = 128.
		spriteBackground.height = statOffset + 16 + 16 + 24;
		widget.height = spriteBackground.height;
		if (labelColumnMid.gameObject.activeSelf)
		{
			// The middle column sits left of the right column by the right label's width plus
			// columnSpacing. The left column is then placed relative to the middle label's
			// position, even when the middle label is inactive.
			labelColumnMid.transform.localPosition = labelColumnRight.transform.localPosition - new Vector3(labelColumnRight.width + columnSpacing, 0f, 0f);
		}
		if (labelColumnLeft.gameObject.activeSelf)
		{
			labelColumnLeft.transform.localPosition = labelColumnMid.transform.localPosition - new Vector3(labelColumnMid.width + columnSpacing, 0f, 0f);
		}
	}
}
