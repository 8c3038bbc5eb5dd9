/*
 * Splits a health bar between integrity and barrier. Redraw and RedrawWithComparison set the value
 * labels and the two bar proportions. Both then call UpdateButtonHints, which sizes the two hover
 * areas to match the bar segments. RefreshHintText separately loads the tooltip descriptions for
 * both stats.
 */
using PhantomBrigade.Data;
using UnityEngine;

public class CIHelperLoadoutPartHealth : MonoBehaviour
{
	private const string onValueChanged = "Redraw";

	public UIWidget widget;

	public UILabel labelLeftHint;

	public UILabel labelLeftValue;

	public UILabel labelRightHint;

	public UILabel labelRightValue;

	public CIBar barIntegrity;

	public CIBar barBarrier;

	public CIButton hintButtonIntegrity;

	public CIButton hintButtonBarrier;

	public void Redraw(int integrity, int barrier)
	{
		// A barrier below 1 shows integrity alone: a full integrity bar, an empty barrier bar and
		// a dash in place of the barrier value.
		if (!(barrier >= 1f))
		{
			labelLeftValue.text = integrity.ToString();
			labelRightValue.text = "—";
			barIntegrity.valueNormalized = 1f;
			barBarrier.valueNormalized = 0f;
			UpdateButtonHints(0f);
			return;
		}
		labelLeftValue.text = integrity.ToString();
		labelRightValue.text = barrier.ToString();
		// For example, integrity 300 and barrier 100 give a proportion of 0.25, so the bars fill
		// to 0.75 and 0.25.
		float barrierProportion = Mathf.Clamp01((float)barrier / (float)(integrity + barrier));
		barIntegrity.valueNormalized = 1f - barrierProportion;
		barBarrier.valueNormalized = barrierProportion;
		UpdateButtonHints(barrierProportion);
	}

	public void RedrawWithComparison(int integrity, int integrityCompared, int barrier, int barrierCompared)
	{
		labelLeftValue.text = DataHelperStats.GetComparedValueText(integrity, integrityCompared, 0f, colorTagUsed: true, colorInverted: false);
		labelRightValue.text = DataHelperStats.GetComparedValueText(barrier, barrierCompared, 0f, colorTagUsed: true, colorInverted: false);
		// This path has no zero-barrier branch. A barrier of 0 with positive integrity still
		// yields proportion 0 and an empty barrier bar.
		float barrierProportion = Mathf.Clamp01((float)barrier / (float)(integrity + barrier));
		barIntegrity.valueNormalized = 1f - barrierProportion;
		barBarrier.valueNormalized = barrierProportion;
		UpdateButtonHints(barrierProportion);
	}

	private void UpdateButtonHints(float barrierProportion)
	{
		// Both hint widths derive from the integrity bar's width. With width 200 and proportion
		// 0.25 they become 150 and 50, and each element is set 8 wider than its button.
		hintButtonIntegrity.widget.width = Mathf.RoundToInt((float)barIntegrity.widget.width * (1f - barrierProportion));
		foreach (CIElement element in hintButtonIntegrity.elements)
		{
			element.widget.width = hintButtonIntegrity.widget.width + 8;
		}
		hintButtonBarrier.widget.width = Mathf.RoundToInt((float)barIntegrity.widget.width * barrierProportion);
		foreach (CIElement element in hintButtonBarrier.elements)
		{
			element.widget.width = hintButtonBarrier.widget.width + 8;
		}
		// The barrier hint button is hidden when there is no barrier share.
		hintButtonBarrier.gameObject.SetActive(barrierProportion > 0f);
	}

	public void RefreshHintText()
	{
		// Both the "hp" and "barrier" entries must exist, since textDesc is read from each without
		// a null check.
		DataContainerUnitStat entryIntegrity = DataMultiLinker<DataContainerUnitStat>.GetEntry("hp");
		hintButtonIntegrity.tooltipContent = entryIntegrity.textDesc;
		DataContainerUnitStat entryBarrier = DataMultiLinker<DataContainerUnitStat>.GetEntry("barrier");
		hintButtonBarrier.tooltipContent = entryBarrier.textDesc;
	}
}
