/*
 * Left briefing navigation button that registers itself as the static instance and forwards clicks
 * to the briefing view's left navigation.
 */
using UnityEngine;
using PhantomBrigade;

public class CIViewBaseBriefingNavLeft : CIViewBaseBriefingNav
{
    public static CIViewBaseBriefingNavLeft ins;
    private static bool IsSafe() { return ins != null && Application.isPlaying; }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void OnClick()
    {
        CIViewBaseBriefingV2.ins.OnNavLeft();
    }
}
