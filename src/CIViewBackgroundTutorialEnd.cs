/*
 * An end-of-tutorial screen with two buttons that Start wires up. Continue starts the tutorial
 * overworld through the pause-load view. Exit returns to the menu through the pause root. Either
 * way this view then exits. RefreshScaling stretches the background widget to the UI resolution.
 */
using UnityEngine;
using UnityEngine.UI;

public class CIViewBackgroundTutorialEnd : CIView, IViewScaled
{
    public static CIViewBackgroundTutorialEnd ins;

    public CIButton buttonContinue;
    public CIButton buttonExit;
    public UIWidget widgetBackground;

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

    protected override void Start()
    {
	    base.Start();
	    buttonContinue.callbackOnClick = new UICallback(OnContinue);
	    buttonExit.callbackOnClick = new UICallback(OnExit);
    }

    void OnContinue()
    {
	    CIViewPauseLoad.ins.TryNewGameTutorialOverworld();
	    TryExit();
    }
    
    void OnExit()
    {
	    CIViewPauseRoot.ins.ExitToMenu();
	    TryExit();
    }

    public void RefreshScaling(UIRoot root)
    {
        var res = UIHelper.GetUIResolution(root: root);
        widgetBackground.SetDimensions(res.x, res.y);
    }
}
