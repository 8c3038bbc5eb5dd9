/*
 * Static helpers that start LeanTween value tweens on UI widgets, transforms and sprites, then
 * write each frame's value back through a private callback. Each public family has short overloads
 * that fill in the current property value, defaultTime and defaultEasing. These funnel into a
 * five-argument form that cancels any tween on the GameObject, starts a new one and passes the
 * target as the update parameter. Sprite color tweens run from 0 to 1 and keep per-sprite color
 * data keyed by instance ID, so an interrupted tween can restore its starting color before a new
 * one begins.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LeanTweenUtility
{
    /// <summary>
    /// Duration in seconds used by overloads that take no time argument; it is public and static,
    /// so changing it affects every later call.
    /// </summary>
    public static float defaultTime = 0.35f;

    public static LeanTweenType defaultEasing = LeanTweenType.easeInOutCubic;

    /// <summary>
    /// Scratch fields that hold the cast callback parameter; each callback assigns its field before
    /// reading it, so no value carries over between calls.
    /// </summary>
    private static UIWidget rs_AWA_Widget;

    private static Transform rs_ALP_Transform;

    private static Transform rs_ALS_Transform;

    /// <summary>
    /// Active sprite color tweens keyed by UISprite.GetInstanceID. ResetSpriteColor creates the
    /// dictionary lazily, and every public sprite color entry point calls it before anything reads
    /// or adds to the dictionary.
    /// </summary>
    private static Dictionary<int, ColorAnimationDescription> spriteColorAnimations;

    private static ColorAnimationDescription rs_ASC_Description;

    private static UISprite rs_ASF_Sprite;

    public static void AnimateWidgetAlpha
        (UIWidget widget, float alpha)
    {
        AnimateWidgetAlpha(widget, widget.alpha, alpha, defaultTime, defaultEasing);
    }

    public static void AnimateWidgetAlpha
        (UIWidget widget, float alpha, float time)
    {
        AnimateWidgetAlpha(widget, widget.alpha, alpha, time, defaultEasing);
    }

    public static void AnimateWidgetAlpha
        (UIWidget widget, float alpha, float time, LeanTweenType easing)
    {
        AnimateWidgetAlpha(widget, widget.alpha, alpha, time, easing);
    }

    /// <summary>
    /// Short overloads take the start value from widget.alpha at call time. For example,
    /// AnimateWidgetAlpha(w, 1) on a widget at alpha 0.2 fades from 0.2 to 1 over 0.35 s with
    /// easeInOutCubic.
    /// </summary>
    public static void AnimateWidgetAlpha
        (UIWidget widget, float alphaFrom, float alphaTo, float time, LeanTweenType easing)
    {
        if (widget == null)
            return;

        // Cancelling first stops an earlier tween on this GameObject from writing alpha alongside
        // the new one.
        LeanTween.cancelIfTweening(widget.gameObject);
        // The widget travels as the update parameter, so one static callback serves every widget.
        // setIgnoreTimeScale makes the fade run on unscaled time, so it still finishes when
        // Time.timeScale is 0.
        LeanTween.value(widget.gameObject, alphaFrom, alphaTo, time).
            setEase(easing).
            setIgnoreTimeScale(true).
            setOnUpdateParam(widget).
            setOnUpdate(AnimateWidgetAlpha, null);
    }

    /// <summary>
    /// Per-frame callback that receives the eased value and the parameter given to
    /// setOnUpdateParam; a parameter that is not a UIWidget is ignored.
    /// </summary>
    private static void AnimateWidgetAlpha(float value, object widget)
    {
        rs_AWA_Widget = widget as UIWidget;
        if (rs_AWA_Widget == null)
            return;
        rs_AWA_Widget.alpha = value;
    }

    public static void AnimateLocalPosition
        (Transform transform, Vector3 to)
    {
        if (transform == null)
            return;
        AnimateLocalPosition(transform, transform.localPosition, to, defaultTime, defaultEasing);
    }

    public static void AnimateLocalPosition
        (Transform transform, Vector3 to, float time)
    {
        if (transform == null)
            return;
        AnimateLocalPosition(transform, transform.localPosition, to, time, defaultEasing);
    }

    public static void AnimateLocalPosition
        (Transform transform, Vector3 to, float time, LeanTweenType easing)
    {
        if (transform == null)
            return;
        AnimateLocalPosition(transform, transform.localPosition, to, time, easing);
    }

    /// <summary>
    /// Unlike the alpha, fill and color tweens, this one does not ignore time scale, so it slows or
    /// stops with Time.timeScale.
    /// </summary>
    public static void AnimateLocalPosition
        (Transform transform, Vector3 from, Vector3 to, float time, LeanTweenType easing)
    {
        if (transform == null)
            return;

        LeanTween.cancelIfTweening(transform.gameObject);
        LeanTween.value(transform.gameObject, from, to, time).
            setEase(easing).
            setOnUpdateParam(transform).
            setOnUpdate(AnimateLocalPosition, null);
    }

    private static void AnimateLocalPosition(Vector3 value, object transform)
    {
        rs_ALP_Transform = transform as Transform;
        if (rs_ALP_Transform == null)
            return;
        rs_ALP_Transform.localPosition = value;
    }

    public static void AnimateLocalScale
        (Transform transform, Vector3 to)
    {
        if (transform == null)
            return;
        AnimateLocalScale(transform, transform.localScale, to, defaultTime, defaultEasing);
    }

    public static void AnimateLocalScale
        (Transform transform, Vector3 to, float time)
    {
        if (transform == null)
            return;
        AnimateLocalScale(transform, transform.localScale, to, time, defaultEasing);
    }

    public static void AnimateLocalScale
        (Transform transform, Vector3 to, float time, LeanTweenType easing)
    {
        if (transform == null)
            return;
        AnimateLocalScale(transform, transform.localScale, to, time, easing);
    }

    /// <summary>
    /// Follows the same pattern as AnimateLocalPosition but writes localScale, and it also runs on
    /// scaled time.
    /// </summary>
    public static void AnimateLocalScale
        (Transform transform, Vector3 from, Vector3 to, float time, LeanTweenType easing)
    {
        if (transform == null)
            return;

        LeanTween.cancelIfTweening(transform.gameObject);
        LeanTween.value(transform.gameObject, from, to, time).
            setEase(easing).
            setOnUpdateParam(transform).
            setOnUpdate(AnimateLocalScale, null);
    }

    private static void AnimateLocalScale(Vector3 value, object transform)
    {
        rs_ALS_Transform = transform as Transform;
        if (rs_ALS_Transform == null)
            return;
        rs_ALS_Transform.localScale = value;
    }

    /// <summary>
    /// Restores the from color of any still-registered color tween on this sprite and drops its
    /// entry. This undoes an interrupted tween and frees the instance ID, so the following
    /// Dictionary.Add does not throw on a duplicate key.
    /// </summary>
    private static void ResetSpriteColor(UISprite sprite)
    {
        // The dictionary is created before the sprite null check, so later Add calls always find
        // one.
        if (spriteColorAnimations == null)
            spriteColorAnimations = new Dictionary<int, ColorAnimationDescription>();

        if (sprite == null)
            return;

        int id = sprite.GetInstanceID();

        if (spriteColorAnimations.ContainsKey(id))
        {
            ColorAnimationDescription colorData = spriteColorAnimations[id];
            colorData.target.color = colorData.from;
            spriteColorAnimations.Remove(id);
        }
    }

    /// <summary>
    /// Completion callback that removes the finished tween's entry without touching the color,
    /// leaving the sprite at its final tweened color.
    /// </summary>
    private static void FinishSpriteColorAnimation(object param)
    {
        if (spriteColorAnimations == null)
            return;

        rs_ASC_Description = param as ColorAnimationDescription;
        if (rs_ASC_Description == null)
            return;

        int id = rs_ASC_Description.target.GetInstanceID();

        if (spriteColorAnimations.ContainsKey(id))
        {
            var colorData = spriteColorAnimations[id];
            spriteColorAnimations.Remove(id);
        }
    }

    /// <summary>
    /// The omitted from color is read from sprite.color after the reset. An interrupted tween
    /// therefore restarts from its original starting color rather than from its midway color.
    /// </summary>
    public static void AnimateSpriteColor
        (UISprite sprite, Color colorTo)
    {
        LeanTween.cancelIfTweening(sprite.gameObject);
        ResetSpriteColor(sprite);
        AnimateSpriteColorStart(sprite, sprite.color, colorTo, defaultTime, defaultEasing);
    }

    public static void AnimateSpriteColor
        (UISprite sprite, Color colorTo, float time)
    {
        LeanTween.cancelIfTweening(sprite.gameObject);
        ResetSpriteColor(sprite);
        AnimateSpriteColorStart(sprite, sprite.color, colorTo, time, defaultEasing);
    }

    public static void AnimateSpriteColor
        (UISprite sprite, Color colorTo, float time, LeanTweenType easing)
    {
        LeanTween.cancelIfTweening(sprite.gameObject);
        ResetSpriteColor(sprite);
        AnimateSpriteColorStart(sprite, sprite.color, colorTo, time, easing);
    }

    public static void AnimateSpriteColor
        (UISprite sprite, Color colorFrom, Color colorTo, float time, LeanTweenType easing)
    {
        LeanTween.cancelIfTweening(sprite.gameObject);
        ResetSpriteColor(sprite);
        AnimateSpriteColorStart(sprite, colorFrom, colorTo, time, easing);
    }

    /// <summary>
    /// Cancels and resets again before registering the new description. The tween itself runs a
    /// plain 0 to 1 value, which the callback turns into a color lerp.
    /// </summary>
    private static void AnimateSpriteColorStart
        (UISprite sprite, Color colorFrom, Color colorTo, float time, LeanTweenType easing)
    {
        if (sprite == null)
            return;

        LeanTween.cancelIfTweening(sprite.gameObject);
        ResetSpriteColor(sprite);

        var colorData = new ColorAnimationDescription(sprite, colorFrom, colorTo);
        spriteColorAnimations.Add(sprite.GetInstanceID(), colorData);
        // The same description object serves as both the update and the completion parameter, so
        // the completion callback can find the entry by its target's instance ID.
        LeanTween.value(sprite.gameObject, 0.0f, 1.0f, time).
            setEase(easing).
            setIgnoreTimeScale(true).
            setOnUpdateParam(colorData).
            setOnUpdate(AnimateSpriteColor, null).
            setOnComplete(FinishSpriteColorAnimation).
            setOnCompleteParam(colorData);
    }

    public static void AnimateSpriteColorFlash
        (UISprite sprite, Color colorTo)
    {
        LeanTween.cancelIfTweening(sprite.gameObject);
        ResetSpriteColor(sprite);
        AnimateSpriteColorFlashStart(sprite, sprite.color, colorTo, defaultTime, defaultEasing);
    }

    public static void AnimateSpriteColorFlash
        (UISprite sprite, Color colorTo, float time)
    {
        LeanTween.cancelIfTweening(sprite.gameObject);
        ResetSpriteColor(sprite);
        AnimateSpriteColorFlashStart(sprite, sprite.color, colorTo, time, defaultEasing);
    }

    public static void AnimateSpriteColorFlash
        (UISprite sprite, Color colorTo, float time, LeanTweenType easing)
    {
        LeanTween.cancelIfTweening(sprite.gameObject);
        ResetSpriteColor(sprite);
        AnimateSpriteColorFlashStart(sprite, sprite.color, colorTo, time, easing);
    }

    public static void AnimateSpriteColorFlash
        (UISprite sprite, Color colorFrom, Color colorTo, float time, LeanTweenType easing)
    {
        LeanTween.cancelIfTweening(sprite.gameObject);
        ResetSpriteColor(sprite);
        AnimateSpriteColorFlashStart(sprite, colorFrom, colorTo, time, easing);
    }

    /// <summary>
    /// Flash variant that registers its description like AnimateSpriteColorStart, but leaves the
    /// cancel and reset to its public callers.
    /// </summary>
    private static void AnimateSpriteColorFlashStart
        (UISprite sprite, Color colorFrom, Color colorTo, float time, LeanTweenType easing)
    {
        if (sprite == null)
            return;

        var colorData = new ColorAnimationDescription(sprite, colorFrom, colorTo);
        spriteColorAnimations.Add(sprite.GetInstanceID(), colorData);

        LeanTween.value(sprite.gameObject, 0.0f, 1.0f, time).
            setEase(easing).
            setIgnoreTimeScale(true).
            setOnUpdateParam(colorData).
            setOnUpdate(AnimateSpriteColorFlash, null).
            setOnComplete(FinishSpriteColorAnimation).
            setOnCompleteParam(colorData);
    }

    /// <summary>
    /// Maps progress t to Color.Lerp(from, to, t); for example, t of 0.5 gives the midpoint color.
    /// </summary>
    private static void AnimateSpriteColor(float value, object widget)
    {
        rs_ASC_Description = widget as ColorAnimationDescription;
        if (rs_ASC_Description == null)
            return;
        rs_ASC_Description.target.color = Color.Lerp(rs_ASC_Description.from, rs_ASC_Description.to, value);
    }

    /// <summary>
    /// Moves from toward to over the first half and back over the second half. Value 0.25 gives
    /// lerp 0.5, 0.5 gives to, 0.75 gives 0.5 again, and 1 ends back at from.
    /// </summary>
    private static void AnimateSpriteColorFlash(float value, object widget)
    {
        rs_ASC_Description = widget as ColorAnimationDescription;
        if (rs_ASC_Description == null)
            return;

        if (value < 0.5f)
        {
            rs_ASC_Description.target.color = Color.Lerp(rs_ASC_Description.from, rs_ASC_Description.to, value * 2.0f);
        }
        else
        {
            rs_ASC_Description.target.color = Color.Lerp(rs_ASC_Description.from, rs_ASC_Description.to, 1.0f - (value - 0.5f) * 2.0f);
        }
    }

    /// <summary>
    /// Fill overloads default the start to sprite.fillAmount and tween it directly on unscaled
    /// time, like alpha.
    /// </summary>
    public static void AnimateSpriteFill
        (UISprite sprite, float to)
    {
        AnimateSpriteFill(sprite, sprite.fillAmount, to, defaultTime, defaultEasing);
    }

    public static void AnimateSpriteFill
        (UISprite sprite, float to, float time)
    {
        AnimateSpriteFill(sprite, sprite.fillAmount, to, time, defaultEasing);
    }

    public static void AnimateSpriteFill
        (UISprite sprite, float to, float time, LeanTweenType easing)
    {
        AnimateSpriteFill(sprite, sprite.fillAmount, to, time, easing);
    }

    public static void AnimateSpriteFill
        (UISprite sprite, float from, float to, float time, LeanTweenType easing)
    {
        if (sprite == null)
            return;

        LeanTween.cancelIfTweening(sprite.gameObject);
        LeanTween.value(sprite.gameObject, from, to, time).
            setEase(easing).
            setIgnoreTimeScale(true).
            setOnUpdateParam(sprite).
            setOnUpdate(AnimateSpriteFill, null);
    }

    private static void AnimateSpriteFill(float value, object sprite)
    {
        rs_ASF_Sprite = sprite as UISprite;
        if (rs_ASF_Sprite == null)
            return;
        rs_ASF_Sprite.fillAmount = value;
    }

    /// <summary>
    /// Per-tween record of the sprite and its start and end colors. It is a class, so the
    /// dictionary and both LeanTween callbacks share one instance.
    /// </summary>
    private class ColorAnimationDescription
    {
        public UISprite target;

        public Color from;

        public Color to;

        public ColorAnimationDescription(UISprite target, Color from, Color to)
        {
            this.target = target;
            this.from = from;
            this.to = to;
        }
    }
}
