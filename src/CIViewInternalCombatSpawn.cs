/*
 * Developer-mode spawner panel for combat. It lists unit presets or unit groups and lets the user
 * pick faction, branch, AI behavior, targeting profile, quality, livery, rotation and squad grade,
 * then spawns one unit or a whole squad at the game cursor. UpdateInactive and UpdateActive open
 * and close it with Keypad7 or Home, and only in developer mode while combat is not simulating;
 * keyboard shortcuts call the same handlers as the buttons. Each change handler updates a private
 * selection field and then calls its redraw method, and the preview text and spawn markers are
 * rebuilt from those fields. Generated part descriptions are cached per preset key so a later
 * spawn reuses them, and spawned squads are recorded by persistent ID so they can be erased newest
 * first.
 */
using System;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cinemachine;
using Sirenix.OdinInspector;
using UnityEngine.Timeline;

public class CIViewInternalCombatSpawn : CIView, IViewScaled
{
    /// <summary>
    /// Set in Awake to the instance that last woke; ForceRegenerate and IsSafe reach the panel
    /// through it.
    /// </summary>
    public static CIViewInternalCombatSpawn ins;

    /// <summary>
    /// Shown only in unit mode. RefreshListCurrent activates these when squadMode is false and
    /// holdersSquads when it is true, and it skips null entries in both lists.
    /// </summary>
    public List<GameObject> holdersUnits;

    public List<GameObject> holdersSquads;

    public UIWidget widgetTop;

    public UIWidget widgetBottom;

    public CIBar barLevel;

    public CIButton buttonExit;

    public CIButton buttonSpawnSquad;

    public CIButton buttonEraseSquad;

    public UILabel labelEraseSquad;

    public CIButton buttonToggleMode;

    public CIButton buttonSpawnUnit;

    public CIButton buttonGenerate;

    public CIButton buttonLanding;

    public CIButton buttonFilterAll;

    public CIButton buttonFilterGeneric;

    public CIButton buttonFilterCustom;

    public CIButton buttonFilterIntro;

    public CIButton buttonFilterPromo;

    public CIButton buttonFilterTest;

    public CIButton buttonFilterVehicle;

    public UILabel labelDesc;

    /// <summary>
    /// Each field's left and right buttons are wired in Start to a change handler, passing false
    /// for backward and true for forward. The field's label is written by the matching Redraw
    /// method.
    /// </summary>
    public CIHelperFieldBasic fieldFaction, fieldBranch, fieldBehavior, fieldProfile,
        fieldQuality, fieldLivery, fieldRotation, fieldSquadGrade;

    /// <summary>
    /// Preview of the chosen livery's three slots, with their colors, material icons and smoothness
    /// and metalness values. OnLiveryPreviewChange fills it, and it is hidden whenever no livery
    /// resolves.
    /// </summary>
    public GameObject holderLiveryPreview;

    public UISprite spriteLiveryColorPrimary, spriteLiveryColorSecondary, spriteLiveryColorTertiary,
        spriteLiveryMaterialPrimary, spriteLiveryMaterialSecondary, spriteLiveryMaterialTertiary;

    public UILabel labelLiverySmoothnessPrimary, labelLiverySmoothnessSecondary, labelLiverySmoothnessTertiary,
        labelLiveryMetalnessPrimary, labelLiveryMetalnessSecondary, labelLiveryMetalnessTertiary;

    /// <summary>
    /// Maps each preset key to its list entry so RefreshListUnits can scroll back to the selected
    /// preset after a rebuild; it is cleared on every rebuild.
    /// </summary>
    private Dictionary<string, CIScrollViewElement> entriesUnits = new Dictionary<string, CIScrollViewElement>();

    /// <summary>
    /// Same lookup for the squad list, keyed by group key and rebuilt by RefreshListSquads.
    /// </summary>
    private Dictionary<string, CIScrollViewElement> entriesSquads = new Dictionary<string, CIScrollViewElement>();

    /// <summary>
    /// Base local position for both scroll views; RefreshScaling adds a vertical offset that
    /// depends on how many rows fit.
    /// </summary>
    public Vector3 scrollViewPositionBase;

    public CIScrollView scrollViewUnits;

    public CIScrollView scrollViewSquads;

    public GameObject spawnMarkerPrefab;

    /// <summary>
    /// Recolored by OnFactionChange: colorFriendly after switching to Phantoms, colorEnemy after
    /// switching to Invaders.
    /// </summary>
    public List<UISprite> spritesTintable;

    public Color colorFriendly;
    public Color colorEnemy;
    /// <summary>
    /// Generated part descriptions, keyed by unit preset key and then by socket. OnGenerateUnit
    /// writes an entry, OnPreviewRedrawUnit shows it, and OnSpawnUnit passes it to unit creation.
    /// An entry stays until the next generation for the same preset replaces it.
    /// </summary>
    private Dictionary<string, Dictionary<string, DataBlockSavedPart>> generatedDescriptions = new Dictionary<string, Dictionary<string, DataBlockSavedPart>>();

    /// <summary>
    /// When true, OnSpawnUnit assigns landing data and adds a small random delay to the arrival
    /// time. buttonLanding toggles it.
    /// </summary>
    private bool landing;

    /// <summary>
    /// Picks the unit or squad workflow: which list and marker are shown, which preview is drawn,
    /// and what Space and the 1 and 2 keys act on.
    /// </summary>
    private bool squadMode;

    private string squadSelected = string.Empty;

    private string unitSelected = string.Empty;

    /// <summary>
    /// OnFactionChange only ever sets "Invaders" or "Phantoms". The value goes to the pilot and
    /// decides whether a spawned unit is friendly.
    /// </summary>
    private string factionSelected = "Invaders";

    private string branchSelected = "branch_army";

    /// <summary>
    /// Empty means no override, and spawning then uses the preset default. profileSelected follows
    /// the same rule, and an empty livery falls back to an inventory livery derived from branch and
    /// quality.
    /// </summary>
    private string behaviorSelected = string.Empty;

    private string profileSelected = string.Empty;

    /// <summary>
    /// Equipment quality, stepped by OnQualityChange and shown through UnitEquipmentQuality.text.
    /// The label falls back to index 1 when the value is out of range.
    /// </summary>
    private int qualitySelected = 1;

    private string liverySelected = string.Empty;

    /// <summary>
    /// Index into a group's unitsPerGrade; OnSquadGradeChange keeps it between 0 and 2.
    /// </summary>
    private int squadGradeSelected = 0;

    /// <summary>
    /// Only the yaw changes, in 90 degree steps set by OnRotationChange. It is applied to the
    /// markers and to every spawned unit and squad.
    /// </summary>
    private Quaternion spawnRotation = Quaternion.identity;

    /// <summary>
    /// World position used for spawning. It is copied from the cursor only in TryEntry and
    /// RefreshCursor, so the spawn spot stays put until Left Control is held or the rotation
    /// changes.
    /// </summary>
    private Vector3 spawnPosition;

    /// <summary>
    /// Choice lists for the cycling fields. ResetLookups fills the branch, behavior, profile and
    /// livery lists with an empty first entry that means no choice.
    /// </summary>
    private List<string> branchKeys = new List<string>();

    private List<string> behaviorKeys = new List<string>();

    private List<string> profileKeys = new List<string>();

    private List<string> liveryKeys = new List<string>();

    /// <summary>
    /// Preset keys that pass the current filter prefix; RefreshPresetKeys rebuilds it and
    /// RefreshListUnits draws it.
    /// </summary>
    private List<string> presetKeys = new List<string>();

    /// <summary>
    /// Maps a preset key prefix to a filter button; RedrawFilterButtons compares these keys with
    /// filterLast.
    /// </summary>
    private Dictionary<string, CIButton> filterButtons = new Dictionary<string, CIButton>();

    private GameObject spawnMarkerHolder;

    private GameObject spawnMarkerUnit;

    private GameObject spawnMarkerSquadRoot;

    /// <summary>
    /// Ten pooled squad markers. RefreshCursor and OnPreviewRedrawSquad move the first count of
    /// them onto the spawn points.
    /// </summary>
    private List<GameObject> spawnMarkerSquadChildren;

    /// <summary>
    /// Reused buffer for the description text; each preview method clears it before writing.
    /// </summary>
    private StringBuilder sb = new StringBuilder();

    private string colorTagNegative = "[ffaaaa]";

    private string colorTagPositive = "[99ddff]";

    private string colorTagEnd = "[-]";

    /// <summary>
    /// Part preset locks per unit blueprint, mapping socket key to part preset key. OnGenerateUnit
    /// passes the matching set to unit generation, and the generated preview highlights the locked
    /// sockets. Being static, it is shared by every instance.
    /// </summary>
    public static Dictionary<string, Dictionary<string, string>> lockedPartPresetsByBlueprint =
        new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Last applied filter prefix, where null or empty means all presets. RefreshListCurrent
    /// reapplies it when switching back to unit mode.
    /// </summary>
    private string filterLast;

    public bool presetUsed = true;

    /// <summary>
    /// Unit level passed to generation and spawning. barLevel's callback sets it to the slider
    /// value rounded to an integer.
    /// </summary>
    public int level = 1;

    /// <summary>
    /// Material icons chosen by GetSpriteNameForSmoothness from a slot's smoothness.
    /// </summary>
    public string spriteNameMaterialReflective = "icon_customization_coating_reflective";
    public string spriteNameMaterialNormal = "icon_customization_coating_normal";
    public string spriteNameMaterialMatte = "icon_customization_coating_matte";

    /// <summary>
    /// Input context entered while the panel is open. UpdateActive only reacts to keys when this
    /// context has input available.
    /// </summary>
    private static string inputContext = "CombatSpawner";

    // Persistent IDs of the units of each spawned squad, used to erase the last spawned squad
    private static List<List<int>> unitSquadSpawnLookups = new List<List<int>>();

    /// <summary>
    /// True only while an instance has registered itself in ins and the application is playing.
    /// </summary>
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    /// <summary>
    /// Registers this instance as ins after the base setup has run.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    /// <summary>
    /// Rebuilds the choice lists from loaded data. Each list gets an empty string first, which the
    /// redraw methods treat as no selection. A branch or livery list is left as it was when its
    /// data dictionary is null. It ends by registering the filter prefixes and selecting presets
    /// with the generic_ prefix.
    /// </summary>
    private void ResetLookups()
    {
        // Branches
        {
            var dictionary = DataMultiLinker<DataContainerOverworldFactionBranch>.data;
            if (dictionary != null)
            {
                branchKeys.Clear();
                branchKeys.Add(string.Empty);
                branchKeys.AddRange(dictionary.Keys.ToList());
            }
        }

        // Liveries
        {
            var dictionary = DataMultiLinker<DataContainerUnitLiveryPreset>.data;
            if (dictionary != null)
            {
                liveryKeys.Clear();
                liveryKeys.Add(string.Empty);
                liveryKeys.AddRange(dictionary.Keys.ToList());
            }
        }

        // Behaviors
        {
            var list = DataShortcuts.ai.unitBehaviors.ToList();
            if (list != null)
            {
                behaviorKeys.Clear();
                behaviorKeys.Add(string.Empty);
                behaviorKeys.AddRange(list);
            }
        }

        // Profiles
        {
            var list = DataMultiLinker<DataContainerAITargetingProfile>.data.Keys.ToList();
            if (list != null)
            {
                profileKeys.Clear();
                profileKeys.Add(string.Empty);
                profileKeys.AddRange(list);
            }
        }

        // Filters
        {
            // RedrawFilterButtons disables the button whose key equals filterLast. A key here
            // therefore only marks its button active when it equals the prefix that button passes
            // to OnFilter in Start.
            filterButtons.Clear();
            filterButtons.Add("generic_", buttonFilterGeneric);
            filterButtons.Add("intro_", buttonFilterIntro);
            filterButtons.Add("custom_", buttonFilterCustom);
            filterButtons.Add("test_", buttonFilterTest);
            filterButtons.Add("promo_", buttonFilterPromo);
            filterButtons.Add("vhc_", buttonFilterVehicle);
            RefreshPresetKeys("generic_");
        }
    }

    /// <summary>
    /// Rebuilds presetKeys from every unit preset key, keeping only keys that start with filter, or
    /// all keys when filter is null or empty. For example, filter "vhc_" keeps any key beginning
    /// with "vhc_" and drops keys beginning with "generic_". The filter is remembered in filterLast
    /// for later reuse.
    /// </summary>
    private void RefreshPresetKeys(string filter)
    {
        presetKeys.Clear();
        filterLast = filter;

        if (!String.IsNullOrEmpty(filter))
        {
            foreach (var kvp in DataMultiLinker<DataContainerUnitPreset>.data)
            {
                if (kvp.Key.StartsWith(filter))
                {
                    presetKeys.Add(kvp.Key);
                }
            }
        }
        else
        {
            foreach (var kvp in DataMultiLinker<DataContainerUnitPreset>.data)
            {
                presetKeys.Add(kvp.Key);
            }
        }
    }

    /// <summary>
    /// Handler for the filter buttons. The argument is the prefix string, or null for the All
    /// button, which makes RefreshPresetKeys include every preset.
    /// </summary>
    private void OnFilter(object arg)
    {
        string filter = arg as string;
        RefreshPresetKeys(filter);
        RedrawFilterButtons();
        RefreshListUnits();
    }

    /// <summary>
    /// Disables the button of the active filter so it reads as selected, and enables
    /// buttonFilterAll only when some filter is active. With filterLast null, every filter button
    /// is enabled and All is disabled.
    /// </summary>
    private void RedrawFilterButtons()
    {
        bool anyEnabled = false;

        foreach (KeyValuePair<string, CIButton> kvp in filterButtons)
        {
            bool isActiveFilter = kvp.Key == filterLast;

            kvp.Value.available = !isActiveFilter;

            if (isActiveFilter)
                anyEnabled = true;
        }

        buttonFilterAll.available = anyEnabled;
    }

    /// <summary>
    /// Wires every button and field to its handler, builds the spawn marker hierarchy and draws the
    /// initial field labels. ResetLookups runs first so the cycling fields have lists before any
    /// click arrives.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        ResetLookups();
        barLevel.ForceValue(0f);
        // The adjustment callback keeps level equal to the slider value rounded to the nearest
        // integer.
        barLevel.callbackOnAdjustment = new UICallback (delegate(float value) {level = Mathf.RoundToInt(value);}, 0f);
        buttonLanding.UpdateToggle(landing);
        // SetToggle flips landing through the ref and updates the button's toggle display to
        // match.
        buttonLanding.callbackOnClick = new UICallback(delegate { buttonLanding.SetToggle(ref landing, !landing); });
        buttonExit.callbackOnClick = new UICallback(delegate { TryExit(); });
        buttonSpawnSquad.callbackOnClick = new UICallback (OnSpawnSquad);
        buttonEraseSquad.callbackOnClick = new UICallback (OnEraseLastSquad);
        buttonSpawnUnit.callbackOnClick = new UICallback (OnSpawnUnit);
        buttonGenerate.callbackOnClick = new UICallback (OnGenerateUnit);
        buttonToggleMode.callbackOnClick = new UICallback (ToggleMode);
        fieldFaction.buttonLeft.callbackOnClick = new UICallback (OnFactionChange);
        fieldFaction.buttonRight.callbackOnClick = new UICallback (OnFactionChange);
        fieldBranch.buttonLeft.callbackOnClick = new UICallback (OnBranchChange, false);
        fieldBranch.buttonRight.callbackOnClick = new UICallback (OnBranchChange, true);
        fieldBehavior.buttonLeft.callbackOnClick = new UICallback(OnBehaviorChange, false);
        fieldBehavior.buttonRight.callbackOnClick = new UICallback(OnBehaviorChange, true);
        fieldProfile.buttonLeft.callbackOnClick = new UICallback(OnProfileChange, false);
        fieldProfile.buttonRight.callbackOnClick = new UICallback(OnProfileChange, true);
        fieldQuality.buttonLeft.callbackOnClick = new UICallback(OnQualityChange, false);
        fieldQuality.buttonRight.callbackOnClick = new UICallback(OnQualityChange, true);
        fieldLivery.buttonLeft.callbackOnClick = new UICallback(OnLiveryChange, false);
        fieldLivery.buttonRight.callbackOnClick = new UICallback(OnLiveryChange, true);
        fieldRotation.buttonLeft.callbackOnClick = new UICallback (OnRotationChange, false);
        fieldRotation.buttonRight.callbackOnClick = new UICallback (OnRotationChange, true);
        fieldSquadGrade.buttonLeft.callbackOnClick = new UICallback (OnSquadGradeChange, false);
        fieldSquadGrade.buttonRight.callbackOnClick = new UICallback (OnSquadGradeChange, true);
        buttonFilterAll.callbackOnClick = new UICallback(OnFilter, null);
        buttonFilterCustom.callbackOnClick = new UICallback(OnFilter, "custom_");
        buttonFilterGeneric.callbackOnClick = new UICallback(OnFilter, "generic_");
        buttonFilterIntro.callbackOnClick = new UICallback(OnFilter, "ftue_");
        buttonFilterPromo.callbackOnClick = new UICallback(OnFilter, "promo_");
        buttonFilterTest.callbackOnClick = new UICallback(OnFilter, "test_");
        buttonFilterVehicle.callbackOnClick = new UICallback(OnFilter, "vhc_");

        // Marker hierarchy: a root holder that TryEntry and TryExit show and hide, one unit
        // marker, and a squad root with ten child markers.
        spawnMarkerHolder = new GameObject("UI_Debug_Holders");

        UtilityTransform.SetLocalTransformationToZero(spawnMarkerHolder.transform);

        spawnMarkerUnit = Instantiate<GameObject>(spawnMarkerPrefab, spawnMarkerHolder.transform);

        UtilityTransform.SetLocalTransformationToZero(spawnMarkerUnit.transform);

        spawnMarkerUnit.name = "SpawnMarkerUnit";

        spawnMarkerUnit.SetActive(false);

        spawnMarkerSquadRoot = new GameObject("SpawnMarkerSquad_Root");

        spawnMarkerSquadRoot.transform.parent = spawnMarkerHolder.transform;

        UtilityTransform.SetLocalTransformationToZero(spawnMarkerSquadRoot.transform);

        spawnMarkerSquadRoot.SetActive(false);

        spawnMarkerSquadChildren = new List<GameObject>();

        // Markers start spaced one unit apart along local X by index, 0 to 9. RefreshCursor later
        // places the used ones on spawn group points in world space.
        for (int i = 0; i < 10; i++)
        {
            GameObject holderSquadMarker = Instantiate<GameObject>(spawnMarkerPrefab, spawnMarkerSquadRoot.transform);

            UtilityTransform.SetLocalTransformationToZero(holderSquadMarker.transform);

            UtilityTransform.SetPositionLocalX(holderSquadMarker.transform, (float)i);

            holderSquadMarker.name = string.Format("SpawnMarkerSquad_{0}", i);

            holderSquadMarker.SetActive(false);

            spawnMarkerSquadChildren.Add(holderSquadMarker);
        }

        // Draws the initial labels. OnRotationRedraw also calls RefreshCursor, so the markers must
        // already exist at this point.
        OnFactionRedraw();
        OnBranchRedraw();
        OnBehaviorRedraw();
        OnProfileRedraw();
        OnQualityRedraw();
        OnLiveryRedraw();
        OnRotationRedraw();
        OnSquadGradeRedraw();
    }

    /// <summary>
    /// Opens the panel; repeated calls while it is already entered do nothing. After the base entry
    /// it rebuilds the current list, shows the markers at the cursor and enters the panel's input
    /// context so its shortcuts take effect.
    /// </summary>
    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();

        // Redraw current tab

        RefreshListCurrent();

        // Record initial position of the marker - it'll be updated when it becomes visible

        spawnPosition = GameCursorSystem.GetCursorVisibilityHolder().transform.position;

        // Update marker

        spawnMarkerHolder.SetActive(true);
        RefreshCursor();

        InputHelper.EnterInputContext(inputContext);

        // The build info view is asked to refresh its position whenever this panel opens or
        // closes.
        CIViewInternalBuildInfo.ins.RefreshPosition();
    }

    /// <summary>
    /// Mirror of TryEntry, and only when the panel is entered: it hides the markers and leaves the
    /// input context.
    /// </summary>
    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        spawnMarkerHolder.SetActive(false);

        InputHelper.ExitInputContext(inputContext);

        CIViewInternalBuildInfo.ins.RefreshPosition();
    }

    /// <summary>
    /// The panel reacts to input only in developer mode and while combat is not simulating.
    /// </summary>
    private bool IsAvailable => DataShortcuts.debug.developerMode && !Contexts.sharedInstance.combat.Simulating;

    /// <summary>
    /// While the panel is closed, listens for Keypad7 or Home, and only when the main combat input
    /// context has input available.
    /// </summary>
    protected override void UpdateInactive()
    {
        if (!IsAvailable || !InputHelper.IsInputAvailableInContext("CombatMain"))
            return;

        if (Input.GetKeyDown(KeyCode.Keypad7) || Input.GetKeyDown(KeyCode.Home))
            TryEntry();
    }

    /// <summary>
    /// While the panel is open, handles the shortcut keys below. The checks are independent, so
    /// after Escape or a toggle key closes the panel, the remaining checks still run in the same
    /// frame.
    /// </summary>
    protected override void UpdateActive()
    {
        if (!IsAvailable || !InputHelper.IsInputAvailableInContext(inputContext))
            return;

        if (Input.GetKeyDown(KeyCode.Keypad7) ||
            Input.GetKeyDown(KeyCode.Home) ||
            Input.GetKeyDown(KeyCode.Escape))
        {
            TryExit();
        }

        // Holding Left Control makes the markers and spawn position follow the cursor every frame;
        // otherwise they stay where they were last refreshed.
        if (Input.GetKey(KeyCode.LeftControl))
            RefreshCursor();

        // Q rotates backward and E forward by 90 degrees. When both are pressed in the same frame,
        // E wins because the argument checks E.
        if (Input.GetKeyDown(KeyCode.Q) ||
            Input.GetKeyDown(KeyCode.E))
        {
            OnRotationChange(Input.GetKeyDown(KeyCode.E));
        }

        if (Input.GetKeyDown(KeyCode.Tab))
            ToggleMode();

        // 1 steps backward and 2 forward. They act on the squad grade in squad mode and on quality
        // otherwise.
        if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Alpha2))
        {
            if (squadMode)
                OnSquadGradeChange(Input.GetKeyDown(KeyCode.Alpha2));
            else
                OnQualityChange(Input.GetKeyDown(KeyCode.Alpha2));
        }

        // GetKeyDown: each press of Space spawns once, a squad in squad mode or a unit otherwise.
        // Unit spawning also exits the view first.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (squadMode)
                OnSpawnSquad();
            else
                OnSpawnUnit();
        }
    }

    /// <summary>
    /// Copies the cursor position into the markers and spawnPosition and applies spawnRotation. In
    /// squad mode it then hides every squad marker and shows one per unit the selected grade would
    /// spawn, placed on the virtual spawn group points. Nothing is shown when the group, grade or
    /// units list is missing.
    /// </summary>
    private void RefreshCursor()
    {
        spawnMarkerUnit.transform.localRotation = spawnRotation;

        foreach (GameObject squaddy in spawnMarkerSquadChildren)
            squaddy.transform.localRotation = spawnRotation;

        Vector3 cursorCurrent = GameCursorSystem.GetCursorVisibilityHolder().transform.position;

        spawnMarkerUnit.transform.position = cursorCurrent;
        spawnMarkerSquadRoot.transform.position = cursorCurrent;
        spawnPosition = cursorCurrent;

        if (squadMode)
        {
            foreach (GameObject squaddy in spawnMarkerSquadChildren)
                squaddy.SetActive(false);

            DataContainerCombatUnitGroup group = DataMultiLinker<DataContainerCombatUnitGroup>.GetEntry(squadSelected, false);

            if (group != null && group.unitsPerGrade != null && group.unitsPerGrade.IsValidIndex(squadGradeSelected))
            {
                if (group.unitsPerGrade[squadGradeSelected]?.units != null)
                {
                    DataBlockUnitGroupGrade gradeBlock = group.unitsPerGrade[squadGradeSelected];

                    // Counts the same way as OnSpawnSquad: countMax for random-count resolvers,
                    // countMin otherwise. For example, a random resolver with countMax 3 plus a
                    // fixed one with countMin 2 gives 5 markers.
                    int count = 0;
                    foreach (DataBlockScenarioUnitResolver unit in gradeBlock.units)
                    {
                        if (unit != null)
                            count += unit.countRandom ? unit.countMax : unit.countMin;
                    }

                    var spawnGroup = ScenarioUtility.GetVirtualSpawnGroupAt(spawnPosition, spawnRotation.eulerAngles, count, 1f);

                    if (spawnGroup != null)
                    {
                        // Marker i takes spawn point i. Setting world position and rotation
                        // replaces the index offsets given in Start.
                        for (int i = 0; i < count; i++)
                        {
                            GameObject squaddy = spawnMarkerSquadChildren[i];
                            DataBlockAreaPoint point = spawnGroup.points[i];
                            squaddy.transform.position = point.point;
                            squaddy.transform.rotation = Quaternion.Euler(point.rotation);
                            squaddy.SetActive(true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Static entry point that regenerates the preview description for the selected preset; it does
    /// nothing when no panel instance exists.
    /// </summary>
    public static void ForceRegenerate()
    {
        if (ins != null)
            ins.OnGenerateUnit();
    }

    /// <summary>
    /// Generates an equipment description for the selected preset without spawning, stores it in
    /// generatedDescriptions and redraws the preview. It is skipped during loading, without a save
    /// data key, or while simulating. Livery precedence is the explicitly chosen livery, then an
    /// inventory livery built from branch and quality, then none.
    /// </summary>
    private void OnGenerateUnit()
    {
        GameContext gameContext = Contexts.sharedInstance.game;
        PersistentContext persistentContext = Contexts.sharedInstance.persistent;
        CombatContext combatContext = Contexts.sharedInstance.combat;

        if (gameContext.isLoadingInProgress || !persistentContext.hasDataKeySave || combatContext.Simulating)
            return;

        Debug.LogWarning("Generating unit using preset " + unitSelected);

        DataContainerUnitPreset preset = DataMultiLinker<DataContainerUnitPreset>.GetEntry(unitSelected);

        if (preset == null)
            return;

        DataContainerOverworldFactionBranch branch =
            DataMultiLinker<DataContainerOverworldFactionBranch>.GetEntry(branchSelected, false);

        DataContainerUnitLiveryPreset liveryPreset = null;

        if (!String.IsNullOrEmpty(liverySelected))
        {
            liveryPreset = DataMultiLinker<DataContainerUnitLiveryPreset>.GetEntry(liverySelected, false);
        }
        else if (branch != null)
        {
            // Attempt to use the appropriate livery package from inventory based on faction branch
            string branchKeyStripped = branch.key.Replace("branch_", string.Empty);

            // For example, branch "branch_army" with quality 2 gives the key "inv_army_g2".
            // Quality 3 or more gives g3, and anything below 2 gives g1.
            string tierKeyStripped = qualitySelected >= 3 ? "g3" : qualitySelected == 2 ? "g2" : "g1";

            string liveryKey = "inv_" + branchKeyStripped + "_" + tierKeyStripped;

            Debug.Log("Attempting to select appropriate fallback livery: " + liveryKey);

            liveryPreset = DataMultiLinker<DataContainerUnitLiveryPreset>.GetEntry(liveryKey, false);
        }

        // Locks for this preset's blueprint, if any, are forwarded to generation; otherwise null
        // is passed.
        Dictionary<string, string> matchingPartPresetLocks = null;

        if (lockedPartPresetsByBlueprint.TryGetValue(preset.blueprintProcessed, out Dictionary<string, string> matchingLocks))
        {
            matchingPartPresetLocks = matchingLocks;
        }

        var unitDescription = UnitUtilities.CreatePersistentUnitDescription(preset, level, false, false, branch, liveryPreset, null, 
            qualitySelected, false, matchingPartPresetLocks);

        // Replaces any earlier description for the same preset, so the preview and the next spawn
        // both use the newest one.
        if (generatedDescriptions.ContainsKey(unitSelected))
            generatedDescriptions[unitSelected] = unitDescription;
        else 
            generatedDescriptions.Add(unitSelected, unitDescription);

        OnPreviewRedraw();
    }

    /// <summary>
    /// Spawns the selected group at the selected grade through ScenarioUtility and records the new
    /// units' persistent IDs as one entry on the erase stack. It logs and stops when the grade
    /// index is invalid or has no units list. The spawn group size is computed with the same count
    /// rule the markers use.
    /// </summary>
    private void OnSpawnSquad()
    {
        DataContainerCombatUnitGroup group = DataMultiLinker<DataContainerCombatUnitGroup>.GetEntry(squadSelected);

        if (group == null)
            return;

        int grade = squadGradeSelected;

        if (group.unitsPerGrade == null || !group.unitsPerGrade.IsValidIndex(grade) || group.unitsPerGrade[grade]?.units == null)
        {
            Debug.LogWarning($"Failed to spawn squad: no grade {grade} available on group {squadSelected}");
            return;
        }

        DataBlockUnitGroupGrade gradeBlock = group.unitsPerGrade[grade];

        int count = 0;
        foreach (DataBlockScenarioUnitResolver unit in gradeBlock.units)
        {
            if (unit != null)
                count += unit.countRandom ? unit.countMax : unit.countMin;
        }

        var spawnGroup = ScenarioUtility.GetVirtualSpawnGroupAt(spawnPosition, spawnRotation.eulerAngles, count, 1f);
        // Only the group key, grade, level, spawn points and selected branch go into activation;
        // the faction field is not used here.
        var units = ScenarioUtility.ActivateNewExternalUnitGroup(group.key, null, grade, level, spawnGroup, branchSelected);

        // Nothing is recorded when activation returns null, so the erase count only covers squads
        // that actually spawned.
        if (units != null)
        {
            List<int> idsOfSquad = new List<int>();

            foreach (PersistentEntity unit in units)
                idsOfSquad.Add(unit.id.id);

            unitSquadSpawnLookups.Add(idsOfSquad);
        }

        RedrawEraseButton();
    }

    /// <summary>
    /// The label shows how many squads can be erased, for example "Erase squad 3" after three
    /// spawns. With none recorded, the button is disabled.
    /// </summary>
    private void RedrawEraseButton()
    {
        int count = unitSquadSpawnLookups.Count;
        if (count > 0)
        {
            labelEraseSquad.text = $"Erase squad {count}";
            buttonEraseSquad.available = true;
        }
        else
        {
            labelEraseSquad.text = "...";
            buttonEraseSquad.available = false;
        }
    }

    /// <summary>
    /// Pops the newest recorded squad and erases each of its units by looking up the combat entity
    /// linked to each persistent ID, then refreshes the button. An empty stack does nothing.
    /// </summary>
    private void OnEraseLastSquad()
    { 
        if (unitSquadSpawnLookups == null || unitSquadSpawnLookups.Count == 0)
            return;

        int indexLast = unitSquadSpawnLookups.Count - 1;
        foreach (int id in unitSquadSpawnLookups[indexLast])
        {
            PersistentEntity persistentEntityD = IDUtility.GetPersistentEntity(id);
            CombatEntity combatEntity = IDUtility.GetLinkedCombatEntity(persistentEntityD);
            Debug.Log($"Erasing unit {persistentEntityD.ToLog()}/{combatEntity.ToLog()}");
            UnitUtilities.EraseUnit(combatEntity);
        }

        // The entry is removed only after all of its units are erased, keeping the stack count and
        // the erase label in step.
        unitSquadSpawnLookups.RemoveAt(indexLast);

        RedrawEraseButton();
    }

    /// <summary>
    /// Spawns one unit from the selected preset at spawnPosition, closing the panel first. The
    /// steps run in order: persistent unit, pilot, combat unit, combat registration, charges, AI
    /// keys, arrival time, deployment flag and preset functions, then optional landing. It stops
    /// early when loading, without a save key, while simulating, or when the preset, unit or pilot
    /// is missing.
    /// </summary>
    private void OnSpawnUnit()
    {
        GameContext gameContext = Contexts.sharedInstance.game;
        PersistentContext persistentContext = Contexts.sharedInstance.persistent;
        CombatContext combatContext = Contexts.sharedInstance.combat;

        if (gameContext.isLoadingInProgress || !persistentContext.hasDataKeySave || combatContext.Simulating)
            return;

        Debug.LogWarning("Spawning unit using preset " + unitSelected);

        TryExit();

        // Create initial persistent unit

        DataContainerUnitPreset preset = DataMultiLinker<DataContainerUnitPreset>.GetEntry(unitSelected);

        if (preset == null)
            return;

        // The "spawned_" prefix plus the preset key is passed through
        // GetSafePersistentInternalName before being used as the internal name.
        string internalName = "spawned_" + unitSelected;

        internalName = UnitUtilities.GetSafePersistentInternalName(internalName);

        // The unit is tied to the current combat site's internal name when the persistent context
        // has a site link; otherwise siteName is null.
        PersistentEntity siteEntity = persistentContext.hasCombatSiteLink
            ? persistentContext.GetEntityWithId(persistentContext.combatSiteLink.persistentID)
            : null;

        string siteName = siteEntity?.nameInternal.s;

        DataContainerOverworldFactionBranch branch = DataMultiLinker<DataContainerOverworldFactionBranch>.GetEntry(branchSelected);

        int quality = qualitySelected;

        // Uses the description from the last Generate for this preset, if there is one; otherwise
        // the creation call gets null.
        if (!generatedDescriptions.TryGetValue(unitSelected, out var description))
        {
            description = null;
        }

        PersistentEntity persistentUnit = UnitUtilities.CreatePersistentUnit(
            preset, internalName, level, siteName, branch, 
            null, quality, false, description);

        if (persistentUnit == null)
            return;

        // Create pilot - this can be skipped but CIs could miss some data

        UnitIdentification id = persistentUnit.unitIdentification;
        // The identification override depends on quality, so quality 2 gives "generic_r2"; the
        // other identification fields are kept as they were.
        string idOverride = $"generic_r{qualitySelected}";

        persistentUnit.ReplaceUnitIdentification(id.nameSerial, id.nameIndex, id.nameOverride, idOverride);

        // The pilot is created for the selected faction and linked to the new persistent unit.
        PersistentEntity persistentPilot = UnitUtilities.CreatePilotEntity(true, factionSelected, null, persistentUnit);

        if (persistentPilot == null)
            return;

        // Create combat unit

        bool isFriendly = CombatUIUtility.IsFactionFriendly(factionSelected);
        // Friendliness comes from the faction field, and the last two arguments are always
        // opposites of each other.
        CombatEntity combatUnit = UnitUtilities.CreateCombatUnit(persistentUnit, spawnPosition, spawnRotation, isFriendly, !isFriendly);

        // Register unit to combat

        UnitUtilities.RegisterUnitToCombat(persistentUnit);

        // Refuel units and reset charges - but should only make sense for units spawning in debug mode, not external stuff

        ScenarioUtility.RefuelUnitBarrierCharges(new List<PersistentEntity> {persistentUnit});
        ScenarioUtility.ResetUnitPartCharges(persistentUnit);

        // AI might not be attached to an encounter due to dev setup problems - attach the selected one or the preset default

        List<string> aiBehaviorKeys = DataShortcuts.ai.unitBehaviors.ToList();

        // The selected behavior wins only if it is non-empty and still listed in the AI data.
        // Otherwise the preset default is used, and a warning is logged if that is empty too. The
        // targeting profile below follows the same order.
        if (!string.IsNullOrEmpty(behaviorSelected) && aiBehaviorKeys.Contains(behaviorSelected))
        {
            combatUnit.ReplaceAIBehaviorKey(behaviorSelected);
        }
        else if (!string.IsNullOrEmpty(preset.aiBehaviorProcessed))
        {
            combatUnit.ReplaceAIBehaviorKey(preset.aiBehaviorProcessed);
        }
        else
        {
            Debug.LogWarning("Failed to attach AI behavior");
        }

        var aiTargetingProfileKeys = DataMultiLinker<DataContainerAITargetingProfile>.data.Keys.ToList();

        if (!string.IsNullOrEmpty(profileSelected) && aiTargetingProfileKeys.Contains(profileSelected))
        {
            combatUnit.ReplaceAITargetingProfileKey(profileSelected);
        }
        else if (!string.IsNullOrEmpty(preset.aiTargetingProcessed))
        {
            combatUnit.ReplaceAITargetingProfileKey(preset.aiTargetingProcessed);
        }
        else
        {
            Debug.LogWarning("Failed to attach AI targeting profile");
        }
        
        // Spawn external stuff on the unit

        float timeStart = combatContext.hasSimulationTime ? combatContext.simulationTime.f : 0f;
        // Arrival time is the current simulation time, or 0 when there is none yet.
        combatUnit.AddArrivalTime(timeStart);

        persistentUnit.isUnitDeployed = true;

        // Preset functions run after the deployment flag is set and before the overlays refresh;
        // null entries are skipped.
        if (preset.functionsProcessed != null)
        {
            foreach (ICombatFunctionTargeted functionTargeted in preset.functionsProcessed)
            {
                if (functionTargeted != null)
                    functionTargeted.Run(persistentUnit);
            }
        }

        // Overlays are notified that the new unit's eligibility may have changed.
        CIHelperOverlays.OnUnitEligibilityChange(persistentUnit);

        // Apply landing setup

        if (landing)
        {
            // Landing adds a random delay to arrival, between 0 and landingDelayRange clamped to
            // [0, 0.5]. A configured 0.8 therefore still gives at most 0.5.
            ScenarioUtility.AssignLandingData(combatUnit, spawnPosition, spawnRotation);
            combatUnit.ReplaceArrivalTime(timeStart + UnityEngine.Random.Range(0f, 
                Mathf.Clamp(DataShortcuts.anim.landingDelayRange, 0f, 0.5f)));
        }

        // Unit tabs in the combat mode view are redrawn last, after all unit state has been set.
        CIViewCombatMode.ins.RedrawUnitTabs();
    }

    /// <summary>
    /// Rebuilds the preset list from presetKeys, skipping presets that are missing, unlisted or
    /// without a blueprint. Each entry selects its preset key on click and shows the blueprint
    /// class icon. Afterwards the view scrolls back to the selected preset if it is among the new
    /// entries.
    /// </summary>
    private void RefreshListUnits()
    {
        entriesUnits.Clear();
        scrollViewUnits.ClearEntries(true);

        int index = 0;

        foreach (string key in presetKeys)
        {
            DataContainerUnitPreset preset = DataMultiLinker<DataContainerUnitPreset>.GetEntry(key, false);
            if (preset == null)
                continue;

            if (!preset.listed)
                continue;

            DataContainerUnitBlueprint blueprint = DataMultiLinker<DataContainerUnitBlueprint>.GetEntry(preset.blueprintProcessed);
            if (blueprint == null)
                continue;

            CIScrollViewElement entry = UIHelper.CreateUIObject<CIScrollViewElement>(scrollViewUnits.entryPrefab, scrollViewUnits.panel.transform);
            entry.gameObject.name = $"Preset_{index}_{key}";
            entry.callbackOnSelect = new UICallback(OnPresetSelected, key);
            ((CIScrollViewElementSimple)entry).SetText(0, preset.key);
            ((CIScrollViewElementSimple)entry).SetIconSprite(0, blueprint.classIcon);

            scrollViewUnits.entries.Add(entry);
            entriesUnits.Add(key, entry);

            // index only counts entries actually created, so entry object names are numbered
            // consecutively.
            index++;
        }

        string unitSelectedCurrent = unitSelected;

        scrollViewUnits.OnEntryListChanged();

        if (!string.IsNullOrEmpty(unitSelectedCurrent) && entriesUnits.ContainsKey(unitSelectedCurrent))
        {
            CIScrollViewElement element = entriesUnits[unitSelectedCurrent];
            scrollViewUnits.MoveToEntry(element);
        }

        RefreshColliderList();
    }

    /// <summary>
    /// Same rebuild for unit groups, taken from all group data and skipping null, hidden or
    /// unlisted groups. Every entry uses the same icon.
    /// </summary>
    private void RefreshListSquads()
    {
        entriesSquads.Clear();
        scrollViewSquads.ClearEntries(true);

        int index = 0;

        foreach (var kvp in DataMultiLinker<DataContainerCombatUnitGroup>.data)
        {
            DataContainerCombatUnitGroup group = kvp.Value;

            if (group == null)
                continue;

            if (group.hidden)
                continue;

            if (!group.listed)
                continue;

            CIScrollViewElement entry = UIHelper.CreateUIObject<CIScrollViewElement>(scrollViewSquads.entryPrefab, scrollViewSquads.panel.transform);
            entry.gameObject.name = $"Group_{index}_{group.key}";
            entry.callbackOnSelect = new UICallback(OnSquadSelected, group.key);
            ((CIScrollViewElementSimple)entry).SetText(0, group.key);
            ((CIScrollViewElementSimple)entry).SetIconSprite(0, "s_icon_l32_units1");

            scrollViewSquads.entries.Add(entry);
            entriesSquads.Add(group.key, entry);

            index++;
        }

        string squadSelectedCurrent = squadSelected;

        scrollViewSquads.OnEntryListChanged();

        if (!string.IsNullOrEmpty(squadSelectedCurrent) && entriesSquads.ContainsKey(squadSelectedCurrent))
        {
            CIScrollViewElement element = entriesSquads[squadSelectedCurrent];
            scrollViewSquads.MoveToEntry(element);
        }

        RefreshColliderList();
    }

    /// <summary>
    /// Selecting a preset redraws the behavior and profile labels, because empty selections show
    /// that preset's defaults, and then redraws the preview.
    /// </summary>
    private void OnPresetSelected(object arg)
    {
        string selection = arg as string;
        unitSelected = selection;

        OnBehaviorRedraw();
        OnProfileRedraw();

        OnPreviewRedraw();
    }

    private void OnSquadSelected(object arg)
    {
        string selection = arg as string;
        squadSelected = selection;

        DataContainerCombatUnitGroup group =
            DataMultiLinker<DataContainerCombatUnitGroup>.GetEntry(squadSelected);

        // A group with a default branch also sets the branch field, so the next squad spawn uses
        // that branch.
        if (group != null && !String.IsNullOrEmpty(group.factionBranchDefault))
        {
            branchSelected = group.factionBranchDefault;
            OnBranchRedraw();
        }

        OnPreviewRedraw();
    }

    /// <summary>
    /// Flips between Invaders and Phantoms and tints the panel sprites: switching to Phantoms uses
    /// colorFriendly and switching to Invaders uses colorEnemy. Both arrow buttons toggle the same
    /// way.
    /// </summary>
    private void OnFactionChange()
    {
        bool isEnemy = factionSelected.Equals("Invaders");

        Color color = isEnemy ? colorFriendly : colorEnemy;

        factionSelected = isEnemy ? "Phantoms" : "Invaders";

        foreach (UISprite sprite in spritesTintable)
        {
            sprite.color = color;
        }

        OnFactionRedraw();
    }

    private void OnFactionRedraw()
    {
        fieldFaction.labelValue.text = factionSelected;
    }

    /// <summary>
    /// Steps a string selection through keys. Empty or null keys leave both the value and the label
    /// untouched. The current value is found by linear search; if it is absent, the value resets to
    /// the first key, which in the ResetLookups lists is the empty entry. Otherwise
    /// UtilityMath.OffsetAndWrap computes the next index with keys.Count - 1 as the bound, and a
    /// second pass picks that key.
    /// </summary>
    private void OnFieldChange(ref string valueCurrent, bool forward, 
        ICollection<string> keys, Action actionRedraw)
    {
        int indexCurrent = -1;

        if (keys == null || keys.Count == 0)
            return;

        int index = 0;
        foreach (string key in keys)
        {
            if (key == valueCurrent)
            {
                indexCurrent = index;
                break;
            }

            index++;
        }

        if (indexCurrent == -1)
        {
            valueCurrent = keys.First();
        }
        else
        {
            int indexNext = UtilityMath.OffsetAndWrap(indexCurrent, forward, keys.Count - 1);

            index = 0;
            foreach (string key in keys)
            {
                if (index == indexNext)
                {
                    valueCurrent = key;
                    break;
                }

                index++;
            }
        }

        if (actionRedraw != null)
            actionRedraw();
    }

    private void OnBranchChange(bool forward)
    {
        OnFieldChange(ref branchSelected, forward, branchKeys, OnBranchRedraw);
    }

    /// <summary>
    /// Shows the branch name, with " (TR)" added when the key contains "train", and a tooltip with
    /// the key and description. Unknown keys, including the empty entry, show "No branch".
    /// </summary>
    private void OnBranchRedraw()
    {
        DataContainerOverworldFactionBranch branch = DataMultiLinker<DataContainerOverworldFactionBranch>.GetEntry(branchSelected);
        if (branch != null)
        {
            fieldBranch.labelValue.text = branch.textName;

            if (branchSelected.Contains("train"))
                fieldBranch.labelValue.text += " (TR)";

            fieldBranch.buttonPrimary.tooltipContent = $"[aa]Key: " + branchSelected + $"\n\n{branch.textDesc}";
        }
        else
        {
            fieldBranch.labelValue.text = "No branch";
            fieldBranch.buttonPrimary.tooltipContent = "No branch data available";
        }
    }
    
    private void OnBehaviorChange(bool forward)
    {
        OnFieldChange(ref behaviorSelected, forward, behaviorKeys, OnBehaviorRedraw);
    }

    /// <summary>
    /// With no override selected, the label shows the selected preset's default behavior with a
    /// markup prefix, or stays blank when no preset is found.
    /// </summary>
    private void OnBehaviorRedraw()
    {
        if (!String.IsNullOrEmpty(behaviorSelected))
        {
            fieldBehavior.labelValue.text = behaviorSelected;
        }
        else
        { 
            DataContainerUnitPreset preset = DataMultiLinker<DataContainerUnitPreset>.GetEntry(unitSelected);
            if (preset != null)
            {
                fieldBehavior.labelValue.text = $"[aa]" + preset.aiBehaviorProcessed;
            }
            else
            {
                fieldBehavior.labelValue.text = string.Empty;
            }
        }
    }

    private void OnProfileChange(bool forward)
    {
        OnFieldChange(ref profileSelected, forward, profileKeys, OnProfileRedraw);
    }

    /// <summary>
    /// Same as OnBehaviorRedraw, but for the targeting profile.
    /// </summary>
    private void OnProfileRedraw()
    {
        if (!String.IsNullOrEmpty(profileSelected))
        {
            fieldProfile.labelValue.text = profileSelected;
        }
        else
        { 
            DataContainerUnitPreset preset = DataMultiLinker<DataContainerUnitPreset>.GetEntry(unitSelected, false);
            if (preset != null)
            {
                fieldProfile.labelValue.text = $"[aa]" + preset.aiTargetingProcessed;
            }
            else
            {
                fieldProfile.labelValue.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Quality is stepped through UtilityMath.OffsetAndWrap with 5 as the bound, and the label is
    /// then redrawn.
    /// </summary>
    private void OnQualityChange(bool forward)
    {
        qualitySelected = UtilityMath.OffsetAndWrap(qualitySelected, forward, 5);
        OnQualityRedraw();
    }

    private void OnQualityRedraw()
    {
        // Values outside UnitEquipmentQuality.text show the caption at index 1 instead; the stored
        // quality itself is not changed.
        int qualitySelectedClamped = UnitEquipmentQuality.text.IsValidIndex(qualitySelected)
            ? qualitySelected
            : 1;
        string qualityCaption = UnitEquipmentQuality.text[qualitySelectedClamped];
        fieldQuality.labelValue.text = qualityCaption;
    }

    private void OnLiveryChange(bool forward)
    {
        OnFieldChange(ref liverySelected, forward, liveryKeys, OnLiveryRedraw);
    }

    /// <summary>
    /// Shows the chosen livery preset's name, or the raw key in a warning color when no such preset
    /// exists, then previews the equipment livery the preset points to. The empty selection shows
    /// "no livery" and hides the preview.
    /// </summary>
    private void OnLiveryRedraw()
    {
        if (!String.IsNullOrEmpty(liverySelected))
        {
            DataContainerUnitLiveryPreset preset = DataMultiLinker<DataContainerUnitLiveryPreset>.GetEntry(liverySelected, false);
            DataContainerEquipmentLivery livery = DataMultiLinker<DataContainerEquipmentLivery>.GetEntry(preset?.nodeProcessed?.livery, false);

            fieldLivery.labelValue.text = preset != null ? preset.name : "[ff8888]" + liverySelected + "[-]";
            OnLiveryPreviewChange(livery);
        }
        else
        {
            fieldLivery.labelValue.text = "no livery";
            OnLiveryPreviewHide();
        }
    }

    /// <summary>
    /// Fills the preview: each slot's color and material sprites get the slot color at full alpha,
    /// and the material icon follows smoothness. The labels show smoothness (y) and metalness (w)
    /// to one decimal place. A null livery hides the preview instead.
    /// </summary>
    private void OnLiveryPreviewChange(DataContainerEquipmentLivery livery)
    {
        if (livery == null)
        {
            OnLiveryPreviewHide();
            return;
        }

        if (!holderLiveryPreview.activeSelf)
            holderLiveryPreview.SetActive(true);

        spriteLiveryColorPrimary.color = spriteLiveryMaterialPrimary.color = livery.colorPrimary.WithAlpha(1f);
        spriteLiveryColorSecondary.color = spriteLiveryMaterialSecondary.color = livery.colorSecondary.WithAlpha(1f);
        spriteLiveryColorTertiary.color = spriteLiveryMaterialTertiary.color = livery.colorTertiary.WithAlpha(1f);

        spriteLiveryMaterialPrimary.spriteName = GetSpriteNameForSmoothness(livery.materialPrimary.y);
        spriteLiveryMaterialSecondary.spriteName = GetSpriteNameForSmoothness(livery.materialSecondary.y);
        spriteLiveryMaterialTertiary.spriteName = GetSpriteNameForSmoothness(livery.materialTertiary.y);

        labelLiverySmoothnessPrimary.text = livery.materialPrimary.y.ToString("F1");
        labelLiverySmoothnessSecondary.text = livery.materialSecondary.y.ToString("F1");
        labelLiverySmoothnessTertiary.text = livery.materialTertiary.y.ToString("F1");

        labelLiveryMetalnessPrimary.text = livery.materialPrimary.w.ToString("F1");
        labelLiveryMetalnessSecondary.text = livery.materialSecondary.w.ToString("F1");
        labelLiveryMetalnessTertiary.text = livery.materialTertiary.w.ToString("F1");
    }

    /// <summary>
    /// Below 0.3 is matte, below 0.6 is normal, and anything else is reflective. For example, 0.45
    /// gives normal and exactly 0.6 gives reflective.
    /// </summary>
    private string GetSpriteNameForSmoothness(float smoothness)
    {
        if (smoothness < 0.3f)
            return spriteNameMaterialMatte;
        
        if (smoothness < 0.6f)
            return spriteNameMaterialNormal;
        
        return spriteNameMaterialReflective;
    }

    private void OnLiveryPreviewHide()
    {
        if (holderLiveryPreview.activeSelf)
            holderLiveryPreview.SetActive(false);
    }

    /// <summary>
    /// Rounds the current yaw and adds or subtracts 90. For example, going backward from 0 gives
    /// -90, which eulerAngles reads back as 270, so the label shows 270.
    /// </summary>
    private void OnRotationChange(bool forward)
    {
        Vector3 euler = spawnRotation.eulerAngles;
        euler.y = Mathf.Round(euler.y) + (forward ? 90 : -90);
        spawnRotation = Quaternion.Euler(euler);

        OnRotationRedraw();
    }

    /// <summary>
    /// Also calls RefreshCursor, which turns the markers and copies the current cursor position
    /// into spawnPosition.
    /// </summary>
    private void OnRotationRedraw()
    {
        fieldRotation.labelValue.text = Mathf.RoundToInt(spawnRotation.eulerAngles.y).ToString();
        RefreshCursor();
    }

    /// <summary>
    /// Wraps through the three grades: forward from 2 goes to 0, and backward from 0 goes to 2.
    /// </summary>
    private void OnSquadGradeChange(bool forward)
    {
        squadGradeSelected += forward ? 1 : -1;

        if (squadGradeSelected > 2)
            squadGradeSelected = 0;
        else if (squadGradeSelected < 0)
            squadGradeSelected = 2;

        OnSquadGradeRedraw();
    }

    /// <summary>
    /// Labels grades 0, 1 and 2 as G1, G2 and G3; any other value shows its bare number. It also
    /// redraws the squad preview.
    /// </summary>
    private void OnSquadGradeRedraw()
    {
        string selected = squadGradeSelected.ToString();

        if (squadGradeSelected == 0)
            selected = "G1 / Normal";
        else if (squadGradeSelected == 1)
            selected = "G2 / Veteran";
        else if (squadGradeSelected == 2)
            selected = "G3 / Elite";

        fieldSquadGrade.labelValue.text = selected;

        OnPreviewRedrawSquad();
    }

    /// <summary>
    /// Dispatches to the preview that matches the current mode.
    /// </summary>
    private void OnPreviewRedraw()
    {
        if (squadMode)
            OnPreviewRedrawSquad();
        else
            OnPreviewRedrawUnit();
    }

    /// <summary>
    /// Builds the squad description: key, tags, number of grades, selected grade and per-resolver
    /// counts. It also places the squad markers on the virtual spawn points, as RefreshCursor does.
    /// The livery preview and all markers are hidden first, so markers stay hidden when the group
    /// or grade has no units.
    /// </summary>
    private void OnPreviewRedrawSquad()
    {
        holderLiveryPreview.SetActive(false);

        foreach (GameObject squaddy in spawnMarkerSquadChildren)
            squaddy.SetActive(false);

        sb.Clear();
        DataContainerCombatUnitGroup group = DataMultiLinker<DataContainerCombatUnitGroup>.GetEntry(squadSelected);

        if (group == null)
        {
            sb.Append("Unit group [b]" + squadSelected + "[/b] not found");
        }
        else
        {
            sb.Append("[aa]Unit group[ff]");
            sb.Append("\n[b]" + group.key + "[/b]");

            sb.Append("\n\n");
            sb.Append("[aa]Tags:[ff]\n");
            sb.Append(group.tags.ToStringFormatted(true, null, true, "- "));

            sb.Append("\n\n[aa]Grades:[ff] ");
            sb.Append(group.unitsPerGrade != null ? group.unitsPerGrade.Count.ToString() : "-");

            string selected = squadGradeSelected.ToString();
            if (squadGradeSelected == 0)
                selected = "G1 / Normal";
            else if (squadGradeSelected == 1)
                selected = "G2 / Veteran";
            else if (squadGradeSelected == 2)
                selected = "G3 / Elite";

            sb.Append("\n[aa]Grade selected:[ff] ");
            sb.Append(selected);

            bool unitsFound = false;

            if (group.unitsPerGrade != null && group.unitsPerGrade.IsValidIndex(squadGradeSelected))
            {
                if (group.unitsPerGrade[squadGradeSelected]?.units != null)
                {
                    DataBlockUnitGroupGrade gradeBlock = group.unitsPerGrade[squadGradeSelected];

                    int count = 0;
                    foreach (DataBlockScenarioUnitResolver unit in gradeBlock.units)
                    {
                        if (unit != null)
                            count += unit.countRandom ? unit.countMax : unit.countMin;
                    }

                    sb.Append("\n\n[aa]Units: [ff]");
                    sb.Append(count);

                    foreach (DataBlockScenarioUnitResolver unit in gradeBlock.units)
                    {
                        if (unit != null)
                        {
                            sb.Append("\n- ");
                            sb.Append(unit.key);
                            // keyExternal marks whether the resolver key names an external preset
                            // or an internal resolver.
                            sb.Append(unit.keyExternal ? " (External preset)" : " (Internal resolver)");
                            sb.Append(": ");
                            sb.Append(unit.countRandom ? unit.countMax : unit.countMin);
                        }
                    }

                    // The squad root is moved to spawnPosition before the children are placed on
                    // the spawn points.
                    spawnMarkerSquadRoot.transform.position = spawnPosition;

                    var spawnGroup = ScenarioUtility.GetVirtualSpawnGroupAt(spawnPosition, spawnRotation.eulerAngles, count, 1f);

                    if (spawnGroup != null)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            GameObject squaddy = spawnMarkerSquadChildren[i];
                            DataBlockAreaPoint point = spawnGroup.points[i];
                            squaddy.transform.position = point.point;
                            squaddy.transform.rotation = Quaternion.Euler(point.rotation);
                            squaddy.SetActive(true);
                        }
                    }

                    unitsFound = true;
                }
            }

            if (!unitsFound)
                sb.Append("\n\nUnits not found");
        }

        labelDesc.text = sb.ToString();
    }

    /// <summary>
    /// Builds the unit description in up to four parts: preset summary, tag filters per socket
    /// group, part and subsystem overrides, and the cached generated equipment when Generate has
    /// run for this preset. Positive tags use colorTagPositive and negative ones colorTagNegative.
    /// </summary>
    private void OnPreviewRedrawUnit()
    {
        sb.Clear();
        DataContainerUnitPreset preset = DataMultiLinker<DataContainerUnitPreset>.GetEntry(unitSelected, true);

        if (preset == null)
        {
            sb.Append("Unit preset [b]" + unitSelected + "[/b] not found");
        }
        else
        {
            sb.Append("PRESET");
            sb.Append("\n[aa]Preset is used to generate units. Presets aren't exact descriptions and can be quite approximate, making it possible to generate a wide variety of units from one preset. Additional inputs on top of the preset, like faction branch, affect unit generation.[ff]");
            sb.Append("\n\n[aa]Unit blueprint: [ff]" + preset.blueprintProcessed);
            sb.Append("\n[aa]Default AI: [ff]" + preset.aiBehaviorProcessed + " / " + preset.aiTargetingProcessed);

            if (preset.partTagPreferencesProcessed != null && preset.partTagPreferencesProcessed.Count > 0)
            {
                sb.Append("\n\nPART FILTERS");
                sb.Append("\n[aa]Tag requirements this unit has per socket group. A unit might require all body sockets to be filled with heavy armor, for instance.[ff]");

                foreach (var kvp in preset.partTagPreferencesProcessed)
                {
                    string socketKeyOrKeys = kvp.Key;
                    List<DataBlockPartTagFilter> filtersPerSocket = kvp.Value;

                    // Socket groups whose filters are all null or tagless are skipped entirely
                    // rather than listed with zero options.
                    if (filtersPerSocket.IsNullOrEmpty())
                        continue;

                    bool filtersNotSet = true;
                    foreach (DataBlockPartTagFilter dataBlockPartTagFilter in filtersPerSocket)
                    {
                        if (dataBlockPartTagFilter == null || dataBlockPartTagFilter.tags.IsNullOrEmpty())
                            continue;

                        filtersNotSet = false;
                        break;
                    }

                    if (filtersNotSet)
                        continue;

                    sb.Append($"\n\n[aa]{socketKeyOrKeys}: [ff]{filtersPerSocket.Count} options");

                    foreach (DataBlockPartTagFilter dataBlockPartTagFilter in filtersPerSocket)
                    {
                        if (dataBlockPartTagFilter == null || dataBlockPartTagFilter.tags.IsNullOrEmpty())
                            continue;

                        sb.Append("\n[aa]- [ff]");

                        // Tags are joined with ", "; isFirst suppresses the separator before the
                        // first tag.
                        bool isFirst = true;
                        foreach (var tagFilter in dataBlockPartTagFilter.tags)
                        {
                            string key = tagFilter.Key;
                            bool isPositive = tagFilter.Value;

                            if (!isFirst)
                                sb.Append(", ");
                            else
                                isFirst = false;

                            sb.Append(isPositive ? colorTagPositive : colorTagNegative);
                            sb.Append(key);
                            sb.Append(colorTagEnd);
                        }
                    }
                }
            }

            if (preset.partsProcessed != null && preset.partsProcessed.Count > 0)
            {
                sb.Append("\n\nPART OVERRIDES");
                sb.Append("\n[aa]Part overrides force this unit to use a particular part on a particular socket (or, if needed, even a particular subsystem). Overrides can be similar to filters (tag-based) or specific (exact item)[ff]");

                foreach (var kvp in preset.partsProcessed)
                {
                    string socketKeyOrKeys = kvp.Key;
                    DataBlockUnitPartOverride options = kvp.Value;

                    #region Parts

                    // Part resolvers are shown in two forms, tag filters or exact part keys; any
                    // other resolver type adds nothing to the text.
                    if (options.preset != null)
                    {
                        if (options.preset is DataBlockPartSlotResolverTags partSlotResolverTags)
                        {
                            List<DataBlockPartTagFilter> filters = partSlotResolverTags.filters;
                            if (filters != null && filters.Count > 0)
                            {
                                bool allowedPartsNotSet = true;
                                foreach (DataBlockPartTagFilter dataBlockPartTagFilter in filters)
                                {
                                    if (dataBlockPartTagFilter == null || dataBlockPartTagFilter.tags.IsNullOrEmpty())
                                        continue;

                                    allowedPartsNotSet = false;
                                    break;
                                }

                                // Don't show the slot as overridden as it's effectively modified by just empty filter data
                                if (allowedPartsNotSet)
                                    continue;

                                sb.Append($"\n\n[aa]{socketKeyOrKeys}: [ff]{filters.Count} part options [aa](tag based)[ff]");

                                foreach (DataBlockPartTagFilter dataBlockPartTagFilter in filters)
                                {
                                    if (dataBlockPartTagFilter == null || dataBlockPartTagFilter.tags.IsNullOrEmpty())
                                        continue;

                                    sb.Append("\n[aa]- [ff]");

                                    bool isFirst = true;
                                    foreach (var tagFilter in dataBlockPartTagFilter.tags)
                                    {
                                        string key = tagFilter.Key;
                                        bool isPositive = tagFilter.Value;

                                        if (!isFirst)
                                            sb.Append(", ");
                                        else
                                            isFirst = false;

                                        sb.Append(isPositive ? colorTagPositive : colorTagNegative);
                                        sb.Append(key);
                                        sb.Append(colorTagEnd);
                                    }
                                }
                            }
                            else
                            {
                                sb.Append($"\n\n[aa]{socketKeyOrKeys}: [ff]no part[aa](tag-based)[ff]");
                            }
                        }
                        else if (options.preset is DataBlockPartSlotResolverKeys partSlotResolverKeys)
                        {
                            List<string> keys = partSlotResolverKeys.keys;
                            if (keys != null && keys.Count > 0)
                            {
                                sb.Append($"\n\n[aa]{socketKeyOrKeys}: [ff]{keys.Count} part options [aa](exact)[ff]");

                                foreach (string key in keys)
                                {
                                    if (string.IsNullOrEmpty(key))
                                        continue;

                                    sb.Append("\n[aa]- [ff]");
                                    sb.Append(key);
                                }
                            }
                            else
                            {
                                sb.Append($"\n\n[aa]{socketKeyOrKeys}: [ff]no part [aa](exact)[ff]");
                            }
                        }
                    }

                    #endregion

                    #region Subsystems

                    if (options.systems != null && options.systems.Count > 0)
                    {
                        SortedDictionary<string, DataBlockPresetSubsystem> systemEntries = options.systems;
                        sb.Append($"\n\n[aa]{socketKeyOrKeys}: [ff]{(systemEntries.Count)} subsystem overrides");

                        foreach (var kvpSub in options.systems)
                        { 
                            string socketKeySub = kvpSub.Key;
                            DataBlockPresetSubsystem systemPreset = kvpSub.Value;
                            // Subsystem slots whose keys contain "external" or "rarity" are left
                            // out of the listing, as are null presets. The count in the header
                            // above still includes them.
                            if (systemPreset == null || socketKeySub.Contains("external") || socketKeySub.Contains("rarity"))
                                continue;

                            if (systemPreset.resolver == null)
                            {
                                sb.Append("- " + socketKeySub + ": empty\n");
                            }
                            else if (systemPreset.resolver is DataBlockSubsystemSlotResolverHardpoint)
                            {
                                sb.Append("- " + socketKeySub + ": fill from hardpoint\n");
                            }
                            else if (systemPreset.resolver is DataBlockSubsystemSlotResolverKeys partKeys)
                            {
                                sb.Append("- " + socketKeySub + " (keys): " + partKeys.keys.ToStringFormatted() + "\n");
                            }
                            else if (systemPreset.resolver is DataBlockSubsystemSlotResolverTags partTags)
                            {
                                sb.Append("- " + socketKeySub + " (tags): " + partTags.filter.ToStringFormattedKeyValuePairs() + "\n");
                            }
                        }
                    }
                    else
                    {
                        sb.Append($"\n\n[aa]{socketKeyOrKeys}: [ff]no subsystems");
                    }

                    #endregion
                }
            }

            // The generated section appears only after OnGenerateUnit has stored a description for
            // this preset.
            Dictionary<string, DataBlockSavedPart> unitDescription = generatedDescriptions.ContainsKey(unitSelected) ? generatedDescriptions[unitSelected] : null;

            if (unitDescription != null)
            {
                sb.Append("\n\n---\n\nGENERATED");
                sb.Append("\n[aa]Generated unit description: the result of taking the requirements from unit preset and trying to select random equipment matching them. This could differ every time a unit is generated.[ff]");

                bool overrideExist = false;
                Dictionary<string, string> partPresetOverrides = null;
                if (lockedPartPresetsByBlueprint.TryGetValue(preset.blueprintProcessed, out partPresetOverrides))
                {
                    overrideExist = partPresetOverrides != null && partPresetOverrides.Count > 0;
                }
                if (overrideExist)
                {
                    sb.Append($" [6bdaff]NOTE: {partPresetOverrides.Count} sockets overridden from console commands.[-]");
                }

                foreach (var kvp in unitDescription)
                {
                    string socketKeyOrKeys = kvp.Key;
                    DataBlockSavedPart options = kvp.Value;

                    if (options == null || string.IsNullOrEmpty(options.preset))
                        continue;

                    // Sockets that have a lock in lockedPartPresetsByBlueprint for this blueprint
                    // are wrapped in a highlight color.
                    bool showAsOverridden = overrideExist && partPresetOverrides.ContainsKey(socketKeyOrKeys);

                    sb.Append("\n\n");

                    if (showAsOverridden)
                        sb.Append("[6bdaff]");

                    // R shows the saved part rating, which is also passed to GetPartModelName for
                    // the model name below.
                    sb.Append($"[aa]{socketKeyOrKeys}: [ff]{options.preset} [aa](R{options.rating})[ff]");

                    DataContainerPartPreset partPreset =
                        DataMultiLinker<DataContainerPartPreset>.GetEntry(options.preset, false);

                    if (partPreset != null)
                    {
                        string name = DataHelperEquipment
                            .GetPartModelName(partPreset, options.rating, true);

                        if (!string.IsNullOrEmpty(name))
                        {
                            sb.Append("[aa] - [ff]" + name);
                        }
                    }

                    if (showAsOverridden)
                        sb.Append("[-]");

                    if (options.systems != null)
                    {
                        foreach (var kvpSub in options.systems)
                        {
                            string socketKeySub = kvpSub.Key;
                            DataBlockSavedSubsystem subsystemPreset = kvpSub.Value;

                            if (subsystemPreset == null || string.IsNullOrEmpty(subsystemPreset.blueprint))
                                continue;

                            if (socketKeySub.Contains("external")|| socketKeySub.Contains("rarity"))
                                continue;

                            sb.Append("\n[aa]- " + socketKeySub + ": [ff]" + subsystemPreset.blueprint);

                            DataContainerSubsystem subsystem =
                                DataMultiLinker<DataContainerSubsystem>.GetEntry(subsystemPreset.blueprint, false);

                            if (subsystem != null)
                            {
                                string name = subsystem.textNameProcessed?.s;

                                if (!string.IsNullOrEmpty(name))
                                {
                                    sb.Append(" - " + name);
                                }
                            }
                        }
                    }
                }
            }

        }

        labelDesc.text = sb.ToString();
    }

    /// <summary>
    /// Fits the panel to the UI height. The top widget spans the full height and sits at half
    /// height, and the bottom widget sits at minus half. Each list gets as many rows as fit after
    /// reserving fixed pixels, then shifts up by half its total row height. For example, height
    /// 1080 with 40-pixel rows gives floor(640/40) = 16 unit rows shifted 320, and floor(744/40) =
    /// 18 squad rows shifted 360.
    /// </summary>
    public void RefreshScaling(UIRoot root)
    {
        Vector2Int resolution = UIHelper.GetUIResolution(root);
        int widgetY = Mathf.RoundToInt(resolution.y * 0.5f);

        widgetTop.height = resolution.y;
        widgetTop.transform.localPosition = new Vector3(0f, widgetY, 0f);

        widgetBottom.transform.localPosition = new Vector3(0f, -widgetY, 0f);

        // Adjust cells and panel offset so there's no rendering past the bottom
        {
            int cellsAvailable = Mathf.FloorToInt((resolution.y - 384 - 56) / (float)scrollViewUnits.entryHeight);
            int offsetY = Mathf.RoundToInt(cellsAvailable * scrollViewUnits.entryHeight * 0.5f);
            scrollViewUnits.cells = cellsAvailable;
            scrollViewUnits.UpdatePanel();
            scrollViewUnits.transform.localPosition = scrollViewPositionBase + new Vector3(0f, offsetY);
        }

        // Ditto but for squads list
        {
            int cellsAvailable = Mathf.FloorToInt((resolution.y - 280 - 56) / (float)scrollViewSquads.entryHeight);
            int offsetY = Mathf.RoundToInt(cellsAvailable * scrollViewSquads.entryHeight * 0.5f);
            scrollViewSquads.cells = cellsAvailable;
            scrollViewSquads.UpdatePanel();
            scrollViewSquads.transform.localPosition = scrollViewPositionBase + new Vector3(0f, offsetY);
        }
    }

    /// <summary>
    /// Switches between unit and squad mode and redraws everything that depends on the mode.
    /// </summary>
    private void ToggleMode()
    {
        squadMode = !squadMode;
        RefreshListCurrent();
    }

    /// <summary>
    /// Shows the holders for the current mode, switches marker visibility, moves the rotation field
    /// to that mode's layout position, and rebuilds the matching list, then the preview and the
    /// erase button. In unit mode the last filter is reapplied, so preset keys are reloaded from
    /// data.
    /// </summary>
    private void RefreshListCurrent()
    {
        // Show appropriate holders for types of generation and spawn

        foreach (GameObject holder in holdersSquads)
        {
            if (holder != null)
                holder.SetActive(squadMode);
        }

        foreach (GameObject holder in holdersUnits)
        {
            if (holder != null)
                holder.SetActive(!squadMode);
        }

        // Toggle marker and regenerate info

        if (squadMode)
        {
            spawnMarkerUnit.SetActive(false);
            spawnMarkerSquadRoot.SetActive(true);

            // The rotation field sits at y -240 in the squad layout and at -358 in the unit
            // layout.
            UtilityTransform.SetPositionLocalY(fieldRotation.transform, -240f);

            RefreshListSquads();
        }
        else
        {
            spawnMarkerUnit.SetActive(true);
            spawnMarkerSquadRoot.SetActive(false);

            UtilityTransform.SetPositionLocalY(fieldRotation.transform, -358f);

            RefreshPresetKeys(filterLast);
            RedrawFilterButtons();
            RefreshListUnits();
        }

        OnPreviewRedraw();

        RedrawEraseButton();
    }
}
