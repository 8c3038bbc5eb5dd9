/*
 * References for one scenario card's collider, panel, button, icon and labels; the group key and
 * priority are runtime-only and not serialized.
 */
using UnityEngine;

public class CIHelperBaseBriefingScenarioCard : MonoBehaviour
{
	[System.NonSerialized]
	public string groupKey;

	[System.NonSerialized]
	public int groupPriority;

	public Collider col;
	public UIPanel panel;
	public UIWidget widgetRoot;
	public CIButton button;
	public UISprite spriteIcon;
	public UILabel labelCounter;
	public UILabel labelTooltipHeader;
	public UILabel labelTooltipDesc;
}
