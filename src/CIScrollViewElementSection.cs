/*
 * A serializable group of optional widgets that makes up one section of a list entry, with a flag
 * for content tinting.
 */
using UnityEngine;

[System.Serializable]
public class CIScrollViewElementSection
{
	public UILabel label;

	public UISprite spriteBackground;

	public UISprite spriteIcon;

	public CIButton button;

	public bool navigationUsed;

	public bool navigatesForward;

	public bool contentTintable = true;
}
