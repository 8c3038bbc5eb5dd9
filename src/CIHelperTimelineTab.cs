/*
 * A timeline tab that stacks its widgets by index and animates a cover fill between active and
 * inactive. UpdateStatus starts a tween, and AnimateStatus applies each step and records
 * lastFillValue, so a new tween starts where the previous one stopped.
 */
using System;
using UnityEngine;

public class CIHelperTimelineTab : MonoBehaviour
{
	public UIWidget widget;
	public UILabel label;
	public UISprite spriteCover;
	public UISprite spriteIcon;
	public UISprite spriteBackground;
	public UISprite spriteFaction;
	public UISprite spriteControllableFade;
	public int depthBase = 30;
	private float lastFillValue = 1f;
	public CIButton button;

	public void SetDepth(int index)
	{
		// Each tab gets a band of 10 depths. With base 30, index 2 uses 50–55, so later tabs draw
		// above earlier ones and the parts keep their order.
		int depth = depthBase + index * 10;
		this.widget.depth = depth;
		this.spriteFaction.depth = depth;
		this.spriteBackground.depth = depth + 1;
		this.spriteIcon.depth = depth + 2;
		this.label.depth = depth + 3;
		this.spriteCover.depth = depth + 4;
		this.spriteControllableFade.depth = depth + 5;
	}

	public void SetControllable(bool controllable)
	{
		this.spriteControllableFade.alpha = controllable ? 0f : 0.9f;
	}

	public void UpdateStatus(bool active)
	{
		// A running tween is cancelled first, so two tweens never drive the cover at once.
		LeanTween.cancelIfTweening(this.spriteCover.gameObject);
		LTDescr lTDescr = LeanTween.value(this.spriteCover.gameObject, this.lastFillValue, (float)(active ? 1 : 0), 0.33f);
		lTDescr.setEase(active ? LeanTweenType.easeInSine : LeanTweenType.easeOutSine);
		lTDescr.setIgnoreTimeScale(true);
		lTDescr.setOnUpdate(new Action<float>(this.AnimateStatus));
	}

	private void AnimateStatus(float value)
	{
		// At value 0 the cover is full and the icon and label are at half alpha; at value 1 the
		// cover is empty and both are fully opaque.
		this.spriteCover.fillAmount = 1f - value;
		this.lastFillValue = value;
		this.spriteIcon.alpha = (this.label.alpha = value / 2f + 0.5f);
	}
}
