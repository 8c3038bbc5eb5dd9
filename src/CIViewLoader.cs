/*
 * Instantiates every view prefab in the serialized groups under each group's parent transform at
 * Awake. Each loaded view is sorted into lookup lists by the interfaces it implements and by
 * whether it is permanent. The static methods then work through the single instance held in ins.
 * Gameplay visibility toggles the top-level hideables, the top-level objects and the non-permanent
 * views, along with world markers, lines and overlays. Scaling, localization, input hint and
 * developer mode refreshes fan out over the sorted lists. Views that must start hidden are kept
 * active briefly and deactivated two frames later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Data;

public class CIViewLoader : MonoBehaviour
{
    #region Static
    /// <summary>
    /// Set in Awake, and every static method reads the loader through this field, so a later Awake
    /// on another loader replaces it.
    /// </summary>
    public static CIViewLoader ins;

    /// <summary>
    /// Last value passed to SetGameplayUIVisible. RefreshGameplayUI combines it with cutscene,
    /// scenario intro and main menu checks, so the UI can stay hidden while this is true.
    /// </summary>
    private static bool gameplayUIVisibleLast = true;
    /// <summary>
    /// Last value passed to SetUIFaded and read back by IsUIFadedLast; it records the request, not
    /// the panel alpha partway through a tween.
    /// </summary>
    private static bool fadedLast = false;

    #endregion

    #region Management
    public Transform anchorTopLeft;
    public Transform anchorTopMid;
    public Transform anchorTopRight;
    public Transform anchorCenterLeft;
    public Transform anchorCenterMid;
    public Transform anchorCenterRight;
    public Transform anchorBottomLeft;
    public Transform anchorBottomMid;
    public Transform anchorBottomRight;

    public UIRoot root;
    public bool logLoading = false;
    public List<ViewGroup> groups;
    /// <summary>
    /// Every static method checks this for null to decide whether the UI is available; Awake
    /// appends one instance for each non-null prefab.
    /// </summary>
    public List<CIView> viewsLoaded;
    /// <summary>
    /// Views already placed in the scene. Awake only sorts them into permanent or hideable and does
    /// not scan them for interfaces or scale-to-screen widgets.
    /// </summary>
    public List<CIView> viewsPreplaced;
    public List<CIView> viewsPermanent;
    /// <summary>
    /// Non-permanent views, which RefreshGameplayUI hides and shows; it leaves permanent views
    /// alone.
    /// </summary>
    public List<CIView> viewsHideable;

    public List<UIHideable> topLevelHideables;
    public List<GameObject> topLevelObjects;

    /// <summary>
    /// These lists are recreated in each Awake, and the static refresh methods return early while
    /// they are still null.
    /// </summary>
    private List<IViewScaled> viewsScaled;
    private List<IViewLocalized> viewsLocalized;
    private List<IViewInputHint> viewsInputHinted;
    private List<IViewDeveloperMode> viewsDeveloperMode;
    private List<CIHelperScaleToScreen> widgetsScaledToScreen;
    /// <summary>
    /// Views forced active at load even though they should start hidden, waiting for
    /// DeactivateViewsDelayed to turn them off.
    /// </summary>
    private List<CIView> viewsToDeactivate = new List<CIView>();
    /// <summary>
    /// Holds the registered buttons and bars that take tooltip or level text from the library, so
    /// RefreshLocalization can reach them.
    /// </summary>
    private List<CIButton> buttonsLocalized = new List<CIButton>();

    private void Awake()
    {
        ins = this;
        viewsScaled = new List<IViewScaled>();
        viewsLocalized = new List<IViewLocalized>();
        viewsInputHinted = new List<IViewInputHint>();
        viewsDeveloperMode = new List<IViewDeveloperMode>();
        viewsPermanent = new List<CIView>();
        viewsHideable = new List<CIView>();
        widgetsScaledToScreen = new List<CIHelperScaleToScreen>();

        viewsToDeactivate.Clear();

        // A group without a parent is skipped with a warning, together with all its prefabs.
        for (int i = 0; i < groups.Count; i++)
        {
            ViewGroup model = groups[i];

            if (model.parent == null)
            {
                UnityEngine.Debug.LogWarning($"Failed to load group {i} ({model.name}) due to missing parent transform reference", this);
                continue;
            }

            if (logLoading)
            {
                UnityEngine.Debug.Log($"Loading group {model.name} linking {model.prefabs.Count} view under parent {model.parent.name}", model.parent);
            }

            for (int j = 0; j < model.prefabs.Count; j++)
            {
                var prefab = model.prefabs[j];

                if (prefab == null)
                {
                    UnityEngine.Debug.LogWarning($"Null prefab discovered at index {j} of group {i} ({model.name})", this);
                    continue;
                }

                CIView loadedView = UIHelper.CreateUIObject<CIView>(prefab, model.parent);
                // The instance is renamed to its prefab's name so it matches the prefab in the
                // hierarchy and in the log lines below.
                loadedView.name = prefab.name;
                viewsLoaded.Add(loadedView);

                bool viewNeedsToBeDeactivated = false;

                if (loadedView.hideableMainHolder != null)
                {
                    loadedView.hideableMainHolder.CheckStart();

                    // Only a view whose hideable both starts hidden and toggles its GameObject
                    // goes through the activate-then-deactivate pass; other views stay in the
                    // state they were created in.
                    if (loadedView.hideableMainHolder.startHidden && loadedView.hideableMainHolder.setActive)
                    {
                        viewNeedsToBeDeactivated = true;
                    }
                }

                // If necessary, activate (and add to lookup) hidden views. This is necessary for views with additional info initialization that happens during the first
                //  Awake/Start/Update, etc. Only problem is that all views need to do this and deactivate on load.
                if (viewNeedsToBeDeactivated)
                {
                    loadedView.gameObject.SetActive(true);
                    viewsToDeactivate.Add(loadedView);
                }

                // One view can implement several of these interfaces and so land in several lists;
                // each list is served by a different static refresh method.
                IViewScaled viewScaled = loadedView as IViewScaled;
                if (viewScaled != null)
                {
                    viewsScaled.Add(viewScaled);
                }

                IViewLocalized viewLocalized = loadedView as IViewLocalized;
                if (viewLocalized != null)
                {
                    viewsLocalized.Add(viewLocalized);
                }

                IViewInputHint viewInputHint = loadedView as IViewInputHint;
                if (viewInputHint != null)
                {
                    viewsInputHinted.Add(viewInputHint);
                }

                IViewDeveloperMode viewDeveloperMode = loadedView as IViewDeveloperMode;
                if (viewDeveloperMode != null)
                {
                    viewsDeveloperMode.Add(viewDeveloperMode);
                }

                // Every loaded view goes into exactly one of the permanent or hideable lists.
                if (loadedView.permanent)
                {
                    viewsPermanent.Add(loadedView);
                }
                else
                {
                    viewsHideable.Add(loadedView);
                }

                // includeInactive is true, so widgets under inactive children are also collected
                // for SetUIScale.
                CIHelperScaleToScreen[] scaledToScreenComponents = loadedView.GetComponentsInChildren<CIHelperScaleToScreen>(true);
                if (scaledToScreenComponents != null)
                {
                    foreach (CIHelperScaleToScreen component in scaledToScreenComponents)
                    {
                        widgetsScaledToScreen.Add(component);
                    }
                }

                if (logLoading)
                {
                    UnityEngine.Debug.Log("Loaded view " + prefab.name, loadedView);
                }
            }
        }

        // Preplaced views are sorted by the same permanent rule, and null slots are skipped.
        foreach (CIView view in viewsPreplaced)
        {
            if (view == null)
            {
                continue;
            }

            if (view.permanent)
            {
                viewsPermanent.Add(view);
            }
            else
            {
                viewsHideable.Add(view);
            }
        }

        if (viewsToDeactivate.Count > 0)
        {
            // The two-frame wait gives the forced-active views their first Awake, Start and Update
            // before DeactivateViewsDelayed turns them off again.
            Co.DelayFrames(2, DeactivateViewsDelayed);
        }

        // Walks the whole loader hierarchy, inactive objects included, so instantiated and
        // preplaced elements get either their first setup or, if already set up, UpdateRoot; the
        // two counts only feed the log below.
        CIBase[] viewBaseElements = gameObject.GetComponentsInChildren<CIBase>(true);
        int setupCount = 0;
        int updateCount = 0;
        foreach (CIBase viewBase in viewBaseElements)
        {
            if (!viewBase.setupPerformed)
            {
                setupCount += 1;
                viewBase.CheckSetup();
            }
            else
            {
                updateCount += 1;
                viewBase.UpdateRoot();
            }
        }
        if (logLoading)
        {
            Debug.Log($"Safely initializing all UI elements | " +
            $"Total elements: {viewBaseElements.Length} | " +
            $"Elements set up: {setupCount} | " +
            $"Elements with updated root: {updateCount}");
        }
    }

    /// <summary>
    /// Automatically called several frames after loading to make sure that all sorts of post-processing is completed and UIHideable elements have configured their target colors and alpha.
    /// </summary>
    private void DeactivateViewsDelayed()
    {
        if (viewsToDeactivate == null)
        {
            return;
        }

        foreach (CIView view in viewsToDeactivate)
        {
            // A view that was entered during the wait stays active. Only views that are still not
            // entered, and still start hidden with setActive, are deactivated.
            bool viewActive = view != null && view.IsEntered();

            if (view != null && !viewActive && view.hideableMainHolder.setActive && view.hideableMainHolder.startHidden)
            {
                view.gameObject.SetActive(false);
            }
        }

        // The current developer mode flag is pushed to all developer-mode views once the loading
        // pass has settled.
        RefreshDeveloperMode(DataShortcuts.debug.developerMode);
    }

    public void Update()
    {
        // When no views were loaded, this return also skips the preplaced views, so they get no
        // OnManualUpdate either.
        if (viewsLoaded == null || viewsLoaded.Count == 0)
        {
            return;
        }

        // Each frame, loaded views are updated first and preplaced ones second, both through
        // OnManualUpdate.
        for (int i = 0, iCount = viewsLoaded.Count; i < iCount; i++)
        {
            CIView view = viewsLoaded[i];
            if (view != null)
            {
                view.OnManualUpdate();
            }
        }

        for (int i = 0, iCount = viewsPreplaced.Count; i < iCount; i++)
        {
            CIView view = viewsPreplaced[i];
            if (view != null)
            {
                view.OnManualUpdate();
            }
        }
    }

    public static bool IsUIAvailable
    {
        get { return ins != null && ins.viewsLoaded != null; }
    }

    public static void SetGameplayUIVisible(bool visible)
    {
        // The request is stored before the refresh, so any later RefreshGameplayUI call keeps
        // honoring it.
        gameplayUIVisibleLast = visible;
        RefreshGameplayUI();
    }

    public static void RefreshGameplayUI()
    {
        if (ins == null || ins.viewsLoaded == null)
        {
            return;
        }
        GameContext gameContext = Contexts.sharedInstance.game;
        CombatContext combatContext = Contexts.sharedInstance.combat;
        bool isInOverworld = IDUtility.IsGameState("overworld");
        bool isInCombat = IDUtility.IsGameState("combat");
        bool isMainmenu = IDUtility.IsGameState("mainmenu");
        bool outsideScenarios = !gameContext.isCutsceneInProgress && !combatContext.isScenarioIntroInProgress;
        // Example: with the flag true but a cutscene in progress, visible is false. After the
        // cutscene, a RefreshGameplayUI call brings everything back without SetGameplayUIVisible
        // being called again.
        bool visible = gameplayUIVisibleLast && outsideScenarios && !isMainmenu;

        foreach (UIHideable hideable in ins.topLevelHideables)
        {
            // Comparing first means SetVisible and SetActive are only called on elements whose
            // state differs.
            if (hideable.IsVisible() != visible)
            {
                hideable.SetVisible(visible);
            }
        }

        foreach (GameObject obj in ins.topLevelObjects)
        {
            if (obj.activeSelf != visible)
            {
                obj.SetActive(visible);
            }
        }

        foreach (CIView view in ins.viewsHideable)
        {
            // On show, hidden is cleared for every hideable view, but only entered views are
            // reactivated; a view that is not entered keeps its current active state.
            if (visible)
            {
                bool viewHiddenBefore = view.hidden;
                view.hidden = false;
                if (view.IsEntered())
                {
                    view.gameObject.SetActive(true);
                    if (view.hideableMainHolder.setActive)
                    {
                        view.hideableMainHolder.SetElementsActive(true);
                    }
                    if (view.logEntry && viewHiddenBefore)
                    {
                        UnityEngine.Debug.Log("SetGameplayUIVisible | Activated entered view " + view.name, view);
                    }
                }
                else if (view.logEntry && viewHiddenBefore)
                {
                    UnityEngine.Debug.Log("SetGameplayUIVisible | Unmarked non-entered view " + view.name + " as hidden", view);
                }
            }
            else
            {
                // On hide, every hideable view is marked hidden and deactivated whether it is
                // entered or not; the log only tells the two cases apart.
                bool viewHiddenBefore = view.hidden;
                view.hidden = true;
                view.gameObject.SetActive(false);
                if (view.logEntry && !viewHiddenBefore)
                {
                    if (view.IsEntered())
                    {
                        UnityEngine.Debug.Log("SetGameplayUIVisible | Hidden entered view " + view.name, view);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("SetGameplayUIVisible | Marked non-entered view " + view.name + " as hidden", view);
                    }
                }
            }
        }

        foreach (KeyValuePair<string, CIViewTutorialHint> kvp in CIViewTutorialHint.instances)
        {
            // Tutorial hint panels are toggled by enabling their panel holder component rather
            // than by activating objects.
            kvp.Value.panelHolder.enabled = visible;
        }

        CIHelperVectorLines.SetVisible(visible);
        PhantomBrigade.Combat.CIHelperWorldMarkers.SetMarkersVisible(visible);
        CIHelperOverlays.SetVisible(visible);
        GameCameraSystem.SetHelperVisibility(visible);
        // The world UI for combat or for the overworld shows only in its own game state and only
        // while visible.
        WorldUICombat.SetActive(isInCombat && visible);
        WorldUIOverworld.SetActive(isInOverworld && visible);

        if (IDUtility.IsGameState("combat"))
        {
            // The outline target goes to 1 when visible and not simulating, and to 0 when hidden
            // or during simulation.
            if (!combatContext.Simulating)
            {
                PostprocessingHelper.SetOutlineTarget(visible ? 1f : 0f, true);
            }
            else
            {
                PostprocessingHelper.SetOutlineTarget(0f, true);
            }
        }

        // Cause input state to be reevaluated - this is necessary for cases when the update doesn't get triggered due to some external factor around the UI (i.e. cutscene start)
        if (visible)
        {
            InputContext input = Contexts.sharedInstance.input;
            // Replacing the component with its current value still counts as a change for Entitas,
            // which is what triggers the reevaluation.
            if (input.hasCombatUIMode)
                input.ReplaceCombatUIMode(input.combatUIMode.e);
        }
    }

    public static bool IsGameplayUIVisible()
    {
        // Before loading, IsUIActive reports true, so this reduces to the stored flag.
        return IsUIActive() && gameplayUIVisibleLast;
    }

    public static bool IsUIActive()
    {
        // Returns true, not false, before loading, so callers treat a UI that is not loaded yet as
        // active.
        if (ins == null || ins.viewsLoaded == null)
        {
            return true;
        }
        return ins.gameObject.activeSelf;
    }

    public static void SetUIActive(bool active)
    {
        if (ins == null || ins.viewsLoaded == null)
        {
            return;
        }

        if (ins.gameObject.activeSelf != active)
        {
            ins.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// height is the design height. The final height grows when the screen is narrower than 16:9,
    /// so the 16:9 art still fits horizontally.
    /// </summary>
    public static void SetUIScale(int height)
    {
        if (ins == null || ins.viewsScaled == null)
        {
            return;
        }

        var root = ins.root;

        #region Proportional scaling
        // Assume 16:9 aspect ratio which is the base aspect ratio for all the UI art
        float targetAspectRatio = 16f / 9f;
        
        // Determine the scale based on actual screen aspect ratio
        float actualAspectRatio = (float)Screen.width / Screen.height;
        
        // Determine how much narrower the screen is compared to the base
        float scale = Mathf.Max(1f, targetAspectRatio / actualAspectRatio);
        // Example: 1080 on a 4:3 screen gives scale 1.778 / 1.333 = 1.333 and a height of 1440. On
        // a 21:9 screen the ratio is below 1, Max clamps it to 1, and the height stays 1080.
        int finalHeight = Mathf.RoundToInt(height * scale);

        root.manualHeight = finalHeight;
        #endregion

        #region Individual view scaling
        // Views and widgets are refreshed after manualHeight is set, so they work from the root's
        // new height.
        foreach (IViewScaled view in ins.viewsScaled)
        {
            view.RefreshScaling(root);
        }

        foreach (CIHelperScaleToScreen w in ins.widgetsScaledToScreen)
        {
            w.RefreshScaling();
        }
        #endregion

        // Labels are rebuilt last, so their text is processed again after all the scaling changes.
        ForceLabelRefreshRecursive(ins.root.transform);
    }

    public static bool IsUIFadedLast()
    {
        return fadedLast;
    }

    /// <summary>
    /// Tweens the panel alpha from its current value, or from 0 when startFromTransparent is set,
    /// to 0.01 when faded or to 1 when not.
    /// </summary>
    public static void SetUIFaded(bool faded, float transitionTime = 0.5f, bool startFromTransparent = false)
    {
        if (!IsPanelLoaded())
        {
            return;
        }

        fadedLast = faded;
        GameObject uiObject = ins.panel.gameObject;
        float alphaCurrent = startFromTransparent ? 0f : ins.panel.alpha;
        float alphaTarget = faded ? 0.01f : 1f;
        LeanTweenType ease = faded ? LeanTweenType.easeInOutSine : LeanTweenType.easeOutCirc;
        // Any tween already running on the panel object is cancelled first, so a new fade does not
        // fight an older one.
        LeanTween.cancelIfTweening(uiObject);
        LTDescr t = LeanTween.value(uiObject, alphaCurrent, alphaTarget, transitionTime);
        // Ignoring time scale keeps the fade moving while the time scale is zero.
        t.setIgnoreTimeScale(true);
        t.setEase(ease);
        t.setOnUpdate(AnimateUIFade);
    }

    /// <summary>
    /// Receives each tweened value; the update is dropped if the panel is not available.
    /// </summary>
    public static void AnimateUIFade(float value)
    {
        if (!IsPanelLoaded())
        {
            return;
        }

        ins.panel.alpha = value;
    }

    /// <summary>
    /// Cached lazily by IsPanelLoaded from the loader's own GameObject.
    /// </summary>
    private UIPanel panel;

    /// <summary>
    /// Returns false before Awake. Otherwise it fetches and caches the UIPanel on first success,
    /// and looks it up again on each call while none is found.
    /// </summary>
    public static bool IsPanelLoaded()
    {
        if (ins == null || ins.viewsLoaded == null)
        {
            return false;
        }

        if (ins.panel == null)
        {
            ins.panel = ins.gameObject.GetComponent<UIPanel>();
        }

        if (ins.panel == null)
        {
            return false;
        }

        return true;
    }

    private static void ForceLabelRefreshRecursive(Transform parent)
    {
        // Recursion stops at any object whose own active flag is off, so labels below an inactive
        // object are not touched.
        if (parent == null || !parent.gameObject.activeSelf)
        {
            return;
        }

        UILabel label = parent.GetComponent<UILabel>();
        if (label != null)
        {
            // Clearing and then restoring the text gives the label a real change to process, even
            // though its final text is the same.
            string str = label.text;
            label.text = string.Empty;
            label.text = str;
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            ForceLabelRefreshRecursive(parent.GetChild(i));
        }
    }
    #endregion

    #region Developer mode
    public static void RefreshDeveloperMode(bool active)
    {
        // Does nothing before Awake, and null entries in the list are skipped.
        if (ins == null || ins.viewsDeveloperMode == null)
        {
            return;
        }

        foreach (IViewDeveloperMode view in ins.viewsDeveloperMode)
        {
            if (view != null)
            {
                view.RefreshDeveloperMode(active);
            }
        }
    }
    #endregion

    #region Localization and tooltip input hint refresh
    /// <summary>
    /// Refreshes localized views, then input hints, then library-driven buttons and bars, and
    /// finally fonts across the whole UI.
    /// </summary>
    public static void RefreshLocalization()
    {
        if (ins == null)
        {
            return;
        }

        if (ins.viewsLocalized != null)
        {
            foreach (IViewLocalized view in ins.viewsLocalized)
            {
                if (view != null)
                {
                    view.RefreshLocalization();
                }
            }
        }

        if (ins.viewsInputHinted != null)
        {
            foreach (IViewInputHint view in ins.viewsInputHinted)
            {
                if (view != null)
                {
                    view.RefreshInputHint();
                }
            }
        }

        if (ins.buttonsLocalized != null)
        {
            foreach (CIButton button in ins.buttonsLocalized)
            {
                if (button != null)
                {
                    button.RefreshLocalization();
                }
            }
        }

        UIFontHelper.RefreshFontsGlobally(true);
    }

    public static void RefreshInputHints()
    {
        if (ins == null || ins.viewsInputHinted == null)
        {
            return;
        }

        if (ins.viewsInputHinted != null)
        {
            foreach (IViewInputHint view in ins.viewsInputHinted)
            {
                if (view != null)
                {
                    view.RefreshInputHint();
                }
            }
        }
    }
    #endregion

    #region Buttons and registration

    /// <summary>
    /// Only buttons whose tooltip comes from the library are kept; all other buttons are not
    /// tracked.
    /// </summary>
    public static void RegisterButton(CIButton button)
    {
        if (ins.buttonsLocalized == null)
        {
            ins.buttonsLocalized = new List<CIButton>();
        }
        
        if (button.tooltipFromLibrary)
        {
            ins.buttonsLocalized.Add(button);
        }
    }

    /// <summary>
    /// The bar is stored in the button list, so RefreshLocalization reaches it through its CIButton
    /// RefreshLocalization.
    /// </summary>
    public static void RegisterBar(CIBar bar)
    {
        if (ins.buttonsLocalized == null)
        {
            ins.buttonsLocalized = new List<CIButton>();
        }

        bool levelDescriptorFromLibraryFound = false;
        // A single descriptor with level text from the library is enough to register the bar.
        foreach (CIBarDescriptor d in bar.descriptors)
        {
            if (d.levelDescriptorsFromLibrary)
            {
                levelDescriptorFromLibraryFound = true;
                break;
            }
        }

        if (levelDescriptorFromLibraryFound || bar.tooltipFromLibrary)
        {
            ins.buttonsLocalized.Add(bar);
        }
    }

    public static void RegisterLocalizedView(IViewLocalized localizedView)
    {
        // Duplicates are ignored, and a registration made before Awake is dropped.
        if (ins == null || ins.viewsLocalized == null || ins.viewsLocalized.Contains(localizedView))
        {
            return;
        }
        ins.viewsLocalized.Add(localizedView);
    }
    #endregion

    /// <summary>
    /// Inspector-set group of view prefabs that Awake instantiates under parent; the name is used
    /// only in log messages.
    /// </summary>
    [Serializable]
    public class ViewGroup
    {
        public string name;
        public Transform parent;
        public List<CIView> prefabs;
    }
}
