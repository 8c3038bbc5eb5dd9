/*
 * Holds references for a part's damage output panel: damage-type buttons and label, three hinted
 * value columns with buttons, and a background sprite. It holds no logic.
 */
using UnityEngine;

public class CIHelperLoadoutPartOutput : MonoBehaviour
{
	public UIWidget widget;

	public CIButton buttonDamageTypePrimary;

	public CIButton buttonDamageTypeSecondary;

	public CIButton buttonLeft;

	public CIButton buttonMid;

	public CIButton buttonRight;

	public UILabel labelDamageTypes;

	public UILabel labelLeftHint;

	public UILabel labelLeftValue;

	public UILabel labelMidHint;

	public UILabel labelMidValue;

	public UILabel labelRightHint;

	public UILabel labelRightValue;

	public UISprite spriteBackground;
}
