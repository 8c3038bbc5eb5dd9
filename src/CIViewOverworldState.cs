/*
 * Drives the overworld war HUD: outside a war, a neutral bar shows the player's war score; during
 * a war, it shows a player/enemy score pair, a row of pooled battle-site timer bars, a row of
 * pooled objective buttons and a decisive-objective counter. Callers push state in through
 * OnWarStarts/OnWarStops, OnWarScoresChanged and the battle-site and objective change methods.
 * These cache warLast and warReadyLast, which RefreshHolderVisibility reads to pick the holder to
 * show. Pooled buttons carry an overworld entity id in their callbacks, so hover and click look
 * the entity up again each time. Decisive objectives get no button; the decisive button cycles
 * through their ids instead.
 */
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;

public class CIViewOverworldState : CIView, IViewLocalized
{
    /// <summary>
    /// Set in Awake. The static tutorial handlers read this view's dictionaries through it, so they
    /// need the view to have awoken first.
    /// </summary>
    public static CIViewOverworldState ins;

    // Neutral info

    [Header("Normal State Holder")]
    public UIHideable neutralHideable;
    public CIBar neutralBar;
    public UILabel neutralLabel;
    public UISprite neutralGradient;
    public Color neutralColorMin;
    public Color neutralColorMax;
    /// <summary>
    /// Tinted by OnWarScoresChanged with a colour lerped by the player's score fraction; each
    /// widget keeps its own alpha.
    /// </summary>
    public List<UIWidget> neutralWidgetsColored;

    // War info

    [Header("War State Holder (Player)")]
    public UIHideable warHideable;
    public CIBar warBarScorePlayer;
    public CIBar warBarScoreEnemy;
    public Color warColorScorePlayerMin;
    public Color warColorScorePlayerMax;
    public Color warColorScoreEnemyMin;
    public Color warColorScoreEnemyMax;
    public UISprite warSpriteGradientPlayer;
    public UISprite warSpriteGradientEnemy;
    public UILabel warLabelProvinceName;

    [Header("War State Holder (Objectives)")]
    public float warGradientOpacityMax = 0.75f;
    /// <summary>
    /// Gap between the two score fractions at which the gradient opacity multiplier reaches 1; it
    /// is floored to 0.1 where it is used.
    /// </summary>
    public float warGradientDeltaMax = 0.5f;

    [Header("War State Holder (Battle sites)")]
    public int warBattleSiteOffset;
    public Transform warBattleSiteHolder;
    public CIBar warBattleSitePrefab;

    [Header("War State Holder (Objectives)")]
    public int warObjectiveOffset;
    public Transform warObjectiveHolder;
    public CIButton warObjectivePrefab;
    /// <summary>
    /// Activated only while some decisive objectives counted in OnWarObjectiveChanges remain
    /// uncleared.
    /// </summary>
    public GameObject warObjectivesDecisiveHolder;
    public UILabel warObjectivesDecisiveLabel;
    public CIButton warObjectivesDecisiveButton;

    // War state

    List<CIBar> warBattleSitePool = new List<CIBar>();
    /// <summary>
    /// Maps overworld entity id to the bar shown for it. It is rebuilt on every change and read by
    /// the battle-site tutorial handler.
    /// </summary>
    Dictionary<int, CIBar> warBattleSiteInstances = new Dictionary<int, CIBar>();

    List<CIButton> warObjectivePool = new List<CIButton>();
    Dictionary<int, CIButton> warObjectiveInstances = new Dictionary<int, CIButton>();

    /// <summary>
    /// Stored after flooring to at least 1; OnWarScoreTest passes these back into
    /// OnWarScoresChanged.
    /// </summary>
    private float playerMaxWarScore = 100f;
    private float enemyMaxWarScore = 100f;

    /// <summary>
    /// True between OnWarStarts and OnWarStops; it selects the war holder over the neutral one.
    /// </summary>
    private bool warLast;
    /// <summary>
    /// Province blueprint key used for the war label; null outside a war.
    /// </summary>
    private string warProvinceKey;
    /// <summary>
    /// True when the player's score roughly equals its maximum; it keeps the neutral holder hidden
    /// even when no war is running.
    /// </summary>
    private bool warReadyLast;

    [Header("War score test")]
    public bool test;
    public float testWarScorePlayer = 100f;
    public float testWarScoreEnemy = 100f;

    HashSet<int> warBattleSiteIDs = new HashSet<int>();
    /// <summary>
    /// Index into objectivesDecisiveOverworldIDs of the last entity the decisive button focused.
    /// The starting value of -1 makes the first click land on index 0.
    /// </summary>
    private int objectivesDecisiveIndexLast = -1;
    /// <summary>
    /// Ids of decisive objective entities from the last OnWarObjectiveChanges, in list order.
    /// </summary>
    private List<int> objectivesDecisiveOverworldIDs = new List<int>();

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;

        // Removes any children already under both holders, so pool bookkeeping starts with no
        // instances there.
        UtilityGameObjects.ClearChildren(warBattleSiteHolder, false);
        UtilityGameObjects.ClearChildren(warObjectiveHolder, false);

        // The decisive button is wired once here, while pooled buttons are rebound on every
        // refresh.
        warObjectivesDecisiveButton.callbackOnClick = new UICallback(OnWarObjectivesDecisiveClick);
        warObjectivesDecisiveButton.callbackOnHoverStart = new UICallback(OnWarObjectivesDecisiveHover);
    }

    public override void TryEntry()
    {
        base.TryEntry();
        // Entry alone does not pick a holder, so visibility is recomputed from the cached war
        // flags.
        RefreshHolderVisibility();
    }

    public void RefreshLocalization()
    {
        // Re-reads the province name so that a language change reaches the war label.
        RefreshProvinceName();
    }

    private void RefreshProvinceName()
    {
        var province = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(warProvinceKey, false);
        warLabelProvinceName.text = province != null ? province.textName : "???";
    }

    public void OnWarStarts(string warProvinceKey)
    {
        // The key must be stored before RefreshProvinceName, which reads it.
        this.warProvinceKey = warProvinceKey;
        warLast = true;

        RefreshProvinceName();
        RefreshHolderVisibility();

        // An empty list hides every objective button, but the call still recounts decisive
        // objectives from province data and refreshes the root province status.
        OnWarObjectiveChanges(new List<OverworldEntity>());
    }

    public void OnWarStops()
    {
        warProvinceKey = null;
        warLast = false;

        // Runs after the key and flag are cleared, so the war holder hides; the neutral holder
        // then shows unless warReadyLast is set.
        RefreshHolderVisibility();

        // Both pools are hidden so bars from this war do not linger into the next one.
        OnWarBattleSitesCleared();
        OnWarObjectivesCleared();
    }

    public void RefreshHolderVisibility()
    {
        // A running simulation lock countdown hides both holders, whatever the war state.
        bool simulationWarning = Contexts.sharedInstance.overworld.hasSimulationLockCountdown;

        warHideable.SetVisible(!simulationWarning && warLast, false);
        // Neutral shows only outside a war while the player's score is short of its maximum. For
        // example, warLast false with warReadyLast true hides both holders.
        neutralHideable.SetVisible(!simulationWarning && (!warLast && !warReadyLast), false);
    }

    public void OnWarBattleSitesCleared()
    {
        warBattleSiteInstances.Clear();

        // Hides every pooled bar from index 0 onward while keeping them for reuse.
        UIHelper.HideUnusedPoolInstances(warBattleSitePool, 0);

        RefreshColliderList();
    }

    public void OnWarBattleSiteChanges(List<OverworldEntity> entitiesOverworld)
    {
        // The bars are rebuilt from scratch on each call. PrepareForPoolIteration yields the
        // counters that GetInstanceFromPool advances, and index ends up passed as the used count
        // when hiding the rest.
        warBattleSiteInstances.Clear();
        UIHelper.PrepareForPoolIteration(ref warBattleSitePool, out int poolCount, out int instanceCount, out int index);

        int iteration = 0;
        for (int k = 0; k < entitiesOverworld.Count; k++)
        {
            OverworldEntity eo = entitiesOverworld[k];
            // Null, disabled and destroyed entities are skipped without taking a pool slot or a
            // position.
            if (eo == null || !eo.isEnabled || eo.isDestroyed)
                continue;

            if (eo.hasBattleSite)
            {
                CIBar instance = UIHelper.GetInstanceFromPool(warBattleSitePool, warBattleSitePrefab, warBattleSiteHolder, poolCount, ref instanceCount, ref index);

                // Dictionary.Add throws if the list holds the same entity id twice.
                warBattleSiteInstances.Add(eo.id.id, instance);
                instance.name = eo.ToLog();

                // Uses iteration rather than k, so skipped entries leave no gaps; the third shown
                // bar sits at 2 * warBattleSiteOffset.
                instance.transform.localPosition = new Vector3(warBattleSiteOffset * iteration, 0f);
                iteration += 1;

                // The bar's limit is the blueprint's battle-site time limit, and its value is the
                // time still remaining.
                instance.valueLimit = eo.dataLinkOverworldEntityBlueprint.data.battleSite.timeLimit;
                instance.valueRaw = eo.battleSite.timeRemaining;

                // A reused instance keeps its callback object, so only the id argument is
                // rewritten; an instance with none gets a new callback bound to this entity.
                if (instance.callbackOnHoverStart == null)
                    instance.callbackOnHoverStart = new UICallback(OnEntityHover, eo.id.id);
                else
                    instance.callbackOnHoverStart.argumentInt = eo.id.id;

                if (instance.callbackOnClick == null)
                    instance.callbackOnClick = new UICallback(OnEntityClick, eo.id.id);
                else
                    instance.callbackOnClick.argumentInt = eo.id.id;
            }
        }

        // Instances from index onward went unused in this pass and are hidden.
        UIHelper.HideUnusedPoolInstances(warBattleSitePool, index);

        RefreshColliderList();
    }

    public void OnWarObjectivesCleared()
    {
        warObjectiveInstances.Clear();

        UIHelper.HideUnusedPoolInstances(warObjectivePool, 0);

        RefreshColliderList();
    }

    /// <summary>
    /// Counts decisive objectives from province data. Cleared ones always count toward the total,
    /// uncleared ones only once the enemy war score has reached 0. Decisive entities are only recorded for
    /// camera cycling and get no pooled button.
    /// </summary>
    public void OnWarObjectiveChanges(List<OverworldEntity> entitiesOverworld)
    {
        // Cleared before the war checks, so a call made with no war leaves the decisive button
        // nothing to cycle.
        objectivesDecisiveOverworldIDs.Clear();

        int decisiveObjectivesDone = 0;
        int decisiveObjectivesTotal = 0;
        OverworldContext co = Contexts.sharedInstance.overworld;
        if (co.hasProvinceAtWar && co.hasWarScores)
        {
            bool autoEnableDecisiveObjectiveAspects = false;
            // An enemy score of zero or below brings uncleared decisive objectives into the total.
            if (co.warScores.enemyWarScore <= 0f)
            {
                autoEnableDecisiveObjectiveAspects = true;
            }

            PersistentEntity peProvince = co.provinceAtWar.persistentID.GetPersistentEntity();
            if (peProvince != null)
            {
                string provinceKey = peProvince.nameInternal.s;
                DataContainerOverworldProvinceBlueprint provinceData = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(provinceKey, false);
                // warObjectivesDecisiveRequired only gates the loop here; its value is never
                // compared with the counts.
                if (provinceData != null && provinceData.warObjectivesDecisive != null && provinceData.warObjectivesDecisiveRequired > 0)
                {
                    foreach (var entry in provinceData.warObjectivesDecisive)
                    {
                        // An entry counts as cleared when the province entity holds its
                        // memoryKeyOnClear memory.
                        bool cleared = OverworldUtility.IsMemoryPresent(peProvince, entry.memoryKeyOnClear);
                        bool autoenabled = !cleared && autoEnableDecisiveObjectiveAspects;

                        if (cleared)
                            decisiveObjectivesDone += 1;

                        // Example: three entries with one cleared and enemy score 20 give done 1
                        // and total 1, so the holder stays hidden. At enemy score 0 the total
                        // becomes 3, and the holder shows 1 of 3.
                        if (cleared || autoenabled)
                            decisiveObjectivesTotal += 1;
                    }
                }
            }
        }

        warObjectiveInstances.Clear();
        UIHelper.PrepareForPoolIteration(ref warObjectivePool, out int poolCount, out int instanceCount, out int index);

        int iteration = 0;
        for (int k = 0; k < entitiesOverworld.Count; k++)
        {
            OverworldEntity eo = entitiesOverworld[k];
            if (eo == null || !eo.isEnabled || eo.isDestroyed)
                continue;

            if (eo.isWarObjective)
            {
                int idInt = eo.id.id;
                CIButton instance = null;
                // Decisive entities also take no x position, so the ordinary buttons stay packed.
                if (eo.isWarObjectiveDecisive)
                {
                    objectivesDecisiveOverworldIDs.Add(idInt);
                    continue;
                }
                else
                {
                    instance = UIHelper.GetInstanceFromPool(warObjectivePool, warObjectivePrefab, warObjectiveHolder, poolCount, ref instanceCount, ref index);
                    warObjectiveInstances.Add(idInt, instance);

                    instance.transform.localPosition = new Vector3(warObjectiveOffset * iteration, 0f);
                    iteration += 1;

                    instance.name = eo.ToLog();

                    // Hover and click on the reused button route this entity id to OnEntityHover
                    // and OnEntityClick.
                    UIHelper.ReplaceCallbackInt(ref instance.callbackOnHoverStart, OnEntityHover, idInt);
                    UIHelper.ReplaceCallbackInt(ref instance.callbackOnClick, OnEntityClick, idInt);
                }
            }
        }

        // The holder is needed only while at least one counted decisive objective is still
        // uncleared.
        bool decisiveObjectivesHolderCreate = decisiveObjectivesTotal > 0 && decisiveObjectivesDone < decisiveObjectivesTotal;
        // The steps inside run only when the holder's state changes, so the alert sound, camera
        // jump and tutorial check fire once when the holder appears.
        if (warObjectivesDecisiveHolder.activeSelf != decisiveObjectivesHolderCreate)
        {
            warObjectivesDecisiveHolder.SetActive(decisiveObjectivesHolderCreate);
            if (decisiveObjectivesHolderCreate)
            {
                AudioUtility.CreateAudioEvent("ui_map_detection_alerted_boss");
                // Focuses a decisive target, continuing from objectivesDecisiveIndexLast, which is
                // not reset here.
                OnWarObjectivesDecisiveClick();

                // The boss tutorial check is skipped while an overworld event is in progress or
                // the event view is entered.
                bool eventActive = Contexts.sharedInstance.overworld.hasEventInProgress || CIViewOverworldEvent.ins.IsEntered();
                if (!eventActive)
                {
                    CheckBossTutorial();
                }
            }
        }

        if (decisiveObjectivesHolderCreate)
            warObjectivesDecisiveLabel.text = decisiveObjectivesTotal > 1 ? $"{decisiveObjectivesDone}[ffaaaa]/{decisiveObjectivesTotal}" : "1";

        // Hidden after the loop, so the buttons just used stay visible.
        UIHelper.HideUnusedPoolInstances(warObjectivePool, index);

        RefreshColliderList();
        // The root view's province status is refreshed after every objective change.
        CIViewOverworldRoot.ins.RefreshProvinceStatus();
    }

    private void OnWarObjectivesDecisiveClick()
    {
        // With no ids the click only logs; selection and camera stay as they are.
        if (objectivesDecisiveOverworldIDs == null || objectivesDecisiveOverworldIDs.Count == 0)
        {
            Debug.Log($"Key objective click | No IDs available, quitting...");
            return;
        }

        // Round robin: with three ids and last index 2, the next index is 3, which is invalid, so
        // it wraps to 0.
        int indexOfNextEntity = objectivesDecisiveIndexLast + 1;
        if (!UtilityMath.IsValidIndex(indexOfNextEntity, objectivesDecisiveOverworldIDs))
            indexOfNextEntity = 0;

        // The index advances even if the entity lookup below fails, so the next click moves past a
        // missing entity.
        objectivesDecisiveIndexLast = indexOfNextEntity;

        int idOfNextEntity = objectivesDecisiveOverworldIDs[indexOfNextEntity];
        OverworldEntity objective = idOfNextEntity.GetOverworldEntity();
        if (objective != null)
        {
            Debug.Log($"Key objective click | Selecting entity {objective.ToLog()}");
            // Same three steps as OnEntityClick: select, show the lock popup and aim the camera at
            // the last detected position.
            Contexts.sharedInstance.overworld.ReplaceSelectedEntity(idOfNextEntity);
            CIViewOverworldPopups.AddPopup("target_locked", true, objective);
            GameCameraSystem.SetLookTargetPosition(objective.positionDetectedLast.v);
        }
        else
        {
            Debug.Log($"Key objective click | Failed to find an overworld entity {idOfNextEntity} | Available IDs: {objectivesDecisiveOverworldIDs.ToStringFormatted()}");
        }
    }

    public void CheckBossTutorial()
    {
        // The checks below run five frames later, against the state at that time rather than at
        // the call.
        Co.DelayFrames(5, CheckBossTutorialDelayed);
    }

    private void CheckBossTutorialDelayed()
    {
        // Is overworld, with a war in place
        if (!IDUtility.IsGameState("overworld"))
            return;

        OverworldContext co = Contexts.sharedInstance.overworld;
        if (!co.hasProvinceAtWar)
            return;

        // No combat pending or in progress
        PersistentContext cp = Contexts.sharedInstance.persistent;
        if (cp.hasCombatRequest || cp.hasCombatSiteLink || cp.isCombatIncoming || cp.isCombatLoading)
            return;

        // Tutorial specifically for province_01
        PersistentEntity provinceAtWar = IDUtility.GetPersistentEntity(co.provinceAtWar.persistentID);
        string provinceAtWarKey = provinceAtWar.nameInternal.s;
        // Only the province keyed province_01 can start the overworld_boss tutorial.
        if (provinceAtWarKey != "province_01")
            return;

        // Second objectives HUD is visible
        bool decisiveObjectivesHolderVisible = IsEntered() && warHideable.IsVisible() && warObjectivesDecisiveHolder.activeSelf;
        if (!decisiveObjectivesHolderVisible)
            return;

        // No event in progress
        if (CIViewOverworldEvent.ins.IsEntered() || CIViewDebriefingSalvage.ins.IsEntered())
            return;

        CIViewTutorial.ins.OnTutorialStartFromKey("overworld_boss", false);
    }

    private void OnWarObjectivesDecisiveHover()
    {
        if (objectivesDecisiveOverworldIDs == null || objectivesDecisiveOverworldIDs.Count == 0)
            return;

        // Shows a vision popup for each decisive id that still resolves; ids with no entity are
        // skipped without a log.
        foreach (int id in objectivesDecisiveOverworldIDs)
        {
            OverworldEntity objective = id.GetOverworldEntity();
            if (objective != null)
            {
                CIViewOverworldPopups.AddPopup("vision_entry", true, objective);
            }
        }
    }

    private void OnEntityHover(int entityOverworldID)
    {
        OverworldEntity entityOverworld = entityOverworldID.GetOverworldEntity();
        // Ids that no longer resolve to a live entity with a last detected position, such as a
        // stale pooled button, only log a warning.
        if (entityOverworld == null || entityOverworld.isDestroyed || !entityOverworld.hasPositionDetectedLast)
        {
            Debug.LogWarning($"Failed to find overworld entity using ID {entityOverworldID}, button callbacks could be out of date");
            return;
        }

        CIViewOverworldPopups.AddPopup("vision_entry", true, entityOverworld);
    }

    private void OnEntityClick(int entityOverworldID)
    {
        OverworldEntity entityOverworld = entityOverworldID.GetOverworldEntity();
        if (entityOverworld == null || entityOverworld.isDestroyed || !entityOverworld.hasPositionDetectedLast)
        {
            Debug.LogWarning($"Failed to find overworld entity using ID {entityOverworldID}, button callbacks could be out of date");
            return;
        }

        // The camera target is the entity's last detected position, not its live one.
        Contexts.sharedInstance.overworld.ReplaceSelectedEntity(entityOverworldID);
        CIViewOverworldPopups.AddPopup("target_locked", true, entityOverworld);
        GameCameraSystem.SetLookTargetPosition(entityOverworld.positionDetectedLast.v);
    }

    private void OnWarScoreTest()
    {
        if (test)
        {
            OnWarScoresChanged(testWarScorePlayer, testWarScoreEnemy, playerMaxWarScore, enemyMaxWarScore);
        }
    }

    public void OnWarScoresChanged(float playerWarScore, float enemyWarScore, float playerMaxWarScore, float enemyMaxWarScore)
    {
        // The stored maxima are floored to 1, so a maximum of 0 is kept as 1.
        this.playerMaxWarScore = Mathf.Max(1f, playerMaxWarScore);
        this.enemyMaxWarScore = Mathf.Max(1f, enemyMaxWarScore);
        this.warBarScorePlayer.valueLimit = playerMaxWarScore;
        this.warBarScoreEnemy.valueLimit = enemyMaxWarScore;

        warBarScorePlayer.valueRaw = playerWarScore;
        warBarScoreEnemy.valueRaw = enemyWarScore;

        // The fractions are read back from the bars, so they must be read after each bar's limit
        // and value are set.
        float fractionPlayer = warBarScorePlayer.valueNormalized;
        float fractionEnemy = warBarScoreEnemy.valueNormalized;

        float scoreDelta = fractionPlayer - fractionEnemy;
        float scoreDeltaAbs = Mathf.Abs(scoreDelta);
        bool winningPlayer = scoreDelta > 0f;

        // Example: player fraction 0.8 and enemy fraction 0.5 give a delta of 0.3; with
        // warGradientDeltaMax 0.5 the multiplier is 0.6, and any gap of 0.5 or more gives 1.
        float gradientOpacityMultiplier = Mathf.Clamp01(scoreDeltaAbs / Mathf.Max(0.1f, warGradientDeltaMax));

        neutralBar.valueLimit = playerMaxWarScore;
        neutralBar.valueRaw = playerWarScore;
        // Runs from neutralColorMin at a zero fraction to neutralColorMax at a full one.
        Color neutralColor = Color.Lerp(neutralColorMin, neutralColorMax, fractionPlayer);
        foreach (UIWidget widgetColored in neutralWidgetsColored)
        {
            // Only the RGB changes; each widget keeps its current alpha.
            widgetColored.color = neutralColor.WithAlpha(widgetColored.alpha);
        }

        // Reaching the maximum marks readiness, which keeps the neutral holder hidden.
        warReadyLast = UtilityMath.RoughlyEqual(playerWarScore, playerMaxWarScore);

        bool panelShouldShow = !warLast && !warReadyLast;
        bool panelIsShown = neutralHideable.IsVisible();
        // Visibility is recomputed only when the neutral holder disagrees with the new flags;
        // otherwise it is left as is.
        if (panelIsShown != panelShouldShow)
        {
            RefreshHolderVisibility();
        }
    }

    private static void OnTutorialPressWarObjective()
    {
        if (ins.warObjectiveInstances == null || ins.warObjectiveInstances.Count == 0)
        {
            Debug.LogWarning($"Failed to select war objective - no entities registered");
            return;
        }

        // Clicks the first key the dictionary enumerates, taking the same path as a player click.
        int entityID = ins.warObjectiveInstances.First().Key;
        ins.OnEntityClick(entityID);
    }

    private static void OnTutorialPressWarBattlesite()
    {
        if (ins.warBattleSiteInstances == null || ins.warBattleSiteInstances.Count == 0)
        {
            Debug.LogWarning($"Failed to select war objective - no entities registered");
            return;
        }

        // Same as the objective handler, but over the battle-site bars.
        int entityID = ins.warBattleSiteInstances.First().Key;
        ins.OnEntityClick(entityID);
    }
}
