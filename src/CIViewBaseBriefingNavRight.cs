/*
 * Right briefing button with three visual states: navigation, deploy available, and deploy
 * blocked. Each state picks its label, icon and three groups of sprite tints. In deploy mode a
 * click opens a deploy confirmation or flashes a warning; otherwise it navigates right. Confirming
 * checks that combat is incoming, autosaves when configured, exits the overworld views and fades
 * out. One second later it applies modifier costs and requests the combat state. The button is
 * hidden while the dialog is open and shown again on cancel or when deployment ends.
 */
using System.Collections.Generic;
using PhantomBrigade;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Game;

public class CIViewBaseBriefingNavRight : CIViewBaseBriefingNav
{
    public static CIViewBaseBriefingNavRight ins;
    private static bool IsSafe() { return ins != null && Application.isPlaying; }

    [Space(6)]
    public UISprite spriteIcon;
    public List<UISprite> spritesBackground;
    public List<UISprite> spritesGradient;
    public List<UISprite> spritesAccent;

    [Space(6)]
    public Color navColorBackground;
    public Color navColorGradient;
    public Color navColorAccent;
    public string navIcon;

    [Space(6)]
    public Color deployColorBackground;
    public Color deployColorGradient;
    public Color deployColorAccent;
    public string deployIcon;

    [Space(6)]
    public Color blockedColorBackground;
    public Color blockedColorGradient;
    public Color blockedColorAccent;
    public string blockedIcon;

    [Space(6)]
    public bool deployAvailableLast;
    public bool deployModeLast;

    protected override void Awake()
    {
        base.Awake();
        // Registers the instance, then applies the inverse of the serialized deploy flag, which
        // also sets the button content once at startup.
        ins = this;
        SetDeployMode(!deployModeLast);
    }

    /// <summary>
    /// Runs the same branch logic as a user click.
    /// </summary>
    public void ForceClick()
    {
        OnClick();
    }

    protected override void OnClick()
    {
        if (deployModeLast)
        {
            // In blocked deploy mode, a click only triggers the briefing view's warning flash.
            if (deployAvailableLast) { OnDeployStart(); }
            else { CIViewBaseBriefingV2.ins.OnWarningFlash(); }
        }
        else
        {
            CIViewBaseBriefingV2.ins.OnNavRight();
        }
    }

    protected override void OnHoverStart()
    {
        // Hovering flashes the warning only in blocked deploy mode; the other states do nothing on
        // hover.
        if (deployModeLast && !deployAvailableLast)
        {
            CIViewBaseBriefingV2.ins.OnWarningFlash();
        }
    }

    // Assault initiation

    private void OnDeployStart()
    {
        // Does nothing, and keeps the button visible, when the briefing view reports that
        // deployment is not possible.
        if (!CIViewBaseBriefingV2.ins.IsDeploymentPossible()) { return; }

        CIViewBaseBriefingV2.ins.OnSlotDeselect(); // In case something is still selected
        button.gameObject.SetActive(false); // Disable button on misclicks

        // ConfirmCombat runs on acceptance and CancelCombat on dismissal; CancelCombat is what
        // restores the hidden button.
        CIViewDialogConfirmation.ins.Open(Txt.Get("ui_base", "briefing_dialog_deploy_header"), Txt.Get("ui_base", "briefing_dialog_deploy_desc"), ConfirmCombat, CancelCombat, "ui_crawler_deploy_confirm", null, 0f, true, true);
        CIViewTutorial.ins.AdvanceIfTutorialMatches("base_briefing");
    }

    private void ConfirmCombat()
    {
        // Safety check
        if (!Contexts.sharedInstance.persistent.isCombatIncoming)
        {
            Debug.LogWarning("Attempting to start combat from invalid state, aborting");
            return;
        }

        // Autosaves only when the overworld setting asks for it and saving is currently allowed.
        if (DataShortcuts.overworld.saveBeforeCombat && DataManagerSave.CanSave(true))
        {
            Debug.Log("Auto saving on combat requested");
            DataManagerSave.DoSave("autosave_before_combat", DataManagerSave.SaveLocation.Normal, "save_name_before_combat", -1);
        }

        Debug.Log("Starting combat from briefing view");
        // Closes this view and the overworld views before the screen fades out.
        TryExit();
        CIViewOverworldNav.ins.TryExit();
        CIViewOverworldInternalTools.ins.TryExit();
        CIViewOverworldRoot.ins.TryExit();
        CIViewOverworldLog.ins.ClearAndExit();
        // Both blackout and fade targets are set to 1; OnDeployEnd runs one second later.
        PostprocessingHelper.SetBlackoutTarget(1f, false);
        PostprocessingHelper.SetFadeTarget(1f, false);

        Co.Delay(1f, OnDeployEnd);
    }

    private void CancelCombat()
    {
        button.gameObject.SetActive(true); // Enable button back
    }

    private void OnDeployEnd()
    {
        // The button is shown again so it is usable the next time this view opens.
        button.gameObject.SetActive(true); // Enable button back
        var persistentContext = Contexts.sharedInstance.persistent;

        // Apply costs before starting combat to make it easier on the scenarios
        persistentContext.isCombatIncoming = false;
        // Clearing isCombatIncoming here means a second ConfirmCombat call would fail its initial
        // check.
        persistentContext.isCombatLoading = true;
        // A null modifier list skips cost application.
        var modifiers = ScenarioUtility.GetCombatModifiers();
        if (modifiers != null)
        {
            foreach (var m in modifiers)
            {
                DataHelperCombatModifiers.ApplyModifierCosts(m);
            }
        }

        AchievementChecks.CheckAggressiveTeam();
        var gameContext = Contexts.sharedInstance.game;
        // Combat itself begins through this game state push request.
        gameContext.ReplaceGameControllerStatePushRequest("combat");
    }

    // Settings

    public void SetDeployMode(bool deployMode)
    {
        // Both setters store their flag and redraw the button content immediately.
        deployModeLast = deployMode;
        UpdateButtonContent();
    }

    public void SetDeployAvailable(bool available)
    {
        deployAvailableLast = available;
        UpdateButtonContent();
    }

    /// <summary>
    /// deployModeLast takes precedence. With deploy mode off, the navigation content is used
    /// whatever availability says; with it on, availability chooses between the deploy and blocked
    /// content. The same choice is applied to the label, icon and every tint group.
    /// </summary>
    private void UpdateButtonContent()
    {
        // Set label and icon
        string buttonText = deployModeLast ? deployAvailableLast ? 
            Txt.Get("ui_base", "briefing_nav_button_deploy") : 
            Txt.Get("ui_base", "briefing_nav_button_cant_deploy") : 
            Txt.Get("ui_base", "briefing_nav_button_squad");
        SetButtonLabel(buttonText);

        string spriteIconName = deployModeLast ? deployAvailableLast ? deployIcon : blockedIcon : navIcon;
        spriteIcon.spriteName = spriteIconName;
        // Resizes the icon to the native size of the newly assigned sprite.
        spriteIcon.MakePixelPerfect();

        // Set tints
        Color tintBackground = deployModeLast ? deployAvailableLast ? deployColorBackground : blockedColorBackground : navColorBackground;
        foreach (var item in spritesBackground)
        {
            item.color = tintBackground;
        }

        Color tintGradient = deployModeLast ? deployAvailableLast ? deployColorGradient : blockedColorGradient : navColorGradient;
        foreach (var item in spritesGradient)
        {
            item.color = tintGradient;
        }

        Color tintAccent = deployModeLast ? deployAvailableLast ? deployColorAccent : blockedColorAccent : navColorAccent;
        foreach (var item in spritesAccent)
        {
            item.color = tintAccent;
        }
    }
}
