/*
 * Shows a closing screen whose button and keys either leave it or open the store page. Awake
 * registers the singleton and wires the wishlist button. While the view is active, each frame
 * Cancel leads to TryExit and Confirm leads to OpenWishlist, which also exits before opening the
 * link. Leaving can go on to the pause root's exit-to-menu confirmation.
 */
using UnityEngine;
using PhantomBrigade;

public class CIViewDemoOutro : CIView, IViewScaled
{
    public static CIViewDemoOutro ins;

    public CIButton buttonWishlist;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();

        ins = this;
        buttonWishlist.callbackOnClick = new UICallback(OpenWishlist);
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void UpdateActive()
    {
        base.UpdateActive();

        if (InputHelper.CheckAndConsumeAction(InputAction.Cancel, null, true))
        {
            TryExit();
        }
        else if (InputHelper.CheckAndConsumeAction(InputAction.Confirm, null, true))
        {
            OpenWishlist();
        }
    }

    public override void TryEntry()
    {
        if (entered)
            return;
            
        base.TryEntry();
        
        AudioUtility.CreateAudioEvent("ui_title_roadmap_open");
    }

    public override void TryExit(System.Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        // The view has already closed at this point. The close sound and menu exit below are
        // skipped while the tutorial or salvage debriefing views are open.
        if (CIViewTutorial.ins.IsEntered() || CIViewDebriefingSalvage.ins.IsEntered())
            return;

        var game = Contexts.sharedInstance.game;
        if (game.isLoadingInProgress || game.isCutsceneInProgress)
            return;

        AudioUtility.CreateAudioEvent("ui_title_roadmap_close");

        if (Contexts.sharedInstance.persistent.hasDataKeySave)
        {
            CIViewPauseRoot.ins.ExitToMenuConfirm();
        }
    }

    public void OpenWishlist()
    {
        TryExit();

        Application.OpenURL(ExternalLinkHelper.storeURL);
    }

    public void RefreshScaling(UIRoot root)
    {
    }
}
