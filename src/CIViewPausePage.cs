/*
 * Shared base for pause menu pages: entering a page tells the pause root a subview opened.
 */
using UnityEngine;

public class CIViewPausePage : CIView
{
    public override void TryEntry()
    {
        if ( entered )
            return;

        base.TryEntry();
        CIViewPauseRoot.ins.OnSubviewChange();
    }

    public UISprite spriteHeader;

}
