/*
 * Holds references for a fuller timeline unit entry: icon, warning badge, integrity and barrier
 * bars, lock and inactive holders, and action and event sprites. It has no behavior of its own.
 */
using UnityEngine;

public class CIHelperTimelineUnitComposite : MonoBehaviour
{
	public CIButton coreButton;
	public UISprite coreSpriteIcon;
	public GameObject warningHolder;
	public UISprite warningSpriteIcon;
	public UISprite warningSpriteBackground;
	public CIBar barIntegrity;
	public CIBar barBarrier;
	public GameObject holderLocked;
	public UISprite spriteLockBackground;
	public GameObject holderInactive;
	public UISprite spriteLockStatus;
	public UISprite spriteActions;
	public UISprite spriteEventAssigned;
}
