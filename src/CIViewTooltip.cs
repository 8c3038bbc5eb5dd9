/// <summary>
/// Shared tooltip view: RequestEntry records the caller as owner, opens the view and sets its first
/// panel's depth; RequestExit closes it only for that last owner.
/// </summary>
public class CIViewTooltip : CIView 
{
    public static CIViewTooltip ins;
    static CIView ownerLast;

    private static bool IsSafe()
    {
        return (ins != null && UnityEngine.Application.isPlaying);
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
        ins.hideableMainHolder.elements[0].panel.depth = depth;
    }

    public void RequestExit(CIView owner)
    {
        if (ownerLast != owner) { return; }
        TryExit();
    }
}
