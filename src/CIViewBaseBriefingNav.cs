/*
 * Base for the briefing navigation buttons: Start routes the button's click and hover callbacks to
 * virtual handlers that subclasses override. UpdateActive is overridden to do nothing, and
 * SetButtonLabel only sets the label text.
 */
using UnityEngine;

public class CIViewBaseBriefingNav : CIView
{
    public CIButton button;
    public UILabel buttonLabel;

    protected override void Start()
    {
        base.Start();
        button.callbackOnClick = new UICallback(OnClick);
        button.callbackOnHoverStart = new UICallback(OnHoverStart);
        button.callbackOnHoverEnd = new UICallback(OnHoverEnd);
    }

    protected override void UpdateActive()
    {
        // Do nothing
    }

    public void SetButtonLabel(string text)
    {
        buttonLabel.text = text;
    }

    public void SetSizeMode(bool expanded)
    {
    }

    protected virtual void OnClick()
    {

    }

    protected virtual void OnHoverStart()
    {
        
    }

    protected virtual void OnHoverEnd()
    {
        
    }
}
