using System.Collections.Generic;
using System.Text;
using PhantomBrigade.Data;
using UnityEngine;

/// <summary>
/// Stat output table: pooled rows of stats, plus up to three value columns made as colour-tagged
/// text.
/// </summary>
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

	/// <summary>
	/// StartRedraw must come first, then AddBlock and AddToColumn, then FinishRedraw. Columns are
	/// ordered right, middle, left, so index 0 is the rightmost.
	/// </summary>
	public void StartRedraw(string columnHint, int columnsActive)
	{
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
			// Only the first columnsActive columns, counted from the right, are shown.
			bool flag = i < columnsActive;
			labels[i].gameObject.SetActive(flag);
		}
		labelColumnHint.text = columnHint;
		foreach (StringBuilder builder in builders)
		{
			builder.Clear();
		}
	}

	public void SetColumnActive(int index, bool active)
	{
		if (UtilityMath.IsValidIndex(index, builders))
		{
			labels[index].gameObject.SetActive(active);
		}
	}

	public void AddBlock(DataContainerUnitStat statData)
	{
		CIHelperLoadoutPartStatOutput instanceFromPool = UIHelper.GetInstanceFromPool(blockPool, blockPrefab, blockHolder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
		instanceFromPool.transform.localPosition = new Vector3(0f, -statOffset, 0f);
		// Each row is 24 px tall. The height of the background depends on this step.
		statOffset += 24;
		statIndex++;
		instanceFromPool.button.tooltipContent = statData.textDesc;
		instanceFromPool.button.tooltipColorCustom = true;
		instanceFromPool.button.tooltipColor = UtilityColor.WithAlpha(statData.uiColorOutput, 0.3f);
		instanceFromPool.labelName.text = statData.textName;
		instanceFromPool.labelName.color = UtilityColor.WithAlpha(statData.uiColorOutput, instanceFromPool.labelName.alpha);
		instanceFromPool.spriteIcon.spriteName = statData.uiIconOutput;
		instanceFromPool.spriteIcon.MakePixelPerfect();
		instanceFromPool.spriteIcon.color = UtilityColor.WithAlpha(statData.uiColorOutput, instanceFromPool.spriteIcon.alpha);
	}

	public void AddBlockStatusBuildup(DataContainerUnitStatus status)
	{
		if (status == null)
		{
			return;
		}
		CIHelperLoadoutPartStatOutput instanceFromPool = UIHelper.GetInstanceFromPool(blockPool, blockPrefab, blockHolder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
		instanceFromPool.transform.localPosition = new Vector3(0f, -statOffset, 0f);
		statOffset += 24;
		statIndex++;
		// The header text is fetched but not used; only the description text goes into the
		// tooltip.
		Txt.Get("ui_base", "inventory_info_status_buildup_header");
		string text = Txt.Get("ui_base", "inventory_info_status_buildup_desc");
		string statusDescriptionEmbedded = UnitStatusUtility.GetStatusDescriptionEmbedded(status, true, true);
		instanceFromPool.button.tooltipContent = text + "\n\n" + statusDescriptionEmbedded;
		instanceFromPool.button.tooltipColorCustom = true;
		instanceFromPool.button.tooltipColor = UtilityColor.WithAlpha(status.colorHighlight, 0.3f);
		instanceFromPool.labelName.text = status.textName;
		instanceFromPool.labelName.color = UtilityColor.WithAlpha(status.colorHighlight, instanceFromPool.labelName.alpha);
		instanceFromPool.spriteIcon.spriteName = "s_text_24_insert_circ";
		instanceFromPool.spriteIcon.MakePixelPerfect();
		instanceFromPool.spriteIcon.color = UtilityColor.WithAlpha(status.colorHighlight, instanceFromPool.spriteIcon.alpha);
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
		StringBuilder stringBuilder = builders[index];
		if (percentMode)
		{
			// Percent mode turns a fraction into whole percent. For example, 0.125 gives 13.
			value = Mathf.RoundToInt(value * 100f);
		}
		string text = null;
		string valueText = DataHelperStats.GetValueText(value);
		// A near-zero delta keeps the stat's own colour with no symbol; a gain is blue and a loss
		// is red.
		bool num = UtilityMath.RoughlyEqual(delta, 0f);
		bool flag = !num && delta > 0f;
		// Lines are separated with newlines so each column line lines up with its row.
		if (stringBuilder.Length > 0)
		{
			stringBuilder.Append("\n");
		}
		if (num)
		{
			text = UtilityColor.ToHexTagRGB(color);
		}
		else if (flag)
		{
			text = "[81d3ff]";
		}
		else
		{
			text = "[ff8181]";
		}
		stringBuilder.Append(text);
		stringBuilder.Append(valueText);
		if (!num)
		{
			stringBuilder.Append(DataHelperStats.GetComparedSymbol(flag));
		}
		stringBuilder.Append(colorTagEnd);
	}

	public void FinishRedraw()
	{
		// Hides pooled rows left over from earlier, longer redraws.
		UIHelper.HideUnusedPoolInstances(blockPool, poolInstancesUsed);
		for (int i = 0; i < labels.Count; i++)
		{
			UILabel uILabel = labels[i];
			// Inactive columns keep their old text.
			if (uILabel.gameObject.activeSelf)
			{
				string text = builders[i].ToString();
				uILabel.text = text;
			}
		}
		// Height is the rows plus 56 px of padding and header.
		spriteBackground.height = statOffset + 16 + 16 + 24;
		widget.height = spriteBackground.height;
		// Columns are placed right to left, each one column width plus spacing from the one to its
		// right. The left column is placed relative to the middle one even when the middle one is
		// hidden.
		if (labelColumnMid.gameObject.activeSelf)
		{
			labelColumnMid.transform.localPosition = labelColumnRight.transform.localPosition - new Vector3(labelColumnRight.width + columnSpacing, 0f, 0f);
		}
		if (labelColumnLeft.gameObject.activeSelf)
		{
			labelColumnLeft.transform.localPosition = labelColumnMid.transform.localPosition - new Vector3(labelColumnMid.width + columnSpacing, 0f, 0f);
		}
	}
}
