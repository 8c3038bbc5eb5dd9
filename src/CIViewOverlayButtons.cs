/*
 * Overlay view with a pause button that opens the pause root. SetPosition moves the holder between
 * two inspector-set local positions, one for the corner and one for the debriefing layout.
 */
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

public class CIViewOverlayButtons : CIView
{
    public static CIViewOverlayButtons ins;

    public enum Position
    {
        Corner,
        Debriefing
    }

    public CIButton buttonPause;
    public Transform holder;

    public Vector3 positionCorner;
    public Vector3 positionDebriefing;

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
        // The callback is wired in Start after base setup, and each click calls TryEntryAsPause on
        // the pause view.
        buttonPause.callbackOnClick = new UICallback(OnClickPause);
    }

    public void SetPosition(Position position)
    {
        if (position == Position.Corner)
        {
            holder.localPosition = positionCorner;
        }
        else if (position == Position.Debriefing)
        {
            holder.localPosition = positionDebriefing;
        }
    }

    private void OnClickPause()
    {
        CIViewPauseRoot.ins.TryEntryAsPause();
    }
}
