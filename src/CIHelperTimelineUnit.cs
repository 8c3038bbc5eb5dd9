/*
 * Holds references for a timeline unit's button, icon and warning badge, with no behavior of its
 * own.
 */
using UnityEngine;

public class CIHelperTimelineUnit : MonoBehaviour
{
	public CIButton coreButton;
	public UISprite coreSpriteIcon;
	public GameObject warningHolder;
	public UISprite warningSpriteIcon;
	public UISprite warningSpriteBackground;
}
