/*
 * Shows the pause menu's mod page. On entry it rebuilds a pooled scroll list from
 * ModManager.metadataPreloadList, one entry per mod with a non-empty id, keyed by id in
 * instancesAll. Clicking an entry stores its id in idSelectedLast and fills the detail labels, the
 * metadata tooltip, the link button and the warning tooltip from the matching preloaded metadata.
 * Clicking an entry's toggle adds, flips or removes a disable override in ModManager.config and
 * saves it right away. RefreshSelections then redraws each entry's toggle, selection frame and
 * changed-since-load marker, and shows the unsaved-changes label when any mod's current state
 * differs from its state at the last load.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using PhantomBrigade.Mods;
using PhantomBrigade.Data;

public class CIViewPauseMods : CIViewPausePage
{
    public static CIViewPauseMods ins;

    /// <summary>
    /// Only the alpha of these two colors is used, as an entry's fade: 1 for a mod that was enabled
    /// during the last load, 0.7 for one that was not.
    /// </summary>
    public Color colorBackgroundEnabled = UtilityColor.WithAlpha(Color.gray, 1f);
    public Color colorBackgroundDisabled = UtilityColor.WithAlpha(Color.gray, 0.7f);
    public CIScrollView scrollViewAll;
    public CIHelperSelectorMod entryPrefab;
    public List<UISprite> widgetsColored = new List<UISprite>();
    public CIButton buttonWorkshop;
    public CIButton buttonPath;
    public CIButton buttonWarning;
    public CIButton buttonMetadata;
    public CIButton buttonLink;
    public UILabel labelName;
    public UILabel labelVersion;
    public UILabel labelSource;
    public UILabel labelDesc;
    public UILabel labelPath;
    public UILabel labelEmpty;
    public UILabel labelWarningCount;
    public UILabel labelUnsavedChanges;
    public Color colorEntryWorkshop;
    public Color colorEntryLocal;
    public GameObject holderDetails;

    /// <summary>
    /// Entry instances are reused across refreshes; instances past the last one used in a rebuild
    /// go to UIHelper.HideUnusedPoolInstances.
    /// </summary>
    private List<CIHelperSelectorMod> poolAll = new List<CIHelperSelectorMod>();
    /// <summary>
    /// Rebuilt on every full refresh and iterated by RefreshSelections, keyed by mod id.
    /// </summary>
    private Dictionary<string, CIHelperSelectorMod> instancesAll = new Dictionary<string, CIHelperSelectorMod>();
    /// <summary>
    /// Id of the last clicked entry, cleared on page entry. It is set even when no mod matches it,
    /// and in that case the details stay hidden.
    /// </summary>
    private string idSelectedLast; 
    /// <summary>
    /// Position in the selected mod's warning list that the warning tooltip shows; reset to 0 on
    /// every new selection.
    /// </summary>
    private int indexModWarning;
    private StringBuilder sb = new StringBuilder();
    private StringBuilder sbWarning = new StringBuilder();

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();

        ins = this;
        buttonWorkshop.callbackOnClick = new UICallback(OnWorkshop);
        buttonPath.callbackOnClick = new UICallback(OnPath);
        // The primary click passes true and the secondary click passes false, so the two mouse
        // buttons step through the warnings in opposite directions.
        buttonWarning.callbackOnClick = new UICallback(OnNextWarning, true);
        buttonWarning.callbackOnClickSecondary = new UICallback(OnNextWarning, false);
    }

    protected override void Start()
    {
        base.Start();

        bool workshopActive = DataShortcuts.ui.workshopDisplayed;
        buttonWorkshop.gameObject.SetActive(workshopActive);
        // With the workshop button shown, it takes the lower slot at -320 and the folder button
        // moves up to -240; otherwise the folder button takes -320.
        if (workshopActive)
        {
            buttonWorkshop.transform.SetPositionLocalY(-320f);
            buttonPath.transform.SetPositionLocalY(-240f);
        }
        else
        {
            buttonPath.transform.SetPositionLocalY(-320f);
        }
    }

    public override void TryEntry()
    {
        // Opens only over an entered pause root, and never re-enters while already open.
        if (!CIViewPauseRoot.ins.IsEntered()) { return; }
        if (entered) { return; }

        base.TryEntry();
        // Closes the other pause pages, then disables the root's mods button so this page can't be
        // requested again while open.
        CIViewPauseRoot.ins.TryExitSubordinates(this);

        CIViewPauseRoot.ins.buttonMods.available = false;
        CIViewPauseRoot.ins.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_mods");
        
        // The footer is closed while this page is shown.
        CIViewPauseFooter.ins.TryExit();

        // Clearing the selection before the rebuild means no entry starts framed, and
        // OnModSelected(null) hides the detail panel and the warning button.
        idSelectedLast = null;
        OnModSelected(null);
        RefreshFullList();
    }

    public override void TryExit(System.Action callbackOnComplete = null)
    {
        if (!entered) { return; }
        base.TryExit(callbackOnComplete);
        // Re-enables the root's mods button only when the page was actually open.
        CIViewPauseRoot.ins.buttonMods.available = true;
    }

    private void RefreshFullList()
    {
        scrollViewAll.ClearEntries();
        instancesAll.Clear();

        int poolEnd;
        int poolStart;
        int iterator;
        UIHelper.PrepareForPoolIteration(ref poolAll, out poolEnd, out poolStart, out iterator);

        var mods = ModManager.metadataPreloadList;
        // Entries appear in metadataPreloadList order; holders that are null, have null metadata
        // or have an empty id get no entry.
        foreach (var modHolder in mods)
        {
            if (modHolder == null) { continue; }
            if (modHolder.metadata == null) { continue; }
            if (string.IsNullOrEmpty(modHolder.metadata.id)) { continue; }
            string id = modHolder.metadata.id;

            var instance = UIHelper.GetInstanceFromPool(poolAll, entryPrefab, scrollViewAll.panel.transform, poolEnd, ref poolStart, ref iterator);
            scrollViewAll.entries.Add(instance.scrollElement);
            // Dictionary.Add throws on a repeated key, so two preloaded mods that share an id stop
            // the rebuild at the second one.
            instancesAll.Add(id, instance);
            instance.name = id;

            instance.metadataPreload = modHolder;
            // Both callbacks carry the id rather than the holder, so the handlers look the mod up
            // again by id.
            instance.scrollElement.buttonBody.callbackOnClick = new UICallback(OnModSelected, id);
            instance.buttonToggle.callbackOnClick = new UICallback(OnModToggled, id);

            // The source is compared with the exact string "Local". Any other value is labelled as
            // workshop, and its path gets the prefix "... / " instead of "Mods / ".
            bool local = modHolder.source == "Local";

            // Fill in text and utilities for entry instance
            instance.labelHeader.text = modHolder.metadata.name + " " + modHolder.metadata.ver;
            instance.labelPath.text = local ? "Mods / " + modHolder.directoryName : "... / " + modHolder.directoryName;
            instance.labelSource.text = Txt.Get("ui_pause", local ? "mods_source_local" : "mods_source_workshop");
            instance.buttonToggle.OverrideHue(modHolder.metadata.colorHue);

            // The count badge appears only for a non-null, non-empty warnings list.
            bool hasWarnings = modHolder.warnings != null && modHolder.warnings.Count > 0;
            instance.labelWarnings.gameObject.SetActive(hasWarnings);
            if (hasWarnings)
            {
                instance.labelWarnings.text = modHolder.warnings.Count.ToString();
            }
        }
        UIHelper.HideUnusedPoolInstances(poolAll, iterator);

        scrollViewAll.OnEntryListChanged();

        // labelEmpty shows when no mod passed the filters above, even if the preload list itself
        // has items.
        bool empty = scrollViewAll.entries.Count <= 0;
        labelEmpty.gameObject.SetActive(empty);

        // Toggle and frame states are read from instancesAll, so this must run after the list is
        // rebuilt.
        RefreshSelections();
    }

    /// <summary>
    /// Linear search with ordinal, case-sensitive id comparison. It returns the first holder whose
    /// id equals idSelectedLast, or null when none does.
    /// </summary>
    private ModMetadataPreloaded GetMetadataSelected()
    {
        var mods = ModManager.metadataPreloadList;
        ModMetadataPreloaded modSelected = null;
        foreach (var modHolder in mods)
        {
            if (modHolder.metadata != null && string.Equals(modHolder.metadata.id, idSelectedLast, System.StringComparison.Ordinal))
            {
                modSelected = modHolder;
                break;
            }
        }
        return modSelected;
    }

    private void OnModSelected(object arg)
    {
        string id = arg as string;

        var mods = ModManager.metadataPreloadList;

        // A null id, as passed on page entry, or a missing preload list only hides the detail
        // panel and warning button, and leaves idSelectedLast unchanged.
        if (id == null || mods == null)
        {
            buttonWarning.gameObject.SetActive(false);
            holderDetails.SetActive(false);
            return;
        }

        Debug.Log("Selected mod " + id);

        idSelectedLast = id;
        var modSelected = GetMetadataSelected();
        bool anythingSelected = modSelected != null;
        holderDetails.SetActive(anythingSelected);

        // Each new selection starts at its first warning.
        indexModWarning = 0;
        RefreshWarnings();

        if (anythingSelected)
        {
            var metadata = modSelected.metadata;

            // The parsed version parts only decide validity. An empty or unparseable bound prints
            // as "...", so a valid minimum with no maximum reads as the minimum, a dash and "...".
            // If neither bound parses, the game version section is left out.
            bool compatibilityGameVersionMinValid = false;
            if (!string.IsNullOrEmpty(metadata.gameVersionMin))
            {
                int compatibilityGameVersionMinMajor;
                int compatibilityGameVersionMinMinor;
                int compatibilityGameVersionMinPatch;
                compatibilityGameVersionMinValid = ModManager.TryParseVersionString(metadata.gameVersionMin, out compatibilityGameVersionMinMajor, out compatibilityGameVersionMinMinor, out compatibilityGameVersionMinPatch);
            }

            bool compatibilityGameVersionMaxValid = false;
            if (!string.IsNullOrEmpty(metadata.gameVersionMax))
            {
                int compatibilityGameVersionMaxMajor;
                int compatibilityGameVersionMaxMinor;
                int compatibilityGameVersionMaxPatch;
                compatibilityGameVersionMaxValid = ModManager.TryParseVersionString(metadata.gameVersionMax, out compatibilityGameVersionMaxMajor, out compatibilityGameVersionMaxMinor, out compatibilityGameVersionMaxPatch);
            }

            bool source_local = modSelected.source == "Local";
            string source = Txt.Get("ui_pause", source_local ? "mods_source_local" : "mods_source_workshop");
            string path = source_local ? "Mods / " + modSelected.directoryName : "... / " + modSelected.directoryName;
            string pathInstall = metadata.path;
            // A line break inserted right after the user or workshop mods folder splits the
            // install path into the folder and the rest in the tooltip. Other sources keep the
            // path as it is.
            if (modSelected.source == "Local")
            {
                string userModFolder = DataPathHelper.GetModsFolder(ModFolderType.User);
                pathInstall = pathInstall.Replace(userModFolder, userModFolder + "\n");
            }
            else if (modSelected.source == "Workshop")
            {
                string workshopModsFolder = DataPathHelper.GetModsFolder(ModFolderType.Workshop);
                pathInstall = pathInstall.Replace(workshopModsFolder, workshopModsFolder + "\n");
            }

            // The shared builder is cleared and reused for each selection; the bracketed tokens
            // around each heading are label markup.
            sb.Clear();
            sb.Append("[aa]Mod identifier[ff]:\n");
            sb.Append(metadata.id);
            sb.Append("\n\n[aa]Load priority[ff]:\n");
            sb.Append(metadata.priority);
            sb.Append("\n\n[aa]Mod version[ff]:\n");
            sb.Append(string.IsNullOrEmpty(metadata.ver) ? "?" : metadata.ver);
            if (compatibilityGameVersionMinValid || compatibilityGameVersionMaxValid)
            {
                sb.Append("\n\n[aa]Game version[ff]:\n");
                sb.Append(compatibilityGameVersionMinValid ? metadata.gameVersionMin : "...");
                sb.Append(" — ");
                sb.Append(compatibilityGameVersionMaxValid ? metadata.gameVersionMax : "...");
            }

            sb.Append("\n\n[aa]Install source[ff]:\n");
            sb.Append(source);
            sb.Append("\n\n[aa]Install path[ff]:\n");
            sb.Append(pathInstall);
            // One bullet line is appended for each content flag set in the metadata; with none
            // set, the section ends at its heading.
            sb.Append("\n\n[aa]Content:[ff]");
            if (metadata.includesConfigOverrides)
            {
                sb.Append("\n- Config overrides");
            }
            if (metadata.includesConfigEdits)
            {
                sb.Append("\n- Config edits");
            }
            if (metadata.includesLibraries)
            {
                sb.Append("\n- Code library");
            }
            if (metadata.includesTextures)
            {
                sb.Append("\n- Textures");
            }
            if (metadata.includesLocalizations)
            {
                sb.Append("\n- Localization");
            }
            if (metadata.includesLocalizationEdits)
            {
                sb.Append("\n- Localization edits");
            }
            if (metadata.includesAssetBundles)
            {
                sb.Append("\n- Assets");
            }
            buttonMetadata.tooltipContent = sb.ToString();
            buttonMetadata.OverrideHue(metadata.colorHue);
            buttonMetadata.tooltipColorCustom = true;
            // The tooltip is tinted with the mod's color at 0.3 alpha.
            buttonMetadata.tooltipColor = metadata.color.WithAlpha(0.3f);

            labelName.text = metadata.name;
            labelDesc.text = metadata.desc;
            labelVersion.text = metadata.ver;
            labelSource.text = $"{source}\n{path}";

            string url = metadata.url;
            bool urlValid = !string.IsNullOrEmpty(url);
            // With no url, the link button is hidden and its callback is left as it was; otherwise
            // the callback is rebound to open this url.
            buttonLink.gameObject.SetActive(urlValid);
            if (urlValid)
            {
                UIHelper.ReplaceCallbackObject(ref buttonLink.callbackOnClick, OnLinkClick, url);
                buttonLink.tooltipContent = url;
            }
        }

        // Redraws the selection frames so the newly chosen entry is marked.
        RefreshSelections();
    }

    /// <summary>
    /// Ignores null, non-string and empty arguments.
    /// </summary>
    private void OnLinkClick(object arg)
    {
        string url = arg as string;
        if (!string.IsNullOrEmpty(url))
        {
            ExternalLinkHelper.OpenCustomURL(url);
        }
    }

    /// <summary>
    /// With no selected mod or no warnings, the index resets to 0. Otherwise
    /// UtilityMath.OffsetAndWrap moves it according to the direction flag, and the tooltip is
    /// rebuilt.
    /// </summary>
    private void OnNextWarning(bool forward)
    {
        var modSelected = GetMetadataSelected();
        if (modSelected != null && modSelected.warnings != null && modSelected.warnings.Count > 0)
        {
            indexModWarning = UtilityMath.OffsetAndWrap(indexModWarning, forward, modSelected.warnings);
        }
        else
        {
            indexModWarning = 0;
        }

        RefreshWarnings();

        // Turning the button object off and then on runs its Unity disable and enable handlers
        // again after the tooltip text has changed.
        buttonWarning.gameObject.SetActive(false);
        buttonWarning.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the warning button only when the selected mod has warnings, and rebuilds its tooltip
    /// from the warning at indexModWarning. The header counts from 1, so index 0 of 3 warnings
    /// reads "Warning 1/3".
    /// </summary>
    private void RefreshWarnings()
    {
        var modSelected = GetMetadataSelected();
        bool hasWarnings = modSelected != null && modSelected.warnings != null && modSelected.warnings.Count > 0;
        buttonWarning.gameObject.SetActive(hasWarnings);

        if (hasWarnings)
        {
            sbWarning.Clear();
            sbWarning.Append("[aa]◄ LMB | RMB ►[ff]\n\n");

            // An index out of range for the list yields a fallback message instead of throwing.
            bool indexValid = UtilityMath.IsValidIndex(indexModWarning, modSelected.warnings);
            if (!indexValid)
            {
                sbWarning.Append("Can't find details for this warning index");
            }
            else
            {
                var warningData = modSelected.warnings[indexModWarning];
                sbWarning.Append(warningData.message);
            }

            labelWarningCount.text = modSelected.warnings.Count.ToString();
            buttonWarning.tooltipHeader = string.Format("Warning {0}/{1}", indexModWarning + 1, modSelected.warnings.Count);
            buttonWarning.tooltipContent = sbWarning.ToString();
        }
    }

    /// <summary>
    /// Toggles a mod by editing its override in ModManager.config; a mod without an override counts
    /// as enabled. With no override, an entry with enabled set to false is added. Clicking again
    /// finds that disabled entry and removes it, returning to the default. An existing override
    /// with enabled set to true is flipped to false in place.
    /// </summary>
    private void OnModToggled(object arg)
    {
        string id = arg as string;
        if (id == null) { return; }

        var config = ModManager.config;
        int indexOverride = -1;
        ModConfigEntry entry = null;
        bool current = true;

        if (config != null && config.overrides != null)
        {
            for (int i = 0; i < config.overrides.Count; i++)
            {
                var entryCheck = config.overrides[i];
                // Ids are matched here with ordinal, case-sensitive comparison, and only the first
                // match is used.
                if (entryCheck != null && entryCheck.id.Equals(id, System.StringComparison.Ordinal))
                {
                    indexOverride = i;
                    entry = entryCheck;
                    current = entry.enabled;
                    break;
                }
            }
        }

        if (current)
        {
            if (entry != null)
            {
                entry.enabled = false;
            }
            else
            {
                // Creates the config and its override list on demand before the first override is
                // added.
                if (config == null)
                {
                    config = new ModConfig();
                    ModManager.config = config;
                }
                if (config.overrides == null)
                {
                    config.overrides = new List<ModConfigEntry>();
                }

                entry = new ModConfigEntry
                {
                    id = id,
                    enabled = false
                };
                config.overrides.Add(entry);
            }
        }
        else
        {
            // Reached only when a matching disabled override was found, so config, its list and
            // indexOverride are all set.
            config.overrides.RemoveAt(indexOverride);
        }

        // The config is saved on every toggle. RefreshSelections then marks how the pending state
        // differs from the last load.
        ModManager.SaveConfig();
        RefreshSelections();
    }

    /// <summary>
    /// Recomputes each entry's visual state from the current config without rebuilding the list.
    /// </summary>
    private void RefreshSelections()
    {
        // Config may have changed, get the newest one
        var config = ModManager.config;
        // The count is read once, and configOverrideValid decides whether the inner loop runs.
        int configOverrideCount = config != null && config.overrides != null ? config.overrides.Count : 0;
        bool configOverrideValid = config?.overrides != null && configOverrideCount > 0;

        bool anyChanges = false;

        foreach (var kvp in instancesAll)
        {
            string id = kvp.Key;
            if (string.IsNullOrEmpty(id)) { continue; }

            var instance = kvp.Value;
            if (instance == null) { continue; }
            if (instance.metadataPreload == null) { continue; }
            if (instance.metadataPreload.metadata == null) { continue; }

            // Update whether this entry is selected or not (hollow substitute for face down/up display)

            bool matchesSelection = id == idSelectedLast;
            instance.spriteSelectionFrame.gameObject.SetActive(matchesSelection);

            // Update whether entry is enabled/disabled

            var modHolder = instance.metadataPreload;
            string mdId = modHolder.metadata.id;

            // Assume the entry is enabled unless a matching override disables it
            bool enabledCurrent = true;
            if (configOverrideValid)
            {
                for (int i = 0; i < configOverrideCount; i++)
                {
                    var entry = config.overrides[i];
                    if (entry == null) { continue; }
                    // Ids are compared ignoring case here, and only a disabled override changes
                    // the result; an enabled override or no override leaves the mod enabled.
                    if (string.Equals(entry.id, mdId, System.StringComparison.OrdinalIgnoreCase) && !entry.enabled)
                    {
                        enabledCurrent = false;
                        break;
                    }
                }
            }

            instance.buttonToggle.TryGetSprite(0).spriteName = enabledCurrent ? "s_toggle_on" : "s_toggle_off";
            // The fade follows the state at the last load, not the pending toggle.
            instance.widgetActiveFade.alpha = modHolder.enabledDuringLastLoad ? colorBackgroundEnabled.a : colorBackgroundDisabled.a;

            // For example, a mod loaded enabled and now toggled off shows the off toggle plus an
            // on marker for its load state, and the unsaved-changes label appears.
            bool selectionChanged = modHolder.enabledDuringLastLoad != enabledCurrent;
            instance.spriteSelectionOnLoad.gameObject.SetActive(selectionChanged);
            if (selectionChanged)
            {
                instance.spriteSelectionOnLoad.spriteName = modHolder.enabledDuringLastLoad ? "s_toggle_on" : "s_toggle_off";
                anyChanges = true;
            }
        }

        labelUnsavedChanges.gameObject.SetActive(anyChanges);
    }

    private void OnLoad()
    {
        // Opens a confirmation dialog with the apply header and text, passing
        // ModManager.LoadModsOutsideStartup as its callback.
        CIViewDialogConfirmation.ins.Open(
            DataManagerText.GetText("ui_pause", "mods_dialog_apply_header"),
            DataManagerText.GetText("ui_pause", "mods_dialog_apply_text"),
            ModManager.LoadModsOutsideStartup,
            null);
    }

    private void OnPath()
    {
        try
        {
            string path = DataPathHelper.GetModsFolder(ModFolderType.User);
            Application.OpenURL($@"file://{path}");
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void OnWorkshop()
    {
        Debug.Log("Attempting to open Steam Workshop");
        Application.OpenURL("https://steamcommunity.com/app/STEAM_APP_ID/workshop/");
    }
}
