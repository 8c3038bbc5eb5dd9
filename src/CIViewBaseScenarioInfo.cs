/*
 * Fills the base briefing panel for the combat site the player is about to enter: area picture,
 * enemy level and threat, a row of scenario cards, and the exit button. OnInfoUpdate() reads the
 * current scenario, combat area and linked site from the persistent context. Its overload walks
 * the saved combat setup, counts unit groups by when they arrive and which side they are on, and
 * turns those counts, combat modifiers, scenario groups, weather and water fields into cards
 * through ActivateCard. Cards come from a reusable pool that is prepared at the start of each
 * update, trimmed at the end, and ordered by SortCards. The exit texts and the charge flag set
 * during that update are read later by OnExitAttempt and ConfirmExit, so an update must run before
 * the exit button is used.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Rendering.PostProcessing;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;
using PhantomBrigade.Overworld;
using PhantomBrigade.AIOverworld;

/// <summary>
/// In developer mode it also builds a tooltip text that lists keys, spawn positions and group
/// counts, which helps when checking a scenario setup.
/// </summary>
public class CIViewBaseScenarioInfo : CIView
{
    /// <summary>
    /// Static handle assigned in Awake so other views can reach this panel. If more than one
    /// instance wakes, the last one to wake is the one stored.
    /// </summary>
    public static CIViewBaseScenarioInfo ins;

    /// <summary>
    /// Shown only in developer mode. Its tooltip receives the debug text accumulated in sbDeveloper
    /// during an info update.
    /// </summary>
    public CIButton buttonDevInfo;

    /// <summary>
    /// Container for the exit button and its two labels. It is switched on or off at the end of
    /// each info update, depending on whether leaving the briefing is allowed for the current site.
    /// </summary>
    public Transform holderExit;
    public CIButton buttonExit;
    public UILabel labelExitHeader;
    public UILabel labelExitDetails;

    public UILabel labelEnemyStats;

    public Transform holderScenario;
    public UILabel labelScenarioDesc;
    public UILabel labelScenarioName;

    public UISprite spriteScenarioIcon;
    public UITexture textureArea;
    public UISprite spriteScenarioBackground;

    /// <summary>
    /// When true, each card uses its button's own tinted tooltip. When false, that tooltip is
    /// turned off and the card's inline header and description labels receive the group text
    /// instead.
    /// </summary>
    public bool cardButtonTooltip = false;
    /// <summary>
    /// Horizontal spacing between cards in local units. Card i is placed at x = i * cardOffset, so
    /// with a value of 40 the third card (i = 2) sits at x = 80.
    /// </summary>
    public int cardOffset;
    public CIHelperBaseBriefingScenarioCard cardPrefab;
    public Transform cardHolder;

    /// <summary>
    /// Texts for the confirmation dialog opened by OnExitAttempt. They are assigned only in the
    /// info-update branches where leaving is possible with an enabled button.
    /// </summary>
    private string exitDialogHeader;
    private string exitDialogDesc;
    /// <summary>
    /// True when the exit chosen in the last update relies on an item_block_combat charge.
    /// ConfirmExit hands this value to ScenarioUtility.ExitBriefing.
    /// </summary>
    private bool exitConsumesSmokeCharge;

    /// <summary>
    /// Maps a group key to its card, for cards activated with the uniqueness check, so a second
    /// request for the same key is skipped. It is cleared at the start of every info update.
    /// </summary>
    private Dictionary<string, CIHelperBaseBriefingScenarioCard> cardsPerGroupUnique = new Dictionary<string, CIHelperBaseBriefingScenarioCard>();
    /// <summary>
    /// Every card object created so far, reused across updates. cardInstances holds only the cards
    /// activated in the current update, in activation order, and SortCards reorders that list.
    /// </summary>
    private List<CIHelperBaseBriefingScenarioCard> cardPool = new List<CIHelperBaseBriefingScenarioCard>();
    private List<CIHelperBaseBriefingScenarioCard> cardInstances = new List<CIHelperBaseBriefingScenarioCard>();
    /// <summary>
    /// sb builds the scenario description text. sbDeveloper collects the developer tooltip and is
    /// reused between updates.
    /// </summary>
    private StringBuilder sb = new StringBuilder();
    private StringBuilder sbDeveloper = new StringBuilder();

    /// <summary>
    /// True only while the static instance exists and the application is in play mode.
    /// </summary>
    static bool IsSafe() => ins != null && Application.isPlaying;

    protected override void Awake()
    {
        base.Awake();
        // Registers this instance as the shared handle after the base view has woken.
        ins = this;
    }

    /// <summary>
    /// Removes any children left under cardHolder before pooled cards are placed there, and routes
    /// exit button clicks into the confirmation flow.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        UtilityGameObjects.ClearChildren(cardHolder);
        buttonExit.callbackOnClick = new UICallback(OnExitAttempt);
    }

    /// <summary>
    /// Returns early when the view is already entered, so repeated entry calls do nothing.
    /// </summary>
    public override void TryEntry()
    {
        if (entered)
            return;
        base.TryEntry();
    }

    /// <summary>
    /// Returns early when the view is not entered, so an exit request on a closed view does nothing
    /// and its completion callback is not passed on.
    /// </summary>
    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;
        base.TryExit(callbackOnComplete);
    }

    /// <summary>
    /// Gathers the inputs from global state. A missing area key resolves through a null key, and a
    /// missing site link resolves through the invalid ID; in both cases the overload logs a warning
    /// and returns without changes. The overworld root is notified about the same site in either
    /// case.
    /// </summary>
    public void OnInfoUpdate()
    {
        PersistentContext persistent = Contexts.sharedInstance.persistent;
        var scenario = ScenarioUtility.GetCurrentScenario();
        var area = DataMultiLinker<DataContainerCombatArea>.GetEntry(persistent.hasCombatAreaKey ? persistent.combatAreaKey.s : null);
        var target = IDUtility.GetLinkedOverworldEntity(IDUtility.GetPersistentEntity(persistent.hasCombatSiteLink ? persistent.combatSiteLink.persistentID : IDUtility.invalidID));
        OnInfoUpdate(scenario, area, target);
        CIViewOverworldRoot.ins.OnBriefingSiteUpdate(target);
    }
    /// <summary>
    /// Rebuilds the whole panel from scratch. If any of the four inputs is missing, it stops before
    /// touching any widget. Otherwise the steps run in this order: area image, debug header, enemy
    /// level and threat, unit-group cards, scenario group cards and header, condition cards, exit
    /// state, and finally pool cleanup and sorting.
    /// </summary>
    public void OnInfoUpdate(DataContainerScenario scenario, DataContainerCombatArea area, OverworldEntity targetOverworld)
    {
        PersistentEntity targetPersistent = IDUtility.GetLinkedPersistentEntity(targetOverworld);
        if (scenario == null || area == null || targetOverworld == null || targetPersistent == null)
        {
            UnityEngine.Debug.LogWarning("Failed to update scenario info");
            return;
        }

        // An empty processed image name skips straight to the lookup by area key. The picture is
        // hidden only if all three lookups fail.
        string textureAreaName = area.imageProc;
        Texture2D textureAreaTexture = !string.IsNullOrEmpty(textureAreaName) ? TextureManager.GetTexture("combatAreas", textureAreaName) : null;
        bool textureAreaFound = textureAreaTexture != null;

        if (!textureAreaFound)
        {
            // Fall back to area's main key as file name
            textureAreaTexture = TextureManager.GetTexture("combatAreas", area.key);
            textureAreaFound = textureAreaTexture != null;
        }

        if (!textureAreaFound)
        {
            // Use a default facility screenshot as fallback
            textureAreaTexture = TextureManager.GetTexture("combatAreas", "main_facility_farm_03");
            textureAreaFound = textureAreaTexture != null;
        }

        // Hides the picture frame when no texture was found, so no empty frame is shown.
        textureArea.gameObject.SetActive(textureAreaFound);
        textureArea.mainTexture = textureAreaTexture;

        PersistentContext persistent = Contexts.sharedInstance.persistent;
        CombatContext combat = Contexts.sharedInstance.combat;

        bool developerMode = DataShortcuts.debug.developerMode;
        // The debug info button is visible only in developer mode.
        buttonDevInfo.gameObject.SetActive(developerMode);

        if (developerMode)
        {
            // Only developer mode resets the debug text. Bracketed codes such as [aaeeff] and [-]
            // are inline colour markup for the labels.
            sbDeveloper.Clear();
            sbDeveloper.Append("Area:\n");
            sbDeveloper.Append("\n[aa]■[ff] ");
            sbDeveloper.Append(area.key);
            sbDeveloper.Append("[-]");

            // Records whether the scenario's own key already appears among its parents. The
            // scenario key gets a separate "source" line only when it was not listed there.
            bool scenarioKeyDisplayed = false;
            if (scenario.parents != null && scenario.parents.Count > 0)
            {
                sbDeveloper.Append("\n\nScenario parents: ");
                for (int i = 0; i < scenario.parents.Count; i++)
                {
                    DataContainerScenarioParent scenarioParent = scenario.parents[i];
                    if (scenarioParent != null)
                    {
                        sbDeveloper.Append("\n[aaeeff][aa]■[ff] ");
                        sbDeveloper.Append(scenarioParent.key);
                        sbDeveloper.Append("[-]");
                        if (scenarioParent.key == scenario.key)
                            scenarioKeyDisplayed = true;
                    }
                }
            }

            if (!scenarioKeyDisplayed)
            {
                sbDeveloper.Append("\n\nScenario source:");
                sbDeveloper.Append("\n[aa]■[ff] ");
                sbDeveloper.Append(scenario.key);
                sbDeveloper.Append("[-]");
            }

            if (scenario.tagsProc != null && scenario.tagsProc.Count > 0)
            {
                sbDeveloper.Append("\n\nScenario tags: ");
                for (int i = 0; i < scenario.tagsProc.Count; i++)
                {
                    string scenarioTag = scenario.tagsProc.ElementAt(i);
                    sbDeveloper.Append("\n[aaeeff][aa]■[ff] ");
                    sbDeveloper.Append(scenarioTag);
                    sbDeveloper.Append("[-]");
                }
            }
            sbDeveloper.Append("\n\n");
        }

        // Background

        string branchKey = null;
        // The site's own faction branch takes priority. Only a site without one falls back to the
        // branch of its province of origin. If neither yields a known branch entry, the localized
        // "unknown" name and description remain.
        if (targetPersistent.hasFactionBranch)
            branchKey = targetPersistent.factionBranch.s;
        else if (targetPersistent.hasProvinceOfOrigin)
        {
            var province = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(targetPersistent.provinceOfOrigin.s);
            if (province != null)
                branchKey = province.factionBranch;
        }
        var branchNameFor = Txt.Get("ui_overworld", "selection_branch_unknown_name");
        var branchDescFor = Txt.Get("ui_overworld", "selection_branch_unknown_description");

        var branchInfo = DataMultiLinker<DataContainerOverworldFactionBranch>.GetEntry(branchKey);
        if (branchInfo != null)
        {
            if (!string.IsNullOrEmpty(branchInfo.textName))
                branchNameFor = branchInfo.textName;
            if (!string.IsNullOrEmpty(branchInfo.textDesc))
                branchDescFor = branchInfo.textDesc;
        }

        // Units

        bool autoBattle = true;
        // Sites without a stored unit level are treated as level 1.
        int unitLevel = targetPersistent.hasCombatUnitLevel ? targetPersistent.combatUnitLevel.i : 1;
        int levelBoost = OverworldUtility.GetEntityEscalationLevel(targetPersistent);
        var combatModifiers = ScenarioUtility.GetCombatModifiers();

        // The block_escalation modifier forces the escalation boost to 0 before threat is scaled.
        // RefreshPrediction applies the same rule.
        if (combatModifiers != null)
        {
            if (combatModifiers.Contains("block_escalation"))
                levelBoost = 0;
        }

        int threatLvl = OverworldUtility.GetThreatLevelScaled(targetOverworld, targetPersistent, levelBoost, unitLevel);
        // The displayed threat has a floor of 25: a scaled value of 10 is shown as 25.
        threatLvl = Mathf.Max(25, threatLvl);

        // Group counters by arrival. Start counts hostile groups in the scenario's start step.
        // Delayed counts hostile groups in other steps and in ordinary states. External counts
        // hostile groups in states whose key contains auto_rnf_t. Friendly counts allied groups
        // from any step or state.
        int cardOffsetTotal = 0;
        int cardCount = 0;
        int groupCountStart = 0;
        int groupCountDelayed = 0;
        int groupCountDelayedExternal = 0;
        int groupCountDelayedFriendly = 0;

        // Resets per-update collections before the pool is prepared, so cards from the previous
        // update are neither counted nor treated as duplicates.
        cardsPerGroupUnique.Clear();
        cardInstances.Clear();

        int cardPoolSize;
        int cardPoolInstanceIndex, cardPoolInstancesUsed;
        // Initializes the pool cursors. ActivateCard passes them to GetInstanceFromPool, and the
        // final used count goes to HideUnusedPoolInstances.
        UIHelper.PrepareForPoolIteration(ref cardPool, out cardPoolSize, out cardPoolInstanceIndex, out cardPoolInstancesUsed);

        // Without saved combat setup data, no unit-group or modifier cards are produced and
        // autoBattle keeps its default of true.
        if (persistent.hasCombatSetupData)
        {
            var combatSetup = persistent.combatSetupData;

            string spawnKeyPlayer = combatSetup.spawnKeyPlayer;
            // A spawn key that is not in the area's spawn groups gives null, which only affects
            // the debug text.
            DataBlockAreaSpawnGroup spawnPlayerEntry = area.spawnGroupsProc.TryGetValue(spawnKeyPlayer, out var dbasgPlayer) ? dbasgPlayer : null;

            string startStep = scenario.coreProc.stepOnStart;
            var spawnsAndGroupsPerStep = combatSetup.spawnsAndGroupsPerStep;
            var spawnsAndGroupsPerState = combatSetup.spawnsAndGroupsPerState;

            // The setup's optional flag feeds the exit rules further down: when it is false,
            // leaving the briefing is never offered.
            autoBattle = combatSetup.optional;

            if (developerMode)
            {
                if (spawnPlayerEntry != null)
                {
                    sbDeveloper.Append("Player:");
                    sbDeveloper.Append("\n[aaeeff][aa]■[ff] ");
                    sbDeveloper.Append(spawnPlayerEntry.key);
                    sbDeveloper.Append(": ");
                    sbDeveloper.Append(Mathf.RoundToInt(spawnPlayerEntry.averagePosition.x));
                    sbDeveloper.Append(", ");
                    sbDeveloper.Append(Mathf.RoundToInt(spawnPlayerEntry.averagePosition.z));
                    sbDeveloper.Append("[-]");
                }
                else
                {
                    sbDeveloper.Append("No player spawn found");
                }
            }

            // The per-step data is keyed by step key, then by slot. Each slot names a spawn group
            // and either a saved unit group with a grade index, or embedded units.
            foreach (var kvp in spawnsAndGroupsPerStep)
            {
                string stepKey = kvp.Key;
                // Only slots in the scenario's start step count as immediate arrivals.
                bool stepStart = stepKey == startStep;

                bool appendedStepNumber = false;
                foreach (var kvpStepSlot in kvp.Value)
                {
                    var slot = kvpStepSlot.Value;

                    // Only saved groups are looked up by key. Embedded groups give null here, are
                    // counted as hostile, and appear as "embedded" in the debug text.
                    var unitGroup = slot.unitGroupSaved ?
                        DataMultiLinker<DataContainerCombatUnitGroup>.GetEntry(slot.unitGroupKey, false) :
                        null;

                    // The grade index is checked against the grade list. An index out of range
                    // gives null, which skips the per-unit faction check.
                    var unitGrade = unitGroup?.unitsPerGrade != null && UtilityMath.IsValidIndex(slot.unitGroupGrade, unitGroup.unitsPerGrade) ?
                        unitGroup.unitsPerGrade[slot.unitGroupGrade] :
                        null;

                    // A group counts as friendly if it is flagged allied as a whole, or if any
                    // unit in the chosen grade has a custom faction of Phantoms. The scan stops at
                    // the first such unit.
                    bool isAllied = false;
                    if (unitGroup != null)
                    {
                        if (unitGroup.factionAllied)
                        {
                            isAllied = true;
                        }
                        else if (unitGrade != null && unitGrade.units != null)
                        {
                            foreach (var unitBlock in unitGrade.units)
                            {
                                if (unitBlock?.custom?.faction != null && unitBlock.custom.faction.faction == "Phantoms")
                                {
                                    isAllied = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Friendliness is checked before timing, so an allied group in the start step
                    // counts as delayed friendly, not as start.
                    if (isAllied)
                        groupCountDelayedFriendly += 1;
                    else if (stepStart)
                        groupCountStart += 1;
                    else
                        groupCountDelayed += 1;

                    string spawnKeyStep = slot.spawnGroupKey;
                    DataBlockAreaSpawnGroup spawnStepEntry = area.spawnGroupsProc.TryGetValue(spawnKeyStep, out var dbasgStep) ? dbasgStep : null;

                    // Spawn groups missing from the area are still counted above but left out of
                    // the debug list. The step heading is written once, before that step's first
                    // listed spawn.
                    if (spawnStepEntry != null)
                    {
                        if (!appendedStepNumber)
                        {
                            appendedStepNumber = true;
                            sbDeveloper.Append("\n\nStep ");
                            sbDeveloper.Append(stepKey);
                            if (stepStart)
                                sbDeveloper.Append(" (start)");
                            sbDeveloper.Append(":");
                        }
                        sbDeveloper.Append("\n[aaeeff][aa]■[ff] ");
                        sbDeveloper.Append(spawnStepEntry.key);
                        sbDeveloper.Append(": ");
                        sbDeveloper.Append(Mathf.RoundToInt(spawnStepEntry.averagePosition.x));
                        sbDeveloper.Append(", ");
                        sbDeveloper.Append(Mathf.RoundToInt(spawnStepEntry.averagePosition.z));
                        sbDeveloper.Append("[-]\n");

                        if (slot.unitGroupSaved)
                        {
                            sbDeveloper.Append("    [b]");
                            sbDeveloper.Append(slot.unitGroupKey);
                            sbDeveloper.Append("[/b] (G");
                            // The grade is printed one-based: index 0 shows as G1.
                            sbDeveloper.Append(slot.unitGroupGrade + 1);
                            sbDeveloper.Append(")");
                        }
                        else
                        {
                            sbDeveloper.Append("embedded");
                        }
                    }
                }
            }

            // The per-state data has one more level of nesting than the steps: state key, then an
            // inner key, then slot.
            foreach (var kvp in spawnsAndGroupsPerState)
            {
                string stateKey = kvp.Key;
                bool appendedStateKey = false;
                var stateSpawns = kvp.Value;
                // A substring match on the state key, so any key containing auto_rnf_t marks that
                // state's hostile spawns as external reinforcements.
                bool autoReinforcement = stateKey.Contains("auto_rnf_t");

                var state = scenario.statesProc.TryGetValue(stateKey, out var ds) ? ds : null;
                // A state with no definition in the scenario is always included. A defined state
                // counts only if it was evaluated and has either no UI block or a UI block that
                // does not hide it from the briefing. For example, evaluated true with
                // briefingHidden true gives false, and all spawns of that state are skipped.
                bool stateEvaluated = state == null || state.evaluated && (state.ui == null || !state.ui.briefingHidden);
                if (!stateEvaluated)
                    continue;

                foreach (var kvpStepSlot in stateSpawns)
                {
                    foreach (var kvpStepSlot2 in kvpStepSlot.Value)
                    {
                        var slot = kvpStepSlot2.Value;
                        var unitGroup = slot.unitGroupSaved ?
                            DataMultiLinker<DataContainerCombatUnitGroup>.GetEntry(slot.unitGroupKey, false) :
                            null;

                        var unitGrade = unitGroup?.unitsPerGrade != null && UtilityMath.IsValidIndex(slot.unitGroupGrade, unitGroup.unitsPerGrade) ?
                            unitGroup.unitsPerGrade[slot.unitGroupGrade] :
                            null;

                        bool isAllied = false;
                        if (unitGroup != null)
                        {
                            if (unitGroup.factionAllied)
                            {
                                isAllied = true;
                            }
                            else if (unitGrade != null && unitGrade.units != null)
                            {
                                foreach (var unitBlock in unitGrade.units)
                                {
                                    if (unitBlock?.custom?.faction != null && unitBlock.custom.faction.faction == "Phantoms")
                                    {
                                        isAllied = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Unlike steps, no state spawn counts as an immediate arrival; hostile
                        // groups there are external or delayed.
                        if (isAllied)
                            groupCountDelayedFriendly += 1;
                        else if (autoReinforcement)
                            groupCountDelayedExternal += 1;
                        else
                            groupCountDelayed += 1;

                        string spawnKeyState = slot.spawnGroupKey;
                        DataBlockAreaSpawnGroup spawnStateEntry = area.spawnGroupsProc.TryGetValue(spawnKeyState, out var dbasgState) ? dbasgState : null;

                        if (spawnStateEntry != null)
                        {
                            if (!appendedStateKey)
                            {
                                appendedStateKey = true;
                                sbDeveloper.Append("\n\nState ");
                                sbDeveloper.Append(stateKey);
                                sbDeveloper.Append(":");
                            }

                            sbDeveloper.Append("\n[aaeeff][aa]■[ff] ");
                            sbDeveloper.Append(spawnStateEntry.key);
                            sbDeveloper.Append(": ");
                            sbDeveloper.Append(Mathf.RoundToInt(spawnStateEntry.averagePosition.x));
                            sbDeveloper.Append(", ");
                            sbDeveloper.Append(Mathf.RoundToInt(spawnStateEntry.averagePosition.z));
                            sbDeveloper.Append("[-]\n");

                            if (slot.unitGroupSaved)
                            {
                                sbDeveloper.Append("    [b]");
                                sbDeveloper.Append(slot.unitGroupKey);
                                sbDeveloper.Append("[/b] (G");
                                sbDeveloper.Append(slot.unitGroupGrade + 1);
                                sbDeveloper.Append(")");
                            }
                            else
                            {
                                sbDeveloper.Append("embedded");
                            }
                        }
                    }
                }
            }

            // Modifier cards are added before the unit cards, with counter 0, so their counter
            // labels stay hidden.
            if (combatModifiers != null)
            {
                if (combatModifiers.Contains("block_escalation"))
                    ActivateCard("trait_hidden_block_escalation", 0, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal);

                if (combatModifiers.Contains("block_reinforcements"))
                    ActivateCard("trait_hidden_block_reinforcements", 0, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal);
            }

            // Scenario-injected group counts are added to the totals. Negative values are clamped
            // to 0, so -2 adds nothing.
            if (scenario.coreProc.briefingUnitsInjected != null)
            {
                var briefingUnitsInjected = scenario.coreProc.briefingUnitsInjected;
                groupCountStart += Mathf.Max(0, briefingUnitsInjected.groupsImmediate);
                groupCountDelayed += Mathf.Max(0, briefingUnitsInjected.groupsDelayed);
            }

            // These count cards skip the uniqueness check and show their group count as a counter.
            // Each is added only when its count is above zero.
            if (groupCountDelayedExternal > 0)
            {
                ActivateCard("trait_hidden_units_delayed_external", groupCountDelayedExternal, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal, false);
            }

            if (groupCountDelayed > 0)
            {
                ActivateCard("trait_hidden_units_delayed", groupCountDelayed, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal, false);
            }

            if (groupCountStart > 0)
            {
                ActivateCard("trait_hidden_units_start", groupCountStart, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal, false);
            }
        }

        // The floor applied above keeps the value positive, so the number itself is shown.
        string stringThreat = threatLvl > 0 ?
            threatLvl.ToString() :
            "?";
        stringThreat = $"[ffbbbb]{Txt.Get("ui_overworld", "roster_label_unit_threat")}[-] [b]{stringThreat}[/b]";

        string stringLevel = $"[ffbbbb]{Txt.Get("ui_overworld", "roster_label_unit_level")}[-] [b]{unitLevel}[/b]";
        // The level line goes above the threat line in the enemy stats label.
        labelEnemyStats.text = stringLevel + "\n" + stringThreat;

        if (developerMode)
        {
            sbDeveloper.Append("\n\nUnit groups: ");
            if (groupCountStart > 0)
            {
                sbDeveloper.Append("\n[ffaaaa][aa]■[ff] ");
                sbDeveloper.Append(groupCountStart);
                sbDeveloper.Append(" immediate [-]");
            }
            if (groupCountDelayed > 0)
            {
                sbDeveloper.Append("\n[ffaaaa][aa]■[ff] ");
                sbDeveloper.Append(groupCountDelayed);
                sbDeveloper.Append(" delayed [-]");
            }
            if (groupCountDelayedExternal > 0)
            {
                sbDeveloper.Append("\n[ffaaaa][aa]■[ff] ");
                sbDeveloper.Append(groupCountDelayedExternal);
                sbDeveloper.Append(" delayed (external) [-]");
            }
            if (groupCountDelayedFriendly > 0)
            {
                sbDeveloper.Append("\n[aaeeff][aa]■[ff] ");
                sbDeveloper.Append(groupCountDelayedFriendly);
                sbDeveloper.Append(" delayed (friendly) [-]");
            }
        }

        // The friendly card comes after the setup block. Without setup data its count stays 0 and
        // no card is made.
        if (groupCountDelayedFriendly > 0)
        {
            ActivateCard("trait_hidden_units_delayed_friendly", groupCountDelayedFriendly, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal, false);
        }

        // Developer-only list of scenario state locations. Entries whose location key is not found
        // in the area are skipped, and the heading is written only before the first listed entry.
        if (developerMode && combat.hasScenarioStateLocations && combat.scenarioStateLocations.s.Count > 0)
        {
            var locationMap = combat.scenarioStateLocations.s;
            bool appendedStateLocationsPrefix = false;
            foreach (var kvp in locationMap)
            {
                string key = kvp.Key;
                string entry = kvp.Value;
                var location = area.GetLocation(entry);
                if (location != null)
                {
                    if (!appendedStateLocationsPrefix)
                    {
                        appendedStateLocationsPrefix = true;
                        sbDeveloper.Append("\n\nState locations:");
                    }

                    sbDeveloper.Append("\n■ ");
                    sbDeveloper.Append(key);
                    sbDeveloper.Append(": ");
                    sbDeveloper.Append(Mathf.RoundToInt(location.point.x));
                    sbDeveloper.Append(", ");
                    sbDeveloper.Append(Mathf.RoundToInt(location.point.z));
                }
            }
        }

        // Groups

        string groupNameFirst = string.Empty;
        string groupDescFirst = string.Empty;
        string groupIconFirst = string.Empty;
        // Only the group at index 0 of groupKeys can become the header. If that group is missing
        // or hidden, no header is set even when later groups exist, and the type_hidden_unknown
        // group is used further down. Visible groups at later indexes become cards.
        bool headerGroupActive = false;

        if (developerMode)
        {
            sbDeveloper.Append("\n\nScenario groups: ");
        }

        if (scenario.groupKeys != null && scenario.groupKeys.Count > 0)
        {
            for (int i = 0; i < scenario.groupKeys.Count; i++)
            {
                string groupKey = scenario.groupKeys[i];
                var group = DataMultiLinker<DataContainerScenarioGroup>.GetEntry(groupKey);
                if (group != null && !group.hidden)
                {
                    if (i == 0)
                    {
                        headerGroupActive = true;
                        groupNameFirst = group.textName;
                        groupDescFirst = group.textDesc;
                        groupIconFirst = group.icon;
                    }
                    else
                        ActivateCard(groupKey, 0, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal);

                    if (developerMode)
                    {
                        sbDeveloper.Append("\n[ffaaaa][aa]■[ff] ");
                        sbDeveloper.Append(group.key);
                        sbDeveloper.Append("[-]");
                    }
                }
            }
        }

        // Area-injected groups carry their own counters and use the uniqueness check, so a key
        // that already has a card is not repeated.
        if (area.briefingGroupsInjectedProc != null && area.briefingGroupsInjectedProc.Count > 0)
        {
            for (int i = 0; i < area.briefingGroupsInjectedProc.Count; i++)
            {
                var briefingGroup = area.briefingGroupsInjectedProc[i];
                var group = DataMultiLinker<DataContainerScenarioGroup>.GetEntry(briefingGroup.key);
                if (group != null)
                {
                    ActivateCard(briefingGroup.key, briefingGroup.counter, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal);

                    if (developerMode)
                    {
                        sbDeveloper.Append("\n[ffaaaa][aa]■[ff] ");
                        sbDeveloper.Append(group.key);
                        sbDeveloper.Append("[-]");
                        sbDeveloper.Append(" (area inj.)");
                    }
                }
            }
        }

        // Scenario-injected groups follow the same rules as area-injected ones and come after
        // them, so an area injection claims a shared key first.
        if (scenario.coreProc.briefingGroupsInjected != null && scenario.coreProc.briefingGroupsInjected.Count > 0)
        {
            for (int i = 0; i < scenario.coreProc.briefingGroupsInjected.Count; i++)
            {
                var briefingGroup = scenario.coreProc.briefingGroupsInjected[i];
                var group = DataMultiLinker<DataContainerScenarioGroup>.GetEntry(briefingGroup.key);
                if (group != null)
                {
                    ActivateCard(briefingGroup.key, briefingGroup.counter, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal);

                    if (developerMode)
                    {
                        sbDeveloper.Append("\n[ffaaaa][aa]■[ff] ");
                        sbDeveloper.Append(group.key);
                        sbDeveloper.Append("[-]");
                        sbDeveloper.Append(" (core inj.)");
                    }
                }
            }
        }

        // Special conditions

        float temperature = WeatherManager.instance.temperature;
        float precipitationIntensity = WeatherManager.GetPrecipitationIntensityFromColor(WeatherManager.instance.GetWeatherAtCrawler());
        if (precipitationIntensity > 0.1f)
        {
            if (temperature > 0f)
                ActivateCard("trait_hidden_env_rain", 0, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal);
            else
                ActivateCard("trait_hidden_env_snow", 0, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal);
        }

        // stateFound makes the loop ignore everything after the first water field, so at most one
        // water card is added. Entries that are null or have an empty type are skipped.
        if (area.fieldsProc != null)
        {
            bool stateFound = false;
            foreach (var field in area.fieldsProc)
            {
                if (field != null && !string.IsNullOrEmpty(field.type) && !stateFound)
                {
                    if (field.type == "water")
                    {
                        stateFound = true;
                        ActivateCard("trait_hidden_env_water", 0, cardPoolSize, ref cardPoolInstanceIndex, ref cardPoolInstancesUsed, ref cardCount, ref cardOffsetTotal);
                    }
                }
            }
        }

        // Falls back to the type_hidden_unknown group for the header when no first group
        // qualified. If that entry is missing too, the header fields stay empty strings.
        if (!headerGroupActive)
        {
            var group = DataMultiLinker<DataContainerScenarioGroup>.GetEntry("type_hidden_unknown");
            if (group != null)
            {
                groupNameFirst = group.textName;
                groupDescFirst = group.textDesc;
                groupIconFirst = group.icon;
            }
        }

        if (developerMode)
        {
            // The debug text is pushed to the tooltip only in developer mode.
            buttonDevInfo.tooltipContent = sbDeveloper.ToString();
        }

        sb.Clear();
        sb.Append(groupDescFirst);

        spriteScenarioIcon.spriteName = groupIconFirst;
        labelScenarioName.text = groupNameFirst;
        labelScenarioDesc.text = sb.ToString();

        // The target counts as an assault only when the setup is optional and the target is either
        // immobile or not aggressive. Missing AI info counts as not aggressive.
        var aiInfo = DataHelperOverworldFSM.GetInfoFromEntity(targetOverworld);
        bool targetIsAggressive = aiInfo?.isAggressive == true;
        bool targetIsMobile = targetOverworld.isMovable;
        bool targetIsAssault = autoBattle && (!targetIsMobile || !targetIsAggressive);

        bool exitAllowed = targetIsAssault;
        // In an assault, leaving is allowed, the button is enabled, and no item is used.
        bool blockAvailable = exitAllowed;
        string blockHeader = null;
        string blockDesc = null;

        // When the setup is not optional, exitAllowed stays false and the exit panel is hidden.
        // Otherwise there are three cases. An assault gives a plain leave with no item. For a
        // non-assault with neither the ability_block_combat base part nor an item_block_combat
        // charge, leaving stays blocked. With only the part and 0 items, the panel shows but the
        // button is disabled. With 1 or more items, the exit uses a charge.
        if (autoBattle)
        {
            if (!exitAllowed)
            {
                bool basePartink = BasePartUtility.IsPartInstalled("ability_block_combat");
                int blockCount = EquipmentUtility.GetResourceInInventoryRounded(IDUtility.playerBasePersistent, "item_block_combat");

                if (basePartink || blockCount > 0)
                {
                    exitAllowed = true;

                    if (blockCount <= 0)
                    {
                        blockHeader = Txt.Get("ui_base", "briefing_exit_no_smoke_header");
                        blockDesc = Txt.Get("ui_base", "briefing_exit_no_smoke_desc");
                        blockAvailable = false;
                    }
                    else
                    {
                        blockHeader = Txt.Get("ui_base", "briefing_exit_smoke_header");
                        blockDesc = Txt.Get("ui_base", "briefing_exit_smoke_desc");
                        exitDialogHeader = Txt.Get("ui_base", "briefing_dialog_exit_header");
                        exitDialogDesc = Txt.Get("ui_base", "briefing_dialog_exit_smoke_desc");
                        blockAvailable = true;
                        exitConsumesSmokeCharge = true;
                    }
                }
            }
            else
            {
                blockHeader = Txt.Get("ui_base", "briefing_exit_leave_header");
                blockDesc = Txt.Get("ui_base", "briefing_exit_leave_desc");
                exitDialogHeader = Txt.Get("ui_base", "briefing_dialog_exit_header");
                exitDialogDesc = Txt.Get("ui_base", "briefing_dialog_exit_desc");
                exitConsumesSmokeCharge = false;
            }
        }

        // activeSelf checks avoid calling SetActive again when the state already matches.
        if (exitAllowed)
        {
            if (!holderExit.gameObject.activeSelf)
                holderExit.gameObject.SetActive(true);

            buttonExit.available = blockAvailable;
            labelExitHeader.text = blockHeader;
            labelExitDetails.text = blockDesc;
        }
        else
        {
            if (holderExit.gameObject.activeSelf)
                holderExit.gameObject.SetActive(false);
        }

        // Hides pool cards not taken in this update, refreshes colliders and the prediction, and
        // then sorts. Sorting overwrites the positions and depths that ActivateCard assigned.
        UIHelper.HideUnusedPoolInstances(cardPool, cardPoolInstancesUsed);
        RefreshColliderList();
        RefreshPrediction();
        SortCards();
    }

    /// <summary>
    /// Lays the activated cards out left to right by ascending briefing priority. List.Sort is not
    /// stable, so cards with equal priority may not keep their activation order. The leftmost card
    /// gets depth 51, the next 50, and so on.
    /// </summary>
    private void SortCards()
    {
        if (cardInstances == null || cardInstances.Count == 0)
            return;

        // Sort by priority
        cardInstances.Sort((x, y) => x.groupPriority.CompareTo(y.groupPriority));

        // Spread and adjust depth
        for (int i = 0; i < cardInstances.Count; i++)
        {
            CIHelperBaseBriefingScenarioCard cardInstance = cardInstances[i];
            cardInstance.transform.localPosition = new Vector3(i * cardOffset, 0f, 0f);
            cardInstance.panel.depth = 51 - i;
        }
    }

    private void OnCardHoverStart(int index)
    {
    }

    private void OnCardHoverEnd()
    {
    }

    /// <summary>
    /// Returns null without using a pool card when the key is empty, the group is unknown, or the
    /// check is on and the key already has a card. groupCount gives the card's slot for its initial
    /// position; both running totals grow by one card and one offset.
    /// </summary>
    private CIHelperBaseBriefingScenarioCard ActivateCard(string groupKey, int counter, int poolSizeLast, ref int poolInstanceIndex, ref int poolInstancesUsed, 
        ref int groupCount, ref int groupOffsetTotal, bool checkUniqueness = true)
    {
        if (string.IsNullOrEmpty(groupKey))
            return null;

        var group = DataMultiLinker<DataContainerScenarioGroup>.GetEntry(groupKey);
        if (group == null)
            return null;

        // Keep groups unique by string key
        if (checkUniqueness && cardsPerGroupUnique.ContainsKey(groupKey))
            return null;

        // Places the card under cardHolder and advances the pool cursors.
        var instance = UIHelper.GetInstanceFromPool(cardPool, cardPrefab, cardHolder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
        if (checkUniqueness)
            cardsPerGroupUnique.Add(groupKey, instance);

        instance.gameObject.SetActive(true);

        // The card's position in cardInstances at activation time. It is bound into the
        // hover-start callback and used for the initial depth.
        int insertIndex = cardInstances.Count;
        cardInstances.Add(instance);

        UIHelper.ReplaceCallbackInt(ref instance.button.callbackOnHoverStart, OnCardHoverStart, insertIndex);
        UIHelper.ReplaceCallback(ref instance.button.callbackOnHoverEnd, OnCardHoverEnd);

        instance.panel.depth = 51 - insertIndex;
        instance.name = groupKey;
        instance.groupKey = groupKey;
        instance.groupPriority = group.priorityBriefing;

        var t = instance.transform;
        t.parent = cardHolder;
        t.localPosition = new Vector3(groupCount * cardOffset, 0f, 0f);
        // The group hue is stored in degrees and mapped to 0..1 with clamping: 180 becomes 0.5,
        // and 400 clamps to 1.
        float hue = Mathf.Clamp01(group.hue / 360f);
        groupCount += 1;
        groupOffsetTotal += cardOffset;

        // A counter label is shown only for positive counts. Its text is set even when hidden, so
        // 0 is written but not displayed.
        bool counterActive = counter > 0;

        if (cardButtonTooltip)
        {
            instance.button.tooltipUsed = true;
            instance.button.tooltipColorCustom = true;
            // The tooltip tint uses the group hue at saturation 0.75 and full value, with alpha
            // 0.3.
            instance.button.tooltipColor = UtilityColor.WithAlpha(Color.HSVToRGB(hue, 0.75f, 1f), 0.3f);
        }
        else
        {
            instance.button.tooltipUsed = false;
            instance.labelTooltipHeader.text = group.textName;
            instance.labelTooltipDesc.text = group.textDesc;
        }
        instance.button.OverrideHue(hue, true);
        instance.button.tooltipHeader = group.textName;
        // The button's tooltip header and content are set in both modes, so they stay in step with
        // the group even when the inline labels are used.
        instance.button.tooltipContent = group.textDesc;

        instance.labelCounter.gameObject.SetActive(counterActive);
        instance.labelCounter.text = counter.ToString();

        instance.spriteIcon.spriteName = group.icon;
        // Sizes the icon sprite to its native pixel size after the sprite name changes.
        instance.spriteIcon.MakePixelPerfect();

        return instance;
    }

    /// <summary>
    /// Recomputes the enemy threat and the player's squad strength for the same site, using the
    /// same escalation rule as the info update. It resolves the site itself and logs a warning with
    /// the ID if the persistent or overworld entity is missing.
    /// </summary>
    public void RefreshPrediction()
    {
        var persistent = Contexts.sharedInstance.persistent;
        int persistentID = persistent.hasCombatSiteLink ? persistent.combatSiteLink.persistentID : IDUtility.invalidID;
        var target = IDUtility.GetPersistentEntity(persistentID);
        var targetOverworld = IDUtility.GetLinkedOverworldEntity(target);

        if (target == null || targetOverworld == null)
        {
            UnityEngine.Debug.LogWarning($"Failed to refresh prediction on the holotable, combat site couldn't be found using persistent ID {persistentID}");
            return;
        }

        int unitLevel = target.hasCombatUnitLevel ? target.combatUnitLevel.i : 1;
        int escalationLevel = OverworldUtility.GetEntityEscalationLevel(target);
        var combatModifiers = ScenarioUtility.GetCombatModifiers();

        if (combatModifiers != null)
        {
            if (combatModifiers.Contains("block_escalation"))
                escalationLevel = 0;
        }

        int threatLevel = OverworldUtility.GetThreatLevelScaled(targetOverworld, target, escalationLevel, unitLevel);

        int unitCount = 0;
        float unitLevelAverage = 0f;
        float unitLevelTotal = 0f;
        float unitThreatTotal = 0f;
        var slots = persistent.squadComposition.slots;
        for (int i = 0; i < slots.Count; i++)
        {
            // Each squad slot's internal unit name is used as a persistent ID. Slots whose unit is
            // not found are skipped and do not count toward the average.
            string targetPersistentID = slots[i].unitNameInternal;
            PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(targetPersistentID);

            if (unitPersistent != null)
            {
                float unitLevelCurrent = DataHelperStats.GetAverageUnitLevel(unitPersistent);
                float unitThreatCurrent = DataHelperStats.GetUnitThreat(unitLevelCurrent);
                unitLevelTotal += unitLevelCurrent;
                unitThreatTotal += unitThreatCurrent;
                unitCount += 1;
            }
        }

        // With no units found, the average level stays 0 rather than dividing by zero.
        if (unitCount > 0)
            unitLevelAverage = unitLevelTotal / unitCount;
        int playerThreat = Mathf.RoundToInt(unitThreatTotal); // Non-averaged, consistent with assault mode time calculation

        int unitGroupThreatEscalated = 0;

        if (combatModifiers != null)
        {
            if (combatModifiers.Contains("call_home_guard"))
            {
                // The home guard reinforcement adds threat only when its data and unit groups
                // exist. Its value is the base rating of those groups plus 15 per modifier count.
                // For example, a base of 40 with a count of 2 gives 40 + 30 = 70.
                DataContainerCombatReinforcement homeGuardData = DataMultiLinker<DataContainerCombatReinforcement>.GetEntry("home_guard");
                var unitGroupsUsed = homeGuardData?.unitGroups;
                if (homeGuardData != null && unitGroupsUsed != null && unitGroupsUsed.Count > 0)
                {
                    int unitGroupThreatPlayerCount = DataHelperCombatModifiers.GetModifierCount("call_home_guard", targetOverworld);
                    float unitGroupThreatBase = ScenarioUtilityGeneration.ThreatRating(unitGroupsUsed);
                    float unitGroupThreatBoost = unitGroupThreatPlayerCount * 15f;
                    unitGroupThreatEscalated = Mathf.RoundToInt(unitGroupThreatBase + unitGroupThreatBoost);
                }
            }
        }

        // Add up all threat values

        float playerThreatTotal = playerThreat + unitGroupThreatEscalated;
        // A positive result means the enemy outweighs the squad. For example, enemy 160 against 75
        // + 70 gives 15.
        float enemyThreatComparison = threatLevel - playerThreatTotal;

        // Set up comparison level

        var threatLevelsSorted = DataShortcuts.overworld.threatComparisonLevelsSorted;
        if (threatLevelsSorted != null && threatLevelsSorted.Count > 0)
        {
            int threatLevelsSortedCount = threatLevelsSorted.Count;
            int threatLevelsSortedCountMax = threatLevelsSortedCount - 1;
            for (int i = 0; i < threatLevelsSortedCount; i++)
            {
                var comparisonLevel = threatLevelsSorted[i];
                // Picks the first comparison level whose threshold is at least the difference, or
                // the last level when none qualifies. With thresholds -50, 0, 50 and 100, a
                // difference of 15 selects the level with threshold 50, and a difference of 200
                // selects the last level.
                if (enemyThreatComparison <= comparisonLevel.threshold || i == threatLevelsSortedCountMax)
                {
                    var iconKey = comparisonLevel.icon;
                    var iconKeyName = Txt.Get("ui_overworld", comparisonLevel.textName);
                    break;
                }
            }
        }

        // The average level uses format 0.#, so 3.0 prints as "3" and 3.46 prints as "3.5".
        var stringLevel = $"[bb]{Txt.Get("ui_base", "briefing_info_level_prefix")}[ff]{unitLevelAverage:0.#}";
        var stringThreat = $"[bb]{Txt.Get("ui_base", "briefing_info_threat_prefix")}: [ff]{playerThreat}";

        // The reinforcement threat is shown as a separate " + N" term only when it is positive.
        if (unitGroupThreatEscalated > 0)
            stringThreat += $" + {unitGroupThreatEscalated}";
    }

    /// <summary>
    /// Disables the exit button while the confirmation dialog is open. Cancelling re-enables it;
    /// confirming leaves it disabled.
    /// </summary>
    public void OnExitAttempt()
    {
        buttonExit.available = false;

        CIViewDialogConfirmation.ins.Open(exitDialogHeader, exitDialogDesc, ConfirmExit, CancelExit);
    }

    public void ConfirmExit()
    {
        // Passes the charge flag decided in the last info update as both arguments.
        ScenarioUtility.ExitBriefing(exitConsumesSmokeCharge, exitConsumesSmokeCharge);
    }

    private void CancelExit()
    {
        buttonExit.available = true;
    }
}
