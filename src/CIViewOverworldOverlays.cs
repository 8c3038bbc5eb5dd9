/*
 * Draws floating world-space overlays above overworld entities and provinces, and keeps them in
 * step with game state. Game code pushes changes in through the On* methods, which create overlays
 * lazily, pick icons, progress fills and label text, and set hover, selection and forced-display
 * flags. Each frame, UpdateActive turns those flags plus camera height and distance into target
 * factors for every entity overlay, and shows or hides province overlays. The two dictionaries
 * keyed by overworld entity ID are the shared state, and ClearEverything empties them and destroys
 * their objects.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PhantomBrigade;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Overworld.View;

using UnityEngine;

using Rewired;

using PlayerDetectionState = PhantomBrigade.Overworld.Components.PlayerDetectionStatus.DetectionState;
using StateDescription = PhantomBrigade.Overworld.Components.AgentAIState.StateDescription;

public class CIViewOverworldOverlays : CIView
{
    /// <summary>
    /// Single instance, assigned in Awake; the last instance to run Awake wins.
    /// </summary>
    public static CIViewOverworldOverlays ins;

    public CIHelperOverlayOverworldEntity overlayEntityPrefab;
    public CIHelperOverlayOverworldProvince overlayProvincePrefab;
    public Transform overlayParent;

    /// <summary>
    /// The Min/Max colour pairs below are blended by the progress fill fraction: a fill of 0 gives
    /// the Min colour and 1 gives the Max colour, for both the bar foreground and its background.
    /// </summary>
    public Color colorRecaptureBackgroundMin;
    public Color colorRecaptureBackgroundMax;
    public Color colorRecaptureForegroundMin;
    public Color colorRecaptureForegroundMax;
    public Color colorBattlesiteBackgroundMin;
    public Color colorBattlesiteBackgroundMax;
    public Color colorBattlesiteForegroundMin;
    public Color colorBattlesiteForegroundMax;
    public Color colorExpirationBackgroundMin;
    public Color colorExpirationBackgroundMax;
    public Color colorExpirationForegroundMin;
    public Color colorExpirationForegroundMax;

    StringBuilder sb;

    /// <summary>
    /// Entity overlays, keyed by the overworld entity's id. Dictionary.Add throws on a repeated
    /// key, so entries go in only after a ContainsKey check (see OnEntityChange).
    /// </summary>
    private Dictionary<int, CIHelperOverlayOverworldEntity> overlaysEntities = new Dictionary<int, CIHelperOverlayOverworldEntity>();
    /// <summary>
    /// Province overlays, keyed by the province's overworld entity id. While this is empty,
    /// UpdateActive returns at once, so entity overlays are not animated either.
    /// </summary>
    private Dictionary<int, CIHelperOverlayOverworldProvince> overlaysProvinces = new Dictionary<int, CIHelperOverlayOverworldProvince>();
    private Dictionary<int, Vector3> provincePositions = new Dictionary<int, Vector3>();

    const string tagPrefixScenarioDifficulty = "difficulty_";

    static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
        sb = new StringBuilder();
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Runs while the view is active. It first updates province visibility from camera height,
    /// distance and facing, then sets each entity overlay's opacity, hover, zoom and label targets
    /// and animates it toward them.
    /// </summary>
    protected override void UpdateActive()
    {
        base.UpdateActive();

        if (overlaysProvinces.Count == 0) { return; }

        // Province overlays need the "feature_nav" feature at rank 3 or higher; a lower rank keeps
        // every province overlay hidden even when zoomed out.
        OverworldUtility.IsFeatureUnlocked("feature_nav", out int navRank);
        bool isOverlayUnlocked = navRank >= 3;

        bool isCheatFlagVisionOn = Contexts.sharedInstance.game.isLoadingInProgress || OverworldRangeSystem.cheatVisibilityOn;

        Camera cameraMain = GameCameraSystem.GetCamera();
        Vector3 positionCamera = GameCameraSystem.GetVirtualCameraPosition();
        var dataUI = DataShortcuts.ui;

        // The y of overlayOverworldSwitchHeights is the height above which the camera counts as
        // zoomed out: province overlays may show, and the far fade distances apply.
        bool isProvinceIconVisible = positionCamera.y > dataUI.overlayOverworldSwitchHeights.y;
        float heightLerpValue = UtilityMath.RemapTo01(positionCamera.y, dataUI.overlayOverworldSwitchHeights.x, dataUI.overlayOverworldSwitchHeights.y);

        Vector2 fadeDistances = isProvinceIconVisible ? dataUI.overlayOverworldFadeDistancesFar : dataUI.overlayOverworldFadeDistancesClose;
        // Distances are compared squared to skip square roots, so each threshold is squared once
        // here.
        float fadeDistanceStart2 = fadeDistances.x * fadeDistances.x;
        float fadeDistanceStop2 = fadeDistances.y * fadeDistances.y;
        float fadeDistanceRange = Mathf.Max(0f, fadeDistances.y - fadeDistances.x);

        // Component-wise square of the province distance band; x is the inner limit and y the
        // outer limit.
        Vector2 positionRange2Province = dataUI.overlayOverworldSwitchDistanceProvince * dataUI.overlayOverworldSwitchDistanceProvince;

        foreach (KeyValuePair<int, CIHelperOverlayOverworldProvince> v in overlaysProvinces)
        {
            CIHelperOverlayOverworldProvince p = v.Value;

            if (isProvinceIconVisible)
            {
                // Province overlays show only when the squared camera distance lies strictly
                // inside the band and the province is in front of the camera. A dot product above
                // 0.1 between the camera forward and the normalised direction to the province
                // means an angle of under about 84 degrees.
                Vector3 positionProvince = p.anchor.target.position;
                float distancePlayer2 = (positionProvince - positionCamera).sqrMagnitude;

                Vector3 directionPlayer = (positionProvince - positionCamera).normalized;
                float directionDot = Vector3.Dot(cameraMain.transform.forward, directionPlayer);

                bool visible = isOverlayUnlocked && distancePlayer2 > positionRange2Province.x && distancePlayer2 < positionRange2Province.y && directionDot > 0.1f;
                // SetVisible is called only on an actual change, not every frame.
                if (visible != p.hideable.IsVisible())
                {
                    p.hideable.SetVisible(visible);
                }
            }
            else
            {
                // Zoomed in, all province overlays are forced hidden.
                if (p.hideable.IsVisible())
                {
                    p.hideable.SetVisible(false);
                }
            }
        }

        foreach (KeyValuePair<int, CIHelperOverlayOverworldEntity> kvp in overlaysEntities)
        {
            CIHelperOverlayOverworldEntity p = kvp.Value;
            Vector3 positionEntity = p.anchor.target.position;

            float distancePlayer2 = (positionEntity - positionCamera).sqrMagnitude;
            // Opacity is 0 beyond the stop distance and 1 inside the start distance. Between them
            // it falls off by remapping squared values, so the falloff follows squared distance.
            // Example: start 10 and stop 20 give squares 100 and 400; at distance 15 (225) the
            // remap yields (225-100)/300 ≈ 0.42, so the opacity is about 0.58, not 0.5.
            if (distancePlayer2 > fadeDistanceStop2)
            {
                p.opacityFactorTarget = 0f;
            }
            else if (distancePlayer2 < fadeDistanceStart2)
            {
                p.opacityFactorTarget = 1f;
            }
            else
            {
                p.opacityFactorTarget = 1f - UtilityMath.RemapTo01(distancePlayer2, fadeDistanceStart2, fadeDistanceStop2);
            }

            // hoveredLast and selectedLast come from the hover and selection callbacks below.
            // forcedDisplayLast is set in OnEntityChange and can force the label on without a
            // hover.
            bool uiActive = p.hoveredLast || p.selectedLast;

            p.hoverFactorTarget = uiActive ? 1f : 0f;
            p.zoomFactorTarget = heightLerpValue;
            p.labelFactorTarget = uiActive || p.forcedDisplayLast ? 1f : 0f;

            p.AnimateValuesFromTargets();
        }
    }

    /// <summary>
    /// Creates an overlay for an overworld entity and registers it under the entity id. It starts
    /// inactive, anchored to the entity's view transform. A second call for the same id throws from
    /// Dictionary.Add, which is why OnEntityChange calls this only when the id is absent.
    /// </summary>
    public void OnEntityAdded(OverworldEntity entityOverworld)
    {
        PersistentEntity entityPersistent = IDUtility.GetLinkedPersistentEntity(entityOverworld);

        int entityOverworldID = entityOverworld.id.id;
        OverworldView entityOverworldView = entityOverworld.overworldView.view;
        DataContainerOverworldEntityBlueprint entityOverworldData = entityOverworld.dataLinkOverworldEntityBlueprint.data;

        CIHelperOverlayOverworldEntity p = UIHelper.CreateUIObject(overlayEntityPrefab, overlayParent);
        overlaysEntities.Add(entityOverworldID, p);
        p.gameObject.name = IDUtility.ToLog(entityOverworld);

        p.anchor.target = entityOverworldView.transform;
        p.gameObject.SetActive(false);

        bool isBaseName = entityPersistent.hasCombatUnits && entityOverworldData.scenariosProcessed != null && entityOverworldData.scenariosProcessed.tags != null && entityOverworldData.scenariosProcessed.tags.Count > 0;

        // An empty or null processed icon falls back to a fixed site icon.
        string entityOverworldIcon = !string.IsNullOrEmpty(entityOverworldData.iconProcessed) ? entityOverworldData.iconProcessed : "s_icon_overlay_type_site0";
        p.spriteIcon.spriteName = entityOverworldIcon;
        p.spriteIcon.MakePixelPerfect();

        p.entityNameLast = entityOverworldData.textNameProcessed?.s;
    }

    /// <summary>
    /// Recomputes one entity overlay from current state: AI-state icon, top status icon, progress
    /// fill, faction colour and label text. It returns early for destroyed or incomplete entities,
    /// for a missing persistent entity, and for entities the player does not yet know. The overlay
    /// is therefore only created once the entity becomes player-known.
    /// </summary>
    public void OnEntityChange(OverworldEntity entityOverworld)
    {
        if (entityOverworld == null || entityOverworld.isDestroyed || !entityOverworld.hasOverworldView || !entityOverworld.hasDataLinkOverworldEntityBlueprint) { return; }

        PersistentEntity entityPersistent = IDUtility.GetLinkedPersistentEntity(entityOverworld);
        if (entityPersistent == null) { return; }

        int entityOverworldID = entityOverworld.id.id;
        DataContainerOverworldEntityBlueprint entityOverworldData = entityOverworld.dataLinkOverworldEntityBlueprint.data;

        // This check comes before the lazy OnEntityAdded call, so unknown entities never get an
        // overlay.
        if (!entityOverworld.isPlayerKnown) { return; }

        if (!overlaysEntities.ContainsKey(entityOverworldID))
        {
            OnEntityAdded(entityOverworld);
        }

        bool playerRecognized = entityOverworld.isPlayerRecognized;
        bool playerVisionActive = entityOverworld.isInPlayerVisionRange;
        // Missing components default to NotDetected and Calm, which pick no AI-state icon.
        PlayerDetectionState playerDetectionState = entityOverworld.hasPlayerDetectionStatus ? entityOverworld.playerDetectionStatus.state : PlayerDetectionState.NotDetected;
        StateDescription playerDetectionAIState = entityOverworld.hasAgentAIState ? entityOverworld.agentAIState.state : StateDescription.Calm;

        bool entityAIStateActiveLast = false;
        string entityAIStateIconLast = null;

        // Icon can be '!' if player is spotted or '?' if enemy is considering scanning.

        if (playerDetectionState == PlayerDetectionState.Detected || playerDetectionAIState == StateDescription.Alerted)
        {
            entityAIStateActiveLast = true;
            entityAIStateIconLast = "s_icon_overlay_char_excl";

            OverworldFSMInfo aiInfo = DataHelperOverworldFSM.GetInfoFromEntity(entityOverworld);
            if (aiInfo != null)
            {
                if (aiInfo.isSummoningHelp)
                {
                    entityAIStateIconLast = "s_icon_overlay_char_call";
                }
                else if (!aiInfo.isAggressive)
                {
                    entityAIStateIconLast = "s_icon_overlay_char_flee";
                }
            }
        }
        else if (playerDetectionState == PlayerDetectionState.InProgress)
        {
            entityAIStateActiveLast = true;
            entityAIStateIconLast = "s_icon_overlay_char_qst";
        }
        else if (playerDetectionAIState == StateDescription.Investigating)
        {
            entityAIStateActiveLast = true;
            entityAIStateIconLast = "s_icon_overlay_char_qst";

            OverworldFSMInfo aiInfo = DataHelperOverworldFSM.GetInfoFromEntity(entityOverworld);
            if (aiInfo != null && !aiInfo.isAggressive)
            {
                entityAIStateIconLast = "s_icon_overlay_char_flee";
            }
        }

        string factionLast = entityPersistent.hasFaction ? entityPersistent.faction.s : null;
        bool isFactionFriendly = CombatUIUtility.IsFactionFriendly(factionLast);

        string entityOverworldStatusIcon = null;

        // Status icon sources are applied in order, and later ones overwrite earlier ones:
        // on-entry effects, then over-time effects, then an active resupply point, then a war
        // objective, which wins last. Each effect set is read only when its global
        // DataShortcuts.overworld toggle is on.
        HashSet<string> effectsOnEntry = DataShortcuts.overworld.entityEffectsOnEntry ? entityOverworldData.interactionEffectsProcessed?.effectsOnEntry : null;
        bool effectsOnEntryExist = effectsOnEntry != null && effectsOnEntry.Count > 0;
        if (effectsOnEntryExist)
        {
            var entityEffectsOnEntryIcons = EntityEffectUtility.effectsOnEntryIcons;
            if (entityEffectsOnEntryIcons != null)
            {
                // The first effect with a registered icon wins. HashSet order is unspecified, so
                // with several matching effects the chosen one is not defined by insertion order.
                foreach (string entityEffect in effectsOnEntry)
                {
                    if (entityEffectsOnEntryIcons.ContainsKey(entityEffect))
                    {
                        entityOverworldStatusIcon = entityEffectsOnEntryIcons[entityEffect];
                        break;
                    }
                }
            }

            if (entityOverworldStatusIcon == null)
            {
                entityOverworldStatusIcon = "s_icon_overlay_type_resupply2";
            }
        }

        HashSet<string> effectsOverTime = DataShortcuts.overworld.entityEffectsOverTime ? entityOverworldData.interactionEffectsProcessed?.effectsOverTime : null;
        bool effectsOverTimeExist = effectsOverTime != null && effectsOverTime.Count > 0;
        if (effectsOverTimeExist)
        {
            var entityEffectsOverTimeIcons = EntityEffectUtility.effectsOverTimeIcons;
            if (entityEffectsOverTimeIcons != null)
            {
                foreach (string entityEffect in effectsOverTime)
                {
                    if (entityEffectsOverTimeIcons.ContainsKey(entityEffect))
                    {
                        entityOverworldStatusIcon = entityEffectsOverTimeIcons[entityEffect];
                        break;
                    }
                }
            }

            // The fallback applies only if no icon is set yet. An over-time effect without an icon
            // therefore keeps any icon chosen from on-entry effects, while an over-time match does
            // replace it.
            if (entityOverworldStatusIcon == null)
            {
                entityOverworldStatusIcon = "s_icon_overlay_type_resupply2";
            }
        }

        bool isResupplyPointActive = OverworldUtility.IsResupplyAvailableAt(entityPersistent, entityOverworld);
        if (isResupplyPointActive)
        {
            entityOverworldStatusIcon = "s_icon_overlay_type_resupply1";
        }

        // Only non-friendly, non-decisive war objectives get the objective icon.
        bool entityIsWarObjective = !isFactionFriendly && entityOverworld.isWarObjective && !entityOverworld.isWarObjectiveDecisive;
        if (entityIsWarObjective)
        {
            entityOverworldStatusIcon = "s_icon_overlay_type_war_objective3";
        }

        // The top status sprite shows whenever any source applies, even if its icon fell back to
        // the default.
        bool entityOverworldStatusIconActive = isResupplyPointActive || entityIsWarObjective || effectsOnEntryExist || effectsOverTimeExist;

        CIHelperOverlayOverworldEntity p = overlaysEntities[entityOverworldID];

        // The label is forced on for entities in vision range but not yet in interaction range,
        // except the player base; UpdateActive reads this as labelFactorTarget.
        p.forcedDisplayLast = !entityPersistent.isPlayerBase && entityOverworld.isInPlayerVisionRange && !entityOverworld.isInPlayerInteractionRange;
        p.recognizedLast = playerRecognized;

        // Sprite activity and names are written only on change, to avoid redundant updates.
        if (p.spriteIcon.gameObject.activeSelf != playerRecognized)
        {
            p.spriteIcon.gameObject.SetActive(playerRecognized);
        }

        if (p.spriteAIState.gameObject.activeSelf != entityAIStateActiveLast)
        {
            p.spriteAIState.gameObject.SetActive(entityAIStateActiveLast);
        }
        if (entityAIStateActiveLast && p.spriteAIState.spriteName != entityAIStateIconLast)
        {
            p.spriteAIState.spriteName = entityAIStateIconLast;
        }

        if (p.spriteTopStatus.gameObject.activeSelf != entityOverworldStatusIconActive)
        {
            p.spriteTopStatus.gameObject.SetActive(entityOverworldStatusIconActive);
        }
        if (entityOverworldStatusIconActive && p.spriteTopStatus.spriteName != entityOverworldStatusIcon)
        {
            p.spriteTopStatus.spriteName = entityOverworldStatusIcon;
        }

        // Only one progress source is drawn, in priority order battle site, then recapture, then
        // expiration. Each divisor is clamped to at least 0.01 so a zero limit cannot divide by
        // zero.
        bool conveyProgress = entityOverworld.hasBattleSite || entityOverworld.hasRecaptureProgress || entityOverworld.hasExpirationTimer;

        if (p.spriteFillForeground.gameObject.activeSelf != conveyProgress)
        {
            p.spriteFillForeground.gameObject.SetActive(conveyProgress);
        }

        if (conveyProgress)
        {
            if (entityOverworld.hasBattleSite)
            {
                var timeLimit = entityOverworldData.battleSiteProcessed != null ? Mathf.Max(0.01f, entityOverworldData.battleSiteProcessed.timeLimit) : 0.01f;
                // Example: 30 remaining of a 60 limit gives a fill of 0.5. The fill is drawn
                // inverted for battle sites only.
                var fillAmountClamped = Mathf.Clamp01(entityOverworld.battleSite.timeRemaining / timeLimit);

                p.spriteFillForeground.invert = true;
                p.spriteFillForeground.color = Color.Lerp(colorBattlesiteForegroundMin, colorBattlesiteForegroundMax, fillAmountClamped);
                p.spriteFillBackground.color = Color.Lerp(colorBattlesiteBackgroundMin, colorBattlesiteBackgroundMax, fillAmountClamped);
                p.spriteFillForeground.fillAmount = fillAmountClamped;
            }
            else if (entityOverworld.hasRecaptureProgress)
            {
                var timeLimit = Mathf.Max(0.01f, DataShortcuts.escalation.recaptureDuration);
                var fillAmountClamped = Mathf.Clamp01(entityOverworld.recaptureProgress.timeRemaining / timeLimit);

                p.spriteFillForeground.invert = false;
                p.spriteFillForeground.color = Color.Lerp(colorRecaptureForegroundMin, colorRecaptureForegroundMax, fillAmountClamped);
                p.spriteFillBackground.color = Color.Lerp(colorRecaptureBackgroundMin, colorRecaptureBackgroundMax, fillAmountClamped);
                p.spriteFillForeground.fillAmount = fillAmountClamped;
            }
            else if (entityOverworld.hasExpirationTimer)
            {
                OverworldContext overworld = Contexts.sharedInstance.overworld;
                // Elapsed time is simulation time minus the timer start, treating a missing
                // simulation time as 0. Example: start 10, now 40, duration 60 gives 30/60 = 0.5
                // elapsed, so the fill is 1 - 0.5 = 0.5 and shrinks as time passes.
                var timeElapsed = (overworld.hasSimulationTime ? overworld.simulationTime.f : 0f) - entityOverworld.expirationTimer.startTime;
                var timeLimit = Mathf.Max(0.01f, entityOverworld.expirationTimer.duration);
                var fillAmountClamped = 1f - Mathf.Clamp01(timeElapsed / timeLimit);

                p.spriteFillForeground.invert = false;
                p.spriteFillForeground.color = Color.Lerp(colorExpirationForegroundMin, colorExpirationForegroundMax, fillAmountClamped);
                p.spriteFillBackground.color = Color.Lerp(colorExpirationBackgroundMin, colorExpirationBackgroundMax, fillAmountClamped);
                p.spriteFillForeground.fillAmount = fillAmountClamped;
            }
        }

        bool isFaction = entityPersistent.hasCombatUnits;
        // Hostile, non-base, recognized combat-unit holders with at least one scenario tag get the
        // name-plus-threat label.
        bool isBaseName = playerRecognized && !isFactionFriendly && !entityPersistent.isPlayerBase && entityOverworld.isPlayerRecognized && isFaction && entityOverworldData.scenariosProcessed != null && entityOverworldData.scenariosProcessed.tags != null && entityOverworldData.scenariosProcessed.tags.Count > 0;

        // Recolouring happens only when the faction string differs from the cached one. A change
        // in resupply status alone does not recolour. Each sprite keeps its own alpha.
        if (!string.Equals(factionLast, p.factionLast))
        {
            p.factionLast = factionLast;
            Color factionColor = DataHelperUI.GetFactionColor("OverworldOverlay", isFactionFriendly, isFaction || isResupplyPointActive);
            foreach (UISprite uiSprite in p.spritesFactionColored)
            {
                uiSprite.color = UtilityColor.WithAlpha(factionColor, uiSprite.alpha);
            }
        }

        // Label text follows a priority chain: player base name, name with threat rating, resupply
        // point, recognized name, then the generic unknown-location text.
        if (entityPersistent.isPlayerBase)
        {
            p.textFullLast = entityOverworldData.textNameProcessed?.s;
            p.textShortLast = null;
        }
        else if (isBaseName)
        {
            int entityOverworldLevel = entityPersistent.hasCombatUnitLevel ? entityPersistent.combatUnitLevel.i : 1;
            int threatRating = entityPersistent.hasThreatRatingEscalated ? entityPersistent.threatRatingEscalated.f : 0;
            // Threat is scaled by 1 + 0.25 × level and rounded. Example: threat 100 at level 2
            // gives 100 × 1.5 = 150. A missing level counts as 1 and a missing threat as 0.
            threatRating = Mathf.RoundToInt(threatRating * (1f + 0.25f * entityOverworldLevel));
            p.textFullLast = string.Format("{0}\n[ffaaaa]{1}", entityOverworldData.textNameProcessed?.s, threatRating);
            p.textShortLast = threatRating.ToString();
        }
        else if (isResupplyPointActive)
        {
            p.textFullLast = "[79d1ff]" + Txt.Get("ui_overworld", "overlay_name_resupply_point") + "[-]\n" + entityOverworldData.textNameProcessed?.s;
            p.textShortLast = "[79d1ff]" + Txt.Get("ui_overworld", "overlay_name_resupply_point") + "[-]";
        }
        else if (playerRecognized && entityOverworldData.textNameProcessed != null)
        {
            p.textFullLast = entityOverworldData.textNameProcessed.s;
            p.textShortLast = null;
        }
        else
        {
            p.textFullLast = Txt.Get("ui_overworld", "selection_location_unknown_name");
            p.textShortLast = null;
        }

        // The applied-text marker is reset to -1 before AnimateValuesFromTargets runs with the new
        // text.
        p.textTypeAppliedLast = -1;
        p.AnimateValuesFromTargets();
    }

    /// <summary>
    /// Creates a province overlay once per overworld id; repeat calls leave an existing overlay
    /// untouched. The overlay is anchored to a new transform at the blueprint position under the
    /// overworld scene helper, and starts inactive and hidden. The position is recorded separately,
    /// so even an already-registered province gets its position stored once.
    /// </summary>
    public void RegisterProvince(PersistentEntity provincePersistent, OverworldEntity provinceOverworld, DataContainerOverworldProvinceBlueprint provinceBlueprint)
    {
        int provinceOverworldID = provinceOverworld.id.id;

        if (!overlaysProvinces.ContainsKey(provinceOverworldID))
        {
            CIHelperOverlayOverworldProvince p = UIHelper.CreateUIObject(overlayProvincePrefab, overlayParent);
            overlaysProvinces.Add(provinceOverworldID, p);

            Transform t = new GameObject("OverworldOverlayProvince_" + IDUtility.ToLog(provincePersistent)).transform;
            t.parent = OverworldSceneHelper.ins.transform;
            t.position = provinceBlueprint.position;

            p.gameObject.name = "OverworldOverlayProvince_" + IDUtility.ToLog(provincePersistent);
            p.anchor.target = t;
            p.gameObject.SetActive(false);
            // The second argument is passed as true alongside the hide; UpdateActive later reveals
            // the overlay by its own rules.
            p.hideable.SetVisible(false, true);

            p.labelMain.text = provinceBlueprint.textName;
            p.labelDesc.text = provinceBlueprint.textDesc;

            if (p.button != null)
            {
                // The depth of the first hideable element's NGUI panel is captured here. Hover
                // raises it by one so the hovered overlay draws above its neighbours, and hover
                // end restores the captured value.
                UIPanel depthPanel = p.hideable.elements[0].panel;
                int depthPanelBase = depthPanel.depth;
                p.button.callbackOnHoverStart = new UICallback(() => OnHoverChangeDepth(depthPanel, depthPanelBase + 1));
                p.button.callbackOnHoverEnd = new UICallback(() => OnHoverChangeDepth(depthPanel, depthPanelBase));
            }

            // With no province at war, invalidID is compared against the persistent id, so the war
            // sprite stays off.
            bool isProvinceAtWar = ((Contexts.sharedInstance.overworld.hasProvinceAtWar ? Contexts.sharedInstance.overworld.provinceAtWar.persistentID : IDUtility.invalidID) == provincePersistent.id.id);
            p.spriteWar.gameObject.SetActive(isProvinceAtWar);

            bool isFactionFriendly = CombatUIUtility.IsFactionFriendly(provincePersistent.faction.s);
            // Escalation display is shown only for non-friendly provinces whose blueprint does not
            // disable escalation.
            p.escalationHolder.SetActive(!isFactionFriendly && !provinceBlueprint.escalationDisabled);
        }

        if (!provincePositions.ContainsKey(provinceOverworldID))
        {
            provincePositions.Add(provinceOverworldID, provinceBlueprint.position);
        }
    }

    private void OnHoverChangeDepth(UIPanel panel, int value)
    {
        panel.depth = value;
    }

    /// <summary>
    /// Shows the average level and a recommended minimum one below it, never under 1. Example:
    /// level 5 shows "4+" and "5"; level 1 shows "1+" and "1".
    /// </summary>
    public void OnProvinceLevelChange(int provinceOverworldID, int level)
    {
        if (!overlaysProvinces.ContainsKey(provinceOverworldID)) { return; }
        CIHelperOverlayOverworldProvince p = overlaysProvinces[provinceOverworldID];
        p.labelLevelRecommended.text = string.Format("{0}+", Mathf.Max(1, level - 1));
        p.labelLevelAverage.text = string.Format("{0}", level);
    }

    /// <summary>
    /// Recolours the province's faction widgets with the accent colour, then shows the top holder
    /// only for non-friendly factions.
    /// </summary>
    public void OnFactionChange(int provinceOverworldID, string faction)
    {
        if (!overlaysProvinces.ContainsKey(provinceOverworldID)) { return; }
        CIHelperOverlayOverworldProvince p = overlaysProvinces[provinceOverworldID];

        bool isFactionFriendly = CombatUIUtility.IsFactionFriendly(faction);
        Color colorAccent = DataHelperUI.GetFactionColor("OverworldOverlay", isFactionFriendly, true);

        foreach (UIWidget widget in p.widgetsFactionColored)
        {
            widget.color = colorAccent;
        }

        bool enabledTop = !isFactionFriendly;
        if (enabledTop != p.holderTop.activeSelf)
        {
            p.holderTop.SetActive(enabledTop);
        }
    }

    public void OnAccessChange(int provinceOverworldID, int accessStatus)
    {
        if (!overlaysProvinces.ContainsKey(provinceOverworldID)) { return; }
        CIHelperOverlayOverworldProvince p = overlaysProvinces[provinceOverworldID];
    }

    /// <summary>
    /// Unknown ids are ignored; the fill fraction comes from DataHelperUI for the given escalation
    /// and level.
    /// </summary>
    public void OnEscalationChange(int provinceOverworldID, float escalation, int escalationLevel)
    {
        if (overlaysProvinces.TryGetValue(provinceOverworldID, out var data))
        {
            var fillNorm = DataHelperUI.GetEscalationFillNormalized(escalation, escalationLevel);
            data.escalationSpriteFill.fillAmount = fillNorm;
        }
    }

    public void OnEscalationLevelChange(int provinceOverworldID, int escalationLevel)
    {
        if (overlaysProvinces.TryGetValue(provinceOverworldID, out var data))
        {
            data.escalationSpriteIcon.spriteName = DataHelperUI.GetEscalationLevelIcon(escalationLevel);
            data.escalationSpriteIcon.MakePixelPerfect();
        }
    }

    /// <summary>
    /// The war sprite is turned on for the matching id and off for every other province, so at most
    /// one province shows it.
    /// </summary>
    public void OnProvinceWarStart(int provinceOverworldID)
    {
        foreach (var kvp in overlaysProvinces)
        {
            bool isActive = kvp.Key == provinceOverworldID;
            var p = kvp.Value;
            if (p.spriteWar.gameObject.activeSelf != isActive)
            {
                p.spriteWar.gameObject.SetActive(isActive);
            }
        }
    }

    /// <summary>
    /// Clears the war sprite on every province.
    /// </summary>
    public void OnProvinceWarEnd()
    {
        foreach (var kvp in overlaysProvinces)
        {
            var provinceOverworldID = kvp.Key;
            var p = kvp.Value;
            if (p.spriteWar.gameObject.activeSelf)
            {
                p.spriteWar.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Marks only the overlay with this id as selected and clears the rest. UpdateActive then
    /// raises its hover and label targets.
    /// </summary>
    public void OnEntitySelectionStart(int entityID)
    {
        foreach (KeyValuePair<int, CIHelperOverlayOverworldEntity> kvp in overlaysEntities)
        {
            int testedEntityID = kvp.Key;
            CIHelperOverlayOverworldEntity p = kvp.Value;
            bool selected = testedEntityID == entityID;

            if (p.selectedLast != selected)
            {
                p.selectedLast = selected;
            }
        }
    }

    public void OnEntitySelectionEnd()
    {
        foreach (KeyValuePair<int, CIHelperOverlayOverworldEntity> kvp in overlaysEntities)
        {
            CIHelperOverlayOverworldEntity p = kvp.Value;

            if (p.selectedLast)
            {
                p.selectedLast = false;
            }
        }
    }

    /// <summary>
    /// Marks only the overlay with this id as hovered and clears the rest. An id with no overlay
    /// clears every hover flag.
    /// </summary>
    public void OnEntityHoverStart(int entityID)
    {
        foreach (KeyValuePair<int, CIHelperOverlayOverworldEntity> kvp in overlaysEntities)
        {
            int testedEntityID = kvp.Key;
            CIHelperOverlayOverworldEntity p = kvp.Value;
            bool hovered = testedEntityID == entityID;

            if (p.hoveredLast != hovered)
            {
                p.hoveredLast = hovered;
            }
        }
    }

    public void OnEntityHoverEnd()
    {
        foreach (KeyValuePair<int, CIHelperOverlayOverworldEntity> kvp in overlaysEntities)
        {
            CIHelperOverlayOverworldEntity p = kvp.Value;

            if (p.hoveredLast)
            {
                p.hoveredLast = false;
            }
        }
    }

    /// <summary>
    /// Null entities and ids without an overlay are ignored; otherwise the overlay object is
    /// destroyed and its entry removed.
    /// </summary>
    public void OnEntityRemoval(OverworldEntity entity)
    {
        if (entity == null) { return; }
        int entityOverworldID = entity.id.id;

        if (overlaysEntities.ContainsKey(entityOverworldID))
        {
            UnityEngine.Object.Destroy(overlaysEntities[entityOverworldID].gameObject);
            overlaysEntities.Remove(entityOverworldID);
        }
    }

    /// <summary>
    /// Destroys every entity and province overlay object and empties all three dictionaries, so
    /// later registrations start fresh.
    /// </summary>
    public void ClearEverything()
    {
        foreach (KeyValuePair<int, CIHelperOverlayOverworldEntity> kvp in overlaysEntities)
        {
            UnityEngine.Object.Destroy(kvp.Value.gameObject);
        }
        overlaysEntities.Clear();

        foreach (KeyValuePair<int, CIHelperOverlayOverworldProvince> kvp in overlaysProvinces)
        {
            UnityEngine.Object.Destroy(kvp.Value.gameObject);
        }
        overlaysProvinces.Clear();

        provincePositions.Clear();
    }

    /// <summary>
    /// Shows or hides every overlay at once by toggling their shared parent.
    /// </summary>
    public void SetVisible(bool visible)
    {
        overlayParent.gameObject.SetActive(visible);
    }
}
