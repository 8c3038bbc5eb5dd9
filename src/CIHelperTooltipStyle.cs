/*
 * Two serializable settings holders: a pivot paired with an offset, and tooltip font size and
 * spacing defaults.
 */
using UnityEngine;

[System.Serializable]
public class TooltipPivotOffset
{
	public UIWidget.Pivot pivot;
	public Vector2 offset;
}

[System.Serializable]
public class TooltipStyle
{
	public int fontSize = 12;
	public int spacing = 2;
}
