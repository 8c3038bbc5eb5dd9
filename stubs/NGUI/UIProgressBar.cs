// Stand-in for NGUI's UIProgressBar and UIScrollBar: keep the value, direction and the widgets they size, and run their change handlers; draw nothing.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

    public static UIProgressBar current;

    [SerializeField] protected UIWidget mFG;
    [SerializeField] protected UIWidget mBG;
    [SerializeField] protected FillDirection mFill = FillDirection.LeftToRight;
    [SerializeField] protected float mValue = 1f;

    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    public UIWidget foregroundWidget
    {
        get => mFG;
        set => mFG = value;
    }

    public UIWidget backgroundWidget
    {
        get => mBG;
        set => mBG = value;
    }

    public FillDirection fillDirection
    {
        get => mFill;
        set => mFill = value;
    }

    /// <summary>0 to 1, snapped to the steps when there are any; a change runs the change handlers.</summary>
    public float value
    {
        get => numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue;
        set
        {
            float before = this.value;
            mValue = Mathf.Clamp01(value);
            if (before == this.value || current != null)
                return;
            current = this;
            EventDelegate.Execute(onChange);
            current = null;
        }
    }

    public bool isHorizontal => mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft;
    public bool isInverted => mFill == FillDirection.RightToLeft || mFill == FillDirection.TopToBottom;
}

public class UIScrollBar : UIProgressBar
{
    [SerializeField] protected float mSize = 1f;

    /// <summary>The share of the track the handle covers.</summary>
    public float barSize
    {
        get => mSize;
        set => mSize = Mathf.Clamp01(value);
    }
}
