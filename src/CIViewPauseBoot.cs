/*
 * Runs a first-launch setup flow of pages where the player picks a language, brightness and UI
 * scaling before play starts. Page changes are animated by coroutines that slide the current page
 * out, swap the active page holder, run per-page exit and entry handlers and slide the new page
 * in. Choices are written into the settings selections dictionary as they are made; language and
 * brightness are applied when their page is left going forward, while UI scaling is applied and
 * saved only when the flow ends. The flow ends by loading a new game or by returning to the
 * options view, and a single coroutine field stops any two transitions from overlapping. Awake
 * must build the page handler tables before TryEntry resets the flow to page zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entitas;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using PhantomBrigade;
using PhantomBrigade.Data;

public class CIViewPauseBoot : CIView, IViewScaled
{
    public static CIViewPauseBoot ins;

    /// <summary>
    /// True only when Awake has set the static instance and the player is in play mode.
    /// </summary>
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    [Serializable]
    public class SettingStep
    {
        public string settingKey;
        public string textHint;
        public Texture image;
    }

    /// <summary>
    /// One page of the flow: only the current page's holder is active, backgroundPresent picks the
    /// nav sprite material and colour and shows or hides the background, and showNavButtons toggles
    /// both arrow buttons.
    /// </summary>
    [Serializable]
    public class BootPage
    {
        public GameObject holder;

        public bool backgroundPresent;
        public bool showNavButtons;
    }

    [Serializable]
    public class ButtonLinkLanguage
    {
        /// <summary>
        /// The key is compared against the raw values of the language option levels.
        /// </summary>
        public CIButton button;
        public string key;
    }

    [Serializable]
    public class ButtonLinkScaling
    {
        /// <summary>
        /// Unlike the language links, this key is a level key of the UI scaling setting, not a raw
        /// value; the two images are shown while this link is the current selection.
        /// </summary>
        public CIButton button;
        public string key;
        public Texture image1;
        public Texture image2;
    }

    public List<UIWidget> widgetsScreenSized;

    public UIHideable hideableBackground;
    public Color colorNavBackground;
    public Color colorNavTransparent;
    public Material materialNavBackground;
    public Material materialNavTransparent;
    public List<UISprite> spritesNavSwitchable;

    public CIButton buttonEscapeToOptions;
    public CIButton buttonNavLeft;
    public CIButton buttonNavRight;
    public CIButton buttonTitle;

    public UIHideable hideableSliding;

    /// <summary>
    /// Index into pages of the page on screen, kept between 0 and pages.Count - 1 by the navigation
    /// checks.
    /// </summary>
    private int navIndex;

    public CIBar barBrightness;
    public UITexture textureScaling1;
    public UITexture textureScaling2;

    public CIButton buttonStart;

    public float navDuration = 0.5f;
    /// <summary>
    /// Distance the sliding holder travels when a page hides; its sign is set per direction in the
    /// coroutines.
    /// </summary>
    public float navOffset = 512f;
    public float cameraTargetPixelWidth = 768f;
    public float cameraTargetHorizontalOffset = -384f;

    public List<BootPage> pages = new List<BootPage>();

    public List<ButtonLinkLanguage> languageButtons = new List<ButtonLinkLanguage>();
    public List<ButtonLinkScaling> scalingButtons = new List<ButtonLinkScaling>();
    public PostProcessVolume brightnessPPVolume;
    public Camera brightnessCamera;

    /// <summary>
    /// Keyed by page index: pages 1 to 3 have handlers and page 0 has none, so nothing runs when
    /// leaving or entering the first page.
    /// </summary>
    private Dictionary<int, Action> onPageExitActions;
    private Dictionary<int, Action> onPageEntryActions;

    protected override void Awake()
    {
        base.Awake();

        ins = this;

        onPageExitActions = new Dictionary<int, Action>();
        onPageExitActions.Add(1, OnPageExitLanguage);
        onPageExitActions.Add(2, OnPageExitBrightness);
        onPageExitActions.Add(3, OnPageExitScaling);

        onPageEntryActions = new Dictionary<int, Action>();
        onPageEntryActions.Add(1, RedrawLanguage);
        onPageEntryActions.Add(2, RedrawBrightness);
        onPageEntryActions.Add(3, RedrawScaling);
    }

    protected override void Start()
    {
        base.Start();

        buttonEscapeToOptions.callbackOnClick = new UICallback(new Action(OnEscapeToOptions));
        buttonNavLeft.callbackOnClick = new UICallback(new Action<bool>(OnNav), false);
        buttonNavRight.callbackOnClick = new UICallback(new Action<bool>(OnNav), true);
        // The title button acts as a forward arrow, so it also advances the flow.
        buttonTitle.callbackOnClick = new UICallback(new Action<bool>(OnNav), true);
        buttonStart.callbackOnClick = new UICallback(new Action(OnStartGame));

        for (int i = 0; i < languageButtons.Count; i++)
        {
            // Each button passes its own list index, which the handler uses to look up the link's
            // key.
            languageButtons[i].button.callbackOnClick = new UICallback(new Action<int>(OnButtonLanguage), i);
        }
        for (int i = 0; i < scalingButtons.Count; i++)
        {
            scalingButtons[i].button.callbackOnClick = new UICallback(new Action<int>(OnButtonScaling), i);
        }

        // The slider value is passed on to the options view; the stored value is clamped to -1..1
        // before it drives the brightness preview.
        barBrightness.valueMin = -100f;
        barBrightness.valueLimit = 100f;
        barBrightness.callbackOnAdjustment = new UICallback(new Action<float>(OnSliderBrightness), 0f);
    }

    public override void TryEntry()
    {
        // Entering twice is ignored, so a repeated call does not reset the page or the scaling
        // again.
        if (entered)
            return;

        base.TryEntry();

        navIndex = 0;
        RedrawPage(navIndex);

        // The flow always opens on page zero, where going back is impossible.
        buttonNavLeft.available = false;
        buttonNavRight.available = true;

        // Setting default UI scaling before entering the bootflow
        var selections = SettingUtility.GetSelections();
        bool selectionFound = selections.TryGetValue("display_ui_scaling", out var currentLevel);
        var defaultEntry = DataMultiLinker<DataContainerGameSetting>.GetEntry("display_ui_scaling");
        var defaultLevel = defaultEntry.valueDefault;

        var resolution = UIHelper.GetUIResolution(gameObject.GetComponentInParent<UIRoot>());

        if (brightnessCamera != null)
        {
            // Sizes the brightness preview camera from the UI resolution; for a 1920 wide UI,
            // width = 768 / 1920 = 0.4 and originX = (960 - 384) / 1920 = 0.3, giving a viewport
            // from 0.3 to 0.7 horizontally and 0.225 to 0.705 vertically.
            var width = cameraTargetPixelWidth / resolution.x;
            var originX = (resolution.x / 2f + cameraTargetHorizontalOffset) / resolution.x;
            var originY = 0.225f;

            var rect = new Rect(new Vector2(originX, originY), new Vector2(width, 0.48f));
            brightnessCamera.rect = rect;
        }

        // A stored scaling that differs from the default is reset, applied and saved at once so
        // the flow is laid out at default scale; with no stored selection nothing changes.
        if (selectionFound && !String.Equals(defaultLevel, currentLevel, StringComparison.InvariantCulture))
        {
            Debug.LogWarning($"Resetting UI scaling from {currentLevel} to default of {defaultLevel} to ensure boot flow UI works as expected");
            selections["display_ui_scaling"] = defaultLevel;
            SettingUtility.ApplyOption("display_ui_scaling", true);
            SettingUtility.SaveData();
        }

        CIViewPauseRoot.ins.RefreshFadeAllowed();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        CIViewPauseRoot.ins.RefreshFadeAllowed();
    }

    protected override void UpdateActive()
    {
        base.UpdateActive();

        // Pressing Confirm moves forward exactly as the right arrow does, which on the last page
        // starts the game.
        if (InputHelper.CheckAndConsumeAction(InputAction.Confirm))
        {
            OnContinue();
        }
    }

    private void OnContinue()
    {
        OnNav(true);
    }

    private void OnNav(bool forward)
    {
        // While any transition, start or escape coroutine is running, navigation input is dropped.
        if (navAnimationCoroutine != null)
            return;

        if (forward)
        {
            // Going forward from the last page begins the game instead of sliding to a page that
            // does not exist.
            if (navIndex >= (pages.Count - 1))
            {
                OnStartGame();
                return;
            }
        }
        else
        {
            if (navIndex <= 0)
                return;
        }

        navAnimationCoroutine = Co.Run(NavCoroutine(forward));
    }

    System.Collections.IEnumerator NavCoroutine(bool forward)
    {
        buttonNavLeft.available = false;
        buttonNavRight.available = false;

        var element = hideableSliding.elements[0];
        // Forward hides the content to the left (negative offset) and backward to the right, so
        // pages move opposite to the direction of travel.
        element.positionHidden = new Vector3(navOffset * (forward ? -1f : 1f), 0f, 0f);

        hideableSliding.duration = navDuration;
        hideableSliding.SetVisible(false);

        PhantomBrigade.AudioUtility.CreateAudioEvent("ui_title_boot_flow_transition");
        // Real-time waits keep the animation running even if game time is paused.
        yield return new WaitForSecondsRealtime(navDuration);

        int priorIndex = navIndex;

        navIndex = forward ? navIndex + 1 : navIndex - 1;
        // Exit and entry handlers run only on forward moves, so going back neither applies
        // settings nor redraws the selection; for example moving from page 1 to 2 applies the
        // language, shows page 2, then redraws brightness.
        if (forward && onPageExitActions.ContainsKey(priorIndex))
        {
            onPageExitActions[priorIndex]();
        }
        RedrawPage(navIndex);
        if (forward && onPageEntryActions.ContainsKey(navIndex))
        {
            onPageEntryActions[navIndex]();
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Mirrors the hidden position so the new page slides in from the opposite side: forward
        // hides at -512, then the holder is placed at +512 and slides in from the right.
        element.positionHidden = new Vector3(-element.positionHidden.x, 0f, 0f);
        element.transform.localPosition = element.positionHidden;

        hideableSliding.SetVisible(true);

        yield return new WaitForSecondsRealtime(0.5f);

        // The lock is cleared before the arrows are re-enabled, so a click on them is accepted at
        // once.
        navAnimationCoroutine = null;
        PhantomBrigade.AudioUtility.CreateAudioEvent("ui_title_boot_flow_arrows_appear");

        buttonNavLeft.available = (navIndex > 0);
        buttonNavRight.available = (navIndex < (pages.Count - 1));
    }

    /// <summary>
    /// Null pages are skipped, and an index outside the list deactivates every holder and leaves
    /// the nav visuals as they were.
    /// </summary>
    void RedrawPage(int index)
    {
        for (int i = 0; i < pages.Count; i++)
        {
            var page = pages[i];
            bool selected = (i == index);

            if (page == null)
                continue;

            if (page.holder != null)
            {
                page.holder.SetActive(selected);
            }

            if (selected)
            {
                var material = page.backgroundPresent ? materialNavBackground : materialNavTransparent;
                var color = page.backgroundPresent ? colorNavBackground : colorNavTransparent;
                
                foreach(var widget in spritesNavSwitchable)
                {
                    widget.material = material;
                    widget.color = color;
                    widget.gameObject.SetActive(false);
                    widget.gameObject.SetActive(true);
                }

                hideableBackground.SetVisible(page.backgroundPresent, instant: false);
                buttonNavLeft.gameObject.SetActive(page.showNavButtons);
                buttonNavRight.gameObject.SetActive(page.showNavButtons);
            }
        }
    }

    private void OnButtonLanguage(int index)
    {
        if (!UtilityMath.IsValidIndex(index, languageButtons))
        {
            Debug.LogWarning($"Failed to find language link with index {index}");
            return;
        }

        var key = languageButtons[index].key;
        if (key == null)
            return;

        var languageEntry = DataMultiLinker<DataContainerGameSetting>.GetEntry("game_language");
        if (languageEntry == null)
            return;

        var selections = SettingUtility.GetSelections();
        // Searches the language levels for one whose raw value matches the button key; with no
        // match the selection stays unchanged, and the choice is only applied when the page is
        // left going forward.
        foreach (var kvp in DataManagerText.optionLevels)
        {
            var level = kvp.Value;
            if (string.Equals(level.valueRaw, key))
            {
                selections["game_language"] = level.valueRaw;
                Debug.LogWarning($"Set language to level {kvp.Key} with raw value of {key}");
                break;
            }
        }

        RedrawLanguage();
    }

    /// <summary>
    /// The button for the current language is made unavailable and the others available, so the
    /// active choice reads as selected and cannot be clicked again.
    /// </summary>
    private void RedrawLanguage()
    {
        var selectionFound = SettingUtility.GetSelections().TryGetValue("game_language", out var currentLevel);

        foreach (var link in languageButtons)
        {
            bool selected = selectionFound && String.Equals(link.key, currentLevel, StringComparison.InvariantCulture);
            link.button.available = !selected;
        }
    }

    private void OnPageExitLanguage()
    {
        SettingUtility.ApplyOption("game_language", false);
    }

    private void OnSliderBrightness(float value)
    {
        // The value is stored through the options view's slider handler, then previewed locally.
        CIViewPauseOptions.ins.OnSettingSlider("graphics_filter_brightness", value);
        RedrawBrightness();
    }

    private void RedrawBrightness()
    {
        SettingUtility.GetSelections().TryGetValue("graphics_filter_brightness", out var valueRaw);
        // If the stored value is missing or does not parse, the preview is left as it was.
        var selectionFound = SettingUtility.TryParseFloat(valueRaw, out var valueRawFloat);
        if (!selectionFound)
            return;

        // Out-of-range values are limited before use as post exposure, so 1.5 becomes 1.
        valueRawFloat = Mathf.Clamp(valueRawFloat, -1f, 1f);

        
        brightnessPPVolume.profile.TryGetSettings<ColorGrading>(out var colorGrading);
        
        colorGrading.postExposure.value = valueRawFloat;
    }

    private void OnPageExitBrightness()
    {
        SettingUtility.ApplyOption("graphics_filter_brightness", false);
    }

    private void OnButtonScaling(int index)
    {
        if (!UtilityMath.IsValidIndex(index, scalingButtons))
        {
            Debug.LogWarning($"Failed to find scaling link with index {index}");
            return;
        }

        var key = scalingButtons[index].key;
        // The button key must name a level of the scaling setting; the level's raw value, not the
        // key, is what goes into the selections.
        var entry = DataMultiLinker<DataContainerGameSetting>.GetEntry("display_ui_scaling");
        if (entry == null)
            return;

        if (string.IsNullOrEmpty(key) || entry.levels == null || !entry.levels.ContainsKey(key))
        {
            Debug.LogWarning($"Failed to find scaling setting level with key {key}");
            return;
        }

        var level = entry.levels[key];
        // Only stored here; the new scaling takes effect when the flow ends through start or
        // escape.
        SettingUtility.GetSelections()["display_ui_scaling"] = level.valueRaw;

        RedrawScaling();
    }

    private void RedrawScaling()
    {
        var selectionFound = SettingUtility.GetSelections().TryGetValue("display_ui_scaling", out var currentLevel);
        Debug.Log($"Redrawing scaling | Raw value: {currentLevel} | Value found: {selectionFound}");

        // An empty or missing selection leaves every button available and the preview textures
        // unchanged.
        bool actualSelectionFound = !string.IsNullOrEmpty(currentLevel);

        var entry = DataMultiLinker<DataContainerGameSetting>.GetEntry("display_ui_scaling");
        if (entry == null)
            return;

        // Changing the raw level value to the corresponsing level key

        string levelKey = string.Empty;
        // Maps the stored raw value back to its level key, the first match winning; with no match
        // levelKey stays empty and no button matches.
        foreach (var kvp in entry.levels)
        {
            if (String.Equals(kvp.Value.valueRaw, currentLevel, StringComparison.InvariantCulture))
            {
                levelKey = kvp.Key;
                break;
            }
        }

        foreach (var link in scalingButtons)
        {
            bool selected = actualSelectionFound && String.Equals(link.key, levelKey, StringComparison.InvariantCulture);
            link.button.available = !selected;

            if (selected)
            {
                textureScaling1.mainTexture = link.image1;
                textureScaling2.mainTexture = link.image2;
            }
        }
    }

    private void OnPageExitScaling()
    {
    }

    /// <summary>
    /// Stretches each listed widget to the UI resolution of the given root; null entries are
    /// skipped.
    /// </summary>
    public void RefreshScaling(UIRoot root)
    {
        var resolution = UIHelper.GetUIResolution(root, true);
        
        foreach (var widget in widgetsScreenSized)
        {
            if (widget != null)
            {
                widget.SetDimensions(resolution.x, resolution.y);
            }
        }
    }

    /// <summary>
    /// Shared lock for navigation, start and escape; each coroutine sets it on start and clears it
    /// at its end.
    /// </summary>
    Coroutine navAnimationCoroutine;
    void OnStartGame()
    {
        if (navAnimationCoroutine != null)
            return;

        navAnimationCoroutine = Co.Run(StartGameCoroutine());
    }

    /// <summary>
    /// Slides the page out, exits the view and fades to black, then after the fade applies UI
    /// scaling, waits a frame, saves settings and loads the internal new game save with the full
    /// tutorial as its completion action.
    /// </summary>
    System.Collections.IEnumerator StartGameCoroutine()
    {
        buttonNavLeft.available = false;
        buttonNavRight.available = false;

        var element = hideableSliding.elements[0];
        element.positionHidden = new Vector3(navOffset * -1f, 0f, 0f);

        hideableSliding.duration = navDuration;
        hideableSliding.SetVisible(false, instant: false);

        // TryExit also makes the pause root refresh whether fading is allowed.
        TryExit();
        PostprocessingHelper.SetFadeTarget(1f, instant: false);

        yield return new WaitForSecondsRealtime(navDuration);

        // Scaling is applied only after the screen has faded, so the rescale happens out of view.
        SettingUtility.ApplyOption("display_ui_scaling", true);
        yield return new WaitForEndOfFrame();

        SettingUtility.SaveData();

        Action loadActions = CIViewPauseLoad.ins.OnNewGameTutorialFull;
        DataHelperLoading.TryLoading("save_internal_newgame", DataManagerSave.SaveLocation.Internal, loadActions);
        navAnimationCoroutine = null;
    }

    void OnEscapeToOptions()
    {
        if (navAnimationCoroutine != null)
            return;

        navAnimationCoroutine = Co.Run(EscapeToOptions());
    }

    /// <summary>
    /// Exits and fades out, applies and saves UI scaling with a frame between steps, then fades
    /// back in, reactivates the pause root as the main view and, a frame later, opens the options
    /// view.
    /// </summary>
    System.Collections.IEnumerator EscapeToOptions()
    {
        TryExit();
        PostprocessingHelper.SetFadeTarget(1f, instant: false);

        yield return new WaitForSecondsRealtime(navDuration);

        SettingUtility.ApplyOption("display_ui_scaling", true);
        yield return new WaitForEndOfFrame();

        SettingUtility.SaveData();
        yield return new WaitForEndOfFrame();

        PostprocessingHelper.SetFadeTarget(0f, instant: false);
        // The root object is activated before its entry call, and options are entered only after a
        // further frame.
        CIViewPauseRoot.ins.gameObject.SetActive(true);
        CIViewPauseRoot.ins.TryEntryAsMain(true);

        yield return new WaitForEndOfFrame();

        CIViewPauseOptions.ins.TryEntry();
        navAnimationCoroutine = null;
    }
}
