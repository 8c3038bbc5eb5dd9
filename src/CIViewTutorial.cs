/*
 * Shows data-driven tutorials as a sequence of pages. A tutorial starts from a key, optionally
 * gated by a memory flag on the persistent player base; the start loads its page list, depths and
 * end effects into the fields ending in Last and shows page 0 through Refresh. Refresh sets panel
 * depths, background, centered text, image and the shared HintMain hint, and runs each page's
 * effect functions the first time that page is shown. Pages advance on the continue button or on
 * Confirm and WorldTimeToggle input when skippable, or from outside through
 * AdvanceIfTutorialMatches; after the last page the view exits and the end effects run a frame
 * later.
 */
using Rewired;
using UnityEngine;
using System;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.AI.Components;
using PhantomBrigade.AI.Systems;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Game.Systems;

public class CIViewTutorial : CIView, IViewScaled
{
    public static CIViewTutorial ins;
    private static string inputContext = "SharedTutorial";

    public UIPanel panelForeground;
    public UIPanel panelBackground;
    public GameObject holderBackground;
    public UIWidget widgetBackground;
    public UISprite spriteBackgroundStandard;
    public UISprite spriteBackgroundBlur;
    public UISprite spriteBackgroundBlurLocal;
    
    public GameObject holderText;
    public CIButton buttonContinue;
    public CIButton buttonExit;

    public UILabel labelContent;
    public UILabel labelHeader;
    public UITexture textureImage;

    /// <summary>
    /// Together with the page index, page list, depths and end effects, describes the tutorial in
    /// progress. OnTutorialStartFromKeyUnchecked sets all of them at once, and the matching checks,
    /// paging and Refresh read them.
    /// </summary>
    [NonSerialized] string tutorialKeyLast;
    [NonSerialized] public string pageIDLast;
    /// <summary>
    /// Copied from each page in Refresh; when false, the continue button and Confirm or
    /// WorldTimeToggle input are ignored, and only direct calls to OnTutorialPageNext advance.
    /// </summary>
    [NonSerialized] bool tutorialPageSkippable = true;
    [NonSerialized] int tutorialPageIndexLast = -1;
    [NonSerialized] int depthForegroundLast = -1;
    [NonSerialized] int depthBackgroundLast = -1;
    [NonSerialized] List<DataBlockViewTutorialPage> pagesLast = new List<DataBlockViewTutorialPage>();
    /// <summary>
    /// Pages whose effects have already run in the current tutorial, so showing a page again
    /// through Refresh does not repeat them; cleared on each start.
    /// </summary>
    [NonSerialized] HashSet<DataBlockViewTutorialPage> pagesActivated = new HashSet<DataBlockViewTutorialPage>();
    DataBlockTutorialEffectsOnEnd effectsOnEndLast;

    private static bool IsSafe()
    {
        return (ins != null && Application.isPlaying);
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
        buttonContinue.callbackOnClick = new UICallback(() => OnTutorialPageNextButton());
        buttonExit.callbackOnClick = new UICallback(() => TryExit());
    }

    public override void TryEntry()
    {
        if (entered) { return; }

        base.TryEntry();
        InputHelper.EnterInputContext(inputContext);

        // Opening the view in the overworld sets the simulation time scale to 0.
        if (IDUtility.IsGameState("overworld"))
        {
            Contexts.sharedInstance.overworld.ReplaceSimulationTimeScale(0f);
        }

        if (IDUtility.IsGameState("combat"))
        {
            ScenarioUtility.RecheckConditionalHints(false);
        }
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered) { return; }

        base.TryExit(callbackOnComplete);
        // Closing the tutorial also closes the shared HintMain hint that Refresh may have opened.
        CIViewTutorialHint.instances["HintMain"].TryExit();
        InputHelper.ExitInputContext(inputContext);

        if (IDUtility.IsGameState("combat"))
        {
            ScenarioUtility.RecheckConditionalHints(false);
        }
    }

    /// <summary>
    /// Paging input is ignored while another context holds input, during a cutscene, during a
    /// combat scenario intro, or while combat comms are active.
    /// </summary>
    bool IsInputAllowed()
    {
        if (!InputHelper.IsInputAvailableInContext(inputContext)) { return false; }
        if (Contexts.sharedInstance.game.isCutsceneInProgress) { return false; }
        if (IDUtility.IsGameState("combat") && Contexts.sharedInstance.combat.isScenarioIntroInProgress) { return false; }
        if (CIViewCombatComms.AreCommsActive()) { return false; }
        return true;
    }

    protected override void UpdateActive()
    {
        base.UpdateActive();
        if (!IsInputAllowed()) { return; }

        // Both inputs go through the button path, so non-skippable pages ignore them.
        if (InputHelper.CheckAndConsumeAction(InputAction.Confirm) || InputHelper.CheckAndConsumeAction(InputAction.WorldTimeToggle))
        {
            OnTutorialPageNextButton();
        }
    }

    public void RefreshScaling(UIRoot root)
    {
        var resCurrent = UIHelper.GetUIResolution(root);
        // The background widget is sized to the full UI resolution so it covers the whole screen.
        widgetBackground.SetDimensions(resCurrent.x, resCurrent.y);

        var resSafe = UIHelper.GetUIResolution(root, true);
    }

    public bool IsTutorialMatching(string tutorialKey, int tutorialPageIndex = -1)
    {
        if (IsEntered() == false) { return false; }
        // Matches only while the view is open and the key equals the last started one. An index of
        // -1 accepts any page; any other index has to equal the current page.
        if (tutorialKeyLast == null || tutorialKey == null || tutorialKeyLast != tutorialKey) { return false; }
        if (tutorialPageIndex != -1 && tutorialPageIndexLast != tutorialPageIndex) { return false; }
        return true;
    }

    public void AdvanceIfTutorialMatches(string tutorialKey, int tutorialPageIndex = -1)
    {
        if (IsEntered() == false) { return; }
        if (tutorialKeyLast == null || tutorialKey == null || tutorialKeyLast != tutorialKey) { return; }
        if (tutorialPageIndex != -1 && tutorialPageIndexLast != tutorialPageIndex) { return; }
        // Unlike the button path, this advances even when the current page is not skippable, so
        // game events can move the tutorial on.
        OnTutorialPageNext();
    }

    public void OnTutorialStartFromKey(string tutorialKey, bool allowRepeatedActivation = false)
    {
        var playerBaseEntity = IDUtility.playerBasePersistent;

        if (playerBaseEntity != null)
        {
            // The memory key is tutorial_complete_ plus the tutorial key and is set when the
            // tutorial first starts, so later calls return early unless repeats are allowed. With
            // no persistent player base, the tutorial starts without any check.
            var worldMemoryKey = "tutorial_complete_" + tutorialKey;

            if (OverworldUtility.IsMemoryPresent(playerBaseEntity, worldMemoryKey))
            {
                if (!allowRepeatedActivation) { return; }
            }
            else
            {
                OverworldUtility.SetMemoryFloat(playerBaseEntity, worldMemoryKey, 1f);
            }
        }

        OnTutorialStartFromKeyUnchecked(tutorialKey);
    }

    public bool TryStartTutorial(string tutorialKey, string memoryKey)
    {
        var playerBaseEntity = IDUtility.playerBasePersistent;
        // Only a present memory key returns false. Otherwise the key is set and the start
        // attempted, and true is returned even if the tutorial key has no entry or no pages.
        bool memoryPresent = playerBaseEntity != null && OverworldUtility.IsMemoryPresent(playerBaseEntity, memoryKey);
        if (memoryPresent) { return false; }

        OverworldUtility.SetMemoryFloat(playerBaseEntity, memoryKey, 1f);
        OnTutorialStartFromKeyUnchecked(tutorialKey);
        return true;
    }

    public void OnTutorialStartFromKeyUnchecked(string tutorialKey)
    {
        var entry = DataMultiLinker<DataContainerTutorial>.GetEntry(tutorialKey);
        if (entry == null) { return; }

        if (entry.pages == null || entry.pages.Count == 0)
        {
            Debug.LogWarning($"Failed to use tutorial using key {tutorialKey} due to missing pages");
            return;
        }

        var firstPage = entry.pages[0];

        if (firstPage == null)
        {
            Debug.LogWarning($"Failed to navigate to first step of tutorial {tutorialKey}: page at index 0 is null");
            return;
        }

        Debug.LogWarning($"Activating tutorial using key {tutorialKey} | State: {IDUtility.GetGameState()}");
        
        // A new start replaces all saved state. If the view is already open, TryEntry returns
        // early, so the new tutorial's first page simply replaces the old page on screen.
        pagesActivated.Clear();
        pagesLast = entry.pages;
        effectsOnEndLast = entry.effectsOnEnd;
        depthForegroundLast = entry.depthForeground;
        depthBackgroundLast = entry.depthBackground;

        tutorialKeyLast = tutorialKey;
        tutorialPageIndexLast = 0;

        TryEntry();
        Refresh(firstPage);
    }

    public void OnTutorialPageNextButton()
    {
        if (!tutorialPageSkippable) { return; }
        OnTutorialPageNext();
    }

    public void OnTutorialPageNext()
    {
        if (pagesLast == null)
        {
            Debug.LogWarning($"Failed to navigate to next page in tutorial {tutorialKeyLast}: no pages saved");
            return;
        }

        int indexNext = tutorialPageIndexLast + 1;
        if (indexNext >= pagesLast.Count)
        {
            // After the last page the view exits first, and the end effects run one frame later.
            TryExit();
            Co.DelayFrames(1, ActivateEffectsOnEnd);
            return;
        }

        var pageNext = pagesLast[indexNext];
        if (pageNext == null)
        {
            Debug.LogWarning($"Tutorial {tutorialKeyLast} page {indexNext} is null, can't continue");
            TryExit();
            return;
        }

        tutorialPageIndexLast = indexNext;
        Refresh(pageNext);
    }

    public void Refresh(DataBlockViewTutorialPage page, bool fromEdit = false)
    {
        pageIDLast = page.id;

        // Depths are offsets from the tutorial's base depths, and the foreground stays at least
        // two above the background. Example: base depths 10 and 20 with page offsets 2 and 0 give
        // background 12 and foreground max(14, 20) = 20; the hint then goes at foreground - 1 =
        // 19.
        panelBackground.depth = depthBackgroundLast + page.depthBackground;
        panelForeground.depth = Mathf.Max(panelBackground.depth + 2, depthForegroundLast + page.depthForeground);

        tutorialPageSkippable = page.skippable;
        GameCameraSystem.SetTutorialInputPermission(page.cameraInputPermitted);

        holderBackground.SetActive(page.backgroundUsed);
        // When the page uses no background, only the local blur sprite is shown.
        spriteBackgroundBlurLocal.gameObject.SetActive(!page.backgroundUsed);

        if (page.backgroundUsed)
        {
            spriteBackgroundStandard.color = page.backgroundColor;
            spriteBackgroundBlur.gameObject.SetActive(page.backgroundBlur);
        }

        if (!fromEdit)
        {
            AudioUtility.CreateAudioEvent("ui_order_available");
        }

        bool textUsed = page.center != null;
        holderText.gameObject.SetActive(textUsed);
        bool buttonContinueUsedDefault;

        if (textUsed)
        {
            // Reused text objects take priority over the page's inline strings, and input action
            // lists are then inserted into the content.
            string textHeaderTranslated = page.center.textHeader;
            if (page.center.textHeaderReused != null)
            {
                textHeaderTranslated = page.center.textHeaderReused.text;
            }

            string textContentTranslated = page.center.textContent;
            if (page.center.textContentReused != null)
            {
                textContentTranslated = page.center.textContentReused.text;
            }

            if (page.center.textInputActions != null)
            {
                textContentTranslated = TextLibraryHelper.InsertInputActionList(textContentTranslated, page.center.textInputActions);
            }

            labelHeader.text = textHeaderTranslated;
            labelContent.text = textContentTranslated;

            var texture = !string.IsNullOrEmpty(page.center.textImage) ? TextureManager.GetTexture("overworldEvents", page.center.textImage) : null;
            bool textureUsed = texture != null;
            textureImage.gameObject.SetActive(textureUsed);
            if (textureUsed)
            {
                textureImage.mainTexture = texture;
            }
        }

        // Every page refresh clears and closes the overworld log.
        CIViewOverworldLog.ins.ClearAndExit();

        // The continue button shows only for a skippable page with centered text and no hint. For
        // a page with a hint, the hint's button location is forced to None when the page is not
        // skippable.
        buttonContinueUsedDefault = textUsed && page.hint == null && page.skippable;
        buttonContinue.gameObject.SetActive(buttonContinueUsedDefault);

        if (page.hint != null)
        {
            var data = page.hint;
            var dimensions = new Vector2Int(data.frameSizeX, data.frameSizeY);
            var offset = new Vector2Int(data.framePositionX, data.framePositionY);
            var depthHint = panelForeground.depth - 1;

            string textContentTranslated = data.text;
            if (data.textReused != null)
            {
                textContentTranslated = data.textReused.text;
            }

            if (data.textInputActions != null)
            {
                textContentTranslated = TextLibraryHelper.InsertInputActionList(textContentTranslated, data.textInputActions);
            }

            var instance = CIViewTutorialHint.instances["HintMain"];
            instance.OpenInUI(data.frameLocation, offset, dimensions, data.frameBlocksInput, data.frameBoundary, data.frameGradientMode, textContentTranslated, data.textLocation, data.textWidth, (data.buttonLocation != CIViewTutorialHint.ButtonLocation.None && page.skippable) ? data.buttonLocation : CIViewTutorialHint.ButtonLocation.None, data.color, depthHint, fromEdit, data.id, data.worldAnchor, data.arrowCustom, data.frameHighlight);
        }
        else
        {
            var instance = CIViewTutorialHint.instances["HintMain"];
            instance.TryExit();
        }

        // Effects run once per page per tutorial start. Combat functions are queued through
        // ScenarioUtility and are skipped with a warning outside combat, while overworld functions
        // run immediately in any state.
        if (!pagesActivated.Contains(page))
        {
            pagesActivated.Add(page);

            if (page.effectsCombat != null)
            {
                if (IDUtility.IsGameState("combat"))
                {
                    if (page.effectsCombat.functions != null)
                    {
                        ScenarioUtility.QueueFunctions(page.effectsCombat.functions);
                    }
                }
                else
                {
                    Debug.LogWarning($"Failed to apply combat specific effects of this tutorial page: the game is currently not in combat state");
                }
            }

            if (page.effectsOverworld != null && page.effectsOverworld.functions != null)
            {
                foreach (var function in page.effectsOverworld.functions)
                {
                    if (function != null)
                    {
                        function.Run();
                    }
                }
            }
        }
    }

    void ActivateEffectsOnEnd()
    {
        // Camera input targets are cleared in combat even when the tutorial has no end effects.
        if (IDUtility.IsGameState("combat"))
        {
            GameCameraSystem.ClearInputTargets();
        }

        if (effectsOnEndLast == null)
        {
            return;
        }

        // Unlike page effects, combat end functions run directly here instead of being queued.
        if (effectsOnEndLast.effectsCombat != null)
        {
            if (IDUtility.IsGameState("combat"))
            {
                if (effectsOnEndLast.effectsCombat.functions != null)
                {
                    foreach (var function in effectsOnEndLast.effectsCombat.functions)
                    {
                        if (function != null)
                        {
                            function.Run();
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning($"Failed to apply combat specific effects of this tutorial page: the game is currently not in combat state");
            }
        }

        if (effectsOnEndLast.effectsOverworld != null && effectsOnEndLast.effectsOverworld.functions != null)
        {
            foreach (var function in effectsOnEndLast.effectsOverworld.functions)
            {
                if (function != null)
                {
                    function.Run();
                }
            }
        }
    }
}
