/*
 * Drives the base workshop page: it lists the workshop projects the player base holds charges for,
 * filters them by category tags, and shows a detail panel with variants, costs, requirements and a
 * build button for the selected project. Start builds the category buttons plus two fixed pools of
 * five variant buttons, which RedrawProjectInfo later binds to real variant keys. TryEntry resets
 * the category to "all" and refreshes the list and scene state. Selection lives in the category,
 * project and variant key fields, which RefreshList, RedrawProjectInfo and OnBuild all read.
 * OnBuild re-checks buildability, starts the build, then refreshes the list, the detail panel and
 * the scene visuals in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using Rewired;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Overworld.Components;
using Random = System.Random;

using PhantomBrigade.Functions;

/// <summary>
/// Singleton page view: Awake publishes the instance through ins, and the static tutorial hooks
/// reach the page only through that field.
/// </summary>
public class CIViewBaseWorkshopV2 : CIViewBasePage, IViewScaled, IViewLocalized
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance wins; the static tutorial methods
    /// dereference it without a null check.
    /// </summary>
    public static CIViewBaseWorkshopV2 ins;

    /// <summary>
    /// Owns the project entries; RefreshList clears its entry list and refills it on every call.
    /// </summary>
    public CIScrollView scrollView;

    public CIHelperSelectorWorkshop entryPrefab;

    public GameObject holderList;
    public GameObject holderEmpty;

    public UIHideable detailHideable;

    public CIButton detailButtonBuild;
    public CIButton detailButtonVariantPrev;
    public CIButton detailButtonVariantNext;

    public UILabel categoryLabelName;
    public UILabel categoryLabelCounter;

    /// <summary>
    /// Holds exactly five buttons built in Start; RedrawProjectInfo binds one button per primary
    /// variant and logs and skips any variant past the fifth.
    /// </summary>
    private List<CIButton> variantsPrimaryButtons = new List<CIButton>();
    public Transform variantsPrimaryHolder;
    public CIButton variantsPrimaryButtonPrefab;

    /// <summary>
    /// Same fixed pool of five as the primary list, used for secondary variants and stacked
    /// vertically instead of horizontally.
    /// </summary>
    private List<CIButton> variantsSecondaryButtons = new List<CIButton>();
    public Transform variantsSecondaryHolder;
    public CIButton variantsSecondaryButtonPrefab;

    /// <summary>
    /// Keyed by category data key; RefreshCategoryVisibility shows, hides and stacks these buttons,
    /// and OnCategorySelected marks the current one unavailable.
    /// </summary>
    private Dictionary<string, CIButton> categoryButtons = new Dictionary<string, CIButton>();
    public Transform categoryHolder;
    public CIButton categoryButtonPrefab;

    public Transform detailHolderOffset;

    public UILabel detailLabelHeader, detailLabelSubheader, detailLabelSubheaderLeft, detailLabelSubheaderRight, detailLabelDesc, detailLabelCostLeft, detailLabelCostRight, detailLabelLevel;
    /// <summary>
    /// Base local position of the description label; RedrawProjectInfo adds the cost label height
    /// to it so the description sits above the cost block.
    /// </summary>
    public Vector2 detailLabelDescOrigin = new Vector2(-256f, 104f);
    public GameObject holderLevel;
    public GameObject detailHolderNavigation;
    public UISprite detailSpriteRating, detailSpriteBuildGradient, detailSpriteBuildFill, detailSpriteIcon, detailSpriteBackground;

    public GameObject holderHeader;

    /// <summary>
    /// Entry instances kept across RefreshList calls and reused through the UIHelper pool calls
    /// instead of being created anew each refresh.
    /// </summary>
    private List<CIHelperSelectorWorkshop> entryPool = new List<CIHelperSelectorWorkshop>();
    /// <summary>
    /// Rebuilt on every RefreshList from the charge dictionary's keys, which are unique, so the Add
    /// there does not see duplicates.
    /// </summary>
    private Dictionary<string, CIHelperSelectorWorkshop> entriesByBlueprintName = new Dictionary<string, CIHelperSelectorWorkshop>();

    /// <summary>
    /// Total length in seconds of one ping tween, run with time scale ignored so it still plays
    /// while the game is slowed or paused.
    /// </summary>
    public float pingDuration = 0.3f;
    public float pingScale = 1.1f;

    /// <summary>
    /// Rises from 0 to 1 at a quarter of the tween and falls back to 0 at the end, so the scale
    /// goes 1 → pingScale → 1; with 0.3 s and 1.1 the peak scale 1.1 lands at 0.075 s.
    /// </summary>
    public AnimationCurve pingCurve = new AnimationCurve(
        new Keyframe(0.0f, 0.0f),
        new Keyframe(0.25f, 1.0f),
        new Keyframe(1.0f, 0f));

    /// <summary>
    /// Reused scratch result: RedrawProjectInfo fills it through WorkshopUtility.ProcessProject and
    /// then hands it to the pinned-info view and to the buildability check.
    /// </summary>
    public DataBlockWorkshopProjectProcessed projectProcessed = new DataBlockWorkshopProjectProcessed();

    /// <summary>
    /// Scratch lists for RefreshCategoryVisibility: found holds categories to show, checked holds
    /// tagged categories still waiting for a matching project.
    /// </summary>
    private List<DataContainerWorkshopCategory> categoriesFound = new List<DataContainerWorkshopCategory>();
    private List<DataContainerWorkshopCategory> categoriesChecked = new List<DataContainerWorkshopCategory>();

    /// <summary>
    /// Build colours follow the overall buildability of the selected project and tint the build
    /// button and the primary variant overlays.
    /// </summary>
    public Color colorBuildValid = Color.white.WithAlpha(1f);
    public Color colorBuildInvalid = Color.red.WithAlpha(1f);

    /// <summary>
    /// List entry colours: fully buildable, partially buildable, or neither, picked in RefreshList
    /// from each project's stats.
    /// </summary>
    public Color colorBuildableFully = Color.white.WithAlpha(1f);
    public Color colorBuildablePartially = Color.yellow.WithAlpha(1f);
    public Color colorNonBuildable = Color.red.WithAlpha(1f);

    public UISprite spriteBackgroundMain;

    /// <summary>
    /// Builders for the description and the two cost columns, cleared at the start of each
    /// RedrawProjectInfo.
    /// </summary>
    private StringBuilder sbDesc = new StringBuilder();
    private StringBuilder sbCostL = new StringBuilder();
    private StringBuilder sbCostR = new StringBuilder();

    /// <summary>
    /// Key of the category last chosen in OnCategorySelected; RefreshList reads it to decide the
    /// tag filter.
    /// </summary>
    private string categoryKeyLast;
    /// <summary>
    /// Key of the selected project; null or unknown makes RedrawProjectInfo hide the detail panel
    /// and OnBuild do nothing.
    /// </summary>
    private string projectKeyLast;
    
    /// <summary>
    /// Variant selection; RedrawProjectInfo keeps these keys only while they exist in the current
    /// project's variants, otherwise it falls back to the first key or to null.
    /// </summary>
    private string variantPrimaryKeyLast;
    /// <summary>
    /// Position of the selected primary variant, written only by OffsetVariantSelection and shown
    /// in each list entry's status string.
    /// </summary>
    private int variantIndex;
    private string variantSecondaryKeyLast;

    /// <summary>
    /// Whether any workshop build action was running at the last RefreshSceneVisuals; TryExit uses
    /// it to play the fabrication outro.
    /// </summary>
    private bool workingLast;

    /// <summary>
    /// True only when an instance has registered itself and the application is in play mode.
    /// </summary>
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    /// <summary>
    /// Registers this instance as the singleton after the base page has initialised.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        ins = this;
    }

    /// <summary>
    /// Wires the detail buttons, then builds the category buttons and both variant button pools
    /// before refreshing the colliders.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        
        // The build runs on the long-click callback rather than on a plain click.
        this.detailButtonBuild.callbackOnClickLong = new UICallback(OnBuild);
        // The bool given to each callback becomes OffsetVariantSelection's direction: false steps
        // back, true steps forward.
        this.detailButtonVariantPrev.callbackOnClick = new UICallback(OffsetVariantSelection, false);
        this.detailButtonVariantNext.callbackOnClick = new UICallback(OffsetVariantSelection, true);

        // Old buttons and children are removed first so that calling Start again does not double
        // the category list.
        categoryButtons.Clear();
        categoryHolder.ClearChildren();

        // Categories come from the sorted data map, so buttons are created in key order;
        // RefreshCategoryVisibility lays them out later.
        SortedDictionary<string, DataContainerWorkshopCategory> dataCategory = DataMultiLinker<DataContainerWorkshopCategory>.data;
        if (categoryHolder != null && categoryButtonPrefab != null && dataCategory != null)
        {
            foreach (KeyValuePair<string, DataContainerWorkshopCategory> kvp in dataCategory)
            {
                string categoryKey = kvp.Key;
                DataContainerWorkshopCategory categoryData = kvp.Value;
                if (categoryData != null)
                {
                    CIButton buttonNew = UIHelper.CreateUIObject(categoryButtonPrefab, categoryHolder);

                    // Sprite slot 0 of the button prefab carries the category icon; a prefab
                    // without it just gets no icon.
                    UISprite spriteIcon = buttonNew.TryGetSprite(0);
                    if (spriteIcon != null)
                    {
                        spriteIcon.enabled = true;
                        spriteIcon.spriteName = categoryData.icon;
                        spriteIcon.MakePixelPerfect();
                    }

                    buttonNew.name = categoryData.key;
                    // The click passes the dictionary key, which is also the key stored in
                    // categoryButtons, so OnCategorySelected can match buttons by it.
                    buttonNew.callbackOnClick = new UICallback(OnCategorySelected, categoryKey);
                    buttonNew.tooltipUsed = true;
                    categoryButtons.Add(categoryKey, buttonNew);
                }
            }
        }

        // Tooltip text is set in a separate pass so RefreshLocalization can reapply it without
        // rebuilding the buttons.
        RefreshCategoryButtonText();

        variantsPrimaryButtons.Clear();
        variantsPrimaryHolder.ClearChildren();
        // Five placeholder primary buttons laid out 80 units apart to the left, e.g. button 4 at x
        // = -320; their empty-string argument makes OnVariantPrimary ignore clicks until
        // RedrawProjectInfo binds a real key.
        for (int i = 0; i < 5; i++)
        {
            CIButton buttonNew = UIHelper.CreateUIObject(variantsPrimaryButtonPrefab, variantsPrimaryHolder);
            buttonNew.transform.localPosition = Vector3.left * 80f * i;

            buttonNew.name = $"VariantPrimary_{i}";
            buttonNew.callbackOnClick = new UICallback(OnVariantPrimary, string.Empty);
            buttonNew.tooltipUsed = true;
            variantsPrimaryButtons.Add(buttonNew);
        }

        variantsSecondaryButtons.Clear();
        variantsSecondaryHolder.ClearChildren();
        // Five placeholder secondary buttons stacked 80 units apart upward, e.g. button 4 at y =
        // 320, with the same empty-argument guard.
        for (int i = 0; i < 5; i++)
        {
            CIButton buttonNew = UIHelper.CreateUIObject(variantsSecondaryButtonPrefab, variantsSecondaryHolder);
            buttonNew.transform.localPosition = Vector3.up * 80f * i;
            
            buttonNew.name = $"VariantSecondary_{i}";
            buttonNew.callbackOnClick = new UICallback(OnVariantSecondary, string.Empty);
            buttonNew.tooltipUsed = true;
            variantsSecondaryButtons.Add(buttonNew);
        }

        RefreshColliderList();
    }

    /// <summary>
    /// Copies name and description from category data into the tooltips of buttons that exist;
    /// categories with no button are skipped.
    /// </summary>
    public void RefreshCategoryButtonText()
    {
        SortedDictionary<string, DataContainerWorkshopCategory> dataCategory = DataMultiLinker<DataContainerWorkshopCategory>.data;
        if (categoryHolder != null && dataCategory != null)
        {
            foreach (KeyValuePair<string, DataContainerWorkshopCategory> kvp in dataCategory)
            {
                string categoryKey = kvp.Key;
                if (categoryButtons.ContainsKey(categoryKey) && categoryButtons[categoryKey] != null)
                {
                    DataContainerWorkshopCategory categoryData = kvp.Value;
                    CIButton button = categoryButtons[categoryKey];
                    button.tooltipHeader = categoryData.textName;
                    button.tooltipContent = categoryData.textDesc;
                }
            }
        }
    }

    /// <summary>
    /// Entering is guarded by the entered flag so repeated calls do nothing; the rest sets up the
    /// surrounding views, audio and camera fog for the workshop.
    /// </summary>
    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();

        CIViewTutorial.ins.AdvanceIfTutorialMatches("overworld_open", 3);
        CIViewBaseCustomizationInfo.ins.UnpinEverything();
        CIViewBaseCustomizationInfo.ins.SetLocation(CIViewBaseCustomizationInfo.Location.Workshop);
        CIViewOverworldProcess.ins.TryEntry();
        PostprocessingHelper.SetFogTarget(0.66f);
        // Closes any other base page before the workshop's nav button is disabled, so only this
        // page stays open.
        CIViewOverworldNav.ins.TryExitBaseViews(this);
        CIViewOverworldNav.ins.buttonBaseWorkshop.available = false;
        CIViewOverworldRoot.ins.RecheckUIVisibility();
        CIViewBaseHeader.ins.OnHeaderChange(headerTextMain, headerColor);
        CIViewBaseHeader.ins.OnBackButtonStatus(false);
        CIViewOverworldLog.ins.SetLocation(CIViewOverworldLog.LogLocation.Workshop);
        CIViewInternalBuildInfo.ins.RefreshPosition();

        // Restores normal time scale for the UI while the workshop is open.
        Contexts.sharedInstance.game.ReplaceUITimeScaleTarget(1f);

        AudioUtility.CreateAudioEvent("transition_base_short");
        AudioUtility.CreateAudioEvent("ui_crawler_view_select_workshop");

        // Visibility is computed before selecting a category so the list reflects current charges;
        // if no category with key "all" exists, OnCategorySelected returns early and the list
        // keeps its previous contents.
        RefreshCategoryVisibility();
        OnCategorySelected("all");
        RefreshSceneVisuals();

        // Workshop lights switch on here and off again in TryExit.
        HQHelperRoot.ins.helperWorkshop.SetLightsActive(true);
    }

    /// <summary>
    /// Exiting is guarded by the entered flag; it re-enables the nav button, hides the detail panel
    /// and clears pinned info and preview entities.
    /// </summary>
    public override void TryExit(System.Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);
        CIViewOverworldProcess.ins.TryExit();
        CIViewOverworldNav.ins.buttonBaseWorkshop.available = true;
        CIViewOverworldLog.ins.SetLocation(CIViewOverworldLog.LogLocation.Workshop);
        this.detailHideable.SetVisible(false);

        // The outro only plays when the last scene refresh saw a running build, so leaving an idle
        // workshop stays silent.
        if (workingLast)
        {
            AudioUtility.CreateAudioEvent("workshop_fabrication_arms_outro");
            HQHelperRoot.ins.helperWorkshop.ForceOutroState();
        }
        HQHelperRoot.ins.helperWorkshop.SetLightsActive(false);

        CIViewBaseCustomizationInfo.ins.UnpinEverything();
        CIViewBaseCustomizationInfo.ins.TryExit();
        EquipmentUtility.ClearPreviewEntities();
    }

    /// <summary>
    /// Counts workshop_build actions that are not destroyed, cancelled or completed and that are
    /// active; any such action puts the workshop scene into its working state.
    /// </summary>
    public void RefreshSceneVisuals()
    {
        var overworldActions = Contexts.sharedInstance.overworldAction.GetEntitiesWithDataKeyOverworldAction("workshop_build");
        int working = 0;
        foreach (var actionEntity in overworldActions)
        {
            if (actionEntity.isDestroyed)
                continue;

            if (actionEntity.isCancelled)
                continue;

            if (actionEntity.isCompleted)
                continue;

            if (!actionEntity.isActive)
                continue;

            working += 1;
        }

        bool isWorking = working > 0;
        HQHelperRoot.ins.helperWorkshop.SetWorking(isWorking);

        // Stores the result for TryExit, which uses it to decide whether to play the outro.
        if (workingLast != isWorking)
        {
            workingLast = isWorking;
        }
    }

    /// <summary>
    /// Shows untagged categories always, and a tagged category once some owned project carries
    /// every one of its tags; shown buttons are stacked with no gaps and the rest are hidden.
    /// </summary>
    public void RefreshCategoryVisibility()
    {
        SortedDictionary<string, DataContainerWorkshopCategory> projectCategories = DataMultiLinker<DataContainerWorkshopCategory>.data;
        if (projectCategories == null)
            return;

        // Without a player base nothing changes, and buttons keep their previous visibility.
        PersistentEntity baseEntity = IDUtility.playerBasePersistent;
        if (baseEntity == null)
            return;

        categoriesFound.Clear();
        categoriesChecked.Clear();
        foreach (var pair in projectCategories)
        {
            DataContainerWorkshopCategory categoryData = pair.Value;
            // Categories with no tags need no matching project and go straight into the shown set.
            if (categoryData.tags != null && categoryData.tags.Count > 0)
            {
                categoriesChecked.Add(categoryData);
            }
            else
            {
                categoriesFound.Add(categoryData);
            }
        }

        // A negative charge count means the project is not owned and it is skipped; zero or more
        // counts as owned.
        foreach (var kvp in baseEntity.inventoryWorkshopCharges.s)
        {
            int chargesTotal = kvp.Value;
            if (chargesTotal < 0)
                continue;

            DataContainerWorkshopProject projectData = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(kvp.Key);
            if (projectData == null || projectData.tags == null || projectData.tags.Count == 0)
                continue;

            // Walks backwards so RemoveAt does not skip the next category, and removing a matched
            // category means it can be added to the found list only once.
            for (int i = categoriesChecked.Count - 1; i >= 0; i--)
            {
                DataContainerWorkshopCategory categoryData = categoriesChecked[i];

                bool tagMismatch = false;
                // All category tags must be present on the project: category {a, b} matches a
                // project tagged {a, b, c} but not one tagged {a}.
                foreach (string categoryTag in categoryData.tags)
                {
                    if (!projectData.tags.Contains(categoryTag))
                    {
                        tagMismatch = true;
                        break;
                    }
                }

                if (!tagMismatch)
                {
                    categoriesChecked.RemoveAt(i);
                    categoriesFound.Add(categoryData);
                }
            }
        }

        // Orders the shown categories by ascending priority.
        categoriesFound.Sort((x, y) => x.priority.CompareTo(y.priority));

        // nb counts shown buttons only, so each visible button sits 64 units below the previous
        // one, e.g. the third at y = -128, and hidden buttons leave no hole.
        int nb = 0;
        foreach (var kvp in categoryButtons)
        {
            string k = kvp.Key;
            CIButton b = kvp.Value;

            bool found = false;
            foreach (DataContainerWorkshopCategory dataWorkshopCategory in categoriesFound)
            {
                if (dataWorkshopCategory.key == k)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                b.transform.localPosition = new Vector3(0f, nb * -64f, 0f);

                b.gameObject.SetActive(true);

                nb++;
            }
            else
            {
                b.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Ignores arguments that are not strings or not known category keys; otherwise it stores the
    /// key, shows the category name, marks only that category's button unavailable and rebuilds the
    /// list.
    /// </summary>
    void OnCategorySelected(object keyArg)
    {
        string key = keyArg as string;
        if (key == null)
            return;

        DataContainerWorkshopCategory dataContainerWorkshopCategory = DataMultiLinker<DataContainerWorkshopCategory>.GetEntry(key);
        if (dataContainerWorkshopCategory == null)
            return;

        categoryKeyLast = key;
        categoryLabelName.text = dataContainerWorkshopCategory.textName;
        foreach (var kvp in categoryButtons)
        {
            kvp.Value.available = kvp.Key != key;
        }

        RefreshList();
    }

    /// <summary>
    /// Rebuilds the project list from the base's workshop charges filtered by the current
    /// category's tags, updates the found/total counter and the workshop level label, and may
    /// unlock the all-blueprints achievement.
    /// </summary>
    public void RefreshList()
    {
        PersistentEntity playerBaseEntity = IDUtility.playerBasePersistent;
        if (playerBaseEntity == null)
            return;

        // Any charge entry of zero or more counts as a held project, so a project with zero
        // charges still shows the list instead of the empty placeholder.
        bool baseHasProjects = false;
        if (playerBaseEntity.hasInventoryWorkshopCharges)
        {
            foreach (var kvp in playerBaseEntity.inventoryWorkshopCharges.s)
            {
                if (kvp.Value >= 0)
                {
                    baseHasProjects = true;
                    break;
                }
            }
        }

        holderEmpty.SetActive(!baseHasProjects);
        holderList.SetActive(baseHasProjects);

        // With no held projects the empty holder is shown and the old scroll entries are left
        // untouched.
        if (!baseHasProjects)
            return;

        scrollView.ClearEntries();
        entriesByBlueprintName.Clear();

        // The pool is prepared here, one instance is taken per listed project in the loop, and the
        // ones not taken are hidden after it.
        UIHelper.PrepareForPoolIteration(ref entryPool, out int poolLimit, out int itemNew, out int itemLast);

        int total = 0;
        int found = 0;

        // No category, an unknown category or one with no tags leaves the filter off, so every
        // held project is listed.
        HashSet<string> tags = null;
        bool tagsPresent = false;
        if (!string.IsNullOrEmpty(categoryKeyLast))
        {
            var workshopCategoryData = DataMultiLinker<DataContainerWorkshopCategory>.GetEntry(categoryKeyLast);
            tags = workshopCategoryData?.tags;
            tagsPresent = tags != null && tags.Count > 0;
        }

        foreach (var kvp in playerBaseEntity.inventoryWorkshopCharges.s)
        {
            int chargesTotal = kvp.Value;
            if (chargesTotal < 0)
                continue;

            string projectKey = kvp.Key;
            DataContainerWorkshopProject workshopProjectData = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(projectKey);
            if (workshopProjectData == null)
                continue;

            // total counts every held project that has data, before the tag filter; found counts
            // only those that pass it.
            total++;

            if (tagsPresent)
            {
                // With a filter in place, a project with no tags is always excluded.
                if (workshopProjectData.tags == null)
                    continue;

                bool tagMismatch = false;
                foreach (string tag in tags)
                {
                    if (!workshopProjectData.tags.Contains(tag))
                    {
                        tagMismatch = true;
                        break;
                    }
                }
                if (tagMismatch)
                    continue;
            }
            
            found++;

            var variantsPrimary = workshopProjectData.GetVariantsPrimary();
            bool canTweak = variantsPrimary != null && variantsPrimary.Count > 0;

            // stats and statsMax drive the colour and icon below; their meaning comes from
            // WorkshopUtility.
            WorkshopUtility.GetProjectStats(workshopProjectData, out int stats, out int statsMax);

            CIHelperSelectorWorkshop entry = UIHelper.GetInstanceFromPool(entryPool, entryPrefab, scrollView.panel.transform, poolLimit, ref itemNew, ref itemLast);
            scrollView.entries.Add(entry.scrollElement);
            entriesByBlueprintName.Add(projectKey, entry);
            entry.gameObject.name = projectKey;

            // Each entry's click passes its project key to OnProjectSelected.
            entry.scrollElement.buttonBody.callbackOnClick = new UICallback(OnProjectSelected, projectKey);

            // Fully buildable means stats equals statsMax; any stats above zero counts as
            // partially buildable, which drives both the overlay colour and the check or cross
            // icon.
            bool buildableFully = stats == statsMax;
            bool buildablePartially = stats > 0;

            // Colour precedence is full over partial over neither; if statsMax and stats are both
            // 0, the entry gets the full colour yet a cross icon, since the icon follows stats >
            // 0.
            Color colorNew = buildableFully ? colorBuildableFully : (buildablePartially ? colorBuildablePartially : colorNonBuildable);
            string projectName = WorkshopUtility.GetProjectName(workshopProjectData);
            string projectSubtitle = WorkshopUtility.GetProjectSubtitle(workshopProjectData);

            string statusString = null;
            if (canTweak)
            {
                // The count shown is the shared variantIndex, not a per-project value, so every
                // entry displays the position of the last variant stepped to, e.g. index 2 gives
                // "3[aa] / stats".
                statusString = buildableFully ? "All variants available" : (buildablePartially ? "Select variants available" : "Unavailable");
                statusString = $"{statusString} — {variantIndex + 1}[aa] / {stats}";
            }
            else
            {
                statusString = buildableFully ? "Buildable" : "Unavailable";
                statusString = statusString ?? "";
            }

            entry.labelPrimary.text = projectName;
            entry.labelSecondary.text = projectSubtitle;
            entry.spriteOverlay.color = colorNew;
            entry.spriteIcon.spriteName = workshopProjectData.icon;
            entry.spriteIcon.MakePixelPerfect();
            entry.spriteStatus.spriteName = buildablePartially ? "icon_check" : "icon_cross";
            // The status icon is tinted halfway between the overlay colour and white at full
            // alpha; red (1, 0, 0) becomes (1, 0.5, 0.5).
            entry.spriteStatus.color = Color.Lerp(colorNew, Color.white, 0.5f).WithAlpha(1f);
        }

        // Uses total, which ignores the category filter, so the achievement can unlock from any
        // category once held projects with data reach the number of project entries.
        if (total >= DataMultiLinker<DataContainerWorkshopProject>.data.Count)
        {
            AchievementHelper.UnlockAchievement("all_blueprints");
        }

        // With no filtering loss the counter shows just the count, e.g. "7"; otherwise found over
        // total, e.g. 4 of 10 becomes "4[aa] / 10".
        if (found == total)
        {
            categoryLabelCounter.text = found.ToString();
        }
        else
        {
            categoryLabelCounter.text = $"{found}[aa] / {total}";
        }

        UIHelper.HideUnusedPoolInstances(entryPool, itemLast);

        RefreshColliderList();

        // The scroll view is notified only when at least one entry was added.
        if (scrollView.entries.Count > 0)
        {
            scrollView.OnEntryListChanged(false, true, true);
        }

        PersistentContext persistentContext = Contexts.sharedInstance.persistent;
        // The level shown is the stored workshop level clamped to at least 1 (1 when none is
        // stored) plus the absolute bias; level 0 with bias -2 shows 3.
        int fabLevel = persistentContext.hasWorkshopLevel ? Mathf.Max(1, persistentContext.workshopLevel.level) : 1;
        fabLevel += Mathf.Abs(DataShortcuts.sim.workshopLevelBias);

        bool fabLevelHolderActive = true;
        holderLevel.SetActive(fabLevelHolderActive);
        detailLabelLevel.text = fabLevel.ToString();
    }

    /// <summary>
    /// Empty keys come from unbound placeholder buttons and are ignored; a real key becomes the
    /// primary selection and the panel is redrawn.
    /// </summary>
    void OnVariantPrimary(object keyArg)
    {
        string variantKey = keyArg as string;
        if (string.IsNullOrEmpty(variantKey))
            return;

        variantPrimaryKeyLast = variantKey;
        RedrawProjectInfo();
    }

    /// <summary>
    /// Same as the primary handler, for the secondary variant selection.
    /// </summary>
    void OnVariantSecondary(object keyArg)
    {
        string variantKey = keyArg as string;
        if (string.IsNullOrEmpty(variantKey))
            return;

        variantSecondaryKeyLast = variantKey;
        RedrawProjectInfo();
    }

    /// <summary>
    /// Steps the primary selection and also updates variantIndex through the out parameter.
    /// </summary>
    void OffsetVariantSelection(bool forward)
    {
        variantPrimaryKeyLast = GetVariantKeyOffset(forward, out variantIndex);
        RedrawProjectInfo();
    }

    /// <summary>
    /// Finds the current primary key's position in the selected project's primary variants and
    /// returns the key at the offset position; with no project or no variants it returns null with
    /// index -1.
    /// </summary>
    string GetVariantKeyOffset(bool forward, out int index)
    {
        DataContainerWorkshopProject projectData = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(projectKeyLast);
        var variants = projectData?.GetVariantsPrimary();

        index = -1;
        if (variants == null || variants.Count == 0)
            return null;

        int n = 0;
        var variantsKeys = variants.Keys;
        // Position comes from enumerating the keys, so it follows the variant map's enumeration
        // order.
        foreach (var vk in variantsKeys)
        {
            if (vk == variantPrimaryKeyLast)
            {
                index = n;
                break;
            }

            n++;
        }

        string targetKey = null;
        // An unknown or empty current key is not offset; the first key is chosen at index 0.
        if (index == -1)
        {
            index = 0;
            targetKey = variantsKeys.First();
        }
        else
        {
            // The offset position is bounded using Count - 1 as the limit and then resolved back
            // to a key by walking the keys again.
            index = UtilityMath.OffsetAndWrap(index, forward, variantsKeys.Count - 1);

            n = 0;
            foreach (var vk in variantsKeys)
            {
                if (n == index)
                {
                    targetKey = vk;
                    break;
                }

                n++;
            }
        }

        return targetKey;
    }

    /// <summary>
    /// Variant keys are kept as they are; RedrawProjectInfo swaps them for the first key of the new
    /// project when they do not exist there.
    /// </summary>
    void OnProjectSelected(object projectKeyArg)
    {
        projectKeyLast = projectKeyArg as string;
        RedrawProjectInfo();
    }

    /// <summary>
    /// Rebuilds the detail panel for projectKeyLast: it resolves the variant keys, processes the
    /// project, sets up the variant buttons, writes the cost columns and a description made of
    /// text, variant notes and any unmet requirements, then sizes and positions the panel.
    /// </summary>
    public void RedrawProjectInfo()
    {
        PersistentContext persistentContext = Contexts.sharedInstance.persistent;
        PersistentEntity playerBaseEntity = IDUtility.playerBasePersistent;
        DataContainerWorkshopProject projectData = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(projectKeyLast);
        // Without project data or a player base the panel is hidden and pinned info cleared, so
        // callers can pass a stale or null key.
        if (projectData == null || playerBaseEntity == null)
        {
            CIViewBaseCustomizationInfo.ins.UnpinEverything();
            CIViewBaseCustomizationInfo.ins.TryExit();
            detailHideable.SetVisible(false);
            return;
        }

        var variantsPrimary = projectData.GetVariantsPrimary();
        bool hasPrimaryVariants = variantsPrimary != null && variantsPrimary.Count > 0;

        if (hasPrimaryVariants)
        {
            // The last primary choice is kept only if this project has it; otherwise the first key
            // is used, so switching projects lands on their first variant.
            if (string.IsNullOrEmpty(variantPrimaryKeyLast) || !variantsPrimary.ContainsKey(variantPrimaryKeyLast))
            {
                variantPrimaryKeyLast = variantsPrimary.Keys.First();
            }
        }

        DataBlockWorkshopProjectVariant variantPrimaryData = null;
        if (hasPrimaryVariants)
        {
            variantsPrimary.TryGetValue(variantPrimaryKeyLast, out variantPrimaryData);
        }
        else
        {
            // Cleared so processing and building see no primary variant for projects that have
            // none.
            variantPrimaryKeyLast = null;
        }

        var variantsSecondary = projectData.GetVariantsSecondary();
        bool hasSecondaryVariants = variantsSecondary != null && variantsSecondary.Count > 0;

        // Secondary variants follow the same keep-or-first-key rule as primary ones.
        if (hasSecondaryVariants)
        {
            if (string.IsNullOrEmpty(variantSecondaryKeyLast) || !variantsSecondary.ContainsKey(variantSecondaryKeyLast))
            {
                variantSecondaryKeyLast = variantsSecondary.Keys.First();
            }
        }

        DataBlockWorkshopProjectVariant variantSecondaryData = null;
        if (hasSecondaryVariants)
        {
            variantsSecondary.TryGetValue(variantSecondaryKeyLast, out variantSecondaryData);
        }
        else
        {
            variantSecondaryKeyLast = null;
        }

        // Processing must run before the buildability check because that call receives
        // projectProcessed, and the cost and requirement sections below read from it too.
        WorkshopUtility.ProcessProject(projectProcessed, projectData, variantPrimaryKeyLast, variantSecondaryKeyLast);
        CIViewBaseCustomizationInfo.ins.OnPinnedWorkshopProject(projectProcessed);

        bool buildable = WorkshopUtility.IsProjectBuildable(projectData, variantPrimaryKeyLast, variantSecondaryKeyLast, projectProcessed);

        detailHideable.SetVisible(true);
        detailSpriteIcon.spriteName = projectData.icon;
        detailSpriteIcon.MakePixelPerfect();

        // The navigation holder is hidden on every redraw, whatever the variant state.
        detailHolderNavigation.SetActive(false);

        if (hasPrimaryVariants)
        {
            // Every button is hidden first, then one is shown per variant; with three variants
            // buttons 0–2 show and 3–4 stay hidden.
            foreach (CIButton cb in variantsPrimaryButtons)
            {
                cb.gameObject.SetActive(false);
            }

            int j = 0;
            foreach (KeyValuePair<string, DataBlockWorkshopProjectVariant> kvp in variantsPrimary)
            {
                string variantKey = kvp.Key;

                // Prevent too many variants from wrecking the UI
                if (!UtilityMath.IsValidIndex(j, variantsPrimaryButtons))
                {
                    // j is not advanced here, so every variant past the fifth logs its own
                    // warning.
                    Debug.LogWarning($"Failed to find button for primary variant {j}: {variantKey}");
                    continue;
                }

                DataBlockWorkshopProjectVariant variantData = kvp.Value;
                bool buttonSelected = variantKey == variantPrimaryKeyLast;

                CIButton buttonNext = variantsPrimaryButtons[j];
                // Binding the key here is what turns the empty placeholder into a working button
                // for OnVariantPrimary.
                buttonNext.callbackOnClick.argumentObject = variantKey;
                buttonNext.gameObject.SetActive(true);
                // The selected variant's button is made unavailable so it reads as the current
                // choice.
                buttonNext.available = !buttonSelected;
                buttonNext.tooltipUsed = true;
                buttonNext.tooltipContent = variantData.textName;
                buttonNext.tooltipHeader = null;

                UISprite spriteIcon = buttonNext.TryGetSprite(0);
                if (spriteIcon != null)
                {
                    spriteIcon.spriteName = variantData.icon;
                    spriteIcon.MakePixelPerfect();
                }

                // Sprite slot 2 keeps its own alpha and takes the build colour of the whole
                // project, so all primary buttons share one valid or invalid tint.
                UISprite spriteOverlay = buttonNext.TryGetSprite(2);
                if (spriteOverlay != null)
                {
                    float alpha = spriteOverlay.alpha;
                    spriteOverlay.color = (buildable ? colorBuildValid : colorBuildInvalid).WithAlpha(alpha);
                }

                j++;
            }
        }
        else
        {
            foreach (CIButton cb in variantsPrimaryButtons)
            {
                cb.gameObject.SetActive(false);
            }
        }

        // Same binding as the primary buttons, without the buildability overlay tint.
        if (hasSecondaryVariants)
        {
            foreach (CIButton cb in variantsSecondaryButtons)
            {
                cb.gameObject.SetActive(false);
            }

            int j = 0;
            foreach (KeyValuePair<string, DataBlockWorkshopProjectVariant> kvp in variantsSecondary)
            {
                string variantKey = kvp.Key;

                // Prevent too many variants from wrecking the UI
                if (!UtilityMath.IsValidIndex(j, variantsSecondaryButtons))
                {
                    Debug.LogWarning($"Failed to find button for secondary variant {j}: {variantKey}");
                    continue;
                }

                DataBlockWorkshopProjectVariant variantData = kvp.Value;
                bool buttonSelected = variantKey == variantSecondaryKeyLast;

                CIButton buttonNext = variantsSecondaryButtons[j];
                buttonNext.callbackOnClick.argumentObject = variantKey;
                buttonNext.gameObject.SetActive(true);
                buttonNext.available = !buttonSelected;
                buttonNext.tooltipUsed = true;
                buttonNext.tooltipContent = variantData.textName;
                buttonNext.tooltipHeader = null;

                UISprite spriteIcon = buttonNext.TryGetSprite(0);
                if (spriteIcon != null)
                {
                    spriteIcon.spriteName = variantData.icon;
                    spriteIcon.MakePixelPerfect();
                }

                j++;
            }
        }
        else
        {
            foreach (CIButton cb in variantsSecondaryButtons)
            {
                cb.gameObject.SetActive(false);
            }
        }

        // The left column holds labels and the right column holds amounts; each row adds a newline
        // to both so the rows stay aligned.
        sbCostL.Clear();
        sbCostR.Clear();

        float duration = projectProcessed.duration;
        if (duration > 0f)
        {
            // Duration is divided by the workshop_speed stat floored at 1, so a weak stat never
            // lengthens it: 120 with speed 1.5 shows 80, with speed 0.5 stays 120.
            float durationMultiplierBasePart = BasePartUtility.GetBaseStat("workshop_speed");
            durationMultiplierBasePart = Mathf.Max(1f, durationMultiplierBasePart);
            duration /= durationMultiplierBasePart;

            sbCostL.Append(Txt.Get("ui_base", "workshop_cost_duration"));
            sbCostL.Append("\n");
            sbCostR.Append(OverworldTimeUtility.GetReadableTime(duration));
            sbCostR.Append("\n");
        }

        // The charge row appears only when the simulation enables charge spending and this project
        // consumes at least one charge.
        bool chargeSpendingEnabled = DataShortcuts.sim.workshopChargeSpending && projectProcessed.inputCharges > 0;
        if (chargeSpendingEnabled)
        {
            var inputCharges = projectProcessed.inputCharges;
            SortedDictionary<string, int> charges = playerBaseEntity.hasInventoryWorkshopCharges ? playerBaseEntity.inventoryWorkshopCharges.s : null;
            // A missing charge entry counts as 0.
            int charge = charges != null && charges.ContainsKey(projectData.key) ? charges[projectData.key] : 0;
            // With 1 charge held and 2 needed the difference is -1, so the amount is wrapped in
            // the NGUI colour tag [ff9999]…[-].
            bool chargeHighEnough = (charge - inputCharges) >= 0;

            sbCostL.Append(Txt.Get("ui_base", "workshop_cost_charges"));
            sbCostL.Append(" — ");
            sbCostL.Append(charge);
            if (!chargeHighEnough)
                sbCostR.Append("[ff9999]");
            sbCostR.Append(inputCharges);
            if (!chargeHighEnough)
                sbCostR.Append("[-]");
            sbCostL.Append("\n");
            sbCostR.Append("\n");
        }
            
        // One row per input resource; the last row gets no trailing newline, so three resources
        // add newlines after the first two only.
        bool chargeResourcesPresent = projectProcessed.inputResources != null && projectProcessed.inputResources.Count > 0;
        if (chargeResourcesPresent)
        {
            SortedDictionary<string, float> resources = playerBaseEntity.hasInventoryResources ? playerBaseEntity.inventoryResources.s : null;
            int inputResourceIndex = 0;
            int inputResourceCount = projectProcessed.inputResources.Count;
            foreach (var kvp in projectProcessed.inputResources)
            {
                string key = kvp.Key;
                int amount = kvp.Value;

                // Resources with no data entry get no row.
                DataContainerResource dataContainerResource = DataMultiLinker<DataContainerResource>.GetEntry(key, false);
                if (dataContainerResource == null)
                    continue;

                float quantity = 0f;
                // A missing inventory or resource entry counts as 0.
                if (resources == null || !resources.TryGetValue(key, out quantity))
                {
                    quantity = 0;
                }

                // The held amount is a float, so 9.5 held against 10 needed is marked short.
                bool resourceHighEnough = quantity >= amount;
                sbCostL.Append(dataContainerResource.textName);
                sbCostL.Append(" — ");
                sbCostL.Append(quantity);
                if (!resourceHighEnough)
                    sbCostR.Append("[ff9999]");
                sbCostR.Append(amount);
                if (!resourceHighEnough)
                    sbCostR.Append("[-]");

                if (inputResourceIndex < inputResourceCount - 1)
                {
                    sbCostL.Append("\n");
                    sbCostR.Append("\n");
                }

                inputResourceIndex += 1;
            }
        }

        // With neither charges nor resources a single placeholder row with a dash is shown, after
        // any duration row.
        if (!chargeSpendingEnabled && !chargeResourcesPresent)
        {
            sbCostL.Append(Txt.Get("ui_base", "workshop_cost"));
            sbCostR.Append("—");
        }
        
        detailLabelCostLeft.text = sbCostL.ToString();
        detailLabelCostRight.text = sbCostR.ToString();
        
        string projectName = WorkshopUtility.GetProjectName(projectData);
        string projectSubtitle = WorkshopUtility.GetProjectSubtitle(projectData);
        string projectDesc = WorkshopUtility.GetProjectDescription(projectData);

        sbDesc.Clear();
        if (!string.IsNullOrEmpty(projectDesc))
        {
            sbDesc.Append(projectDesc);
        }

        // Rating is clamped to at least 1; only ratings above 1 tint the variant notes and show
        // the rating sprite at 0.8 alpha, while rating 1 hides it with alpha 0.
        int rating = Mathf.Max(1, projectProcessed.rating);
        Color colorBack = DataHelperStats.GetRatingColor(rating);
        Color colorText = DataHelperStats.GetRatingColor(rating, true);
        string colorTextString = colorText.ToHexTagRGB();
        bool ratingTranslucent = rating > 1;

        string variantString = string.Empty;
        if (variantPrimaryData != null)
        {
            variantString = variantPrimaryData.textName;
            if (variantSecondaryData != null)
            {
                variantString = $"{variantPrimaryData.textName} — {variantSecondaryData.textName}";
            }
        }
        else if (variantSecondaryData != null)
        {
            variantString = variantSecondaryData.textName;
        }
        if (string.IsNullOrEmpty(variantString))
        {
            variantString = "—";
        }

        // Each variant note is set off by a blank line only when the description already has text,
        // so a project without a description starts directly with the note.
        if (variantPrimaryData != null && !string.IsNullOrEmpty(variantPrimaryData.textDesc))
        {
            if (sbDesc.Length > 0)
            {
                sbDesc.Append("\n\n");
            }
            if (ratingTranslucent)
            {
                sbDesc.Append(colorTextString);
            }
            sbDesc.Append(variantPrimaryData.textName);
            sbDesc.Append("[bb]: ");
            sbDesc.Append(variantPrimaryData.textDesc);
            sbDesc.Append("[ff]");
            if (ratingTranslucent)
            {
                sbDesc.Append("[-]");
            }
        }

        if (variantSecondaryData != null && !string.IsNullOrEmpty(variantSecondaryData.textDesc))
        {
            if (sbDesc.Length > 0)
            {
                sbDesc.Append("\n\n");
            }
            if (ratingTranslucent)
            {
                sbDesc.Append(colorTextString);
            }
            sbDesc.Append(variantSecondaryData.textName);
            sbDesc.Append("[bb]: ");
            sbDesc.Append(variantSecondaryData.textDesc);
            sbDesc.Append("[ff]");
            if (ratingTranslucent)
            {
                sbDesc.Append("[-]");
            }
        }

        // A first pass only checks whether every required base part is installed in enough
        // numbers; the full list, with passed and failed parts, is written only if one fails.
        if (projectProcessed.basePartRequirements != null && projectProcessed.basePartRequirements.Count > 0)
        {
            OverworldContext overworldContext = Contexts.sharedInstance.overworld;
            SortedDictionary<string, int> basePartInstalled = overworldContext.hasBasePartsInstalled ? overworldContext.basePartsInstalled.s : null;
            bool basePartsPresent = basePartInstalled != null && basePartInstalled.Count > 0;

            bool basePartsPassed = true;
            foreach (var kvp in projectProcessed.basePartRequirements)
            {
                string basePartKey = kvp.Key;
                int basePartAmount = kvp.Value;

                // A part that is not installed counts as 0, so needing 2 of a part with 1
                // installed fails.
                bool basePartFound = basePartsPresent && basePartInstalled.ContainsKey(basePartKey);
                int basePartCount = basePartFound ? basePartInstalled[basePartKey] : 0;

                if (basePartCount < basePartAmount)
                {
                    basePartsPassed = false;
                    break;
                }
            }

            if (!basePartsPassed)
            {
                if (sbDesc.Length > 0)
                {
                    sbDesc.Append("\n\n");
                }

                sbDesc.Append("[bb]" + Txt.Get("ui_base", "workshop_desc_upgrades_required") + ": [ff]\n");
                foreach (var kvp in projectProcessed.basePartRequirements)
                {
                    string basePartKey = kvp.Key;
                    int basePartAmount = kvp.Value;

                    bool basePartFound = basePartsPresent && basePartInstalled.ContainsKey(basePartKey);
                    int basePartCount = basePartFound ? basePartInstalled[basePartKey] : 0;

                    bool basePartPassed = basePartCount >= basePartAmount;

                    var basePartData = DataMultiLinker<DataContainerBasePart>.GetEntry(basePartKey);
                    // Parts with no data or UI block get no line, even though they still count in
                    // the pass check above.
                    if (basePartData != null && basePartData.ui != null)
                    {
                        sbDesc.Append("\n\n");
                        if (basePartPassed)
                        {
                            sbDesc.Append("[sp=s_toggle_on]");
                            sbDesc.Append("   ");
                        }
                        else
                        {
                            sbDesc.Append("[ff9999]");
                            sbDesc.Append("[sp=s_toggle_off]");
                            sbDesc.Append("   ");
                        }
                        sbDesc.Append(basePartData.ui.textName);
                        // The amount is shown only when more than one is needed.
                        if (basePartAmount > 1)
                        {
                            sbDesc.Append(": ");
                            sbDesc.Append(basePartAmount);
                        }
                        if (!basePartPassed)
                        {
                            sbDesc.Append("[-]");
                        }
                    }
                }
            }
        }
        
        // Stat requirements follow the same two-pass pattern; stats with no data entry are skipped
        // in both passes and cannot fail.
        if (projectProcessed.baseStatRequirements != null && projectProcessed.baseStatRequirements.Count > 0)
        {
            bool baseStatsPassed = true;
            foreach (var kvp in projectProcessed.baseStatRequirements)
            {
                string baseStatKey = kvp.Key;

                DataContainerBaseStat baseStatData = DataMultiLinker<DataContainerBaseStat>.GetEntry(baseStatKey);
                if (baseStatData == null)
                    continue;

                float baseStat = BasePartUtility.GetBaseStat(baseStatKey);
                if (!kvp.Value.IsPassed(true, baseStat))
                {
                    baseStatsPassed = false;
                    break;
                }
            }

            if (!baseStatsPassed)
            {
                if (sbDesc.Length > 0)
                {
                    sbDesc.Append("\n\n");
                }

                sbDesc.Append("[bb]" + Txt.Get("ui_base", "workshop_desc_stats_required") + ": [ff]\n");
                foreach (var kvp in projectProcessed.baseStatRequirements)
                {
                    string baseStatKey = kvp.Key;

                    DataContainerBaseStat baseStatData = DataMultiLinker<DataContainerBaseStat>.GetEntry(baseStatKey);
                    if (baseStatData == null)
                        continue;

                    float baseStat = BasePartUtility.GetBaseStat(baseStatKey);
                    var baseStatRequirement = kvp.Value;
                    bool baseStatPassed = baseStatRequirement.IsPassed(true, baseStat);

                    sbDesc.Append("\n\n");
                    if (baseStatPassed)
                    {
                        sbDesc.Append("[sp=s_toggle_on]");
                        sbDesc.Append("   ");
                    }
                    else
                    {
                        sbDesc.Append("[ff9999]");
                        sbDesc.Append("[sp=s_toggle_off]");
                        sbDesc.Append("   ");
                    }
                    sbDesc.Append(baseStatData.textName);
                    sbDesc.Append(": ");
                    // Any check mode other than these four adds no comparison word.
                    switch (baseStatRequirement.check)
                    {
                        case FloatCheckMode.Less:
                            sbDesc.Append(Txt.Get("ui_base", "workshop_desc_stats_less_than"));
                            break;
                        case FloatCheckMode.RoughlyEqual:
                            sbDesc.Append(Txt.Get("ui_base", "workshop_desc_stats_equal"));
                            break;
                        case FloatCheckMode.Greater:
                            sbDesc.Append(Txt.Get("ui_base", "workshop_desc_stats_greater"));
                            break;
                        case FloatCheckMode.RoughlyNonEqual:
                            sbDesc.Append(Txt.Get("ui_base", "workshop_desc_stats_not_equal"));
                            break;
                    }
                    sbDesc.Append(" ");
                    // The line shows the required stat value in the stat's format, after the
                    // comparison word.
                    sbDesc.Append(baseStatRequirement.value.ToString(baseStatData.valueFormat));
                    if (!baseStatPassed)
                    {
                        sbDesc.Append("[-]");
                    }
                }
            }
        }

        // Counts occupied unit slots as live unit-tagged children of the base that are not
        // wrecked, plus active builds whose project outputs units; e.g. 3 units and 1 build
        // against 4 slots gives 4 of 4, which fails and is shown in red.
        if (projectProcessed.outputUnits != null && projectProcessed.outputUnits.Count > 0)
        {
            int basePersistentID = playerBaseEntity.id.id;
            var unitParents = Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(basePersistentID);
            int unitSlotUsedCount = 0;
            foreach (PersistentEntity unitParent in unitParents)
            {
                if (!unitParent.isUnitTag || unitParent.isDestroyed || unitParent.isWrecked)
                    continue;

                unitSlotUsedCount += 1;
            }

            var workshopActions = Contexts.sharedInstance.overworldAction.GetEntitiesWithDataKeyOverworldAction("workshop_build");
            foreach (var workshopAction in workshopActions)
            {
                if (workshopAction.isDestroyed)
                    continue;

                if (workshopAction.isCancelled)
                    continue;

                if (workshopAction.isCompleted)
                    continue;

                if (!workshopAction.isActive)
                    continue;

                if (!workshopAction.hasPayloadWorkshopProject)
                    continue;

                var workshopProjectData = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(workshopAction.payloadWorkshopProject.projectKey, false);
                if (workshopProjectData == null)
                    continue;

                if (workshopProjectData.outputUnits == null || workshopProjectData.outputUnits.Count == 0)
                    continue;

                unitSlotUsedCount += 1;
            }

            int unitSlots = BasePartUtility.GetBaseStatAsInt("unit_slots");
            
            bool unitSlotPassed = unitSlotUsedCount < unitSlots;
            // The slot line is always added for unit-producing projects, not only when slots run
            // out.
            if (sbDesc.Length > 0)
            {
                sbDesc.Append("\n\n");
            }
            if(!unitSlotPassed)
                sbDesc.Append("[ff9999]");
            sbDesc.Append(Txt.Get("ui_base", "workshop_desc_requires_slot"));
            sbDesc.Append("\n[aa] — [ff][b]");
            sbDesc.Append(unitSlotUsedCount);
            sbDesc.Append("[/b] / ");
            sbDesc.Append(unitSlots);
            if(!unitSlotPassed)
                sbDesc.Append("[-]");
        }

        // Panel colours and texts are applied only after all builders are complete.
        detailSpriteRating.color = ratingTranslucent ? colorBack.WithAlpha(0.8f) : Color.white.WithAlpha(0f);
        detailLabelSubheader.color = colorText;
        detailLabelSubheader.text = projectSubtitle;
        detailLabelHeader.text = projectName;
        detailLabelDesc.text = sbDesc.ToString();
        detailButtonBuild.available = buildable;
        detailSpriteBuildGradient.color = (buildable ? colorBuildValid : colorBuildInvalid).WithAlpha(0.5f);
        detailSpriteBuildFill.color = (buildable ? colorBuildValid : colorBuildInvalid).WithAlpha(1f);

        // Heights are read after the new texts are assigned, so the layout below follows the
        // current text.
        int labelLeftHeight = detailLabelCostLeft.height;

        int labelDescHeight = detailLabelDesc.height;

        // Raises the detail block by 80, the variant button spacing, only when the primary row is
        // shown.
        detailHolderOffset.transform.localPosition = Vector3.up * (hasPrimaryVariants ? 80f : 0f);
        // With a cost label 60 high the description moves from (-256, 104) to (-256, 164).
        detailLabelDesc.gameObject.transform.localPosition = detailLabelDescOrigin + Vector2.up * labelLeftHeight;
        // The background spans both labels plus 120 fixed units, e.g. 60 + 200 + 120 = 380.
        detailSpriteBackground.height = labelLeftHeight + labelDescHeight + 48 + 36 + 36;

        // Same level formula as RefreshList, so both labels agree.
        int fabLevel = persistentContext.hasWorkshopLevel ? Mathf.Max(1, persistentContext.workshopLevel.level) : 1;
        fabLevel += Mathf.Abs(DataShortcuts.sim.workshopLevelBias);

        bool fabLevelHolderActive = true;
        holderLevel.SetActive(fabLevelHolderActive);
        detailLabelLevel.text = fabLevel.ToString();
    }

    /// <summary>
    /// Rechecks buildability on its own with no processed block, starts the build, then refreshes
    /// the list because charges changed, the detail panel, and the scene's working state.
    /// </summary>
    void OnBuild()
    {
        DataContainerWorkshopProject projectData = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(projectKeyLast);
        if (projectData == null)
            return;

        bool buildable = WorkshopUtility.IsProjectBuildable(projectData, variantPrimaryKeyLast, variantSecondaryKeyLast, null);
        if (!buildable)
            return;

        WorkshopUtility.StartProjectBuild(projectData, variantPrimaryKeyLast, variantSecondaryKeyLast);
        RefreshList();
        RedrawProjectInfo();
        OnProjectSelected(projectKeyLast);
        RefreshSceneVisuals();
    }

    /// <summary>
    /// Grants the utl_unit_frame project's resources through the debug console command, then
    /// selects it; it relies on ins already being set.
    /// </summary>
    public static void OnWorkshopTutorialEntry()
    {
        PhantomBrigade.DebugConsole.ConsoleCommandsBasecrawler.IssueWorkshopResources("utl_unit_frame");
        ins.OnProjectSelected("utl_unit_frame");
    }

    /// <summary>
    /// Selects the tutorial project and builds it; the build still goes through OnBuild's
    /// buildability check.
    /// </summary>
    public static void OnWorkshopTutorialBuild()
    {
        ins.OnProjectSelected("utl_unit_frame");
        ins.OnBuild();
    }

    /// <summary>
    /// Cancels any tween on the widget's object so pings do not stack, then tweens 0 → 1 over
    /// pingDuration and feeds each value plus the widget's transform to PingAnimation.
    /// </summary>
    private void PingWidget(UIWidget widget)
    {
        if (widget == null)
            return;

        GameObject go = widget.gameObject;
        LeanTween.cancelIfTweening(go);

        LTDescr tween = LeanTween.value(go, 0f, 1f, pingDuration);
        tween.setIgnoreTimeScale(true);
        tween.setOnUpdate(PingAnimation);
        tween.setOnUpdateParam(widget.transform);
    }

    /// <summary>
    /// Maps tween progress through the curve to a uniform scale; at 0.25 the curve is 1, giving
    /// pingScale, and at 1 it returns to scale 1.
    /// </summary>
    private void PingAnimation(float value, object transformArg)
    {
        Transform transform = transformArg as Transform;
        float f = pingCurve.Evaluate(value);
        transform.localScale = Vector3.one * Mathf.Lerp(1f, pingScale, f);
    }
    
    #region UI
    /// <summary>
    /// Fits the header, background and scroll view to the UI height; at 1080 high the header sits
    /// at y 1016, the background is 1000 tall, and with entryHeight 48 there are floor(864 / 48) =
    /// 18 cells.
    /// </summary>
    public void RefreshScaling(UIRoot root)
    {
        Vector2Int resolution = UIHelper.GetUIResolution(root);

        holderHeader.transform.localPosition = new Vector3(-16f, resolution.y - 16 - 48, 0f);
        spriteBackgroundMain.height = resolution.y - 32 - 48;

        int scrollViewCellCount = Mathf.FloorToInt((resolution.y - 168 - 48) / (float)scrollView.entryHeight);

        // The offset uses a fixed 48 per cell whatever entryHeight is: 18 cells give round(864 ×
        // 0.5 + 24) = 456.
        int scrollViewEntryCountHalf = scrollViewCellCount * 48;
        int scrollViewOffset = Mathf.RoundToInt(scrollViewEntryCountHalf * 0.5f + 24);

        scrollView.cells = scrollViewCellCount;
        scrollView.UpdatePanel();
        scrollView.transform.localPosition = new Vector3(-216f, scrollViewOffset, 0f);
    }

    /// <summary>
    /// Reapplies the category tooltip text from data; the button icons are not touched.
    /// </summary>
    public void RefreshLocalization()
    {
        RefreshCategoryButtonText();
    }
    #endregion
}
