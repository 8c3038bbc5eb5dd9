/*
 * Shows an end screen whose only button closes it. The button is wired in Start, and entering does
 * nothing when the view is already open.
 */
using UnityEngine;

public class CIViewEarlyAccessEnd : CIView
{
    public static CIViewEarlyAccessEnd ins;

    public CIButton buttonExit;

    private static bool IsSafe()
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

        buttonExit.callbackOnClick = new UICallback(() => { TryExit(); });
    }

    public override void TryEntry()
    {
        if (entered)
            return;
            
        base.TryEntry();
    }
}
