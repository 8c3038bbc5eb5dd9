/*
 * Fills the post-combat debriefing panel. OpenWithOutcome picks localized header, subtitle and
 * detail text from the outcome and whether the fight ended early. It tints a set of widgets to a
 * hue taken from the outcome color, then stacks pooled effect blocks for escalation change, enemy
 * war score damage and guard reputation gain, each placed one step below the last. After the panel
 * is entered, CreateOutcomeLog can fill a scroll view with pooled rows built from the shared
 * combat stats. Awake must run first, because it records the original widget colors that the
 * tinting reads by index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace PhantomBrigade
{
    public class CIViewDebriefingOutcomeInfo : CIView
    {
        /// <summary>
        /// Static instance, assigned in Awake; if several instances wake, the last one to run Awake
        /// is kept.
        /// </summary>
        public static CIViewDebriefingOutcomeInfo ins;

        public CIHelperBlockDebriefingOutcome effectPrefab;
        public Transform effectHolder;

        public UILabel labelPrimary;
        public UILabel labelSecondary;
        public UILabel labelDetail;

        public Color colorVictory;
        public Color colorVictoryEarly;
        public Color colorDefeat;
        public Color colorRetreat;
        
        public CIScrollView scrollView;
        public SpringPanel springPanel;
        public CIHelperBlockDebriefing entryPrefab;
        public UISprite topBackground;
        public UISprite backgroundMain;
        public UILabel bottomDescripton;
        /// <summary>
        /// Vertical step in local units between stacked effect blocks: the first block sits at y 0,
        /// the second at -72, the third at -144.
        /// </summary>
        public int effectBlockOffset = 72;

        /// <summary>
        /// Effect blocks are reused across openings; any blocks past the count used in the current
        /// opening are hidden, not destroyed.
        /// </summary>
        private List<CIHelperBlockDebriefingOutcome> effectPool = new List<CIHelperBlockDebriefingOutcome>();
        public List<UIWidget> widgetsColored;
        /// <summary>
        /// Parallel to widgetsColored by index: holds each widget's authored color, so every
        /// opening takes saturation and brightness from the original rather than from a previous
        /// tint.
        /// </summary>
        private List<Color> colorsSource = new List<Color>();
        public List<CIHelperBlockDebriefing> entryPool = new List<CIHelperBlockDebriefing>(); 

        private readonly StringBuilder textKeyDetailBuilder = new StringBuilder();

        private static bool IsSafe()
        {
            return ins != null && Application.isPlaying;
        }

        protected override void Awake()
        {
            base.Awake();
            ins = this;

            // Runs once, so colorsSource gets the same order and count as widgetsColored at wake
            // time.
            foreach (var widget in widgetsColored)
            {
                colorsSource.Add(widget.color);
            }

            UtilityGameObjects.ClearChildren(effectHolder, false);
        }

        protected override void Start()
        {
            base.Start();
        }

        public override void TryEntry()
        {
            // Entering twice would repeat the base entry, so a second call while already entered
            // does nothing.
            if (entered)
                return;

            base.TryEntry();
        }

        public override void TryExit(System.Action callbackOnComplete = null)
        {
            // Exit is only forwarded while entered, so callbackOnComplete is not invoked when the
            // panel is already closed.
            if (!entered)
                return;
            
            base.TryExit(callbackOnComplete);
        }

        public void OpenWithOutcome(PersistentEntity hostPersistent, OverworldEntity hostOverworld, CombatOutcome outcome, bool early, int escalationDelta, int enemyWarScoreDamage)
        {
            var contextOverworld = Contexts.sharedInstance.overworld;
            var victory = outcome == CombatOutcome.Victory;

            // Every outcome other than Victory uses the "defeat" keys. For example, a victory that
            // ended early builds "end_header_victory_early", "end_subtitle_victory_early" and
            // "end_detail_victory_early".
            var outcomeKey = outcome == CombatOutcome.Victory ? "victory" : "defeat";
            var outcomeTimeKey = early ? "early" : "total";

            var detailKey = "end_header_" + outcomeKey + "_" + outcomeTimeKey;
            var detailKeySecondary = "end_subtitle_" + outcomeKey + "_" + outcomeTimeKey;
            var detailKeyFull = "end_detail_" + outcomeKey + "_" + outcomeTimeKey;

            textKeyDetailBuilder.Clear();
            textKeyDetailBuilder.Append(TextShortcuts.GetUICombat(detailKeyFull));

            var labelPrimaryText = TextShortcuts.GetUICombat(detailKey);
            var labelSecondaryText = TextShortcuts.GetUICombat(detailKeySecondary);
            var labelDetailText = textKeyDetailBuilder.ToString();

            labelPrimary.text = labelPrimaryText;
            labelSecondary.text = labelSecondaryText;
            labelDetail.text = labelDetailText;

            // The four colors map as follows: victory/early gives colorVictoryEarly, victory gives
            // colorVictory, non-victory/early gives colorRetreat, and other non-victories give
            // colorDefeat.
            var colorPrimary = victory ? (early ? colorVictoryEarly : colorVictory) : (early ? colorRetreat : colorDefeat);
            // Only the hue is kept, so widgets and blocks share the outcome's hue but keep their
            // own saturation and brightness.
            var colorHue = new HSBColor(colorPrimary).h;
            
            for (int i = 0; i < widgetsColored.Count; ++i)
            {
                var fx = widgetsColored[i];
                var sourceColor = colorsSource[i];
                // For example, a source color with saturation 0.2 and brightness 0.9 keeps those
                // values and takes only the outcome hue.
                var hsv = new HSBColor(sourceColor);
                hsv.h = colorHue;
                fx.color = hsv.ToColor();
            }

            var offsetCurrent = 0;
            // Sets up the pool cursor; poolInstanceIndex and poolInstancesUsed are passed by ref
            // through every AddOutcomeEffectBlock call, so each block takes the next pool slot.
            UIHelper.PrepareForPoolIteration(ref effectPool, out var poolSizeLast, out var poolInstanceIndex, out var poolInstancesUsed);

            // A zero delta adds no block and does not advance offsetCurrent, so the later blocks
            // move up.
            if (escalationDelta != 0)
            {
                var block = AddOutcomeEffectBlock(colorHue, offsetCurrent, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
                offsetCurrent += effectBlockOffset;

                // Both directions use the same sprite, rotated +90 for a gain and -90 for a drop.
                // Only a gain needs an explicit "+", because a negative number already formats
                // with its own minus sign (-2 gives "-2").
                if (escalationDelta > 0)
                {
                    block.spriteIcon.flip = UIBasicSprite.Flip.Nothing;
                    block.spriteIcon.spriteName = "s_icon_l32_nav_speed3";
                    block.spriteIcon.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                    block.labelValue.text = $"+{escalationDelta}";
                    block.labelHint.text = Txt.Get("ui_base", "debriefing_outcome_escalation_gain_header");
                    block.button.tooltipContent = Txt.Get("ui_base", "debriefing_outcome_escalation_gain_desc");
                }
                else
                {
                    block.spriteIcon.flip = UIBasicSprite.Flip.Nothing;
                    block.spriteIcon.spriteName = "s_icon_l32_nav_speed3";
                    block.spriteIcon.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
                    block.labelValue.text = $"{escalationDelta}";
                    block.labelHint.text = Txt.Get("ui_base", "debriefing_outcome_escalation_drop_header");
                    
                    // On a defeat, an early end selects the losses text and a full end selects the
                    // defeat text; other outcomes get the generic drop description.
                    if (outcome == CombatOutcome.Defeat)
                    {
                        block.button.tooltipContent = early ? Txt.Get("ui_base", "debriefing_outcome_escalation_drop_desc_losses") : Txt.Get("ui_base", "debriefing_outcome_escalation_drop_desc_defeat");
                    }
                    else
                    {
                        block.button.tooltipContent = Txt.Get("ui_base", "debriefing_outcome_escalation_drop_desc");
                    }
                }
            }

            // Shown only for a victory while the overworld context has a province at war and the
            // damage is positive; the value is displayed with a leading minus.
            if (outcome == CombatOutcome.Victory && contextOverworld.hasProvinceAtWar && enemyWarScoreDamage > 0)
            {
                var block = AddOutcomeEffectBlock(colorHue, offsetCurrent, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
                offsetCurrent += effectBlockOffset;
                
                block.spriteIcon.flip = UIBasicSprite.Flip.Nothing;
                block.spriteIcon.spriteName = "s_icon_l32_spec_heat";
                block.spriteIcon.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                block.labelValue.text = $"-{enemyWarScoreDamage}";
                block.labelHint.text = Txt.Get("ui_base", "debriefing_outcome_weakened_header");

                // Sites that are war objectives or have a battle site get the objective-specific
                // tooltip.
                if (hostOverworld.isWarObjective || hostOverworld.hasBattleSite)
                {
                    block.button.tooltipContent = Txt.Get("ui_base", "debriefing_outcome_weakened_desc_objective");
                }
                else
                {
                    block.button.tooltipContent = Txt.Get("ui_base", "debriefing_outcome_weakened_desc");
                }
            }
            
            // Counts deployed, non-hidden units of the "Phantoms" faction that are flagged
            // disposable. A unit survives only if it is not wrecked and its linked pilot exists
            // and is neither deceased, knocked out nor ejected.
            var disposables = ScenarioUtility.GetCombatParticipantUnits();
            var disposablesCount = 0;
            var disposablesSurvivedCount = 0;
            foreach (var entityPersistent in disposables)
            {
                var isPlayer = entityPersistent.faction.s == "Phantoms";
                var isDisposable = entityPersistent.isDisposableOutsideCombat;
                if (entityPersistent.isUnitDeployed && !entityPersistent.isHidden)
                {
                    if (isPlayer && isDisposable)
                    {
                        ++disposablesCount;

                        var pilot = IDUtility.GetLinkedPilot(entityPersistent);
                        var survived = !entityPersistent.isWrecked && pilot != null && !pilot.isDeceased && !pilot.isKnockedOut && !pilot.isEjected;
                        if (survived)
                        {
                            ++disposablesSurvivedCount;
                        }
                    }
                }
            }

            var totalRewardGuardRep = 0;
            // Guard reputation rises by one only for a victory at a battle site with at least one
            // surviving disposable unit.
            var outcomeVictoryWithSurvivors = hostOverworld.hasBattleSite && victory && disposablesSurvivedCount > 0;
            if (outcomeVictoryWithSurvivors)
            {
                ++totalRewardGuardRep;
            }

            if (totalRewardGuardRep > 0)
            {
                OverworldUtility.TryGetMemoryRounded(IDUtility.playerBasePersistent, "world_reputation_guard", out var reputationOld);

                // The projected reputation is clamped to 0..5, so an old value of 5 plus 1 stays
                // 5. The block label shows the raw gain, not this value.
                var guardReput = Mathf.Clamp(reputationOld + totalRewardGuardRep, 0, 5);
                // Inside this branch totalRewardGuardRep is positive, so the victory colors and
                // the unflipped icon are the ones selected.
                var outcomeIcon = totalRewardGuardRep > 0;
                var colorHueGuardFactions = new HSBColor(outcomeIcon ? (early ? colorVictoryEarly : colorVictory) : (early ? colorRetreat : colorDefeat)).h;
                var block = AddOutcomeEffectBlock(colorHueGuardFactions, offsetCurrent, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
                offsetCurrent += effectBlockOffset;

                block.spriteIcon.flip = outcomeIcon ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Vertically;
                block.spriteIcon.spriteName = "s_icon_l32_mnf_bare";
                block.spriteIcon.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                block.labelValue.text = $"+{totalRewardGuardRep}";
                block.labelHint.text = Txt.Get("ui_base", "debriefing_outcome_reputation_gain_header");
                block.button.tooltipContent = Txt.Get("ui_base", "debriefing_outcome_reputation_gain_desc");
                if (outcomeVictoryWithSurvivors)
                {
                    block.button.tooltipContent += $"\n- {Txt.Get("ui_base", "debriefing_outcome_homeguard_improve")}";
                }
            }
            
            // Hides pooled blocks left over from an earlier opening that showed more effects.
            UIHelper.HideUnusedPoolInstances(effectPool, poolInstancesUsed);
            RefreshColliderList();

            // Fits the main background to the top area, the bottom description and 48 units of
            // padding. This must happen before CreateOutcomeLog, which reads this height to place
            // the scroll view and then extends it.
            backgroundMain.height = topBackground.height + bottomDescripton.height + 48;

            // The panel is entered only after all text, colors and blocks are in place.
            TryEntry();

            // The per-stat log is built only when the simulation data enables combat stat display.
            var combatStats = DataShortcuts.sim.displayCombatStats;
            if (combatStats)
            {
                CreateOutcomeLog();
            }
        }

        /// <summary>
        /// Takes the next pooled block, places it blockOffset units down, and tints its tooltip and
        /// colored widgets to hueTarget while keeping each widget's own saturation and brightness.
        /// </summary>
        CIHelperBlockDebriefingOutcome AddOutcomeEffectBlock(float hueTarget, int blockOffset, int poolSizeLast, ref int poolInstanceIndex, ref int poolInstancesUsed)
        {
            var block = UIHelper.GetInstanceFromPool(effectPool, effectPrefab, effectHolder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
            block.transform.localPosition = new Vector3(0f, -blockOffset, 0f);

            block.button.tooltipColorCustom = true;
            // The tooltip background uses fixed saturation and brightness of 0.75 and alpha 0.5,
            // with only the hue varying.
            block.button.tooltipColor = new HSBColor(hueTarget, 0.75f, 0.75f, 0.5f).ToColor();
            for (int j = 0; j < block.widgetsColored.Count; ++j)
            {
                var fx = block.widgetsColored[j];
                var hsv = new HSBColor(fx.color);
                hsv.h = hueTarget;
                fx.color = hsv.ToColor();
            }

            return block;
        }
        
        /// <summary>
        /// Rebuilds the stats list below the outcome area and grows the main background to make
        /// room for it.
        /// </summary>
        void CreateOutcomeLog()
        {
            scrollView.entries.Clear();
            // Resetting to the origin first stops repeated calls from pushing the list further
            // down. For example, with origin y 0 and background height 300, the list lands at y
            // -300 and the background grows to 648.
            scrollView.transform.localPosition = scrollView.holderPositionOrigin;
            var pos = scrollView.transform.localPosition;
            pos.y -= backgroundMain.height;
            scrollView.transform.localPosition = pos;
            backgroundMain.height += 348;

            UIHelper.PrepareForPoolIteration(ref entryPool, out var poolSizeLast, out var poolInstanceIndex, out var poolInstancesUsed);
            
            var combatStats = Contexts.sharedInstance.persistent.combatStatsShared.stats;
            foreach (var kvp in combatStats)
            {
                var key = kvp.Key;
                var value = kvp.Value;
                // Negative or NaN stats are skipped and take no pool slot or scroll entry.
                if (value < 0f || Single.IsNaN(value))
                    continue;

                var block = UIHelper.GetInstanceFromPool(entryPool, entryPrefab, scrollView.panel.transform, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
                scrollView.entries.Add(block.scrollElement);

                // Without a definition the row is still added, but its labels keep whatever text
                // the pooled instance already had.
                var definition = DataMultiLinker<DataContainerCombatStat>.GetEntry(key, true);
                if (definition != null)
                {
                    block.labelHeader.text = definition.textName;
                    block.labelSubtitle.text = definition.textSubtitle;
                    // For example, value 0.5 with multiplier 100, format "0" and suffix "%" shows
                    // "50%".
                    block.labelValue.text = (value * definition.valueMultiplier).ToString(definition.format) + definition.textSuffix;
                    block.button.tooltipContent = definition.textTooltip;
                }
            }
        
            // Called after the entry list is rebuilt, before unused rows are hidden and the
            // collider list is refreshed.
            scrollView.OnEntryListChanged(false, true, true);
            UIHelper.HideUnusedPoolInstances(entryPool, poolInstancesUsed);
            RefreshColliderList();
        }
    }
}
