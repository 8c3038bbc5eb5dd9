/*
 * Plays two audio events in turn on successive clicks of a button. Start attaches OnClick to the
 * button's click callback, and OnDestroy removes it again. The first click plays onEnableEvent,
 * the second onDisableEvent, and so on.
 */
using PhantomBrigade;
using UnityEngine;

public class CIHelperContextualAudio : MonoBehaviour
{
    public CIButton button;
    public string onEnableEvent = "ui_title_general_hover_on";
    public string onDisableEvent = "ui_title_general_hover_off";
    bool toggleState = false;

    void Start()
    {
        if (button != null)
        {
            // An existing callback keeps its other handlers and gains OnClick; when there is none,
            // a new callback is created around OnClick.
            if(button.callbackOnClick != null)
            {
                button.callbackOnClick.action += OnClick;
            }
            else
            {
                button.callbackOnClick = new UICallback(OnClick);
            }
        }
    }

    void OnClick()
    {
        toggleState = !toggleState;
        AudioUtility.CreateAudioEvent(toggleState ? onEnableEvent : onDisableEvent);
    }

    void OnDestroy()
    {
        if (button != null && button.callbackOnClick != null)
        {
            // Unsubscribing stops the button from calling into this destroyed component.
            button.callbackOnClick.action -= OnClick;
        }
    }
}
