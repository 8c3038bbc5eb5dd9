/*
 * Holds references for the part-stats area: the arc, guided, width and two range helpers, plus the
 * left and right value labels and their hint buttons. It has no behavior of its own.
 */
using UnityEngine;

public class CIHelperLoadoutPartArea : MonoBehaviour
{
	public UIWidget widget;

	public CIHelperLoadoutPartArc helperArc;

	public CIHelperLoadoutPartGuided helperGuided;

	public CIHelperLoadoutPartWidth helperWidth;

	public CIHelperLoadoutPartRange helperRangeMain;

	public CIHelperLoadoutPartRange helperRangeDev;

	public UILabel labelLeftHint;

	public UILabel labelLeftValue;

	public UILabel labelRightHint;

	public UILabel labelRightValue;

	public CIButton buttonHintLeft;

	public CIButton buttonHintRight;
}
