/*
 * A full-screen blurred backdrop view published through the static ins, which Awake sets.
 * RequestEntry records the calling view and sets the first hideable element's panel depth.
 * RequestExit closes only for that same caller. Example: A requests, then B requests; A's exit is
 * ignored and only B's closes it. Both rechecks camera input.
 */
using UnityEngine;
using UnityEngine.UI;

public class CIViewBackgroundBlur : CIView, IViewScaled
{
    public static CIViewBackgroundBlur ins;

    public UISprite spriteBackground;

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

    public void RequestEntry(CIView owner, int depth)
    {
        ownerLast = owner;
        ins.TryEntry();
        // Requires the holder to have at least one element.
        ins.hideableMainHolder.elements[0].panel.depth = depth;
        GameCameraSystem.RecheckInputState();
    }
    
    public void RequestExit(CIView owner)
    {
        if (ownerLast != owner)
            return;
        
        TryExit();
        GameCameraSystem.RecheckInputState();
    }

    public void RefreshScaling(UIRoot root)
    {
        var res = UIHelper.GetUIResolution(root: root);
        spriteBackground.SetDimensions(res.x, res.y);
    }
}
