/*
 * Refreshes this view's input hint: the RefreshInputHintToWidgets call fills the two labels for
 * inputHintKey and reports visibility. That visibility goes through the hideable when one is
 * assigned, otherwise through the holder's active state; with neither, only the labels change.
 */
using PhantomBrigade.Functions;

public class CIViewWithInputHints : CIView, IViewInputHint
{
    public UIHideable inputHintHideable;
    public UnityEngine.GameObject inputHintHolder;
    public UILabel inputHintLabelList;
    public UILabel inputHintLabelControls;
    
    public string inputHintKey = string.Empty;

    public void RefreshInputHint()
    {
        RefreshInputHintToWidgets(inputHintKey, inputHintLabelList, inputHintLabelControls, out var hintVisible);
        
        if (inputHintHideable != null)
        {
            inputHintHideable.SetVisible(hintVisible);
        }
        else if (inputHintHolder != null)
        {
            inputHintHolder.SetActive(hintVisible);
        }
    }
}
