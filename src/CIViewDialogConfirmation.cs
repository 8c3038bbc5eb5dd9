/*
 * Provides one shared confirm/cancel dialog that other code fills through Open with text,
 * callbacks, button audio, button visibility and a hue tint. Entering pushes a dedicated input
 * context and exiting pops it, so while the dialog is up UpdateActive reads Confirm and Cancel
 * only in that context. Either a button or a key routes to OnConfirm or OnCancel, which close the
 * dialog, lock both buttons and then run the stored callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PhantomBrigade;

public class CIViewDialogConfirmation : CIView
{
    public static CIViewDialogConfirmation ins;
    
    private static string inputContext = "SharedConfirmationDialog";
    
    private static CIView ownerLast;

    public CIButton buttonConfirm;
    public CIButton buttonCancel;
    public UISprite spriteBackground;
    public UITexture textureGlow;
    public UILabel labelHeader;
    public UILabel labelContent;
    public List<UIWidget> widgetsColored;

    /// <summary>
    /// Both callbacks are replaced on every Open. A null entry means the button only closes the
    /// dialog.
    /// </summary>
    private Action callbackOnConfirm;
    private Action callbackOnCancel;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();

        ins = this;
        
        buttonConfirm.callbackOnClick = new UICallback(OnConfirm);
        buttonCancel.callbackOnClick = new UICallback(OnCancel);
    }

    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();

        AudioUtility.CreateAudioEvent("ui_title_confirm_in");

        GameCameraSystem.RecheckInputState();
        InputHelper.EnterInputContext(inputContext);

        // Called after the input context change, so the pause root re-evaluates whether fading is
        // allowed while the dialog is open.
        CIViewPauseRoot.ins.RefreshFadeAllowed();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        AudioUtility.CreateAudioEvent("ui_title_confirm_out");

        GameCameraSystem.RecheckInputState();
        InputHelper.ExitInputContext(inputContext);

        CIViewPauseRoot.ins.RefreshFadeAllowed();
    }

    protected override void UpdateActive()
    {
        // No action is read or consumed while input is unavailable.
        if (!InputHelper.inputAvailable)
            return;

        if (InputHelper.CheckAndConsumeAction(InputAction.Confirm, inputContext, true))
        {
            OnConfirm();
        }
        else if (InputHelper.CheckAndConsumeAction(InputAction.Cancel, inputContext, true))
        {
            OnCancel();
        }
    }

    public void Open(string header, string content, Action callbackOnConfirm = null, Action callbackOnCancel = null, string onConfirmAudioEvent = null, string onCancelAudioEvent = null, float hue = 0f, bool showConfirm = true, bool showCancel = true)
    {
        ins.TryEntry();

        labelHeader.text = header;
        labelContent.text = content;

        buttonConfirm.gameObject.SetActive(showConfirm);
        buttonCancel.gameObject.SetActive(showCancel);
        // The buttons are re-enabled here because OnConfirm and OnCancel leave them unavailable
        // after the previous use.
        buttonConfirm.available = true;
        buttonCancel.available = true;

        this.callbackOnConfirm = callbackOnConfirm;
        this.callbackOnCancel = callbackOnCancel;

        SetAudioEvents(onConfirmAudioEvent, onCancelAudioEvent);

        // Only the hue of each colored widget is replaced, and saturation and brightness stay as
        // they were. A hue of 1.4 is clamped to 1, and a hue of -0.2 to 0.
        hue = Mathf.Clamp01(hue);
        for (int i = 0; i < widgetsColored.Count; i++)
        {
            UIWidget widget = widgetsColored[i];
            var color = new HSBColor(widget.color);
            color.h = hue;
            widget.color = color.ToColor();
        }
    }

    public void SetAudioEvents(string onConfirmEvent = null, string onCancelEvent = null)
    {
        if (buttonConfirm && buttonConfirm.audio != null && buttonConfirm.audio.enabled)
        {
            // A null or empty name falls back to the general select sound. The registered flag is
            // cleared together with the name change.
            buttonConfirm.audio.onClick.eventName = string.IsNullOrEmpty(onConfirmEvent) ? "ui_title_general_select" : onConfirmEvent;
            buttonConfirm.audio.onClick.eventRegistered = false;
        }
        if (buttonCancel && buttonCancel.audio != null && buttonCancel.audio.enabled)
        {
            buttonCancel.audio.onClick.eventName = string.IsNullOrEmpty(onCancelEvent) ? "ui_title_general_select" : onCancelEvent;
            buttonCancel.audio.onClick.eventRegistered = false;
        }
    }

    private void OnConfirm()
    {
        TryExit();
        // Both buttons are locked before the callback runs, so a second click cannot run it again.
        // If the callback opens another dialog, Open re-enables the buttons and that state is
        // kept.
        buttonConfirm.available = false;
        buttonCancel.available = false;
        callbackOnConfirm?.Invoke();
    }

    private void OnCancel()
    {
        TryExit();
        buttonConfirm.available = false;
        buttonCancel.available = false;
        callbackOnCancel?.Invoke();
    }

    public void RefreshScaling(UIRoot root)
    {
        var res = UIHelper.GetUIResolution(root, true);
    }
}
