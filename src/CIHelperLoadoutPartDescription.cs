/*
 * Holds references to the widget, label and background sprite of a part description block.
 */
using UnityEngine;

public class CIHelperLoadoutPartDescription : MonoBehaviour
{
	public UIWidget widget;

	public UILabel labelDescription;

	public UISprite spriteBackground;
}
