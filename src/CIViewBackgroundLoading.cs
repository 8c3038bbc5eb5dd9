/*
 * A loading-screen view published through the static ins, with a progress label and a background
 * resized to the UI resolution. Entry and exit run the base transition, then make the camera
 * system recheck input state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CIViewBackgroundLoading : CIView, IViewScaled
{
    public static CIViewBackgroundLoading ins;

    public UILabel labelProgress;
    public UISprite spriteBackground;
    public UITexture textureBackground;

    public UITexture rings;
    public UITexture ringsDim;

    static CIView ownerLast;

    static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }
    
    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    public override void TryEntry()
    {
        // Returning early on a repeated call skips both the base log and the camera input recheck.
        if (entered) return;
        base.TryEntry();
        GameCameraSystem.RecheckInputState();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered) return;
        // Any completion callback is passed to the base hide.
        base.TryExit(callbackOnComplete:callbackOnComplete);
        GameCameraSystem.RecheckInputState();
    }

    public void SetProgressText(string text)
    {
        labelProgress.text = text;
    }

    public void RefreshScaling(UIRoot root)
    {
        var res = UIHelper.GetUIResolution(root: root);
        // Only the backgrounds that are assigned get resized, so either may be left empty.
        if (spriteBackground)
        {
            spriteBackground.SetDimensions(res.x, res.y);
        }

        if (textureBackground)
        {
            textureBackground.SetDimensions(res.x, res.y);
        }
    }
}
