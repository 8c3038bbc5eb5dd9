/*
 * Renders one unit stat as a row in one of three modes: a single value with an optional change
 * bar, a min–max range drawn as shifted bars, or a text-only subsystem value. ActivateForRange
 * first calls Activate with zero delta, then replaces the label and the bar layout through
 * ApplyRangeToBar. ActivateForSubsystem hides the bars and the background and writes only to the
 * subsystem label. Each mode switches on the widgets it uses and switches off the others, so one
 * row can be reused across modes. Activate and ApplyRangeToBar both assume a bar width of 200.
 */
using UnityEngine;
using PhantomBrigade.Data;
using System.Text;

public class CIHelperStatBlock : MonoBehaviour
{
	/// <summary>
	/// Values for the targetMode argument of ActivateForSubsystem: 0 means untargeted, 1 formats
	/// the value as a signed percent, and 2 formats it as a multiplier.
	/// </summary>
	private const int targetModeNone = 0;
	private const int targetModePercent = 1;
	private const int targetModeMultiplier = 2;

	public CIButton button;
	public Vector3 tooltipOffsetRight;
	public Vector3 tooltipOffsetLeft;

	public Color colorDefault;
	public Color colorIncrease;
	public Color colorDecrease;
	public Color colorSubsystemDefault;
	public Color colorSubsystemIncrease;
	public Color colorSubsystemDecrease;

	public CIBar barPrimary;
	public CIBar barDelta;
	public UISprite spriteBackground;
	public UISprite spriteIcon;
	public UILabel labelName;
	public UILabel labelValue;
	public UILabel labelValueSubsystem;
	public UILabel labelBreakdown;
	public UILabel labelTargetedSubsystem;

	/// <summary>
	/// A null statData returns at once and leaves the row as it was.
	/// </summary>
	public void Activate(DataContainerUnitStat statData, float statValue, float statDelta = 0f, string statBreakdown = null, bool tooltipRight = true)
	{
		if (statData == null)
			return;

		gameObject.SetActive(true);

		labelValue.gameObject.SetActive(true);
		labelValueSubsystem.gameObject.SetActive(false);
		labelTargetedSubsystem.gameObject.SetActive(false);
		spriteBackground.gameObject.SetActive(true);
		barPrimary.gameObject.SetActive(true);
		barDelta.gameObject.SetActive(true);

		labelName.text = statData.textName;
		// Whole values drop their decimals and others keep two, so 3.0 shows as "3" and 2.5 shows
		// as "2.50".
		labelValue.text = UtilityMath.RoughlyEqual(statValue % 1, 0f) ? Mathf.RoundToInt(statValue).ToString() : statValue.ToString("F2");
		spriteIcon.spriteName = statData.uiIcon;

		button.tooltipHeader = statData.textName;
		button.tooltipContent = DataHelperStats.GetStatDescriptionExpanded(statData);
		button.tooltipOffset = tooltipRight ? tooltipOffsetRight : tooltipOffsetLeft;
		button.tooltipPivot = tooltipRight ? UIWidget.Pivot.BottomLeft : UIWidget.Pivot.BottomRight;

		// Both bars get the same limit, so their fills are drawn on one scale and the gap between
		// them reads as the delta.
		barPrimary.valueLimit = barDelta.valueLimit = statData.uiLimit;
		barPrimary.elements[3].colorHover = statData.uiColor;
		barPrimary.spriteFill.color = colorDefault;

		// ApplyRangeToBar shifts and narrows the bars, so they are reset to full width at the
		// origin here; otherwise a row reused after a range display would keep that layout.
		barPrimary.widget.width = 200;
		barPrimary.transform.localPosition = Vector3.zero;
		barDelta.widget.width = 200;
		barDelta.transform.localPosition = Vector3.zero;

		// Example with value 10: a delta of +3 fills the primary bar to 7 and the delta bar to 10,
		// and a delta of -3 fills the primary bar to 10 and the delta bar to 13. In both cases the
		// part of the delta bar past the primary fill is the size of the change.
		if (UtilityMath.RoughlyEqual(statDelta, 0f)) // No change
		{
			barPrimary.valueRaw = statValue;
			barPrimary.widget.alpha = 1f;
			barDelta.widget.alpha = 0f;
		}
		else if (statDelta > 0f)
		{
			labelValue.text += " ▲";
			barPrimary.valueRaw = statValue - statDelta;
			barPrimary.widget.alpha = 1f;
			barDelta.widget.alpha = 1f;
			barDelta.valueRaw = statValue;
			// For stats where uiComparisonInverted is set, the increase and decrease colors swap,
			// so a rise is shown in the decrease color.
			barDelta.spriteFill.color = statData.uiComparisonInverted ? colorDecrease : colorIncrease;
		}
		else
		{
			labelValue.text += " ▼";
			barPrimary.valueRaw = statValue;
			barPrimary.widget.alpha = 1f;
			barDelta.widget.alpha = 1f;
			barDelta.valueRaw = statValue - statDelta;
			barDelta.spriteFill.color = statData.uiComparisonInverted ? colorIncrease : colorDecrease;
		}

		// The breakdown text is assigned only when the label is shown, so a hidden label keeps its
		// old text.
		labelBreakdown.gameObject.SetActive(!string.IsNullOrEmpty(statBreakdown));

		if (labelBreakdown.gameObject.activeSelf)
		{
			labelBreakdown.text = statBreakdown;
		}
	}

	/// <summary>
	/// valueCurrent.x is the minimum and .y the maximum. A min roughly equal to the max stays a
	/// plain single value, and the comparison is then ignored. A valueCompared of (0,0), or one
	/// equal to the current range, counts as no comparison.
	/// </summary>
	public void ActivateForRange(DataContainerUnitStat statData, Vector2 valueCurrent, Vector2 valueCompared = default(Vector2), string statBreakdown = null, bool tooltipRight = true)
	{
		float minCurrent = valueCurrent.x;
		float maxCurrent = valueCurrent.y;

		Activate(statData, minCurrent, 0, statBreakdown, tooltipRight);

		if (UtilityMath.RoughlyEqual(minCurrent, maxCurrent))
		{
			return;
		}

		string textMin = UtilityMath.RoughlyEqual(minCurrent % 1, 0f) ? Mathf.RoundToInt(minCurrent).ToString() : minCurrent.ToString("F2");
		string textMax = UtilityMath.RoughlyEqual(maxCurrent % 1, 0f) ? Mathf.RoundToInt(maxCurrent).ToString() : maxCurrent.ToString("F2");
		labelValue.text = textMin + "—" + textMax;

		// The compared range is drawn in this base color of bar element 3, while the current range
		// takes the increase or decrease color.
		var colorPrimary = barPrimary.elements[3].colorMain;

		if (valueCompared == default(Vector2) || valueCompared == valueCurrent)
		{
			barPrimary.widget.alpha = 1f;
			barDelta.widget.alpha = 0f;
			ApplyRangeToBar(barPrimary, minCurrent, maxCurrent, statData.uiLimit, colorPrimary);
			return;
		}

		float minCompared = valueCompared.x;
		float maxCompared = valueCompared.y;
		float middleCompared = 0.5f * (minCompared + maxCompared);

		// The two ranges are compared by their midpoints. For example, current 4–8 (midpoint 6)
		// against compared 2–6 (midpoint 4) counts as higher and takes the increase color.
		bool currentMajorityHigher = (minCurrent + maxCurrent) * 0.5f > middleCompared;
		var colorIncrease = statData.uiComparisonInverted ? this.colorDecrease : this.colorIncrease;
		var colorDecrease = statData.uiComparisonInverted ? this.colorIncrease : this.colorDecrease;
		var colorMajority = currentMajorityHigher ? colorIncrease : colorDecrease;

		barPrimary.widget.alpha = 1f;
		barDelta.widget.alpha = 1f;
		ApplyRangeToBar(barPrimary, minCurrent, maxCurrent, statData.uiLimit, colorMajority);
		ApplyRangeToBar(barDelta, minCompared, maxCompared, statData.uiLimit, colorPrimary);
	}

	/// <summary>
	/// Maps [min, max] onto the 200-wide bar by moving the bar right by min/limit of the width,
	/// shrinking it to the remaining width and using limit − min as its limit. Example: limit 100,
	/// min 25, max 50 gives offset 50, width 150, valueLimit 75 and valueRaw 25, so a third of 150
	/// (50 px) is filled, covering 25–50 of the scale.
	/// </summary>
	private void ApplyRangeToBar(CIBar bar, float min, float max, float limit, Color color)
	{
		// A limit of zero or less falls back to 100, which avoids dividing by zero.
		if (limit <= 0f)
		{
			limit = 100f;
		}

		int width = 200;
		float normalizedMin = Mathf.Clamp01(min / limit);
		int offsetLeft = Mathf.RoundToInt(normalizedMin * width);
		float limitRemaining = limit - min;

		float limitRemainingRatio = 1f - normalizedMin;
		const float normalizedDisplayedMinimal = 0.02f;
		// A minimum visible fill of 2% of the full bar, rescaled to the narrowed bar. With min 50
		// of 100 the remaining ratio is 0.5, so the floor becomes 0.04.
		float normalizedDisplayedMinimalRelative = normalizedDisplayedMinimal / limitRemainingRatio;

		bar.spriteFill.color = color;
		bar.transform.localPosition = new Vector3(offsetLeft, 0f, 0f);
		bar.widget.width = width - offsetLeft;
		bar.valueLimit = limitRemaining;
		bar.valueRaw = max - min;

		// A range whose width is zero or tiny still shows a sliver instead of nothing.
		if (bar.valueNormalized < normalizedDisplayedMinimalRelative)
		{
			bar.valueNormalized = normalizedDisplayedMinimalRelative;
		}
	}

	/// <summary>
	/// comparisonOutcome is positive for an increase and negative for a decrease. It is negated for
	/// inverted stats, so the arrows and colors below follow the inverted meaning.
	/// </summary>
	public void ActivateForSubsystem(DataContainerUnitStat statData, float valuePrimary, bool comparisonUsed = false, float valueCompared = 0f, int comparisonOutcome = 0, int targetMode = targetModeNone, string textTargeted = null, bool tooltipRight = true)
	{
		bool isTargeted = targetMode != targetModeNone;

		if (statData.uiComparisonInverted)
		{
			comparisonOutcome = -comparisonOutcome;
		}

		gameObject.SetActive(true);

		labelValue.gameObject.SetActive(false);
		labelValueSubsystem.gameObject.SetActive(true);
		spriteBackground.gameObject.SetActive(false);
		barPrimary.gameObject.SetActive(false);
		barDelta.gameObject.SetActive(false);

		button.tooltipHeader = statData.textName;
		button.tooltipContent = statData.textDesc;
		button.tooltipOffset = tooltipRight ? tooltipOffsetRight : tooltipOffsetLeft;
		button.tooltipPivot = tooltipRight ? UIWidget.Pivot.BottomLeft : UIWidget.Pivot.BottomRight;

		spriteIcon.spriteName = statData.uiIcon;
		labelName.text = statData.textName;

		labelTargetedSubsystem.gameObject.SetActive(isTargeted);

		if (isTargeted)
		{
			labelTargetedSubsystem.text = textTargeted;
		}

		string valueText;

		if (targetMode == targetModePercent)
		{
			// Percent mode: 0.15 shows "+ 15%" and -0.2 shows "- 20%". The sign comes from the
			// value and the digits from its absolute value.
			string percent = Mathf.RoundToInt(Mathf.Abs(valuePrimary) * 100f).ToString();
			valueText = valuePrimary > 0f ? "+ " + percent + "%" : "- " + percent + "%";
		}
		else if (targetMode == targetModeMultiplier)
		{
			// The format "0.##" drops trailing zeros, so 1.5 shows "× 1.5" and 2 shows "× 2".
			string multiplierText = valuePrimary.ToString("0.##");
			valueText = "× " + multiplierText;
		}
		else
		{
			if (statData.rounded)
			{
				valuePrimary = Mathf.RoundToInt(valuePrimary);
			}

			string valuePrimaryText = valuePrimary.ToString("0.##");

			if (comparisonUsed)
			{
				// An arrow is added only when a comparison is used and the outcome is nonzero; the
				// two targeted modes never add arrows.
				string comparisonText = comparisonOutcome == 0 ? string.Empty : (comparisonOutcome > 0 ? " ↑" : " ↓");
				valueText = valuePrimaryText + comparisonText;
			}
			else
			{
				valueText = valuePrimaryText;
			}
		}

		if (comparisonUsed)
		{
			// The label color follows the outcome whenever a comparison is used, including in the
			// targeted modes.
			var colorTempCurrent = comparisonOutcome == 0 ? colorSubsystemDefault : (comparisonOutcome > 0 ? colorSubsystemIncrease : colorSubsystemDecrease);
			labelValueSubsystem.color = colorTempCurrent;
		}
		else
		{
			labelValueSubsystem.color = colorSubsystemDefault;
		}

		labelValueSubsystem.text = valueText;
		labelValueSubsystem.gameObject.SetActive(!string.IsNullOrEmpty(valueText));
	}

	/// <summary>
	/// Formats the absolute value. Whole values, and rounded stats that are not targeted, use
	/// formatEven; other values use formatUneven. For example, -2.5 on an unrounded stat gives
	/// "2.5".
	/// </summary>
	string GetValueText(float value, bool rounded, bool targeted, string formatEven = "F0", string formatUneven = "F1")
	{
		float valueAbs = Mathf.Abs(value);
		string result = valueAbs.ToString((UtilityMath.RoughlyEqual(value % 1, 0f) || (rounded && !targeted)) ? formatEven : formatUneven);
		return result;
	}

	public void Deactivate()
	{
		gameObject.SetActive(false);
	}

	private static StringBuilder sb = new StringBuilder();
}
