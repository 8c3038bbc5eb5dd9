/*
 * Drives the overworld event dialog. It draws one step of a data-defined event (title,
 * description, image, involved actors and selectable options), decides which options appear and
 * whether each can be clicked, and moves the event on when an option is chosen. TryEntryToStep
 * builds the screen from cached event and step keys. A click or hotkey reaches OnOption, which
 * either ends the event through OnEventExit or picks the next step, applies the option's effects
 * and starts a fade whose end calls TryEntryToStep again. Start creates the pooled option and
 * actor widgets, so it must run before any step is drawn.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Entitas;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game;

namespace PhantomBrigade
{
    /// <summary>
    /// A single screen instance, published through ins. Its option, actor and combat modifier
    /// widgets are created once and reused for every step rather than rebuilt. Event state itself
    /// is not stored here: it lives on the shared overworld context, which this view reads while
    /// drawing and clears on exit.
    /// </summary>
    public class CIViewOverworldEvent : CIView, IViewScaled
    {
        /// <summary>
        /// Assigned in Awake. Other views and OnEventExit's callers reach this screen through it,
        /// so it is null until Awake has run.
        /// </summary>
        public static CIViewOverworldEvent ins;

        /// <summary>
        /// Developer-only buttons whose tooltips show the printed description of the current step
        /// and of its check. Both are hidden outside developer mode, and the check button is also
        /// hidden when the step has no check.
        /// </summary>
        public CIButton buttonDevInfoStep;
        public CIButton buttonDevInfoCheck;
        
        /// <summary>
        /// Shows the event and step keys, and only in developer mode.
        /// </summary>
        public UILabel labelDevInfoStep;
        public UILabel labelResources;

        public UILabel labelEventName;
        
        public UILabel labelStepName;
        public UILabel labelStepDesc;

        /// <summary>
        /// Both textures receive the same step image and are hidden together when TextureManager
        /// returns nothing for the step's image key.
        /// </summary>
        public UITexture textureStep;
        public UITexture textureStepBackground;

        /// <summary>
        /// Tinted with the step color on every draw. Each widget keeps its own alpha, so only the
        /// RGB of the step color is applied.
        /// </summary>
        public List<UIWidget> widgetsColored;

        public Transform actorHolder;
        /// <summary>
        /// Cloned four times in Start into actorHolder. Those four instances are the only actor
        /// slots a step can fill.
        /// </summary>
        public CIHelperBlockEventActor actorPrefab;

        public Transform optionHolder;
        /// <summary>
        /// Cloned ten times in Start, so a step can display at most ten options. Any beyond that
        /// are logged and not drawn.
        /// </summary>
        public CIHelperBlockEventOption optionPrefab;
        /// <summary>
        /// The option background alternates by list position. Positions 0, 2, 4 and so on use the
        /// even color, and the rest use the odd one.
        /// </summary>
        public Color optionColorBackgroundEven;
        public Color optionColorBackgroundOdd;

        /// <summary>
        /// Panel that lists combat modifiers for a combat option. It is hidden at the start of
        /// every option pass and shown by RedrawCombatModifiers only once a modifier with a
        /// positive count is found.
        /// </summary>
        public UIWidget combatModifierParent;
        public UISprite combatModifierSpriteGradient;
        /// <summary>
        /// Alternating row backgrounds in the modifier list. The first, third and later
        /// odd-numbered rows take Primary, and the others take Secondary.
        /// </summary>
        public Color combatModifierColorBackgroundPrimary;
        public Color combatModifierColorBackgroundSecondary;
        public Transform combatModifierHolder;
        public CIHelperOverworldEventCombat combatModifierPrefab;

        /// <summary>
        /// The fade-out slides panelTop and panelBottom from their Center positions toward the Left
        /// ones, and the fade-in slides them from Right to Center. Together this makes a step
        /// change look like content leaving to the left and new content arriving from the right.
        /// </summary>
        public UIPanel panelTop;
        public Vector3 panelTopPositionLeft;
        public Vector3 panelTopPositionCenter;
        public Vector3 panelTopPositionRight;

        public UIPanel panelBottom;
        public Vector3 panelBottomPositionLeft;
        public Vector3 panelBottomPositionCenter;
        public Vector3 panelBottomPositionRight;

        /// <summary>
        /// A fixed pixel offset added when vertically centering centeringHolder after the
        /// description and options are measured. centeringHolder is also the GameObject the fade
        /// tweens are attached to, which is why each new fade cancels the tweens on it first.
        /// </summary>
        public int centeringShift;
        public Transform centeringHolder;
        /// <summary>
        /// Combat modifier rows. They are grown on demand through UIHelper and hidden rather than
        /// destroyed when a later redraw needs fewer.
        /// </summary>
        private List<CIHelperOverworldEventCombat> combatModifierPool = new List<CIHelperOverworldEventCombat>();
            
        public UIWidget widgetBackground;

        /// <summary>
        /// Maps each modifier key to its row so a toggle can update that row's label and colors.
        /// Cleared at the start of each RedrawCombatModifiers call.
        /// </summary>
        private Dictionary<string, CIHelperOverworldEventCombat> combatModifierInstances = new Dictionary<string, CIHelperOverworldEventCombat>();
        /// <summary>
        /// Keys of the modifiers the player switched on. ApplyOptionEffects_AfterExit hands this
        /// set to combat start. Every redraw clears it, so toggles do not survive a step change.
        /// </summary>
        private HashSet<string> combatModifiersActive = new HashSet<string>();
        private List<DataContainerCombatModifier> combatModifiersSorted = new List<DataContainerCombatModifier>();

        /// <summary>
        /// The panel whose clip height limits the visible step description. Its clip height, the
        /// parent widget height and the parent's position are all set together at the end of
        /// TryEntryToStep.
        /// </summary>
        [Header("scrollable Text Reference")]
        public UIPanel labelDescScrollPanel;
        public Transform labelParentTransform;
        public UIWidget labelParentWidget;
        /// <summary>
        /// Fraction of the description height and of the option stack height used when centering
        /// the holder. See the worked example where the holder offset is computed.
        /// </summary>
        public float centeringMultiplier = 0.5f;
        public int eventTextMaxHeight = 150;             // Max height of event desc label before scrolling into content
        public int eventUIGapLength = 36;                // Gap to next UI

        /// <summary>
        /// Filled in Start with the four actor slots. Each step fills them in the order sites,
        /// units, pilots and hides the rest.
        /// </summary>
        private List<CIHelperBlockEventActor> actorInstances;
        private List<CIHelperBlockEventOption> optionInstances;
        /// <summary>
        /// Holds only the option widgets that are clickable on the current step, in display order.
        /// Index n here matches the on-screen number n+1 and the hotkey WorldEventOption(n+1).
        /// </summary>
        private List<CIHelperBlockEventOption> availableOptionInstances = new List<CIHelperBlockEventOption>();
        /// <summary>
        /// Holds the step's own options in link order, followed by the accepted injected options.
        /// </summary>
        private List<DataContainerOverworldEventOption> optionsSorted = new List<DataContainerOverworldEventOption>();
        /// <summary>
        /// Records for each listed option whether its checks passed. That value becomes the
        /// button's available flag and is also what the injection key filters test.
        /// </summary>
        private Dictionary<DataContainerOverworldEventOption, bool> optionsAvailability = new Dictionary<DataContainerOverworldEventOption, bool>();
        /// <summary>
        /// Scratch lists rebuilt for every option. They gather StartAction data and the merged
        /// ModifyResources changes used to build the option's detail lines.
        /// </summary>
        private List<DataBlockOverworldActionInstanceData> actionInstantiations = new List<DataBlockOverworldActionInstanceData>();
        private List<DataBlockResourceChange> resourceChangesSelf = new List<DataBlockResourceChange>();

        /// <summary>
        /// Reused builders. Each is cleared right before use, so its content only lasts for one
        /// option, one tooltip or one modifier row.
        /// </summary>
        private StringBuilder sbOptionDetails = new StringBuilder();
        private StringBuilder sbResources = new StringBuilder();
        private StringBuilder sbTooltip = new StringBuilder();
        private StringBuilder sbDev = new StringBuilder();
        private StringBuilder sbCombatModifier = new StringBuilder();

        /// <summary>
        /// Holds the next-step candidates whose checks passed. Rebuilt on every call to OnOption.
        /// </summary>
        private List<DataBlockOverworldEventStep> stepsFiltered = new List<DataBlockOverworldEventStep>();
        /// <summary>
        /// Holds the text variants that passed their checks. Rebuilt on every call to
        /// ProcessTextVariants.
        /// </summary>
        private List<DataBlockEventTextVariant> textVariantsFiltered = new List<DataBlockEventTextVariant>();

        /// <summary>
        /// Event and step to draw next. OnOption overwrites stepKeyCached with the chosen or
        /// fallback step, and FadeOutEnd redraws from these two values.
        /// </summary>
        [NonSerialized]
        private string eventKeyCached;
        [NonSerialized]
        private string stepKeyCached;

        /// <summary>
        /// True only while a valid step is on screen. It is cleared at the start of every step
        /// draw, on every option click and on exit, so hotkeys cannot fire a second choice during a
        /// transition.
        /// </summary>
        private bool stepInputActive = false;
        
        /// <summary>
        /// When set, music cues, the option select sound and all game-state effects of steps and
        /// options are skipped. Drawing and step navigation still run.
        /// </summary>
        public static bool testMode = false;

        private static bool IsSafe()
        {
            return ins != null && Application.isPlaying;
        }
        
        /// <summary>
        /// Publishes the instance. Other code can only reach this screen through ins after this has
        /// run.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        
            ins = this;
        }

        /// <summary>
        /// Builds the fixed widget pools after clearing any children already placed under the
        /// holders. Each option button is wired to OnOption with an empty context. That context is
        /// overwritten with the real option key every time the button is assigned an option.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            UtilityGameObjects.ClearChildren(optionHolder);
            optionInstances = new List<CIHelperBlockEventOption>();
            
            // The spacing of -76 per option set here is provisional. TryEntryToStep repositions
            // each option using the measured heights of the options above it.
            for (int i = 0; i < 10; i++)
            {
                var instance = UIHelper.CreateUIObject<CIHelperBlockEventOption>(optionPrefab, optionHolder);
                optionInstances.Add(instance);
                instance.name = string.Format("Option_{0}", i);
                instance.gameObject.SetActive(false);
                instance.button.callbackOnClick = new UICallback(OnOption, new OptionContextInfo());
                instance.transform.localPosition = new Vector3(-280, -76 * i, 0);
            }

            // Removes leftover combat modifier rows. The pool list starts empty and
            // RedrawCombatModifiers creates rows as they are needed.
            UtilityGameObjects.ClearChildren(combatModifierHolder);
            UtilityGameObjects.ClearChildren(actorHolder);
            actorInstances = new List<CIHelperBlockEventActor>();
            
            for (int i = 0; i < 4; i++)
            {
                var instance = UIHelper.CreateUIObject<CIHelperBlockEventActor>(actorPrefab, actorHolder);
                actorInstances.Add(instance);
                instance.name = string.Format("Actor_{0}", i);
                instance.gameObject.SetActive(false);
                instance.transform.localPosition = new Vector3(0, -76 * i, 0);
            }

            RefreshColliderList();
        }

        /// <summary>
        /// Polls the four option hotkeys while a step is active and this view's input context is
        /// available. Actions are tested in order and the first one consumed wins. For example,
        /// pressing keys 1 and 3 in the same frame picks the first and leaves the other unconsumed.
        /// </summary>
        protected override void UpdateActive()
        {
            base.UpdateActive();
            
            if (stepInputActive && InputHelper.IsInputAvailableInContext(inputContext))
            {
                // The index counts clickable options only. With A available, B locked and C
                // available, A shows 1 and C shows 2, and the second hotkey resolves to index 1,
                // which is C.
                int optionID = -1;

                if (InputHelper.CheckAndConsumeAction(InputAction.WorldEventOption1))
                {
                    optionID = 0;
                }
                else if (InputHelper.CheckAndConsumeAction(InputAction.WorldEventOption2))
                {
                    optionID = 1;
                }
                else if (InputHelper.CheckAndConsumeAction(InputAction.WorldEventOption3))
                {
                    optionID = 2;
                }
                else if (InputHelper.CheckAndConsumeAction(InputAction.WorldEventOption4))
                {
                    optionID = 3;
                }

                // Indexes past the clickable count are ignored, for example the fourth hotkey when
                // only two options can be taken. ForceClick goes through the same OnOption
                // callback as a mouse click.
                if (optionID != -1 && UtilityMath.IsValidIndex(optionID, availableOptionInstances))
                {
                    Debug.Log(string.Format("Pressed hotkey for option {0}", optionID));
                    availableOptionInstances[optionID].ForceClick();
                }
            }
        }

        private enum ActorPickingMode
        {
            Units,
            Pilots
        }

        /// <summary>
        /// Boxed into each option button's click argument. key names the option, and embedded tells
        /// OnOption to look the key up in the event's own options rather than in the shared option
        /// database.
        /// </summary>
        private struct OptionContextInfo
        {
            public string key;
            public bool embedded;
        }

        /// <summary>
        /// Pushed on TryEntry and popped on TryExit. UpdateActive reads hotkeys only while this
        /// context is available.
        /// </summary>
        private static string inputContext = "OverworldEvent";
        
        /// <summary>
        /// Guarded by entered, so TryEntryToStep can call it on every step without repeating its
        /// side effects. Besides opening the view, it pushes the input context, moves the overlay
        /// buttons to the corner, opens them and fades the selection info panel.
        /// </summary>
        public override void TryEntry()
        {
            if (entered)
            {
                return;
            }
            
            base.TryEntry();
            
            InputHelper.EnterInputContext(inputContext);
            
            CIViewInternalBuildInfo.ins.RefreshPosition();
            CIViewOverlayButtons.ins.SetPosition(CIViewOverlayButtons.Position.Corner);
            CIViewOverlayButtons.ins.TryEntry();
            CIViewOverworldSelectionInfo.ins.OnFade(true);
        }

        /// <summary>
        /// Returns early when not entered. Otherwise it pops the input context and reverses the
        /// panel changes made in TryEntry. OnEventExit calls it first whenever an event ends.
        /// </summary>
        public override void TryExit(System.Action callbackOnComplete = null)
        {
            if (!entered)
            {
                return;
            }
            
            base.TryExit(callbackOnComplete);
            
            InputHelper.ExitInputContext(inputContext);
            
            CIViewInternalBuildInfo.ins.RefreshPosition();
            CIViewOverworldSelectionInfo.ins.OnFade(false);
            CIViewOverlayButtons.ins.TryExit();
        }

        public void RefreshScaling(UIRoot root)
        {
            UIHelper.GetUIResolution(root);
        }

        /// <summary>
        /// A site actor counts as present only when both its persistent entity and the linked
        /// overworld entity exist. A missing actor still takes a slot, drawn with dashes and a
        /// half-transparent gray. The name and description come from the overworld entity, while
        /// friendliness for the color is judged from the persistent one.
        /// </summary>
        private void ConfigureActorInstanceForSite(CIHelperBlockEventActor instance, string actorKey, PersistentEntity actorPersistent, OverworldEntity actorOverworld)
        {
            bool present = actorPersistent != null && actorOverworld != null;
            string actorName;
            string actorDesc;
            Color actorColor;

            if (present)
            {
                // The helper returns name and description as out values, copied into locals so all
                // three actor fields are definitely assigned on both branches.
                TextUtility.GetOverworldEntityIdentificationText(actorOverworld, out var actorNameTemp, out var actorDescTemp);
                actorName = actorNameTemp;
                actorDesc = actorDescTemp;
                actorColor = DataHelperUI.GetFactionColorNew(CombatUIUtility.IsUnitFriendly(actorPersistent), UIColorType.Main);
            }
            else
            {
                actorName = "—";
                actorDesc = "—";
                actorColor = Color.gray.WithAlpha(0.5f);
            }

            instance.gameObject.SetActive(true);

            instance.labelPrimary.text = actorName;
            instance.labelSecondary.text = actorDesc;
            instance.widgetColored.color = actorColor;

            // Reset on every call because instances are reused. Otherwise a developer tooltip from
            // an earlier step would stay enabled after developer mode was switched off.
            instance.button.tooltipUsed = false;

            if (DataShortcuts.debug.developerMode)
            {
                instance.button.tooltipUsed = true;
                instance.button.tooltipHeader = "Site actor";
                // The developer tooltip lists the slot key, whether the actor resolved, and the
                // persistent ID and internal name, with dashes for anything that is null.
                instance.button.tooltipContent = string.Format("Slot name: {0}\nActor {1}\nEntity P-ID: {2}\nEntity name: {3}",
                    actorKey,
                    present ? "present" : "missing",
                    actorPersistent != null ? actorPersistent.id.id.ToString() : "—",
                    actorPersistent != null ? actorPersistent.nameInternal.s : "—");
            }
        }

        /// <summary>
        /// Same slot layout as the site variant, with three differences: presence needs only the
        /// persistent entity, the description is a fixed localized unit label, and friendliness
        /// comes from the entity's faction string rather than from the entity.
        /// </summary>
        private void ConfigureActorInstanceForUnit(CIHelperBlockEventActor instance, string actorKey, PersistentEntity actorPersistent)
        {
            bool present = actorPersistent != null;
            string actorName;
            string actorDesc;
            Color actorColor;

            if (present)
            {
                actorName = TextUtility.GetUnitIdentificationText(actorPersistent);
                actorDesc = Txt.Get("ui_overworld", "event_unit");
                actorColor = DataHelperUI.GetFactionColorNew(CombatUIUtility.IsFactionFriendly(actorPersistent.faction.s), UIColorType.Main);
            }
            else
            {
                actorName = "—";
                actorDesc = "—";
                actorColor = Color.gray.WithAlpha(0.5f);
            }

            instance.gameObject.SetActive(true);

            instance.labelPrimary.text = actorName;
            instance.labelSecondary.text = actorDesc;
            instance.widgetColored.color = actorColor;

            instance.button.tooltipUsed = false;

            if (DataShortcuts.debug.developerMode)
            {
                instance.button.tooltipUsed = true;
                instance.button.tooltipHeader = "Unit actor";
                instance.button.tooltipContent = string.Format("Slot name: {0}\nActor {1}\nEntity P-ID: {2}\nEntity name: {3}",
                    actorKey,
                    present ? "present" : "missing",
                    actorPersistent != null ? actorPersistent.id.id.ToString() : "—",
                    actorPersistent != null ? actorPersistent.nameInternal.s : "—");
            }
        }

        /// <summary>
        /// Pilot variant of the actor slot. Presence needs only the persistent entity, the text
        /// comes from the pilot identification helper and the color from the pilot's faction. The
        /// developer tooltip additionally reports the pilot's rounded "pronoun" memory value.
        /// </summary>
        private void ConfigureActorInstanceForPilot(CIHelperBlockEventActor instance, string actorKey, PersistentEntity actorPersistent)
        {
            bool present = actorPersistent != null;
            string actorName;
            string actorDesc;
            Color actorColor;

            if (present)
            {
                TextUtility.GetPilotIdentificationText(actorPersistent, out var actorDescTemp, out var actorNameTemp);
                actorName = actorNameTemp;
                actorDesc = actorDescTemp;
                actorColor = DataHelperUI.GetFactionColorNew(CombatUIUtility.IsFactionFriendly(actorPersistent.faction.s), UIColorType.Main);
            }
            else
            {
                actorName = "—";
                actorDesc = "—";
                actorColor = Color.gray.WithAlpha(0.5f);
            }

            instance.gameObject.SetActive(true);
            
            instance.labelPrimary.text = actorName;
            instance.labelSecondary.text = actorDesc;
            instance.widgetColored.color = actorColor;

            instance.button.tooltipUsed = false;

            if (DataShortcuts.debug.developerMode)
            {
                instance.button.tooltipUsed = true;
                instance.button.tooltipHeader = "Pilot actor";

                // The stored value is treated as 1-based. A memory of 1 selects pronouns[0], while
                // 0, an absent memory or a value past the list end shows a dash. The raw number is
                // still printed in parentheses.
                int memoryPronoun = 0;
                bool memoryPronounFoundAndSafe = present && actorPersistent.TryGetMemoryRounded("pronoun", out memoryPronoun);
                int index = memoryPronoun - 1;
                string pronounApplied = memoryPronounFoundAndSafe && UtilityMath.IsValidIndex(index, TextVariantHelper.pronouns) ? TextVariantHelper.pronouns[index] : "-";

                instance.button.tooltipContent = string.Format("Slot name: {0}\nActor {1}\nEntity P-ID: {2}\nEntity name: {3}\nPronouns: {4} ({5})",
                    actorKey,
                    present ? "present" : "missing",
                    actorPersistent != null ? actorPersistent.id.id.ToString() : "—",
                    actorPersistent != null ? actorPersistent.nameInternal.s : "—",
                    pronounApplied,
                    memoryPronoun);
            }
        }

        /// <summary>
        /// Rebuilds the whole screen for one event step and applies the step's own effects. The
        /// keys are cached first so a later fade can redraw this step or a newly chosen one. After
        /// validation the order is: refresh actors if requested, fill actor slots, open the view,
        /// set texts, image and colors, collect and filter options, lay out the option widgets,
        /// center the block, apply step effects, and size the scrollable description.
        /// </summary>
        public void TryEntryToStep(string eventKey, string stepKey)
        {
            eventKeyCached = eventKey;
            stepKeyCached = stepKey;
            // Input stays off until both the event and the step are confirmed, so a bad key never
            // leaves hotkeys live.
            stepInputActive = false;

            DataContainerOverworldEvent eventData = DataMultiLinkerOverworldEvent.GetEntry(eventKey);
            if (eventData == null)
            {
                Debug.LogWarning("No overworld event data for key " + eventKey);
                // With no event data there is nothing to draw, so the event is ended with null
                // arguments, which skips completion history and availability refresh in
                // OnEventExit.
                OnEventExit(null, null, null, false);
                return;
            }
            
            // A null steps table, an empty key or an unknown key all end the event without drawing
            // or applying anything.
            if (eventData.steps == null || string.IsNullOrEmpty(stepKey) || !eventData.steps.ContainsKey(stepKey))
            {
                Debug.LogWarning("Failed to find overworld event step with key \"" + stepKey + "\" - check event config \"" + eventData.key + "\"");
                OnEventExit(eventData, null, null, false);
                return;
            }

            stepInputActive = true;

            DataBlockOverworldEventStep step = eventData.steps[stepKey];

            // Decides whether the event start music cue plays. The cue plays whenever the drawn
            // step is the configured start step, including when a fallback returns to it.
            bool isOnStart = step.key == eventData.stepOnStart;

            // The shared overworld context. The event in progress, its target ID and the three
            // actor lookup components are read from it, and the current step key is written back
            // to it near the end.
            OverworldContext overworld = Contexts.sharedInstance.overworld;
            
            // Helper methods

            void DrawHealthOffset(int offset, string actorKey, bool lethal)
            {
                // Local helper that appends one line to sbOptionDetails describing a pilot health
                // change. With an actor key, it previews the clamped result for that pilot.
                // Without one, it prints a generic line for all pilots. A zero offset adds
                // nothing.
                if (offset == 0)
                {
                    return;
                }
                
                if (!string.IsNullOrEmpty(actorKey))
                {
                    // Nothing is appended if the key names no pilot actor or the pilot lacks any
                    // of the required components.
                    Dictionary<string, int> actorPilots = overworld.hasEventInProgressActorPilots ? overworld.eventInProgressActorPilots.persistentIDs : null;
                    if (actorPilots != null && actorPilots.ContainsKey(actorKey))
                    {
                        PersistentEntity pilot = IDUtility.GetPersistentEntity(actorPilots[actorKey]);
                        if (pilot != null && pilot.isPilotTag && pilot.hasPilotIdentification && pilot.hasPilotHealth && pilot.hasPilotStats)
                        {
                            int health = Mathf.RoundToInt(pilot.pilotHealth.f);
                            int healthMax = Mathf.RoundToInt(pilot.pilotStats.healthLimit);
                            // Example with health 10 and limit 20: an offset of -15 clamps to 1
                            // when not lethal and prints 10 → 1 in red; when lethal it clamps to 0
                            // and prints the deceased line instead. An offset of +15 clamps to 20.
                            // If the clamped value equals current health, as with +5 at full
                            // health, no line is written.
                            int healthFinal = Mathf.Clamp(Mathf.RoundToInt(health + offset), lethal ? 0 : 1, healthMax);
                            if (health != healthFinal)
                            {
                                TextUtility.GetPilotIdentificationText(pilot, out var pilotLabelPrimary, out var pilotLabelSecondary);
                                
                                if (sbOptionDetails.Length > 0)
                                {
                                    sbOptionDetails.Append("\n");
                                }
                            
                                sbOptionDetails.Append("[bb]—  [ff]");

                                // The recover or injured wording depends on the direction of the
                                // actual clamped change, not on the sign of the offset.
                                bool healthIncrease = healthFinal > health;
                                if (healthFinal > 0)
                                {
                                    // Healed up to or surviving at certain level
                                    sbOptionDetails.Append("[b]");
                                    sbOptionDetails.Append(Txt.Get("ui_overworld", healthIncrease ? "event_pilot_recovers" : "event_pilot_injured"));
                                    sbOptionDetails.Append("[/b] (");
                                    sbOptionDetails.Append(pilotLabelPrimary);
                                    sbOptionDetails.Append("): [b]");
                                    sbOptionDetails.Append(health);
                                    sbOptionDetails.Append(" → ");

                                    // Only negative offsets color the resulting value red.
                                    // Recoveries keep the default color.
                                    if (offset < 0)
                                    {
                                        sbOptionDetails.Append("[ff9999]");
                                    }
                                
                                    sbOptionDetails.Append(healthFinal);
                                
                                    if (offset < 0)
                                    {
                                        sbOptionDetails.Append("[-]");
                                    }
                                
                                    sbOptionDetails.Append("[/b]");
                                }
                                else
                                {
                                    // Pilot doesn't survive the change
                                    sbOptionDetails.Append("[ff9999][b]");
                                    sbOptionDetails.Append(Txt.Get("ui_overworld", "event_pilot_deceased"));
                                    sbOptionDetails.Append("[/b] (");
                                    sbOptionDetails.Append(pilotLabelPrimary);
                                    sbOptionDetails.Append(")");
                                }
                            
                                return;
                            }
                        }            
                    }
                }
                else
                {
                    // Generic line for all pilots: the arrow and color show the sign and the
                    // printed number is the magnitude, so -3 becomes a red ▼3 followed by the
                    // all-pilots injured text.
                    if (sbOptionDetails.Length > 0)
                    {
                        sbOptionDetails.Append("\n");
                    }
                
                    sbOptionDetails.Append("[bb]—  [ff][b]");
                    int valueOffset = offset;
                    bool valueOffsetPositive = valueOffset > 0;
                    int valueOffsetAbs = Mathf.Abs(valueOffset);
                    sbOptionDetails.Append(valueOffsetPositive ? "[91cfff]▲" : "[ff9999]▼");
                    sbOptionDetails.Append(valueOffsetAbs);
                    sbOptionDetails.Append("[-][/b]");
                    
                    sbOptionDetails.Append("[bb] — ");
                    if (offset > 0)
                    {
                        sbOptionDetails.Append(Txt.Get("ui_overworld", "event_all_pilots_recover"));
                    }
                    else
                    {
                        sbOptionDetails.Append(Txt.Get("ui_overworld", "event_all_pilots_injured"));
                    }                    
                    sbOptionDetails.Append("[ff]");
                }
            }

            // Load entity references
            
            OverworldEntity baseOverworld = IDUtility.playerBaseOverworld;
            // Base is the player's own entity. The target is the entity the event concerns, or
            // null when the context has no event or no target ID. Both feed checks and text
            // variants, and the target's persistent entity also receives memory changes and is
            // passed to combat start.
            PersistentEntity basePersistent = IDUtility.playerBasePersistent;
            int targetID = overworld.hasEventInProgress ? overworld.eventInProgress.targetOverworldID : IDUtility.invalidID;
            OverworldEntity targetOverworld = targetID != IDUtility.invalidID ? IDUtility.GetOverworldEntity(targetID) : null;
            PersistentEntity targetPersistent = IDUtility.GetLinkedPersistentEntity(targetOverworld);
            
            Debug.Log("Entering event " + eventData.key + " step " + stepKey + " | Self: " + IDUtility.ToLog(baseOverworld) + " | Target: " + IDUtility.ToLog(targetOverworld));
            
            // Refresh actors when requested
            
            if (step.actorRefresh != null)
            {
                // Actor refresh runs before the slots are filled, so the slots show the re-picked
                // entities from the lookup components read below.
                if (step.actorRefresh.refreshWorld)
                {
                    OverworldEventUtility.RefreshActorsWorld(eventData, true, false);
                }

                if (step.actorRefresh.refreshUnits)
                {
                    OverworldEventUtility.RefreshActorsUnits(eventData, targetPersistent, false);
                }

                if (step.actorRefresh.refreshPilots)
                {
                    OverworldEventUtility.RefreshActorsPilots(eventData, targetPersistent, false);
                }
            }
            
            // Enable actors
            
            int actorInstanceID = 0;

            // Site, unit and pilot actors share one running slot index, in that order. With three
            // visible sites, two units and one pilot, only the first four get slots, and the rest
            // are logged and skipped.
            bool hasSiteActors = eventData.actorsSites != null && eventData.actorsSites.Count > 0;
            // Actors declared in data are skipped entirely, with a warning, when the matching
            // lookup component is absent from the context. They are not drawn as missing.
            if (hasSiteActors && (!overworld.hasEventInProgressActorWorld || overworld.eventInProgressActorWorld.persistentIDs == null))
            {
                Debug.LogWarning("Event " + eventData.key + " step " + stepKey + " requires world actors, but overworld has no lookup component");
                hasSiteActors = false;
            }
            
            if (hasSiteActors)
            {
                Dictionary<string, int> worldActorPersistentIDs = overworld.eventInProgressActorWorld.persistentIDs;
                foreach (KeyValuePair<string, DataBlockOverworldEventActorWorld> kvp in eventData.actorsSites)
                {
                    string actorKey = kvp.Key;
                    DataBlockOverworldEventActorWorld actorEntry = kvp.Value;
                    // Hidden actors take no slot. A slot key absent from the lookup resolves to
                    // invalidID, so the slot is drawn as missing rather than skipped.
                    if (actorEntry == null || actorEntry.hidden) continue;
                    int actorPersistentID = worldActorPersistentIDs.ContainsKey(actorKey) ? worldActorPersistentIDs[actorKey] : IDUtility.invalidID;
                            
                    if (!UtilityMath.IsValidIndex(actorInstanceID, actorInstances))
                    {
                        Debug.LogWarning(string.Format("Failed to find a button for event world actor slot {0}", actorInstanceID));
                        continue;
                    }
                    
                    PersistentEntity actorPersistent = IDUtility.GetPersistentEntity(actorPersistentID);
                    OverworldEntity actorOverworld = IDUtility.GetLinkedOverworldEntity(actorPersistent);
                    CIHelperBlockEventActor instance = actorInstances[actorInstanceID];
                    ConfigureActorInstanceForSite(instance, actorKey, actorPersistent, actorOverworld);
                    actorInstanceID++;
                }
            }

            // Unit actors follow the same rules as site actors, continuing from the slot index the
            // sites left off at.
            bool hasUnitActors = eventData.actorsUnits != null && eventData.actorsUnits.Count > 0;
            if (hasUnitActors && (!overworld.hasEventInProgressActorUnits || overworld.eventInProgressActorUnits.persistentIDs == null))
            {
                Debug.LogWarning("Event " + eventData.key + " step " + stepKey + " requires unit actors, but overworld has no lookup component");
                hasUnitActors = false;
            }
            
            if (hasUnitActors)
            {
                Dictionary<string, int> worldActorPersistentIDs = overworld.eventInProgressActorUnits.persistentIDs;
                foreach (KeyValuePair<string, DataBlockOverworldEventActorUnit> kvp in eventData.actorsUnits)
                {
                    string actorKey = kvp.Key;
                    DataBlockOverworldEventActorUnit actorEntry = kvp.Value;
                    if (actorEntry == null || actorEntry.hidden) continue;
                    int actorPersistentID = worldActorPersistentIDs.ContainsKey(actorKey) ? worldActorPersistentIDs[actorKey] : IDUtility.invalidID;
                            
                    if (!UtilityMath.IsValidIndex(actorInstanceID, actorInstances))
                    {
                        Debug.LogWarning(string.Format("Failed to find a button for event unit actor slot {0}", actorInstanceID));
                        continue;
                    }

                    PersistentEntity actorPersistent = IDUtility.GetPersistentEntity(actorPersistentID);
                    CIHelperBlockEventActor instance = actorInstances[actorInstanceID];
                    ConfigureActorInstanceForUnit(instance, actorKey, actorPersistent);
                    actorInstanceID++;
                }
            }

            // Pilot actors come last and use whatever slots remain after sites and units.
            bool hasPilotActors = eventData.actorsPilots != null && eventData.actorsPilots.Count > 0;
            if (hasPilotActors && (!overworld.hasEventInProgressActorPilots || overworld.eventInProgressActorPilots.persistentIDs == null))
            {
                Debug.LogWarning("Event " + eventData.key + " step " + stepKey + " requires pilot actors, but overworld has no lookup component");
                hasPilotActors = false;
            }
            
            if (hasPilotActors)
            {
                Dictionary<string, int> worldActorPersistentIDs = overworld.eventInProgressActorPilots.persistentIDs;
                foreach (KeyValuePair<string, DataBlockOverworldEventActorPilot> kvp in eventData.actorsPilots)
                {
                    string actorKey = kvp.Key;
                    DataBlockOverworldEventActorPilot actorEntry = kvp.Value;
                    if (actorEntry == null || actorEntry.hidden) continue;
                    int actorPersistentID = worldActorPersistentIDs.ContainsKey(actorKey) ? worldActorPersistentIDs[actorKey] : IDUtility.invalidID;
                            
                    if (!UtilityMath.IsValidIndex(actorInstanceID, actorInstances))
                    {
                        Debug.LogWarning(string.Format("Failed to find a button for event pilot actor slot {0}", actorInstanceID));
                        continue;
                    }

                    PersistentEntity actorPersistent = IDUtility.GetPersistentEntity(actorPersistentID);
                    CIHelperBlockEventActor instance = actorInstances[actorInstanceID];
                    ConfigureActorInstanceForPilot(instance, actorKey, actorPersistent);
                    actorInstanceID++;
                }
            }

            // Slots past the last one filled are hidden, so actors from a previous step do not
            // linger.
            if (actorInstanceID < actorInstances.Count)
            {
                for (int i = actorInstanceID; i < actorInstances.Count; i++)
                {
                    actorInstances[i].gameObject.SetActive(false);
                }
            }

            // Try entering event screen if not already entered - should only be the case when booting game in event mode
            
            TryEntry();

            // Label and button variables
            
            int labelCount = 0;
            // Running total of vertical space used by the options drawn so far. It positions each
            // option and later centers the whole block.
            int labelOffsetY = 0;
            
            string textName = step.textName;
            string textDesc = step.textDesc;

            // Text variants may replace the default name and description. Generated variants are
            // applied first, then manual ones.
            ProcessTextVariants(ref textName, ref textDesc, step.textVariants, step.textVariantsGenerated, baseOverworld, targetOverworld, eventKey + ", step " + step.key);
            
            labelStepName.text = textName;
            labelStepDesc.text = textDesc;

            SortedDictionary<string, float> playerResources = basePersistent.hasInventoryResources ? basePersistent.inventoryResources.s : null;
            bool showResources = step.resourceDisplay && playerResources != null && playerResources.Count > 0;

            labelResources.gameObject.SetActive(false);
            
            if (!testMode)
            {
                // Sync music with event outcome even if no force unmute/mute is applied
                AudioUtility.CreateAudioSyncUpdate("music_event_outcome", (int)step.eventMood);

                // The sync update above is sent on every step. The start cue is additionally
                // played on the start step.
                if (isOnStart)
                {
                    AudioUtility.CreateAudioEvent("music_event_start");
                }
            }

            // A missing image for the step key hides both textures instead of showing an empty
            // frame.
            Texture2D texture = TextureManager.GetTexture("overworldEvents", step.image);
            bool textureValid = texture != null;
            
            textureStep.gameObject.SetActive(textureValid);
            textureStepBackground.gameObject.SetActive(textureValid);

            if (textureValid)
            {
                textureStep.mainTexture = texture;
                textureStepBackground.mainTexture = texture;
            }

            // colorCustom selects the literal color from data. Otherwise colorKey names a shared
            // palette color.
            Color stepColor = step.colorCustom ? step.color : DataHelperUI.GetSharedColor(step.colorKey);
            
            for (int i = 0; i < widgetsColored.Count; i++)
            {
                UIWidget instance = widgetsColored[i];
                float alpha = instance.alpha;
                instance.color = stepColor.WithAlpha(alpha);
            }
            
            // Set up dev interface
            
            bool developerMode = DataShortcuts.debug.developerMode;
            
            labelDevInfoStep.gameObject.SetActive(developerMode);
            buttonDevInfoStep.gameObject.SetActive(developerMode);
            // The check button appears only when the step actually has a check to describe.
            buttonDevInfoCheck.gameObject.SetActive(developerMode && step.check != null);
            
            if (developerMode)
            {
                // Dev text is only written in developer mode. Outside it the widgets are hidden
                // and their old text is left untouched.
                labelDevInfoStep.text = "[aa]Dev. info (event / step)\n- [ff]" + eventData.key + "[aa] / [ff]" + step.key;

                string textStep = OverworldEventUtility.PrintStepDescription(step);
                buttonDevInfoStep.tooltipContent = textStep;
                buttonDevInfoStep.tooltipColor = stepColor.WithAlpha(0.5f);
                
                if (step.check != null)
                {
                    string textCheck = OverworldEventUtility.PrintCheckDescription(step.check);
                    buttonDevInfoCheck.tooltipContent = textCheck;
                    buttonDevInfoCheck.tooltipColor = stepColor.WithAlpha(0.5f);
                }
            }

            // Process options
            
            optionsSorted.Clear();
            // Both collections are rebuilt for each step, because option objects from the previous
            // step must not leak into the injection filters.
            optionsAvailability.Clear();

            // These flags describe the step's own options only and are tested by the
            // optionCombatPresent and optionExitPresent filters of injected options. An option
            // with combat counts only as combat. A non-combat option counts as an exit when it
            // comes from a shared link or has no next steps.
            bool combatStepPresent = false;
            bool exitStepPresent = false;
            
            if (step.options != null)
            {
                foreach (DataBlockOverworldEventOptionLink optionLink in step.options)
                {
                    if (optionLink == null) continue;

                    DataContainerOverworldEventOption option = null;
                    
                    // Shared links resolve from the global option database, and local links from
                    // the event's own options. If the event has no options table, a local link
                    // leaves option null, and it is dropped by the null check below.
                    if (optionLink.shared)
                    {
                        option = DataMultiLinkerOverworldEventOption.GetEntry(optionLink.key, true);
                    }
                    else if (eventData.options != null)
                    {
                        if (string.IsNullOrEmpty(optionLink.key) || !eventData.options.ContainsKey(optionLink.key))
                        {
                            Debug.LogWarning("Failed to find custom event option using key \"" + optionLink.key + "\" referenced by step \"" + stepKey + "\" in event \"" + eventData.key + "\"");
                            continue;
                        }

                        option = eventData.options[optionLink.key];
                    }

                    if (option == null)
                    {
                        Debug.LogWarning("Failed to find event option data \"" + optionLink.key + "\" referenced by step \"" + stepKey + "\" in event \"" + eventData.key + "\"");
                        continue;
                    }

                    // A missing check counts as passed.
                    bool optionPassedCheck = true;
                    if (option.check != null)
                    {
                        optionPassedCheck = option.check.IsPassed(baseOverworld, targetOverworld, false);
                    }

                    // Check resource functions (option is locked if resources are missing, there are functions that can't run and there are either no other resource functions or ones that can run)
                    
                    bool resourceFunctionStrictFail = true;
                    // Both flags start true and are cleared by failures. Every ModifyResources
                    // change marked check is tested against the base's inventory. Any failure
                    // clears resourceFunctionSoftFail, and a failure on a change also marked
                    // checkStrict clears resourceFunctionStrictFail. Changes without the check
                    // flag are never tested.
                    bool resourceFunctionSoftFail = true;
                    
                    if (option.functions != null && option.functions.Count > 0)
                    {
                        foreach (IOverworldEventFunction instance in option.functions)
                        {
                            if (instance == null)
                            {
                                continue;
                            }

                            // Only ModifyResources functions take part in the lock test. Other
                            // function types never block an option.
                            ModifyResources function = instance as ModifyResources;
                            if (function == null)
                            {
                                continue;
                            }
                        
                            List<DataBlockResourceChange> resourceChanges = function.resourceChanges;
                            if (resourceChanges == null || resourceChanges.Count == 0)
                            {
                                continue;
                            }

                            foreach (DataBlockResourceChange change in resourceChanges)
                            {
                                if (change == null || !change.check)
                                {
                                    continue;
                                }

                                bool resourceCheckPassed = OverworldUtility.IsResourceChangePossible(change, basePersistent);
                                
                                if (!resourceCheckPassed)
                                {
                                    resourceFunctionSoftFail = false;
                                    
                                    if (change.checkStrict)
                                    {
                                        resourceFunctionStrictFail = false;
                                    }
                                }
                            }
                        }
                    }

                    // Outcome rules: a strict resource failure always hides the option, and a
                    // failed check hides it only when checkPreventsUnlock is set. Otherwise the
                    // option is listed and is clickable only if both the check and every checked
                    // resource change passed. For example, a failing check without
                    // checkPreventsUnlock shows the option locked, with the blocked tooltip.
                    if ((option.checkPreventsUnlock ? !optionPassedCheck : false) || !resourceFunctionStrictFail)
                    {
                        continue;
                    }
                    
                    bool analysedCheckPassed = optionPassedCheck && resourceFunctionSoftFail;

                    optionsSorted.Add(option);
                    // Stored for the button's available flag and for the injection key filters
                    // evaluated below.
                    optionsAvailability.Add(option, analysedCheckPassed);

                    if (option.combat != null)
                    {
                        combatStepPresent = true;
                    }
                    else
                    {
                        if (optionLink.shared)
                        {
                            exitStepPresent = true;
                        }
                        else if (option.steps == null || option.steps.Count == 0)
                        {
                            // An exiting step - no more dialogue leading out of this step
                            exitStepPresent = true;
                        }
                    }
                }
            }

            // Added injected options from DCs as valid candidates to display
            
            List<DataContainerOverworldEventOption> injectedOptions = DataMultiLinkerOverworldEventOption.optionsInjected;
            // Injected options are global options offered to any event whose filters they satisfy.
            // They are appended after the step's own options, so they appear below them and share
            // the same limit of ten widgets.
            if (injectedOptions != null && injectedOptions.Count > 0)
            {
                foreach (DataContainerOverworldEventOption optionInjected in injectedOptions)
                {
                    if (optionInjected == null) continue;

                    // An injected option whose key matches one already listed, whether the step's
                    // own or an earlier injection, is skipped.
                    bool optionConflictingKeyPresent = false;
                    foreach (DataContainerOverworldEventOption optionLocal in optionsSorted)
                    {
                        if (optionLocal.key == optionInjected.key)
                        {
                            optionConflictingKeyPresent = true;
                            break;
                        }
                    }

                    if (optionConflictingKeyPresent)
                    {
                        Debug.LogWarning("Skipping injected option " + optionInjected.key + " due to conflicting option key already being present");
                        continue;
                    }
                    
                    DataBlockOverworldEventOptionInjection injection = optionInjected.injection;

                    // Key filter example: {"a": true, "b": false} passes only if option a is
                    // listed and clickable and option b is not listed as clickable. A listed but
                    // locked option counts as absent. Empty filter keys are ignored.
                    if (injection.optionKeysFilter != null && injection.optionKeysFilter.Count > 0)
                    {
                        bool optionFilterMismatch = false;
                        foreach (KeyValuePair<string, bool> kvp in injection.optionKeysFilter)
                        {
                            string optionKeyFilter = kvp.Key;
                            if (string.IsNullOrEmpty(optionKeyFilter)) continue;

                            bool optionKeyFilterMustBePresent = kvp.Value;
                            bool optionFilterSatisfied = false;
                            
                            // The inner loop stops at the first clickable option with the filter
                            // key. If none matches, optionFilterSatisfied ends false because each
                            // iteration overwrites it.
                            foreach (KeyValuePair<DataContainerOverworldEventOption, bool> kvpEventOption in optionsAvailability)
                            {
                                bool optionKeysAreAPass = kvpEventOption.Value;
                                DataContainerOverworldEventOption option = kvpEventOption.Key;
                                optionFilterSatisfied = optionKeysAreAPass && option.key == optionKeyFilter;
                                if (optionFilterSatisfied)
                                {
                                    break;
                                }
                            }

                            if (optionFilterSatisfied != optionKeyFilterMustBePresent)
                            {
                                // Filter key presence doesn't match whether the filter option needed to be there or not
                                optionFilterMismatch = true;
                                break;
                            }
                        }
                        
                        if (optionFilterMismatch)
                        {
                            continue;
                        }
                    }
                    
                    // When non-empty, eventKeysCompatible is an allow-list of event keys and
                    // eventKeysBlocked is a deny-list. Both are compared with the current event's
                    // key.
                    if (injection.eventKeysCompatible != null && injection.eventKeysCompatible.Count > 0 && !injection.eventKeysCompatible.Contains(eventData.key))
                    {
                        continue;
                    }

                    if (injection.eventKeysBlocked != null && injection.eventKeysBlocked.Count > 0 && injection.eventKeysBlocked.Contains(eventData.key))
                    {
                        continue;
                    }
                    
                    // A null wrapper means no requirement. Otherwise the step's own options must,
                    // or must not, include a combat option or an exit option, as computed in the
                    // first loop.
                    if (injection.optionCombatPresent != null && injection.optionCombatPresent.v != combatStepPresent)
                    {
                        continue;
                    }

                    if (injection.optionExitPresent != null && injection.optionExitPresent.v != exitStepPresent)
                    {
                        continue;
                    }
                    
                    // injection.check decides whether the option appears at all.
                    // optionInjected.check, below, works like a regular option check: it only
                    // decides locked versus clickable unless checkPreventsUnlock is set.
                    if (injection.check != null && !injection.check.IsPassed(baseOverworld, targetOverworld, false))
                    {
                        continue;
                    }
                    
                    bool optionPassedCheck = true;
                    if (optionInjected.check != null)
                    {
                        optionPassedCheck = optionInjected.check.IsPassed(baseOverworld, targetOverworld, false);
                    }
                    
                    // Check resource functions (option is locked if resources are missing, there are functions that can't run and there are either no other resource functions or ones that can run)
                    
                    bool resourceFunctionStrictFail = true;
                    // The same resource analysis and outcome rules as for the step's own options.
                    bool resourceFunctionSoftFail = true;

                    if (optionInjected.functions != null && optionInjected.functions.Count > 0)
                    {
                        foreach (IOverworldEventFunction instance in optionInjected.functions)
                        {
                            if (instance == null)
                            {
                                continue;
                            }

                            ModifyResources function = instance as ModifyResources;
                            if (function == null)
                            {
                                continue;
                            }
                        
                            List<DataBlockResourceChange> resourceChanges = function.resourceChanges;
                            if (resourceChanges == null || resourceChanges.Count == 0)
                            {
                                continue;
                            }

                            foreach (DataBlockResourceChange change in resourceChanges)
                            {
                                if (change == null || !change.check)
                                {
                                    continue;
                                }

                                bool resourceCheckPassed = OverworldUtility.IsResourceChangePossible(change, basePersistent);
                                
                                if (!resourceCheckPassed)
                                {
                                    resourceFunctionSoftFail = false;
                                    
                                    if (change.checkStrict)
                                    {
                                        resourceFunctionStrictFail = false;
                                    }
                                }
                            }
                        }
                    }
                    
                    if ((optionInjected.checkPreventsUnlock ? !optionPassedCheck : false) || !resourceFunctionStrictFail)
                    {
                        continue;
                    }
                    
                    bool analysedCheckPassed = optionPassedCheck && resourceFunctionSoftFail;
                    
                    // Injection is fine, view it
                            
                    optionsSorted.Add(optionInjected);
                    optionsAvailability.Add(optionInjected, analysedCheckPassed);
                }
            }
            
            // Clear and initialize combat modifiers UI if combat option is present

            combatModifierParent.gameObject.SetActive(false);
            // Counts clickable options only, so the on-screen numbers skip locked options and line
            // up with the hotkeys.
            int availableOptionCount = 0;

            availableOptionInstances.Clear();
            
            for (int i = 0; i < optionsSorted.Count; i++)
            {
                DataContainerOverworldEventOption option = optionsSorted[i];
                // labelCount is the next free option widget. With more than ten options, the rest
                // are logged and not drawn.
                if (!UtilityMath.IsValidIndex(labelCount, optionInstances))
                {
                    Debug.LogWarning(string.Format("Failed to find a button for event option {0} ({1})", labelCount, option.key));
                    continue;
                }

                OptionContextInfo contextInfo;
                contextInfo.key = option.key;
                // embedded comes from option.parent, not from the link's shared flag. OnOption
                // uses it to decide where to look the key up again.
                contextInfo.embedded = option.parent != null;
                
                CIHelperBlockEventOption instance = optionInstances[labelCount];
                instance.gameObject.SetActive(true);
                
                // Locked buttons stay visible but cannot be clicked, and they get the explanatory
                // tooltip below.
                instance.button.available = optionsAvailability[option];
                // The struct is boxed into the callback argument, replacing whatever option this
                // widget showed on the previous step.
                instance.button.callbackOnClick.argumentObject = contextInfo;
                // Options stack downward from y = 0 by the accumulated labelOffsetY. The x of -280
                // matches the value set in Start.
                instance.transform.localPosition = new Vector3(-280, -labelOffsetY, 0);

                string textHeader = option.textHeader;
                string textContent = option.textContent;
                
                ProcessTextVariants(ref textHeader, ref textContent, option.textVariants, option.textVariantsGenerated, baseOverworld, targetOverworld, eventKey + ", option " + option.key);
                
                instance.labelPrimary.text = textHeader;
                
                // Only clickable options join availableOptionInstances and receive a number label,
                // so the hotkey index and the visible number agree.
                if (instance.button.available)
                {
                    availableOptionInstances.Add(instance);
                
                    availableOptionCount += 1;
                    instance.labelNumeric.gameObject.SetActive(true);
                    instance.labelNumeric.text = availableOptionCount.ToString();
                }
                else
                {
                    instance.labelNumeric.gameObject.SetActive(false);
                }
                
                // Color priority: colorFromStep reuses the step color, otherwise colorCustom uses
                // the literal color, otherwise colorKey selects a shared palette color.
                Color optionColor = option.colorFromStep ? stepColor : option.colorCustom ? option.color : DataHelperUI.GetSharedColor(option.colorKey);

                for (int j = 0; j < instance.widgetsColored.Count; j++)
                {
                    UIWidget track = instance.widgetsColored[j];
                    float alpha = track.alpha;
                    track.color = optionColor.WithAlpha(alpha);
                }

                // Keyed on the position in optionsSorted, which is also the draw position unless
                // options were dropped for lack of widgets.
                Color optionColorBackground = i % 2 == 0 ? optionColorBackgroundEven : optionColorBackgroundOdd;

                for (int j = 0; j < instance.widgetsBackground.Count; j++)
                {
                    UIWidget track = instance.widgetsBackground[j];
                    float alpha = track.alpha;
                    track.color = optionColorBackground.WithAlpha(alpha);
                }
                
                // Configure tooltip
                
                CIButton button = instance.button;
                if (button.available)
                {
                    // Available option: disable tooltip (nothing to tell the player)
                    button.tooltipUsed = false;
                }
                else
                {
                    // Blocked option: enable tooltip, explain why option is inactive                
                    button.tooltipUsed = true;
                    // Only blocked options get a tooltip. It is offset by the button width so it
                    // sits at the button's right edge, and its text is a fixed localized
                    // explanation rather than the specific failing check.
                    button.tooltipColorCustom = true;
                    button.tooltipColor = optionColor.WithAlpha(0.5f);
                    button.tooltipFromLibrary = false;
                    button.tooltipOffset = new Vector3((float) button.widget.width, 4f, 0f);
                    button.tooltipPivot = UIWidget.Pivot.BottomRight;
                    button.tooltipHeader = Txt.Get("ui_overworld", "event_tooltip_blocked_header");
                    sbTooltip.Clear();
                    sbTooltip.Append(Txt.Get("ui_overworld", "event_tooltip_blocked_desc"));
                    button.tooltipContent = sbTooltip.ToString();
                }

                // Assemble option info
                
                bool optionChangesWarScore = option.warScoreChange != null;
                // Each flag marks a kind of effect that gets its own detail line. Memory changes
                // count only when the list is non-empty.
                bool optionChangesHope = option.hopeChange != null;
                bool optionChangesMemory = option.memoryChanges != null && option.memoryChanges.Count > 0;
                
                ModifyPlayerPilotsHealth optionHealthChange = null;
                
                actionInstantiations.Clear();
                resourceChangesSelf.Clear();
                
                // Functions are sorted by type. If several ModifyPlayerPilotsHealth functions
                // exist, the last one is used. Every StartAction with data is collected, and all
                // ModifyResources changes are merged into one list.
                if (option.functions != null && option.functions.Count > 0)
                {
                    foreach (IOverworldEventFunction functionInstance in option.functions)
                    {
                        if (functionInstance == null)
                        {
                            continue;
                        }

                        if (functionInstance is ModifyPlayerPilotsHealth functionHealth)
                        {
                            optionHealthChange = functionHealth;
                        }
                        else if (functionInstance is StartAction functionAction && functionAction.data != null)
                        {
                            actionInstantiations.Add(functionAction.data);
                        }
                        else if (functionInstance is ModifyResources functionResources && functionResources.resourceChanges != null)
                        {
                            resourceChangesSelf.AddRange(functionResources.resourceChanges);
                        }
                    }
                }

                bool optionAddsActions = actionInstantiations.Count > 0;
                bool optionSpendsResources = resourceChangesSelf.Count > 0;

                // Load update separator preference when iterating through options - if the preference is false, use the pre-functions design with static separator space
                bool optionSeparatorStaticFallback = DataShortcuts.overworld.eventOptionDetailsUpdated;
                
                // Build the option description with visual hints about what option does if it's active
                
                sbOptionDetails.Clear();

                // The detail label is active when there is any body text or any effect. The effect
                // lines below are built only when eventOptionDetailsUpdated is true, so with it
                // false the label holds just the body text.
                bool optionPrimaryTextPresent = !string.IsNullOrEmpty(textContent);
                bool anyInfoPresent = optionPrimaryTextPresent || optionChangesWarScore || optionChangesHope || optionSpendsResources || optionChangesMemory || optionAddsActions || optionHealthChange != null;
                instance.labelDetail.gameObject.SetActive(anyInfoPresent);
                
                // Base button height is 48. When the detail label ends up with text, its height
                // plus a 2-pixel gap is added below.
                instance.button.widget.height = 48;
                if (anyInfoPresent)
                {
                    // This is a secondary label - fitting wrapped text changes the height height
                    if (optionPrimaryTextPresent)
                    {
                        sbOptionDetails.Append(textContent);
                    }

                    // Only added when option updated flag is active
                    if (optionSeparatorStaticFallback)
                    {
                        // Action duration line: an override replaces the action's base time,
                        // otherwise a multiplier scales it. For example, a base of 6 with
                        // multiplier 0.5 prints 3. A resulting time of 0 or less hides the line,
                        // and invisible or unknown actions are skipped.
                        if (optionAddsActions)
                        {
                            foreach (DataBlockOverworldActionInstanceData actionInstance in actionInstantiations)
                            {
                                if (actionInstance == null || !actionInstance.visible) continue;
                                DataContainerOverworldAction actionData = DataMultiLinkerOverworldAction.GetEntry(actionInstance.key);
                                if (actionData == null || actionData.time == null) continue;
                                float timeRequired = actionData.time.duration;
                                if (actionInstance.durationOverride != null)
                                {
                                    timeRequired = actionInstance.durationOverride.f;
                                }
                                else if (actionInstance.durationMultiplier != null)
                                {
                                    timeRequired *= actionInstance.durationMultiplier.f;
                                }

                                if (timeRequired <= 0)
                                {
                                    continue;
                                }
                                
                                if (sbOptionDetails.Length > 0)
                                {
                                    sbOptionDetails.Append("\n");
                                }
                            
                                sbOptionDetails.Append("[bb]—  [ff][b]");
                                // The 0.## format drops trailing zeros, so 2.50 prints as 2.5 and
                                // 3.00 as 3.
                                sbOptionDetails.Append(timeRequired.ToString("0.##"));
                                sbOptionDetails.Append(" " + Txt.Get("ui_overworld", "event_postfix_hour") + "[/b]");
                                sbOptionDetails.Append("[bb] — " + Txt.Get("ui_overworld", "event_duration"));
                            }
                        }

                        if (optionChangesWarScore)
                        {
                            if (sbOptionDetails.Length > 0)
                            {
                                sbOptionDetails.Append("\n");
                            }
                            
                            sbOptionDetails.Append("[bb]—  [ff][b]");
                            // The offset is rounded to an integer first. The sign picks the arrow
                            // and color, and only the magnitude is printed, so -4.6 shows as ▼5.
                            int valueOffset = Mathf.RoundToInt(option.warScoreChange.offset);
                            bool valueOffsetPositive = valueOffset > 0;
                            int valueOffsetAbs = Mathf.Abs(valueOffset);
                            sbOptionDetails.Append(valueOffsetPositive ? "[91cfff]▲" : "[ff9999]▼");
                            sbOptionDetails.Append(valueOffsetAbs);
                            sbOptionDetails.Append("[-][/b]");
                            
                            sbOptionDetails.Append("[bb] — " + Txt.Get("ui_overworld", "event_war_score") + " (");
                            // The home guard label is used for the Player faction, and the enemy
                            // label for any other value.
                            string factionName = Txt.Get("ui_overworld", option.warScoreChange.faction == DataBlockOverworldEventWarScoreChange.Faction.Player ? "event_faction_home_guard" : "event_faction_enemy");
                            sbOptionDetails.Append(factionName);
                            sbOptionDetails.Append(")[ff]");
                        }

                        if (optionChangesHope)
                        {
                            if (sbOptionDetails.Length > 0)
                            {
                                sbOptionDetails.Append("\n");
                            }
                            
                            sbOptionDetails.Append("[bb]—  [ff][b]");
                            // The hope line also shows the current hope from the overworld context
                            // in parentheses, or ? when the context has no hope component.
                            int valueOffset = option.hopeChange.offset;
                            bool valueOffsetPositive = valueOffset > 0;
                            int valueOffsetAbs = Mathf.Abs(valueOffset);
                            sbOptionDetails.Append(valueOffsetPositive ? "[91cfff]▲" : "[ff9999]▼");
                            sbOptionDetails.Append(valueOffsetAbs);
                            sbOptionDetails.Append("[-][/b]");
                            
                            sbOptionDetails.Append("[bb] — " + Txt.Get("ui_overworld", "event_hope") + " (");
                            string valueCurrent = overworld.hasHope ? overworld.hope.i.ToString() : "?";
                            sbOptionDetails.Append(valueCurrent);
                            sbOptionDetails.Append(")[ff]");
                        }
                        
                        // One line per resource change. Changes with an empty key or an unknown
                        // resource are skipped. Offsets print an arrow and a magnitude. Absolute
                        // sets print the target value, or the depleted text when the target is 0.
                        if (optionSpendsResources)
                        {
                            foreach (DataBlockResourceChange resourceChange in resourceChangesSelf)
                            {
                                if (resourceChange == null || string.IsNullOrEmpty(resourceChange.key)) continue;
                            
                                DataContainerResource resourceData = DataMultiLinkerResource.GetEntry(resourceChange.key, true);
                                if (resourceData == null) continue;

                                if (sbOptionDetails.Length > 0)
                                {
                                    sbOptionDetails.Append("\n");
                                }

                                // The current inventory amount is printed in parentheses after the
                                // resource name. The insufficient marker below uses the same
                                // helper as the lock test, but here it is applied to every listed
                                // change, whether or not the change is flagged for checking.
                                float resourceInInventoryValue = EquipmentUtility.GetResourceInInventory(basePersistent, resourceChange.key);
                                bool changePossible = OverworldUtility.IsResourceChangePossible(resourceChange, basePersistent);
                                
                                sbOptionDetails.Append("[bb]—  [ff][b]");
                                if (resourceChange.offset)
                                {
                                    bool valueOffsetPositive = resourceChange.value > 0;
                                    // value is an integer, so the magnitude stays integral before
                                    // it is formatted with the resource's own format string.
                                    int valueOffsetAbs = Mathf.Abs(resourceChange.value);
                                    sbOptionDetails.Append(valueOffsetPositive ? "[91cfff]▲" : "[ff9999]▼");
                                    sbOptionDetails.Append(valueOffsetAbs.ToString(resourceData.format));
                                }
                                else
                                {
                                    if (resourceChange.value == 0)
                                    {
                                        sbOptionDetails.Append("[ff9999]" + Txt.Get("ui_overworld", "event_depleted") + "[-]");
                                    }
                                    else
                                    {
                                        sbOptionDetails.Append(resourceChange.value.ToString(resourceData.format));
                                    }
                                }
                                sbOptionDetails.Append("[-][/b][bb] — ");

                                sbOptionDetails.Append(resourceData.textName);
                                sbOptionDetails.Append(" (");
                                sbOptionDetails.Append(resourceInInventoryValue.ToString(resourceData.format));
                                sbOptionDetails.Append(")[ff]");

                                if (!changePossible)
                                {
                                    sbOptionDetails.Append(" — [ff9999][b]✕ " + Txt.Get("ui_overworld", "event_insufficient") + "[/b][-]");
                                }
                            }
                        }
                        
                        if (optionHealthChange != null)
                        {
                            // The pilot health preview is placed after the resource lines and
                            // before the memory lines, using the local helper defined at the top
                            // of this method.
                            DrawHealthOffset(optionHealthChange.offset, optionHealthChange.actorKey, optionHealthChange.allowDeath);
                        }
                        
                        if (optionChangesMemory)
                        {
                            // Memory lines appear only for visible groups, and only for entries
                            // whose UI data opts into event options and has a name. Add and Remove
                            // print localized words, Set prints the value, and Offset prints a
                            // sign followed by the magnitude in the entry's format.
                            foreach (DataBlockMemoryChangeGroupEvent changeGroup in option.memoryChanges)
                            {
                                if (changeGroup == null || changeGroup.changes == null || !changeGroup.visible)
                                {
                                    continue;
                                }
                                
                                foreach (DataBlockMemoryChangeFloat memoryChange in changeGroup.changes)
                                {
                                    if (memoryChange == null) continue;
                                    DataContainerOverworldMemory entry = DataMultiLinkerOverworldMemory.GetEntry(memoryChange.key, true);
                                    if (entry == null || entry.ui == null || !entry.ui.showInEventOptions || string.IsNullOrEmpty(entry.ui.textName)) continue;

                                    if (sbOptionDetails.Length > 0)
                                    {
                                        sbOptionDetails.Append("\n");
                                    }
                                
                                    sbOptionDetails.Append("[bb]—  ");
                                    sbOptionDetails.Append(entry.ui.textName);
                                    sbOptionDetails.Append(" [ff]");
                                    if (memoryChange.change == DictionaryEntryChangeFloat.Add)
                                    {
                                        sbOptionDetails.Append(Txt.Get("ui_overworld", "event_added"));
                                    }
                                    else if (memoryChange.change == DictionaryEntryChangeFloat.Remove)
                                    {
                                        sbOptionDetails.Append(Txt.Get("ui_overworld", "event_removed"));
                                    }
                                    else if (memoryChange.change == DictionaryEntryChangeFloat.Set)
                                    {
                                        sbOptionDetails.Append(memoryChange.value.ToString(entry.ui.format));
                                    }
                                    else if (memoryChange.change == DictionaryEntryChangeFloat.Offset)
                                    {
                                        bool valueOffsetPositive = memoryChange.value > 0;
                                        float valueOffsetAbs = Mathf.Abs(memoryChange.value);
                                        sbOptionDetails.Append(valueOffsetPositive ? "+" : "-");
                                        sbOptionDetails.Append(valueOffsetAbs.ToString(entry.ui.format));
                                    }
                                    sbOptionDetails.Append("[-]");
                                }
                            }
                        }
                    }
                    
                    // Summary - or text only if there are no function summaries
                    
                    if (sbOptionDetails.Length > 0)
                    {
                        // The label's height after the text is set is added both to this button
                        // and to the running offset. For example, a 40-pixel detail makes the
                        // button 90 tall (48 + 40 + 2), and once the base 48 is added below, the
                        // next option starts 90 pixels lower.
                        instance.labelDetail.enabled = true;
                        instance.labelDetail.text = sbOptionDetails.ToString();
                        labelOffsetY += instance.labelDetail.height + 2;
                        instance.button.widget.height += instance.labelDetail.height + 2;
                    }
                    else
                    {
                        // When the option has effects but produces no text, the label object stays
                        // active and only its component is disabled.
                        instance.labelDetail.enabled = false;
                    }
                }
                
                // Fit elements to final option size (can be 48 or more - extended if wrapped text update label present)
                
                int instanceHeightFinal = instance.button.widget.height;
                // Stretches every resize-tracked widget to the final button height, so backgrounds
                // cover the detail text.
                for (int j = 0; j < instance.widgetsResized.Count; j++)
                {
                    instance.widgetsResized[j].height = instanceHeightFinal;
                }
                
                // Add combat modifier panel if option present
                
                if (option.combat != null)
                {
                    // At this point labelOffsetY includes this option's detail height but not its
                    // base 48, and instanceHeightFinal is its full height. RedrawCombatModifiers
                    // uses both to place the modifier panel below this option.
                    RedrawCombatModifiers(targetOverworld, labelOffsetY, instanceHeightFinal, optionColor);
                }

                // Advances past this option's base height. Its detail height was already added
                // above.
                labelOffsetY += 48;
                labelCount += 1;
                
                // Configure developer buttons
                
                instance.buttonDevInfoOption.gameObject.SetActive(developerMode);
                // Both developer buttons are centered vertically on the option by placing them at
                // minus half its final height.
                instance.buttonDevInfoCheck.gameObject.SetActive(developerMode && option.check != null);
                
                if (developerMode)
                {
                    string textOption = OverworldEventUtility.PrintOptionDescription(option);
                    instance.buttonDevInfoOption.transform.localPosition = new Vector3(instance.buttonDevInfoOption.transform.localPosition.x, (float) Mathf.RoundToInt(-instanceHeightFinal * 0.5f), 0);
                    instance.buttonDevInfoOption.tooltipContent = textOption;
                    instance.buttonDevInfoOption.tooltipColor = stepColor.WithAlpha(0.5f);
                    
                    if (option.check != null)
                    {
                        string textCheck = OverworldEventUtility.PrintCheckDescription(option.check);
                        instance.buttonDevInfoCheck.transform.localPosition = new Vector3(instance.buttonDevInfoCheck.transform.localPosition.x, (float) Mathf.RoundToInt(-instanceHeightFinal * 0.5f), 0);
                        instance.buttonDevInfoCheck.tooltipContent = textCheck;
                        instance.buttonDevInfoCheck.tooltipColor = stepColor.WithAlpha(0.5f);
                    }
                }
            }

            // Hide unused instances

            if (labelCount < optionInstances.Count)
            {
                // Widgets this step did not use are hidden. They keep their old contents until
                // reused.
                for (int i = labelCount; i < optionInstances.Count; i++)
                {
                    optionInstances[i].gameObject.SetActive(false);
                }   
            }

            // Center label and option holder to fade in
            
            int holderOffsetY = 0;
            // Centering example: a 200-pixel description and options totalling 144 pixels, with
            // multiplier 0.5, give -100 + 72 = -28, plus centeringShift. Taller option stacks
            // therefore raise the holder and taller descriptions lower it.
            holderOffsetY -= Mathf.RoundToInt(labelStepDesc.height * centeringMultiplier);
            holderOffsetY += Mathf.RoundToInt(labelOffsetY * centeringMultiplier);
            holderOffsetY += centeringShift;
            centeringHolder.transform.localPosition = Vector3.up * Mathf.RoundToInt(holderOffsetY);
            
            // Perform operations when entering this step once IDUtility says game is loaded
            
            if (IDUtility.IsGameLoaded())
            {
                // Step effects and the step write-back wait until the game is loaded. In test mode
                // only the step key is written back.
                if (!testMode)
                {
                    // Apply various step change effects when defined
                    OverworldUtility.ApplyWarScoreChange(step.warScoreChange);
                    // War score, hope and memory changes are applied each time the step is drawn,
                    // including when a fallback in OnOption returns to this same step.
                    OverworldUtility.ApplyHopeChange(step.hopeChange);
                    OverworldUtility.ApplyMemoryChangesForEvent(eventData, step.memoryChanges, basePersistent, targetPersistent, "step " + step.key);
                    
                    // Run all instantiated functions for this step
                    
                    if (step.functions != null)
                    {
                        // Step functions run with the target overworld entity, which is null for
                        // events without a target.
                        foreach (IOverworldEventFunction instance in step.functions)
                        {
                            instance.Run(targetOverworld, eventData);
                        }
                    }
                }

                if (overworld.hasEventInProgress)
                {
                    // Keeps the event in progress on the context in step with the screen, so the
                    // context's step key names the step now shown.
                    overworld.eventInProgress.step = stepKey;
                }
            }
            
            // Adjust event text length if it's too long to avoid overlapping with options
            
            int eventTextHeight = labelStepDesc.height;
            // Example: a 300-pixel description with a 150 maximum and scrolling enabled clips to
            // 150, and the label parent moves to 150 / 2 + 36 = 111. Without scrolling, or when
            // the text fits, the full height is used and nothing is clipped away.
            int eventTextHeightMax = eventTextMaxHeight;

            if (labelStepDesc.height > eventTextHeightMax && DataShortcuts.sim.scrollableEventText)
            {
                eventTextHeight = eventTextHeightMax;
            }

            // baseClipRegion is a Vector4 whose w component is the clip height. Only that
            // component is changed.
            Vector4 clipRegion = labelDescScrollPanel.baseClipRegion;
            clipRegion.w = eventTextHeight;
            labelDescScrollPanel.baseClipRegion = clipRegion;
            
            labelParentWidget.height = eventTextHeight;
            
            Vector3 position = labelParentTransform.localPosition;
            position.y = eventTextHeight / 2 + eventUIGapLength;
            labelParentTransform.localPosition = position;
        }
        
        /// <summary>
        /// Lists the combat modifiers the target has unlocked and holds at least one of, as toggle
        /// rows in a panel below the combat option. Each call clears the row map and the active
        /// set, so earlier toggles are discarded. A null target logs a warning and leaves the panel
        /// hidden. Rows come from the pool, and unused pool rows are hidden at the end.
        /// </summary>
        void RedrawCombatModifiers(OverworldEntity target, int optionHeight, int elementHeight, Color optionColor)
        {
            if (target == null)
            {
                Debug.LogWarning("Can't draw combat entry UI: no target entity exists");
                return;
            }
            
            combatModifierInstances.Clear();
            combatModifiersSorted.Clear();
            combatModifiersActive.Clear();

            UIHelper.PrepareForPoolIteration(ref combatModifierPool, out int poolCount, out int i, out int instancesShown);
            int offsetY = 0;
            int modifiersShown = 0;
            bool modifiersPresent = false;
            
            // Walks the whole modifier database. Hidden, locked and zero-count modifiers are
            // skipped.
            foreach (KeyValuePair<string, DataContainerCombatModifier> kvp in DataMultiLinkerCombatModifier.data)
            {
                string key = kvp.Key;
                DataContainerCombatModifier data = kvp.Value;
                if (data.hidden)
                {
                    continue;
                }

                if (!DataHelperCombatModifiers.IsModifierUnlocked(key, target))
                {
                    continue;
                }

                int modifierCount = DataHelperCombatModifiers.GetModifierCount(key, target);
                if (modifierCount <= 0)
                {
                    continue;
                }
                
                // The panel is shown, positioned and tinted only when the first qualifying
                // modifier is found, so a target with none leaves it hidden as TryEntryToStep set
                // it.
                if (!modifiersPresent)
                {
                    modifiersPresent = true;
                    
                    combatModifierParent.gameObject.SetActive(true);
                    // x is fixed at -648. For y, an optionHeight of 90 and an elementHeight of 48
                    // give -90 - 48 + 24 = -114.
                    combatModifierParent.transform.localPosition = new Vector3(-648, -optionHeight - elementHeight + 24, 0);
                    
                    combatModifierSpriteGradient.color = optionColor.WithAlpha(0.44f);
                }
                
                CIHelperOverworldEventCombat instance = UIHelper.GetInstanceFromPool(combatModifierPool, combatModifierPrefab, combatModifierHolder, poolCount, ref i, ref instancesShown);
                // The key is unique in the database dictionary, so Add cannot collide within one
                // call.
                combatModifierInstances.Add(key, instance);
                
                instance.name = key;
                // Rows stack upward in 48-pixel steps from the holder origin, in database order.
                instance.transform.localPosition = new Vector3(0, 48 * modifiersShown, 0);

                // The click argument is the modifier key, handled by OnCombatModifierToggle.
                instance.button.callbackOnClick = new UICallback(OnCombatModifierToggle, key);
                instance.labelName.text = data.textName;
                instance.labelCount.text = modifierCount.ToString();

                sbCombatModifier.Clear();
                sbCombatModifier.Append(data.textDesc);
                string description = DataHelperCombatModifiers.GetModifierDescription(key, target);
                if (!string.IsNullOrEmpty(description))
                {
                    sbCombatModifier.Append("\n\n");
                    sbCombatModifier.Append(description);
                }
                
                instance.button.tooltipContent = sbCombatModifier.ToString();
                instance.button.tooltipColorCustom = true;
                instance.button.tooltipColor = data.color.WithAlpha(0.33f);
                instance.spriteIcon.spriteName = data.icon;
                // Stores the unselected color and count so a toggle can restore them later.
                instance.colorLast = data.color;
                instance.countLast = modifierCount;
                
                // Every row starts untoggled, matching the active set cleared at the top of this
                // method.
                instance.button.UpdateToggle(false);

                foreach (UIWidget widget in instance.widgetsColored)
                {
                    widget.color = instance.colorLast.WithAlpha(widget.alpha);
                }

                Color colorBackgroundTrack = modifiersShown % 2 == 0 ? combatModifierColorBackgroundPrimary : combatModifierColorBackgroundSecondary;
                instance.spriteBackground.color = colorBackgroundTrack;
                
                offsetY += 48;
                modifiersShown += 1;
            }
            
            UIHelper.HideUnusedPoolInstances(combatModifierPool, instancesShown);
   
            RefreshColliderList();
            // The height is 48 per row plus 16. With no rows it is 16 while the panel stays
            // hidden.
            combatModifierParent.height = offsetY + 16;
        }

        /// <summary>
        /// Flips a modifier key in the active set that combat start later receives. While active,
        /// the row shows one fewer charge, turns white and shows the toggle. Turning it off
        /// restores countLast and colorLast. Example: a count of 3 reads 2 while toggled on. Empty
        /// or non-string arguments are ignored.
        /// </summary>
        void OnCombatModifierToggle(object arg)
        {
            string key = arg as string;
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            bool active = combatModifiersActive.Contains(key);

            if (active)
            {
                Debug.LogWarning("Disabled modifier " + key);
                combatModifiersActive.Remove(key);
                active = false;
            }
            else
            {
                Debug.LogWarning("Enabled modifier " + key);
                combatModifiersActive.Add(key);
                active = true;
            }

            // A key toggled on with no row still changes the active set. Only the visuals are
            // skipped.
            CIHelperOverworldEventCombat instance = combatModifierInstances.ContainsKey(key) ? combatModifierInstances[key] : null;
            if (instance != null)
            {
                instance.labelCount.text = (active ? instance.countLast - 1 : instance.countLast).ToString();
                instance.button.UpdateToggle(active);
                
                Color color = active ? Color.white.WithAlpha(1) : instance.colorLast;
                foreach (UIWidget widget in instance.widgetsColored)
                {
                    widget.color = color.WithAlpha(widget.alpha);
                }
            }
        }

        /// <summary>
        /// Plays the window open sound only once the game is loaded, so enabling the object during
        /// boot stays silent.
        /// </summary>
        private void OnEnable()
        {
            if (!IDUtility.IsGameLoaded())
            {
                return;
            }
            
            AudioUtility.CreateAudioEvent(AudioEventUIOverworld.MapEventWindowOpen);
        }

        private void OnDisable()
        {
            if (!IDUtility.IsGameLoaded())
            {
                return;
            }
        }

        /// <summary>
        /// Handles a chosen option. Input is disabled at once so no second choice can be made. The
        /// event is reloaded from the key on the overworld context rather than from eventKeyCached,
        /// and the option is resolved from the event or the shared database according to embedded.
        /// Any failed lookup ends the event. Ending options exit, and all others pick a next step,
        /// cache it, start the fade and apply their effects.
        /// </summary>
        private void OnOption(object arg)
        {
            stepInputActive = false;
            
            // Every option button receives an OptionContextInfo, first from Start and then on each
            // step draw, so the unboxing matches what was stored.
            OptionContextInfo optionContextInfo = (OptionContextInfo) arg;
            OverworldContext overworld = Contexts.sharedInstance.overworld;
            
            if (!testMode)
            {
                AudioUtility.CreateAudioEvent(AudioEventUIOverworld.MapEventOptionSelect);
            }

            DataContainerOverworldEvent eventData = null;
            string eventKey = overworld.hasEventInProgress ? overworld.eventInProgress.key : null;
            
            if (!string.IsNullOrEmpty(eventKey))
            {
                eventData = DataMultiLinkerOverworldEvent.GetEntry(eventKey, true);
            }
            
            if (eventData == null)
            {
                Debug.LogWarning("Failed to find current overworld event data | Event key used: " + eventKey);
                OnEventExit(null, null, null, false);
                return;
            }

            DataContainerOverworldEventOption option;

            if (optionContextInfo.embedded)
            {
                // Embedded options must exist under their key in the event's own options table.
                // Otherwise the event ends without applying anything.
                if (eventData.options == null || string.IsNullOrEmpty(optionContextInfo.key) || !eventData.options.ContainsKey(optionContextInfo.key))
                {
                    Debug.LogWarning("Failed to find embedded overworld event option with key \"" + optionContextInfo.key + "\" - check event config \"" + eventData.key + "\"");
                    OnEventExit(eventData, null, null, false);
                    return;
                }
            
                option = eventData.options[optionContextInfo.key];
            }
            else
            {
                option = DataMultiLinkerOverworldEventOption.GetEntry(optionContextInfo.key, true);
            }
            
            if (option == null)
            {
                Debug.LogWarning("Received null overworld event option with key \"" + optionContextInfo.key + "\" - check event config \"" + eventData.key + "\" | Embedded: " + optionContextInfo.embedded);
                OnEventExit(eventData, null, null, false);
                return;
            }
            
            // Load entities
            
            OverworldEntity baseOverworld = IDUtility.playerBaseOverworld;
            PersistentEntity basePersistent = IDUtility.playerBasePersistent;
            int targetID = overworld.hasEventInProgress ? overworld.eventInProgress.targetOverworldID : IDUtility.invalidID;
            OverworldEntity targetOverworld = targetID != IDUtility.invalidID ? IDUtility.GetOverworldEntity(targetID) : null;
            PersistentEntity targetPersistent = IDUtility.GetLinkedPersistentEntity(targetOverworld);
            
            // Apply music update
            
            OverworldUtility.ApplyOptionMusic(option);

            // No subsequent steps means: close to implicit exit step
            
            if (optionContextInfo.embedded)
            {
                // Exit sequence shared by every ending path: analytics, a load timestamp tagged by
                // whether the event had a target, early effects, OnEventExit, then late effects.
                // Early functions and the war score, hope and memory changes run while the event
                // components still exist. Late functions and combat start run after OnEventExit
                // has removed them and closed the view.
                HashSet<string> stepsPotential = option.steps;
                if (stepsPotential == null || stepsPotential.Count == 0)
                {
                    Debug.LogWarning("Overworld event option \"" + optionContextInfo.key + "\" has no subsequent steps, exiting event \"" + eventData.key + "\"");
                    
                    AnalyticsWrapper.OverworldEventEnd(eventData.key, stepKeyCached, option.key, targetOverworld);
                    
                    if (targetOverworld != null)
                    {
                        DataHelperLoading.UpdateTimeStamp("event_targeted");
                    }
                    else
                    {
                        DataHelperLoading.UpdateTimeStamp("event_standalone");
                    }
                    
                    ApplyOptionEffects_BeforeExit(eventData, option, basePersistent, targetPersistent, optionContextInfo);
                    OnEventExit(eventData, baseOverworld, targetOverworld, option.completing);
                    ApplyOptionEffects_AfterExit(eventData, option, basePersistent, targetPersistent, optionContextInfo);
                    
                    return;
                }
            }
            
            // Option from shared data - it can't lead into more steps, so the event ends
            
            if (!optionContextInfo.embedded)
            {
                // Options not embedded in the event always end it, even if their data lists steps.
                Debug.Log("Option \"" + optionContextInfo.key + "\" in overworld event \"" + eventData.key + "\" was taken from shared database and can't lead into any more steps - event finished");
                AnalyticsWrapper.OverworldEventEnd(eventData.key, stepKeyCached, option.key, targetOverworld);
                    
                if (targetOverworld != null)
                {
                    DataHelperLoading.UpdateTimeStamp("event_targeted");
                }
                else
                {
                    DataHelperLoading.UpdateTimeStamp("event_standalone");
                }
                    
                ApplyOptionEffects_BeforeExit(eventData, option, basePersistent, targetPersistent, optionContextInfo);
                OnEventExit(eventData, baseOverworld, targetOverworld, option.completing);
                ApplyOptionEffects_AfterExit(eventData, option, basePersistent, targetPersistent, optionContextInfo);
                
                return;
            }
            
            // Run step selection in case of fallback
            stepsFiltered.Clear();
            
            // Candidates must exist in the event and, when they have a check, pass it. Unknown or
            // null entries are logged and skipped.
            foreach (string stepKeyCandidate in option.steps)
            {
                if (string.IsNullOrEmpty(stepKeyCandidate) || !eventData.steps.ContainsKey(stepKeyCandidate))
                {
                    Debug.LogWarning("Failed to find step \"" + stepKeyCandidate + "\" in option \"" + option.key + "\" in event \"" + eventData.key + "\"");
                    continue;
                }
                
                DataBlockOverworldEventStep stepData = eventData.steps[stepKeyCandidate];
                if (stepData == null)
                {
                    Debug.LogWarning("Encountered null step under key \"" + stepKeyCandidate + "\" in option \"" + option.key + "\" in event \"" + eventData.key + "\"");
                    continue;
                }
                    
                if (stepData.check == null || stepData.check.IsPassed(baseOverworld, targetOverworld))
                {
                    stepsFiltered.Add(stepData);
                }
            }

            // No candidate passed. Exit mode ends the event like the other exit paths. CurrentStep
            // leaves stepKeyCached unchanged, so the fade redraws the same step. SpecificStep
            // caches the fallback key before fading.
            if (stepsFiltered.Count == 0)
            {
                if (option.stepFallbackMode == OutcomeFallbackMode.None)
                {
                    Debug.LogWarning("Failed to find a step passing checks among " + option.steps.Count + " steps in option \"" + option.key + "\" in event \"" + eventData.key + "\", no fallback mode defined for such a case");
                    ApplyOptionEffects(eventData, option, basePersistent, targetPersistent, optionContextInfo);
                    return;
                }
                else
                {
                    if (option.stepFallbackMode == OutcomeFallbackMode.Exit)
                    {
                        Debug.LogWarning("Failed to find a step passing checks among " + option.steps.Count + " steps in option \"" + option.key + "\" in event \"" + eventData.key + "\", exiting event based on fallback mode");
                        
                        AnalyticsWrapper.OverworldEventEnd(eventData.key, stepKeyCached, option.key, targetOverworld);
                    
                        if (targetOverworld != null)
                        {
                            DataHelperLoading.UpdateTimeStamp("event_targeted");
                        }
                        else
                        {
                            DataHelperLoading.UpdateTimeStamp("event_standalone");
                        }

                        ApplyOptionEffects_BeforeExit(eventData, option, basePersistent, targetPersistent, optionContextInfo);
                        OnEventExit(eventData, baseOverworld, targetOverworld, option.completing);
                        ApplyOptionEffects_AfterExit(eventData, option, basePersistent, targetPersistent, optionContextInfo);
                        
                        return;
                    }
                    else if (option.stepFallbackMode == OutcomeFallbackMode.CurrentStep)
                    {
                        Debug.LogWarning("Failed to find a step passing checks among " + option.steps.Count + " steps in option \"" + option.key + "\" in event \"" + eventData.key + "\", returning to current step \"" + stepKeyCached + "\" based on fallback mode");
                        FadeOutStart();
                        ApplyOptionEffects(eventData, option, basePersistent, targetPersistent, optionContextInfo);
                        return;
                    }
                    else if (option.stepFallbackMode == OutcomeFallbackMode.SpecificStep)
                    {
                        if (string.IsNullOrEmpty(option.stepFallbackKey) || !eventData.steps.ContainsKey(option.stepFallbackKey))
                        {
                            Debug.LogWarning("Failed to find a step passing checks among " + option.steps.Count + " steps in option \"" + option.key + "\" in event \"" + eventData.key + "\", failed to find fallback step based on key \"" + option.stepFallbackKey + "\"");
                            return;
                        }
                        else
                        {
                            stepKeyCached = option.stepFallbackKey;
                            FadeOutStart();
                            ApplyOptionEffects(eventData, option, basePersistent, targetPersistent, optionContextInfo);
                            return;
                        }
                    }
                }
            }
            
            // Pick next step, store step key to use on successful exit
            
            string stepKeyNextSelected = null;
            
            // A single candidate is taken directly. With stepByPriority the list is sorted
            // ascending and the lowest priority value wins: priorities 5, 1 and 3 select the step
            // with 1. Otherwise a random candidate is picked.
            if (stepsFiltered.Count == 1)
            {
                stepKeyNextSelected = stepsFiltered[0].key;
                Debug.Log("Selected sole qualified step \"" + stepKeyNextSelected + "\" out of " + option.steps.Count + " subsequent steps (filtered to " + stepsFiltered.Count + ") in option \"" + optionContextInfo.key + "\" in event \"" + eventData.key + "\"");
            }
            else if (option.stepByPriority)
            {
                stepsFiltered.Sort(delegate(DataBlockOverworldEventStep x, DataBlockOverworldEventStep y)
                {
                    return x.priority.CompareTo(y.priority);
                });
                
                stepKeyNextSelected = stepsFiltered[0].key;
                Debug.Log("Priority selected step \"" + stepKeyNextSelected + "\" out of " + option.steps.Count + " subsequent steps (filtered to " + stepsFiltered.Count + ") in option \"" + optionContextInfo.key + "\" in event \"" + eventData.key + "\"");
            }
            else
            {
                stepKeyNextSelected = stepsFiltered.GetRandomEntry().key;
                Debug.Log("Randomly selected step \"" + stepKeyNextSelected + "\" out of " + option.steps.Count + " subsequent steps (filtered to " + stepsFiltered.Count + ") in option \"" + optionContextInfo.key + "\" in event \"" + eventData.key + "\"");
            }
            
            // Caching the key here is what makes FadeOutEnd draw the chosen step.
            stepKeyCached = stepKeyNextSelected;
            
            // FadeOutStart only schedules the tween, so the effects below apply in this same
            // frame. The new step is drawn when the fade-out completes about half a second of real
            // time later, so its checks and text see the state after these effects.
            FadeOutStart();
            ApplyOptionEffects(eventData, option, basePersistent, targetPersistent, optionContextInfo);
        }

        /// <summary>
        /// Runs the early and late effects back to back, for paths that continue the event instead
        /// of ending it.
        /// </summary>
        void ApplyOptionEffects(DataContainerOverworldEvent eventData, DataContainerOverworldEventOption optionData, PersistentEntity basePersistent, PersistentEntity targetPersistent, OptionContextInfo contextInfo)
        {
            ApplyOptionEffects_BeforeExit(eventData, optionData, basePersistent, targetPersistent, contextInfo);
            ApplyOptionEffects_AfterExit(eventData, optionData, basePersistent, targetPersistent, contextInfo);
        }
        
        /// <summary>
        /// Applies the option's war score, hope and memory changes, plus the functions that report
        /// Early() as true. The target entity is recovered from its persistent link. Nothing runs
        /// in test mode.
        /// </summary>
        void ApplyOptionEffects_BeforeExit(DataContainerOverworldEvent eventData, DataContainerOverworldEventOption optionData, PersistentEntity basePersistent, PersistentEntity targetPersistent, OptionContextInfo contextInfo)
        {
            if (testMode)
            {
                return;
            }
            
            OverworldUtility.ApplyWarScoreChange(optionData.warScoreChange);
            OverworldUtility.ApplyHopeChange(optionData.hopeChange);
            OverworldUtility.ApplyMemoryChangesForEvent(eventData, optionData.memoryChanges, basePersistent, targetPersistent, "option " + contextInfo.key);
            
            if (optionData.functions != null)
            {
                OverworldEntity targetOverworld = IDUtility.GetLinkedOverworldEntity(targetPersistent);
                foreach (IOverworldEventFunction instance in optionData.functions)
                {
                    if (instance is IOverworldEventFunctionEarly early && early.Early())
                    {
                        instance.Run(targetOverworld, eventData);
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs every function not already run as early, then, if the option has a combat block,
        /// starts combat with the modifier keys the player toggled. Nothing runs in test mode.
        /// </summary>
        void ApplyOptionEffects_AfterExit(DataContainerOverworldEvent eventData, DataContainerOverworldEventOption optionData, PersistentEntity basePersistent, PersistentEntity targetPersistent, OptionContextInfo contextInfo)
        {
            if (testMode)
            {
                return;
            }
            
            if (optionData.functions != null)
            {
                OverworldEntity targetOverworld = IDUtility.GetLinkedOverworldEntity(targetPersistent);
                foreach (IOverworldEventFunction instance in optionData.functions)
                {
                    if (instance is IOverworldEventFunctionEarly early && early.Early())
                    {
                        continue;
                    }
                    
                    instance.Run(targetOverworld, eventData);
                }
            }
            
            if (optionData.combat != null)
            {
                ScenarioUtility.StartCombatFromBlock(basePersistent, targetPersistent, eventData, optionData.combat, combatModifiersActive);
            }
        }

        /// <summary>
        /// Closes the screen and tears down event state. Completion is recorded on the base and the
        /// target only when eventComplete is set and the event asks for it. The target may be
        /// flagged for an event availability refresh or registered as the post-combat entity. All
        /// in-progress components are removed, time is restored if requested, and the achievement
        /// and tutorial checks run last.
        /// </summary>
        private void OnEventExit(DataContainerOverworldEvent eventData, OverworldEntity baseOverworld, OverworldEntity targetOverworld, bool eventComplete)
        {
            TryExit();
            stepInputActive = false;

            if (!testMode)
            {
                AudioUtility.CreateAudioEvent("music_event_choice_final");
                AudioUtility.CreateAudioEvent(AudioEventUIOverworld.MapEventWindowClose);
            }

            if (eventComplete && eventData != null)
            {
                if (baseOverworld != null && eventData.trackCompletionOnSelf)
                {
                    OverworldUtility.AddToEventCompletionHistory(baseOverworld, eventData.key);
                }

                if (targetOverworld != null && eventData.trackCompletionOnTarget)
                {
                    OverworldUtility.AddToEventCompletionHistory(targetOverworld, eventData.key);
                }
            }

            if ((eventData == null || eventData.refreshEventsOnExit) && targetOverworld != null && targetOverworld.hasEventsAvailable)
            {
                // For "OnContact" events the target is marked for an availability refresh. For
                // "OnPostCombat" events its ID is stored as the post-combat entity, or 0 when it
                // has been destroyed.
                if (eventData.evaluationGroup == "OnContact")
                {
                    // Refresh events early so that available events are prepared for map interactions
                    targetOverworld.isEventAvailabilityRefresh = true;
                }
                else if (eventData.evaluationGroup == "OnPostCombat")
                {
                    Contexts.sharedInstance.overworld.ReplacePostCombatOverworldEntityID(targetOverworld.isDestroyed ? 0 : targetOverworld.id.id);
                }
            }
            
            OverworldContext overworld = Contexts.sharedInstance.overworld;

            // Each in-progress component is removed only if present, so calling this after a
            // partial setup is tolerated.
            if (overworld.hasEventInProgress)
            {
                overworld.RemoveEventInProgress();
            }

            if (overworld.hasEventInProgressActorWorld)
            {
                overworld.RemoveEventInProgressActorWorld();
            }

            if (overworld.hasEventInProgressActorUnits)
            {
                overworld.RemoveEventInProgressActorUnits();
            }
            
            if (overworld.hasEventInProgressActorPilots)
            {
                overworld.RemoveEventInProgressActorPilots();
            }

            if (overworld.hasEventInProgressSpawns)
            {
                overworld.RemoveEventInProgressSpawns();
            }
            
            if (eventData != null && eventData.restartTimeOnExit)
            {
                CIViewOverworldRoot.ins.RestoreTimeScale();
            }
            
            if (overworld.hasSimulationLockCountdown)
            {
                overworld.ReplaceSimulationTimeScaleBackUp(1f);
                overworld.ReplaceSimulationTimeScale(50f);
                overworld.ReplaceSelectedEntity(IDUtility.playerBaseOverworld.id.id);
                CIViewOverworldState.ins.RefreshHolderVisibility();
            }

            if (eventData != null)
            {
                AchievementChecks.CheckEventEndAchievement(eventData.key);
            }

            if (CIViewOverworldState.ins.IsEntered())
            {
                CIViewOverworldState.ins.CheckBossTutorial();
            }
        }

        /// <summary>
        /// Disables every option button and starts a 0.5-second tween from 1 to 0 on the centering
        /// holder. The tween ignores time scale, so it plays at normal speed however the simulation
        /// is scaled. Any running tween on the holder is cancelled first, so a new fade replaces an
        /// old one.
        /// </summary>
        private void FadeOutStart()
        {
            foreach (CIHelperBlockEventOption instance in optionInstances)
            {
                instance.button.available = false;
            }
            
            LeanTween.cancelIfTweening(centeringHolder.gameObject);
            LTDescr animation = LeanTween.value(centeringHolder.gameObject, 1f, 0f, 0.5f);
            animation.setEase(LeanTweenType.easeInSine);
            animation.setIgnoreTimeScale(true);
            animation.setOnUpdate(FadeOutAnim);
            animation.setOnComplete(FadeOutEnd);
        }
        
        /// <summary>
        /// value goes from 1 to 0, fading the panels out as they slide from center toward the left
        /// positions.
        /// </summary>
        private void FadeOutAnim(float value)
        {
            panelTop.alpha = panelBottom.alpha = value;
            panelTop.transform.localPosition = Vector3.Lerp(panelTopPositionLeft, panelTopPositionCenter, value);
            panelBottom.transform.localPosition = Vector3.Lerp(panelBottomPositionLeft, panelBottomPositionCenter, value);
        }
        
        /// <summary>
        /// Starts the 0.5-second fade-in and then redraws for the cached keys, so the new step's
        /// content is already in place as the panels slide in from the right. The redraw sets each
        /// shown button's available flag again from its checks.
        /// </summary>
        private void FadeOutEnd()
        {
            LeanTween.cancelIfTweening(centeringHolder.gameObject);
            LTDescr animation = LeanTween.value(centeringHolder.gameObject, 0f, 1f, 0.5f);
            animation.setEase(LeanTweenType.easeInSine);
            animation.setIgnoreTimeScale(true);
            animation.setOnUpdate(FadeInAnim);
            TryEntryToStep(eventKeyCached, stepKeyCached);
        }
            
        /// <summary>
        /// value goes from 0 to 1, sliding the panels from the right positions to center while they
        /// fade in.
        /// </summary>
        private void FadeInAnim(float value)
        {
            panelTop.alpha = panelBottom.alpha = value;
            panelTop.transform.localPosition = Vector3.Lerp(panelTopPositionRight, panelTopPositionCenter, value);
            panelBottom.transform.localPosition = Vector3.Lerp(panelBottomPositionRight, panelBottomPositionCenter, value);
        }
        
        private void FadeInEnd()
        {
            foreach (CIHelperBlockEventOption instance in optionInstances)
            {
                instance.button.available = true;
            }
        }

        /// <summary>
        /// Applies generated variants and then manual ones to the same strings, so when both sets
        /// yield a variant, the manual variant's non-empty fields win.
        /// </summary>
        void ProcessTextVariants(ref string textHeader, ref string textContent, SortedDictionary<string, DataBlockEventTextVariant> textVariantsCustom, SortedDictionary<string, DataBlockEventTextVariant> textVariantsGenerated, OverworldEntity baseOverworld, OverworldEntity targetOverworld, string context)
        {
            ProcessTextVariants(ref textHeader, ref textContent, textVariantsGenerated, baseOverworld, targetOverworld, context + ", generated variants");
            ProcessTextVariants(ref textHeader, ref textContent, textVariantsCustom, baseOverworld, targetOverworld, context + ", manual variants");
        }
        
        /// <summary>
        /// Picks one random variant among those that pass and copies its non-empty header and
        /// content over the strings passed in. Empty fields keep the earlier text. A variant must
        /// pass both its pronoun check and its overworld check. When none pass, or the table is
        /// null or empty, the strings are left unchanged.
        /// </summary>
        void ProcessTextVariants(ref string textHeader, ref string textContent, SortedDictionary<string, DataBlockEventTextVariant> textVariants, OverworldEntity baseOverworld, OverworldEntity targetOverworld, string context)
        {
            if (textVariants == null || textVariants.Count == 0)
            {
                return;
            }
            
            // Process text variants if present - use a random variant if multiple pass
            
            textVariantsFiltered.Clear();

            int totalCount = 0;
            int successCount = 0;

            foreach (KeyValuePair<string, DataBlockEventTextVariant> kvp in textVariants)
            {
                DataBlockEventTextVariant variant = kvp.Value;
                if (variant == null) continue;

                if (variant.checkForActorPronouns != null)
                {
                    // Only variants that carry a pronoun check are counted. The tally feeds the
                    // log line and does not affect selection.
                    totalCount += 1;
                    bool passed = variant.checkForActorPronouns.IsPassed();
                    if (passed) successCount += 1;
                    if (!passed) continue;
                }
                
                if (variant.check != null && !variant.check.IsPassed(baseOverworld, targetOverworld))
                {
                    continue;
                }
                
                textVariantsFiltered.Add(variant);
            }
                    
            if (textVariantsFiltered.Count > 0)
            {
                // GetRandomEntry chooses among the passing variants, so the same step can show
                // different text on each visit.
                DataBlockEventTextVariant textVariant = textVariantsFiltered.GetRandomEntry();
                if (!string.IsNullOrEmpty(textVariant.textHeader))
                {
                    textHeader = textVariant.textHeader;
                }

                if (!string.IsNullOrEmpty(textVariant.textContent))
                {
                    textContent = textVariant.textContent;
                }
            }
            
            Debug.Log(context + " | Finished processing text variants | Filtered/full count: " + textVariants.Count + "/" + textVariantsFiltered.Count + " | Pronoun checks passed: " + successCount + "/" + totalCount);
        }
    }
}
