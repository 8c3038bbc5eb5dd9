/*
 * Holds the widget references for one timeline action block, together with its start time and
 * duration. It has no behavior of its own, so other code sets and reads these fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIHelperTimelineAction : MonoBehaviour
{
	public UIWidget widget;
	public CIButton button;
	public UILabel label;
	public UISprite spriteIcon;
	public UISprite spriteBackground;
	public UISprite spriteRemovalOverlay;
	public UISprite spritePaintedOverlay;
	public UISprite spriteInvalidOverlay;
	public UISprite spriteLock;
	public UISprite spriteBackgroundOverlap;
	public UISprite spriteBackgroundPainted;
	public UISprite spriteBackgroundWarning;
	public List<UIWidget> widgetsDepthAdjustable;
	public float startTime;
	public float duration;
}
