using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using RootMotion.FinalIK;
using Shapes;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// A reactive system whose collector only serves as a signal that simulation time moved; every
    /// pass walks the whole mech group rather than the collected entities. Most members are static
    /// so other code can request animation updates without holding the system.
    /// </summary>
    public class MechAnimationSystem : ReactiveSystem<CombatEntity>, ILateExecuteSystem
    {
        /// <summary>
        /// Reused list filled by GetEntities on each pass to avoid allocating per frame. It is
        /// shared by every entry point, so its contents are only valid until the next call that
        /// fills it.
        /// </summary>
        private static List<CombatEntity> entityBuffer = new List<CombatEntity>();
        /// <summary>
        /// Holds the completed equipment actions scanned by the recoil loop in UpdateUnit.
        /// </summary>
        private static List<ActionEntity> actionBuffer1 = new List<ActionEntity>();
        /// <summary>
        /// Holds the disposed scheduled-attack shots; it is separate from actionBuffer1 because the
        /// shot group is read while the equipment action list is still being iterated, and filling
        /// the same list would overwrite the outer loop's entries.
        /// </summary>
        private static List<ActionEntity> actionBuffer2 = new List<ActionEntity>();

        private static IGroup<ActionEntity> actionGroup;
        private static IGroup<ActionEntity> actionEquipmentGroup;
        private static IGroup<ActionEntity> actionShotGroup;
        /// <summary>
        /// A group, not a collector, despite its name: all combat entities with a mech animation
        /// view, position, previous position and velocity that are not destroyed. Every pass
        /// iterates it.
        /// </summary>
        private static IGroup<CombatEntity> mechCollector;

        /// <summary>
        /// Kept for the instance methods; the static methods use Contexts.sharedInstance instead.
        /// </summary>
        private readonly ActionContext actionContext;
        private readonly CombatContext combatContext;

        /// <summary>
        /// Last constructed instance. UpdateAnimations forwards to it and does nothing while it is
        /// null.
        /// </summary>
        private static MechAnimationSystem ins;

        /// <summary>
        /// Tolerance used by UpdateUnit for RoughlyEqual checks on sliding, stopping and foot-blend
        /// values, and added to the buffer when normalizing torso twist. LateUpdateUnit declares a
        /// local of the same name from anim data, which hides this constant there.
        /// </summary>
        private const float threshold = 0.001f;

        /// <summary>
        /// When false, the movementSpeedMultiplier parameter stays at 1; when true it tracks speed
        /// divided by the current maximum movement speed.
        /// </summary>
        private static bool enableSmoothDamping = false;

        public MechAnimationSystem(Contexts contexts) : base(contexts.combat)
        {
            // Published before anything else so the static entry points can reach this instance.
            ins = this;

            actionContext = contexts.action;
            combatContext = contexts.combat;

            // Scheduled attacks that have a start time and are neither destroyed nor disposed.
            actionGroup = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.ScheduledAttack, ActionMatcher.StartTime).NoneOf(ActionMatcher.Destroyed, ActionMatcher.Disposed));
            // Stored statically so the static update helpers can iterate mechs without an instance
            // reference.
            mechCollector = combatContext.GetGroup(CombatMatcher.AllOf(CombatMatcher.MechAnimationView, CombatMatcher.Position, CombatMatcher.PreviousPosition, CombatMatcher.Velocity).NoneOf(CombatMatcher.Destroyed));
            // Completed equipment actions with an owner, an active part, a duration and a start
            // time; the recoil section in UpdateUnit scans these for the actor's own actions.
            actionEquipmentGroup = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.ActionOwner, ActionMatcher.ActiveEquipmentPart, ActionMatcher.Duration, ActionMatcher.StartTime, ActionMatcher.CompletedAction).NoneOf(ActionMatcher.Destroyed));
            // Disposed scheduled attacks that still carry a start time; the recoil loop matches
            // them to their parent action to find the latest shot.
            actionShotGroup = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.ScheduledAttack, ActionMatcher.StartTime, ActionMatcher.Disposed).NoneOf(ActionMatcher.Destroyed));
        }

        /// <summary>
        /// Collected entities that lost SimulationTime before the system runs are dropped, so
        /// Execute(List) only fires while the context still has a simulation time.
        /// </summary>
        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        /// <summary>
        /// Fires whenever the context-level SimulationTime component is added or replaced; the
        /// entities it gathers are only a trigger and are not read by Execute(List).
        /// </summary>
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        /// <summary>
        /// Calls Execute(List) directly, bypassing the collector. Because that method ignores the
        /// list it is given, any non-null list updates every mech with the simulation delta and
        /// requests a late pass.
        /// </summary>
        public static void UpdateAnimations(List<CombatEntity> entities)
        {
            if (ins != null && entities != null)
            {
                ins.Execute(entities);
            }
        }

        /// <summary>
        /// Set by Execute(List) and cleared by LateExecute, so each reactive pass gets exactly one
        /// late pass.
        /// </summary>
        public static bool lateExecuteRequested = false;
        /// <summary>
        /// When true, LateExecute runs on every call even without a preceding reactive pass.
        /// </summary>
        public static bool lateExecuteUnconditional = false;

        public static bool animatorUpdateManual = false;
        /// <summary>
        /// When true, UpdateUnit ends each of its completed paths by stepping the animator manually
        /// with the pass's delta time.
        /// </summary>
        public static bool animatorUpdateMain = false;
        /// <summary>
        /// When true, LateUpdateUnit ends by stepping the animator manually with the pass's delta
        /// time.
        /// </summary>
        public static bool animatorUpdateLate = false;

        /// <summary>
        /// Runs both passes back to back for every mech using a caller-supplied frame delta instead
        /// of the simulation delta, and with updateNonFunctional set so non-functional units still
        /// animate. Returns early when the combat context has no simulation time.
        /// </summary>
        public static void UpdateAnimationsForAll(float deltaTime)
        {
            var combatContext = Contexts.sharedInstance.combat;
            if (!combatContext.hasSimulationTime)
                return;

            float simulationTime = combatContext.simulationTime.f;
            float simulationSpeed = combatContext.simulationTimeScale.f;

            // Fills the shared buffer; reads the static group, so an instance must have been
            // constructed first.
            var entities = mechCollector.GetEntities(entityBuffer);

            // Mathf.MoveTowards moves away from the target when given a negative step, so clamping
            // keeps every blend in both passes heading toward its target.
            deltaTime = Mathf.Max(0f, deltaTime);

            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                var av = entity.mechAnimationView.view;
                // Passing true keeps non-functional units animating; only wrecked units take the
                // early exit in UpdateUnit.
                UpdateUnit(entity, deltaTime, simulationTime, simulationSpeed, true);
                // The late pass must follow UpdateUnit because it reads view fields such as
                // equipmentActionStage, holsteringAnimPlaying and mechStanding that UpdateUnit
                // refreshes.
                LateUpdateUnit(entity, deltaTime);
            }
        }

        /// <summary>
        /// Forces both passes for one unit. The default delta of 1 advances every rate-based blend
        /// by a full second's worth in a single call, which pulls weights much closer to their
        /// targets than a normal frame would.
        /// </summary>
        public static void UpdateAnimationsForUnitForced(CombatEntity unitCombat, float deltaTime = 1f)
        {
            var combatContext = Contexts.sharedInstance.combat;
            if (!combatContext.hasSimulationTime || unitCombat == null)
                return;

            float simulationTime = combatContext.simulationTime.f;
            float simulationSpeed = combatContext.simulationTimeScale.f;

            // Negative deltas are clamped for the same reason as in UpdateAnimationsForAll.
            deltaTime = Mathf.Max(0f, deltaTime);

            UpdateUnit(unitCombat, deltaTime, simulationTime, simulationSpeed, true);
            LateUpdateUnit(unitCombat, deltaTime);
        }

        /// <summary>
        /// Hides the base Execute. base.Execute runs the reactive step first, which calls
        /// Execute(List) only if SimulationTime changed; the code after it adds a frame-driven
        /// update of all mechs when combat is shown but the simulation is not advancing.
        /// </summary>
        public new void Execute()
        {
            base.Execute();

            var gameContext = Contexts.sharedInstance.game;
            // Only the game controller state named "combat" gets frame-driven updates.
            if (!gameContext.hasGameControllerStateCurrent || gameContext.gameControllerStateCurrent.s != "combat")
                return;
            if (gameContext.isCutsceneInProgress)
                return;

            var combatContext = Contexts.sharedInstance.combat;
            // Skips when timing components are missing, during the scenario intro, or while
            // Simulating is true, since the reactive pass handles simulated frames.
            if (!combatContext.hasSimulationTime || !combatContext.hasSimulationTimeScale || combatContext.isScenarioIntroInProgress || combatContext.Simulating)
                return;

            // A time scale of zero means the game is paused, so nothing is advanced;
            // Time.deltaTime is already scaled by it.
            if (Time.timeScale > 0f)
            {
                UpdateAnimationsForAll(Time.deltaTime);
            }
        }

        /// <summary>
        /// Runs LateUpdateUnit for every mech after a reactive pass, using the simulation delta.
        /// The flag is cleared before the work so repeated calls within one reactive cycle do
        /// nothing.
        /// </summary>
        public void LateExecute()
        {
            if (!lateExecuteUnconditional && !lateExecuteRequested)
            {
                return;
            }
            lateExecuteRequested = false;

            // Without a simulation delta there is no step to blend by, so the late pass is
            // skipped.
            if (!combatContext.hasSimulationDeltaTime)
                return;

            var entities = mechCollector.GetEntities(entityBuffer);
            float deltaTime = combatContext.simulationDeltaTime.f;

            for (int i = 0; i < entities.Count; i++)
            {
                LateUpdateUnit(entities[i], deltaTime);
            }
        }

        /// <summary>
        /// Second per-unit pass: derives hand holster states from animator phases, chooses IK
        /// targets for each hand, computes vertical aim and the aim override rotations, steps the
        /// torso aim solver, arm weights, head aim solver and the full-body solver, then resolves
        /// foot goals with raycasts, heel contact, lock stepping and hyper-extension before a
        /// second full-body solve. It ends by moving each weapon transform to the palm, the holster
        /// or an interpolation between them. Many results are stored on the view and read on the
        /// next frame, so the order of steps matters.
        /// </summary>
        public static void LateUpdateUnit(CombatEntity actor, float deltaTime)
        {
            var a = Data.DataShortcuts.anim;

            // Units without a linked persistent entity or a blueprint link are not animated here.
            var person = actor.GetLinkedPersistentEntity();
            if (person == null || !person.hasDataLinkUnitBlueprint)
                return;

            var av = actor.mechAnimationView.view;
            if (av == null)
                return;

            // pauseUpdates freezes both passes for this view.
            if (av.pauseUpdates)
                return;

            // Views whose animator object is inactive in the hierarchy are skipped before any
            // animator parameter is read.
            if (!av.animator.gameObject.activeInHierarchy)
                return;

            bool debugLog = av.debugLog;

            // World position of the unit, used below to flatten the direction to the aim target.
            Vector3 actorTorsoPosition = actor.position.v;
            Vector3 torsoForward = actor.rotation.q * Vector3.forward;
            Vector3 turretForward = actor.secondaryRotation.q * Vector3.forward;

            // Starts from whether a movement action is current; it is replaced later while the
            // unit is crashing.
            bool isMoving = actor.hasCurrentMovementAction;

            PersistentEntity pilot = person.GetLinkedPilot();
            // A missing pilot is treated the same as an ejected one, which disables aiming through
            // isAlive and zeroes foot IK weights further down.
            bool isEjectionSeat = pilot != null ? pilot.isEjected : true;

            ActionEntity meleeAction = null;
            EquipmentEntity currentMeleePart = null;
            if (actor.hasCurrentMeleeAction)
            {
                // Resolves the action entity from its ID; GetActionPart returns null for a null
                // action, so a stale ID simply yields no part.
                meleeAction = actor.currentMeleeAction.actionID.GetActionEntity();
                currentMeleePart = GetActionPart(meleeAction);
            }

            ActionEntity currentEquipmentAction = null;
            EquipmentEntity currentEquipmentActionPart = null;
            if (actor.hasCurrentEquipmentAction)
            {
                currentEquipmentAction = actor.currentEquipmentAction.actionID.GetActionEntity();
                currentEquipmentActionPart = GetActionPart(currentEquipmentAction);
            }

            ActionEntity upcomingMeleeAction = null;
            EquipmentEntity upcomingMeleePart = null;
            if (actor.hasUpcomingMeleeAction)
            {
                upcomingMeleeAction = actor.upcomingMeleeAction.actionID.GetActionEntity();
            }
            // The upcoming melee part is only looked up once its countdown has dropped to the
            // firing-prep length; until then upcomingMeleePart stays null. The null check
            // short-circuits, so the upcomingMeleeAction component is only read when it exists.
            if(upcomingMeleeAction != null && actor.upcomingMeleeAction.countdown <= a.animationLengthFiringPrep)
            {
                upcomingMeleePart = GetActionPart(upcomingMeleeAction);
            }

            ActionEntity upcomingEquipmentAction = null;
            EquipmentEntity upcomingEquipmentActionPart = null;
            if (actor.hasUpcomingEquipmentAction)
            {
                upcomingEquipmentAction = actor.upcomingEquipmentAction.actionID.GetActionEntity();
            }
            // Same prep-window rule for upcoming equipment: the part is resolved only when its
            // countdown is at most animationLengthFiringPrep seconds.
            if (upcomingEquipmentAction != null && actor.upcomingEquipmentAction.countdown <= a.animationLengthFiringPrep)
            {
                upcomingEquipmentActionPart = GetActionPart(upcomingEquipmentAction);
            }

            bool isRightSide = false;
            bool isLeftSide = false;

            float leftWeight = 0f;
            float rightWeight = 0f;

            // An upcoming action inside the prep window decides which side is in use before the
            // current action does. rightWeight or leftWeight receives the upcoming countdown in
            // seconds for its side; for example, a right-socket action 0.3 s away gives
            // rightWeight 0.3 and leftWeight 0. The current-action branch leaves both weights at
            // 0.
            if (upcomingEquipmentActionPart != null)
            {
                isRightSide = upcomingEquipmentActionPart.partParentUnit.socket == "equipment_right";
                isLeftSide = upcomingEquipmentActionPart.partParentUnit.socket == "equipment_left";

                rightWeight = isRightSide ? actor.upcomingEquipmentAction.countdown : 0f;
                leftWeight = isLeftSide ? actor.upcomingEquipmentAction.countdown : 0f;
            }
            else if (currentEquipmentActionPart != null)
            {
                isRightSide = currentEquipmentActionPart.partParentUnit.socket == "equipment_right";
                isLeftSide = currentEquipmentActionPart.partParentUnit.socket == "equipment_left";
            }

            bool isUpcomingRightSideMelee = false;
            bool isUpcomingLeftSideMelee = false;
            if(upcomingMeleePart != null)
            {
                isUpcomingRightSideMelee = upcomingMeleePart.partParentUnit.socket == "equipment_right";
                isUpcomingLeftSideMelee = upcomingMeleePart.partParentUnit.socket == "equipment_left";
            }
            else if(currentMeleePart != null)
            {
                isUpcomingRightSideMelee = currentMeleePart.partParentUnit.socket == "equipment_right";
                isUpcomingLeftSideMelee = currentMeleePart.partParentUnit.socket == "equipment_left";
            }
            
            EquipmentEntity quickholsterCounterpart = null;
            // A second, separate window: the upcoming part counts as a quick-holster counterpart
            // once its countdown is within quickHolsterBuffer, and only its side is kept.
            if(upcomingEquipmentAction != null && actor.upcomingEquipmentAction.countdown <= a.quickHolsterBuffer)
            {
                quickholsterCounterpart = GetActionPart(upcomingEquipmentAction);
            }

            bool quickHolsterIsRight = false;
            if(quickholsterCounterpart != null)
            {
                quickHolsterIsRight = quickholsterCounterpart.partParentUnit.socket == "equipment_right";
            }

            // Looks up the parts mounted in the unit's left and right equipment sockets; either
            // may be null.
            var leftEquipmentParentUnit = EquipmentUtility.GetPartInUnit(person, "equipment_left");
            var rightEquipmentParentUnit = EquipmentUtility.GetPartInUnit(person, "equipment_right");

            bool isLeftPart = leftEquipmentParentUnit != null ? true : false;
            bool isRightPart = rightEquipmentParentUnit != null ? true : false;

            bool leftPartIsWrecked = false;
            bool rightPartIsWrecked = false;
            if(isLeftPart)
            {
                // A part counts as wrecked only when it is flagged wrecked and its destruction
                // progress exceeds 0.99, so a part still playing its destruction does not change
                // the arm setup yet. A crashing unit treats both sides as wrecked.
                leftPartIsWrecked = leftEquipmentParentUnit.isWrecked && leftEquipmentParentUnit.hasDestructionProgress && leftEquipmentParentUnit.destructionProgress.f > 0.99f;
                if(actor.isCrashing)
                {
                    leftPartIsWrecked = true;
                }
            }
            if(isRightPart)
            {
                rightPartIsWrecked = rightEquipmentParentUnit.isWrecked && rightEquipmentParentUnit.hasDestructionProgress && rightEquipmentParentUnit.destructionProgress.f > 0.99f;
                if(actor.isCrashing)
                {
                    rightPartIsWrecked = true;
                }
            }

            // isShield is decided only by the left part's defensive tag, and the right-side
            // classes below exclude it, so a left shield prevents the right part from counting as
            // light or heavy.
            bool isShield = isLeftPart && leftEquipmentParentUnit.IsPartTaggedAs("type_defensive");
            bool isLeftMeele = isLeftPart && leftEquipmentParentUnit.IsPartTaggedAs("type_melee");

            bool isRightMeele = isRightPart && rightEquipmentParentUnit.IsPartTaggedAs("type_melee");
            // isLightRight covers a right part tagged neither lightweight nor heavyweight (and not
            // shield-paired or melee); isHeavyWeight needs the heavyweight tag and an unwrecked
            // part. The two are mutually exclusive.
            bool isLightRight = isRightPart && !rightEquipmentParentUnit.IsPartTaggedAs("type_lightweight") && !rightEquipmentParentUnit.IsPartTaggedAs("type_heavyweight") && !isShield && !isRightMeele;
            bool isHeavyWeight = isRightPart && rightEquipmentParentUnit.IsPartTaggedAs("type_heavyweight") && !isShield && !isRightMeele && !rightPartIsWrecked;

            // Weights driven by the animator. Right reads backHolsterWeight directly and left
            // inverts inverseSideHolsterWeight, so for both sides 1 means at the holster and 0
            // means in hand, as the RoughlyEqual checks below rely on.
            float rightHolsterWt = av.animator.GetFloat(AnimParamsHashed.backHolsterWeight);
            float leftHolsterWt = 1f - av.animator.GetFloat(AnimParamsHashed.inverseSideHolsterWeight);

            // Each flag is true when that weapon class is absent on the right, or present but
            // destroyed or wrecked; all three must hold. The result only feeds the default branch
            // of the left-hand phase switch.
            bool canUnholsterRightLight = !isLightRight || ((isLightRight) && (rightEquipmentParentUnit.isDestroyed || (rightPartIsWrecked)));
            bool canUnholsterRightHeavy = !isHeavyWeight || ((isHeavyWeight) && (rightEquipmentParentUnit.isDestroyed || (rightPartIsWrecked)));
            bool canUnholsterRightMelee = !isRightMeele || ((isRightMeele)  && ((rightEquipmentParentUnit.isDestroyed) || ((rightPartIsWrecked))));

            bool canUnholsterRightEquipment = canUnholsterRightLight && canUnholsterRightHeavy && canUnholsterRightMelee;

            // && binds tighter than ||, so this fires when only the right part is wrecked, or when
            // there is no right part but a left one; the back phase is forced holstered and the
            // side phase unholstered.
            if(rightPartIsWrecked && !leftPartIsWrecked || (!isRightPart && isLeftPart))
            {
                av.animator.SetInteger(AnimParamsHashed.backHolsterPhase, 1);
                av.animator.SetInteger(AnimParamsHashed.sideHolsterPhase, 3);
            }

            // The mirror case forces the side phase holstered and the back phase unholstered. When
            // both conditions hold, this block runs last and its values stand: for example a
            // wrecked right part with no left part ends with back phase 3 and side phase 1.
            if(!rightPartIsWrecked && leftPartIsWrecked || (isRightPart && !isLeftPart))
            {
                av.animator.SetInteger(AnimParamsHashed.backHolsterPhase, 3);
                av.animator.SetInteger(AnimParamsHashed.sideHolsterPhase, 1);
            }

            // Holster weight at 1 means the weapon has reached the holster; at 0 it is fully in
            // hand. These let a transitional state finish early once the animated weight reaches
            // an end.
            bool canHolsterRight = UtilityMath.RoughlyEqual(rightHolsterWt, 1f);
            bool canHolsterLeft = UtilityMath.RoughlyEqual(leftHolsterWt, 1f);

            bool canUnholsterRight = UtilityMath.RoughlyEqual(rightHolsterWt, 0f);
            bool canUnholsterLeft = UtilityMath.RoughlyEqual(leftHolsterWt, 0f);

            // Both hands default to holstered and keep that state when the matching socket has no
            // part.
            CombatMechHandState rightHandState = CombatMechHandState.holstered;
            CombatMechHandState leftHandState = CombatMechHandState.holstered;

            bool holsteringRight = false;
            bool holsteringLeft = false;

            // Translates the animator's back holster phase into a hand state; holsteringRight is
            // raised for both the holstered and the holstering phase.
            if (isRightPart)
            {
                var backHolsterState = av.animator.GetInteger(AnimParamsHashed.backHolsterPhase);

                switch (backHolsterState)
                {
                    case 1: //Holstered
                        rightHandState = CombatMechHandState.holstered;
                        holsteringRight = true;
                        break;
                    case 2: //Unholstering
                        rightHandState = CombatMechHandState.unholstering;
                        break;
                    case 3: //Unholstered
                        rightHandState = CombatMechHandState.unholstered;
                        break;
                    case 4: //Holstering
                        rightHandState = CombatMechHandState.holstering;
                        holsteringRight = true;
                        break;
                    default: //Unholstered
                        rightHandState = CombatMechHandState.unholstered;
                        break;
                }
            }

            // Same mapping for the side holster phase. An unknown phase here falls back on whether
            // all right-side classes are free to unholster, unlike the right side, which defaults
            // to unholstered.
            if(isLeftPart)
            {
                var sideHolsterState = av.animator.GetInteger(AnimParamsHashed.sideHolsterPhase);

                switch (sideHolsterState)
                {
                    case 1: //Holstered
                        leftHandState = CombatMechHandState.holstered;
                        holsteringLeft = true;
                        break;
                    case 2: //Unholstering
                        leftHandState = CombatMechHandState.unholstering;
                        break;
                    case 3: //Unholstered
                        leftHandState = CombatMechHandState.unholstered;
                        break;
                    case 4: //Holstering
                        leftHandState = CombatMechHandState.holstering;
                        holsteringLeft = true;
                        break;
                    default:
                        leftHandState = canUnholsterRightEquipment ? CombatMechHandState.unholstered : CombatMechHandState.holstered;
                        break;
                }
            }

            // Writes the holstering flags through the view's helper, which also receives the
            // matching Last field by reference; sideHolsteringHolsteredLast is read again below
            // and in UpdateUnit's right-melee layer weight.
            av.SetBool(AnimParamsHashed.backHolstering, holsteringRight, ref av.backHolsteringHolsteredLast);
            av.SetBool(AnimParamsHashed.sideHolstering, holsteringLeft, ref av.sideHolsteringHolsteredLast);

            // True when the right part is of either two-handed-capable class.
            bool heavyCond = isLightRight || isHeavyWeight;

            // The left hand supports the right weapon only when there is no shield, the right
            // weapon is light or heavy class and unwrecked, the left hand is holstered, and either
            // the side holstering flag was last set, there is no left part, or a quick-holster
            // counterpart is on the right.
            bool supportCondition = !isShield && heavyCond && !rightPartIsWrecked;
            bool isHolstered = leftHandState == CombatMechHandState.holstered;

            bool leftIsHigher = (av.sideHolsteringHolsteredLast || !isLeftPart) || quickHolsterIsRight;

            bool supportCoutionCondition;
            supportCoutionCondition = supportCondition && isHolstered && leftIsHigher;

            // lHandWeight holds the solver's right hand effector weight and rHandWeight the left
            // one; the same pairing is used when the weights are written back further down, so
            // both must be changed together.
            float lHandWeight = av.ikFullBodyIK.solver.rightHandEffector.positionWeight;
            float rHandWeight = av.ikFullBodyIK.solver.leftHandEffector.positionWeight;
            float bendWeight = av.ikFullBodyIK.solver.leftArmChain.bendConstraint.weight;
            float lAimWeight = av.ikAimTorso.solver.IKPositionWeight;

            // The left hand effector is only retargeted when the right hand is holstered or that
            // effector's weight is already near zero, so a visible hand is not snapped to a
            // different target mid-blend.
            bool leftHandTargetChecker = rightHandState == CombatMechHandState.holstered || UtilityMath.RoughlyEqual(rHandWeight, 0f);

            // Left hand target priority: support grip on the right weapon, then the shield goal,
            // then the ordinary recoil target.
            Transform leftHandTarget = supportCoutionCondition ? av.ikLArmTargetSupportHand : isShield ? av.ikLArmTargetShield : av.ikLArmTargetWeaponRecoil;
            // The left elbow bend goal depends only on the heavyweight class; every other case
            // uses the heavy-weapon pole target.
            Transform leftHandPvTarget = isHeavyWeight ? av.ikLArmPVTargetExcessiveWeapon : av.ikLArmPVTargetHeavyWeapon;
            // Right hand target: light class uses the heavy recoil target, heavyweight uses the
            // excessive recoil target, everything else the plain recoil target.
            Transform rightHandTarget = isLightRight ? av.ikRArmTargetHeavyWeaponRecoil : isHeavyWeight ? av.ikRArmTargetExcessiveWeaponRecoil : av.ikRArmTargetWeaponRecoil;

            // Targets are only assigned when they differ, so the solver's target is not rewritten
            // every frame.
            if (av.ikFullBodyIK.solver.rightHandEffector.target != rightHandTarget)
            {
                av.ikFullBodyIK.solver.rightHandEffector.target = rightHandTarget;
            }

            if (av.ikFullBodyIK.solver.leftHandEffector.target != leftHandTarget && leftHandTargetChecker)
            {
                av.ikFullBodyIK.solver.leftHandEffector.target = leftHandTarget;
            }

            if (av.ikFullBodyIK.solver.leftArmChain.bendConstraint.bendGoal != leftHandPvTarget)
            {
                av.ikFullBodyIK.solver.leftArmChain.bendConstraint.bendGoal = leftHandPvTarget;
            }

            // Copies the turret rotation into the view each frame.
            av.rotSecondary = actor.secondaryRotation.q;

            // A zero velocity direction would make LookRotation degenerate, so identity is used
            // when the unit is not moving.
            av.rotVelocity = actor.velocityDirection.v.magnitude > 0f ? Quaternion.LookRotation(actor.velocityDirection.v) : Quaternion.identity;

            // The use flags follow the components even when they are removed, so the view stops
            // using a stale direction.
            av.useActionPrimary = actor.hasDirectionActionPrimary;
            if (actor.hasDirectionActionPrimary)
            {
                av.rotActionPrimary = Quaternion.LookRotation(actor.directionActionPrimary.v);
            }

            av.useActionSecondary = actor.hasDirectionActionSecondary;
            if (actor.hasDirectionActionSecondary)
            {
                av.rotActionSecondary = Quaternion.LookRotation(actor.directionActionSecondary.v);
            }

            // While the holstering-firing animation plays, the pivot rotation caches are left
            // unchanged, so the view keeps the pose captured just before it started.
            bool isHolsteringFiring = av.animator.GetBool(AnimParamsHashed.isHolsteringFiringAnimation);
            if (!isHolsteringFiring)
            {
                av.torsoPivotRotCache = av.ikTorsoPVPivotExportedAnimation.rotation;
                av.lArmPivotRotCache = av.ikLAnimPivot.rotation;
                av.rArmPivotRotCache = av.ikRAnimPivot.rotation;
            }

            // Both vectors start from the torso pivot's forward; forward later aims the head and
            // forwardAim the torso, each pitched by its own multiplier.
            Vector3 forward = av.torsoIKPivotRotation * Vector3.forward;
            Vector3 forwardAim = av.torsoIKPivotRotation * Vector3.forward;

            Vector3 targetLocation = Vector3.zero;
            bool targetIsValid = false;

            // The current equipment action is preferred over the upcoming one; only an action with
            // a final targeted point enables vertical aiming.
            ActionEntity aimAction = currentEquipmentAction ?? upcomingEquipmentAction;

            if(aimAction != null)
            {
                if(aimAction.hasTargetedPointFinal)
                {
                    targetIsValid = true;
                    targetLocation = aimAction.targetedPointFinal.v;
                }
            }
            
            // The vertical angle moves toward the view's aim angle when there is a target and back
            // to 0 otherwise, at aimVerticalBlendOut degrees per second. For example, from 10
            // toward 0 at 20 per second with a 0.1 s step it becomes 8.
            float targetAngle = targetIsValid ? av.aimVerticalAngle : 0f;
            float speed = deltaTime * a.aimVerticalBlendOut;

            targetAngle = Mathf.MoveTowards(av.aimVerticalAngleLast, targetAngle, speed);
            // Stored so the next frame continues the blend from here.
            av.aimVerticalAngleLast = targetAngle;

            // aimDebugAnimatorSkip leaves both vertical aim parameters untouched so they can be
            // driven by hand.
            if (!av.aimDebugAnimatorSkip)
            {
                av.animator.SetFloat(AnimParamsHashed.aimVerticalAngle, targetAngle);
            }

            // The upcoming countdown on the side in use, right if non-zero, else left.
            float lerpVertAngle_Timer = !UtilityMath.RoughlyEqual(rightWeight, 0f) ? rightWeight : leftWeight;
            // Time spent inside the prep window so far: with a prep length of 0.5 and a countdown
            // of 0.2, 0.3 s have elapsed.
            float lerpVertAngle_Duration = a.animationLengthFiringPrep - lerpVertAngle_Timer;
            // timeLastShotCountdown turns negative after the last shot, so negating it gives the
            // time elapsed since that shot.
            float lerpVertAngle_ShootingTimer = av.timeLastShotCountdown * -1f;
            // With a target the blend runs from entering the prep window; without one it runs from
            // the last shot.
            float lerpVertAngle_CurrentTime = targetIsValid ? lerpVertAngle_Duration : lerpVertAngle_ShootingTimer;

            // The divisor is clamped to at least 1, so the normalized angle is never larger than
            // the raw angle and never divides by zero.
            float denominator = Mathf.Max(1f, a.aimMechAngleDivisor);
            // The blend runs 0 to angle/divisor when a target exists and angle/divisor back to 0
            // when it does not.
            float lastAngle = targetIsValid ? 0f : av.aimVerticalAngle / denominator;
            float targetAngle_aimMechAngleDivisor = targetIsValid ? av.aimVerticalAngle / denominator : 0f;

            av.aimVertAngleNormalized = 0f;

            // During a current equipment action the normalized angle is applied at once; otherwise
            // it is blended over vertAngleBlendPilot seconds. For example, angle 30 and divisor 3
            // give 10; at 0.15 s of a 0.3 s blend toward a target the value is 5.
            if (actor.hasCurrentEquipmentAction)
            {
                av.aimVertAngleNormalized = av.aimVerticalAngle / denominator;
            }
            else
            {
                // Elapsed time is clamped to the blend length, so LerpVertAimAngle returns the end
                // value once the blend is done.
                float lerpVal_aimMechAngleDivisor = Mathf.Clamp(lerpVertAngle_CurrentTime, 0f, a.vertAngleBlendPilot);
                av.aimVertAngleNormalized = LerpVertAimAngle(lastAngle, targetAngle_aimMechAngleDivisor, lerpVal_aimMechAngleDivisor, a.vertAngleBlendPilot);
            }

            if (!av.aimDebugAnimatorSkip)
            {
                av.animator.SetFloat(AnimParamsHashed.aimVerticalAngleNormalized, av.aimVertAngleNormalized);
            }

            float aimVerticalNormalized = av.aimVertAngleNormalized;

            // Extra rotations of the right excessive-weapon goal and the left animation goal are
            // applied only while the torso IK weight is above zero.
            if (av.aimOverrideFix && av.torsoIKWeight > 0f)
            {
                // Weight is the torso IK weight times the excessive layer weight stored by
                // UpdateUnit, used only when the override is enabled and the right side is in use.
                float aimOverrideWeightExcLastRaw = av.aimOverrideExcUsed && isRightSide ? Mathf.Clamp01(av.torsoIKWeight * av.excessiveWeightLast) : 0f;

                if (aimOverrideWeightExcLastRaw > 0f)
                {
                    Quaternion localRotationGoal = av.ikRArmAnimGoalExcessive.localRotation;
                    Quaternion neutralRotation = Quaternion.Euler(av.aimOverrideExcNeutralRot);

                    Quaternion aimRotationDriven = neutralRotation;

                    // At a normalized angle of zero the goal is pulled to the neutral rotation
                    // alone.
                    if (!UtilityMath.RoughlyEqual(aimVerticalNormalized, 0f))
                    {
                        if (aimVerticalNormalized > 0f)
                        {
                            Vector4 targetRotPositive = av.aimOverrideExcPositiveRot;
                            Quaternion rotationEdgePositive = Quaternion.Euler(targetRotPositive.x, targetRotPositive.y, targetRotPositive.z);
                            // The w component holds the normalized angle at which the edge
                            // rotation is fully reached; LerpUnclamped extrapolates past it. For
                            // example, normalized 6 with w 12 gives 0.5, halfway from neutral to
                            // the edge.
                            float interpolantAngle = aimVerticalNormalized / Mathf.Max(0.01f, targetRotPositive.w);
                            aimRotationDriven = Quaternion.LerpUnclamped(neutralRotation, rotationEdgePositive, interpolantAngle);
                        }
                        else
                        {
                            Vector4 targetRotNegative = av.aimOverrideExcNegativeRot;
                            Quaternion rotationEdgeNegative = Quaternion.Euler(targetRotNegative.x, targetRotNegative.y, targetRotNegative.z);
                            // The negative edge stores w as a negative angle, so both the
                            // normalized angle and w are negated; -6 with w -12 gives 0.5. The
                            // 0.01 floor keeps the divisor positive.
                            float interpolantAngle = -aimVerticalNormalized / Mathf.Max(0.01f, -targetRotNegative.w);
                            aimRotationDriven = Quaternion.LerpUnclamped(neutralRotation, rotationEdgeNegative, interpolantAngle);
                        }
                    }

                    // Blends from the animated local rotation to the aim-driven rotation by the
                    // override weight and writes the result back into the goal transform.
                    Quaternion rotInterpolated = Quaternion.Lerp(localRotationGoal, aimRotationDriven, aimOverrideWeightExcLastRaw);

                    av.ikRArmAnimGoalExcessive.localRotation = rotInterpolated;

                    if (av.aimDebugAnimatorLog)
                    {
                        Debug.Log($"Vertical aim adjusted for exc. weapon | Angle (full/norm.): {av.aimVerticalAngleLast:0.###} / {av.aimVertAngleNormalized:0.###} | Interpolant: {aimOverrideWeightExcLastRaw:0.###} | Rotation (original/forced): {localRotationGoal.eulerAngles} / {rotInterpolated.eulerAngles}");
                    }
                }

                // Left override weight is the product of the torso IK weight and the left and
                // right firearm layer weights from the last UpdateUnit, used only while the left
                // side is in use.
                float aimOverrideWeightLeftRaw = av.aimOverrideLeftUsed && isLeftSide ? Mathf.Clamp01(av.torsoIKWeight * av.leftFireArmWeightLast * av.rightFireArmWeightLast) : 0f;

                if (aimOverrideWeightLeftRaw > 0f)
                {
                    Quaternion localRotationGoal = av.ikLAnimGoal.localRotation;
                    Quaternion neutralRotation = Quaternion.Euler(av.aimOverrideLeftNeutralRot);

                    Quaternion aimRotationDriven = neutralRotation;

                    if (!UtilityMath.RoughlyEqual(aimVerticalNormalized, 0f))
                    {
                        if (aimVerticalNormalized > 0f)
                        {
                            Vector4 targetRotPositive = av.aimOverrideLeftPositiveRot;
                            Quaternion rotationEdgePositive = Quaternion.Euler(targetRotPositive.x, targetRotPositive.y, targetRotPositive.z);
                            float interpolantAngle = aimVerticalNormalized / Mathf.Max(0.01f, targetRotPositive.w);
                            aimRotationDriven = Quaternion.LerpUnclamped(neutralRotation, rotationEdgePositive, interpolantAngle);
                        }
                        else
                        {
                            Vector4 targetRotNegative = av.aimOverrideLeftNegativeRot;
                            Quaternion rotationEdgeNegative = Quaternion.Euler(targetRotNegative.x, targetRotNegative.y, targetRotNegative.z);
                            float interpolantAngle = -aimVerticalNormalized / Mathf.Max(0.01f, -targetRotNegative.w);
                            aimRotationDriven = Quaternion.LerpUnclamped(neutralRotation, rotationEdgeNegative, interpolantAngle);
                        }
                    }

                    Quaternion rotInterpolated = Quaternion.Lerp(localRotationGoal, aimRotationDriven, aimOverrideWeightLeftRaw);

                    av.ikLAnimGoal.localRotation = rotInterpolated;

                    if (av.aimDebugAnimatorLog)
                    {
                        Debug.Log($"Vertical aim adjusted for left weapon | Angle (full/norm.): {av.aimVerticalAngleLast:0.###} / {av.aimVertAngleNormalized:0.###} | Interpolant: {aimOverrideWeightLeftRaw:0.###} | Rotation (original/forced): {localRotationGoal.eulerAngles} / {rotInterpolated.eulerAngles}");
                    }
                }
            }

            // Starts from the last stored axis so frames without a target keep pitching about the
            // same horizontal axis.
            Vector3 perpendicularToTarget = av.perpendicularToTargetLast;
            // && binds tighter than ||: heavyweight weapons, or a shield while the left side is in
            // use, pitch the torso by the full angle; everything else uses the configured
            // multiplier.
            float verticalHeadMultiplier = isHeavyWeight || isLeftSide && isShield ? 1f : a.aimVerticalHeadMultiplier;

            if (targetIsValid)
            {
                // The flattened direction to the target crossed with world up gives a horizontal
                // axis at right angles to the aim; rotating about it pitches the aim vertically.
                // The axis is stored for later frames.
                var flattenedDir = UtilityVector3.Flatten(targetLocation - actorTorsoPosition);
                flattenedDir = Vector3.Cross(flattenedDir.normalized, Vector3.up);
                perpendicularToTarget = flattenedDir.normalized;
                av.perpendicularToTargetLast = perpendicularToTarget;
                // The head always uses the configured multiplier, while the torso uses
                // verticalHeadMultiplier on its flattened forward.
                forward = Quaternion.AngleAxis(targetAngle * a.aimVerticalHeadMultiplier, perpendicularToTarget) * forward;
                forwardAim = Quaternion.AngleAxis(targetAngle * verticalHeadMultiplier, perpendicularToTarget) * forwardAim.FlattenAndNormalize();
            }
            else
            {
                // Without a target both vectors keep pitching by the last blended angle about the
                // stored axis, so the aim eases back rather than snapping.
                forward = Quaternion.AngleAxis(av.aimVerticalAngleLast * a.aimVerticalHeadMultiplier, perpendicularToTarget) * forward;
                forwardAim = Quaternion.AngleAxis(av.aimVerticalAngleLast * verticalHeadMultiplier, perpendicularToTarget) * forwardAim;
            }

            // A general equipment action with a targeted point re-aims the torso about a fresh
            // axis; this axis is not stored in perpendicularToTargetLast.
            if(actor.hasCurrentEquipmentActionGeneral && !targetIsValid)
            {
                var actionCurrentGen = IDUtility.GetActionEntity(actor.currentEquipmentActionGeneral.actionID);
                if(actionCurrentGen != null)
                {
                    if(actionCurrentGen.hasTargetedPointFinal)
                    {
                        var flattenedDir = UtilityVector3.Flatten(actionCurrentGen.targetedPointFinal.v - actorTorsoPosition);
                        flattenedDir = Vector3.Cross(flattenedDir.normalized, Vector3.up);
                        perpendicularToTarget = flattenedDir.normalized;
                        forwardAim = Quaternion.AngleAxis(av.aimVerticalAngleLast * verticalHeadMultiplier, perpendicularToTarget) * forwardAim;
                    }
                }
            }

            // Resets the torso aim solver transform to the inverse of the exported animation
            // pivot's local rotation, then adds the recoil yaw (y about up) and pitch (z about
            // right).
            av.ikAimTorso.solver.transform.localRotation = Quaternion.Inverse(av.ikTorsoPVPivotExportedAnimation.localRotation);
            av.ikAimTorso.solver.transform.rotation *= Quaternion.AngleAxis(av.torsoRotationRecoilOffset.y, Vector3.up);
            av.ikAimTorso.solver.transform.rotation *= Quaternion.AngleAxis(av.torsoRotationRecoilOffset.z, Vector3.right);

            // The targets sit 10 units along the chosen directions; only their direction from the
            // solver transforms matters to the aim solvers.
            av.ikTargetTorso.position = av.ikAimTorso.solver.transform.position + forwardAim * 10f;

            av.ikTargetHead.position = av.ikAimHead.solver.transform.position + forward * 10f;

            // Keeps the torso pole pivot on the torso joint and aligned with the exported
            // animation pivot.
            av.ikTargetTorsoPVPivot.transform.position = av.torsoJoint.position;
            av.ikTargetTorsoPVPivot.rotation = av.ikTorsoPVPivotExportedAnimation.rotation;

            av.debugTorsoPivot.rotation = av.torsoIKPivotRotation;

            // The support hand goal follows the excessive animation goal for heavyweight weapons;
            // for the light class it follows the support animation goal while either hand is
            // unholstering and a heavy default pose otherwise.
            if (heavyCond)
            {
                bool leftWepOut = leftHandState == CombatMechHandState.unholstering || rightHandState == CombatMechHandState.unholstering;

                if (isHeavyWeight)
                {
                    av.ikLArmTargetSupportHand.localPosition = av.ikLSupportExcessiveAnimGoal.localPosition;
                    av.ikLArmTargetSupportHand.localRotation = av.ikLSupportExcessiveAnimGoal.localRotation;
                }
                else
                {
                    av.ikLArmTargetSupportHand.localPosition = leftWepOut ? av.ikLSupportAnimGoal.localPosition: av.ikLArmTargetSupportHandHeavyDefault.localPosition;
                    av.ikLArmTargetSupportHand.localRotation = leftWepOut ? av.ikLSupportAnimGoal.localRotation : av.ikLArmTargetSupportHandHeavyDefault.localRotation;
                }
            }
            else if(isShield)
            {
                av.ikLArmTargetParentSpaceTorso.localRotation = av.ikLArmGoalShield.localRotation;
                av.ikLArmTargetParentSpaceTorso.localPosition = av.ikLArmGoalShield.localPosition;
            }
            else
            {
                av.ikLArmTargetMaster.localRotation = av.ikLAnimGoal.localRotation;
                av.ikLArmTargetMaster.localPosition = av.ikLAnimGoal.localPosition;
            }

            av.debugIkRArmPivot.rotation = av.rightArmIKPivotRotation;
            // The left debug pivot is tilted by the blended vertical angle about the left axis.
            av.debugIkLArmPivot.rotation = Quaternion.AngleAxis(targetAngle, Vector3.left) * av.leftArmIKPivotRotation;

            // The non-short-circuit | gives the same result as || here; both right goal roots copy
            // the excessive animation goal.
            if (isHeavyWeight | isLightRight)
            {

                av.ikRArmGoalRootExcessive.localPosition = av.ikRArmAnimGoalExcessive.localPosition;
                av.ikRArmGoalRootExcessive.localRotation = av.ikRArmAnimGoalExcessive.localRotation;

                av.ikRArmGoalRootHeavy.localPosition = av.ikRArmAnimGoalExcessive.localPosition;
                av.ikRArmGoalRootHeavy.localRotation = av.ikRArmAnimGoalExcessive.localRotation;

            }

            // Chest yaw toward the torso target relative to the pelvis; beyond
            // torsoIKMaxRotThreshold the torso IK target drops to zero.
            av.chestYRotationLocalTarget = av.ReturnFlatYRotTorso(av.torsoJoint, av.pelvisJoint, av.directionTargetTorso);

            bool chestYRotationWithinLimits = av.chestYRotationLocalTarget < a.torsoIKMaxRotThreshold;

            // Heavyweight selects the excessive blend speeds, and the light class overrides that
            // with the heavy speeds; other weapons keep the base speeds.
            float ikBlendSpeedIntro = isHeavyWeight ? a.mechIkBlendDeltaIntroExcessive : a.mechIkBlendDeltaIntro;
            ikBlendSpeedIntro = isLightRight ? a.mechIkBlendDeltaIntroHeavy : ikBlendSpeedIntro;
            float ikBlendSpeedOutro = isHeavyWeight ? a.mechIkBlendDeltaOutroExcessive : a.mechIkBlendDeltaOutro;
            ikBlendSpeedOutro = isLightRight ? a.mechIkBlendDeltaOutroHeavy : ikBlendSpeedOutro;

            // The animator's blend multiplier curve scales both speeds, so animation states can
            // speed up or slow down IK blending.
            float mechAnimationSpeedWt = av.animator.GetFloat(AnimParamsHashed.animStateIKBlendMultiplier);
            ikBlendSpeedIntro *= mechAnimationSpeedWt;
            ikBlendSpeedOutro *= mechAnimationSpeedWt;

            // Intro speed is used while either side is in use, outro speed otherwise, scaled by
            // the step.
            float ikBlendDelta = GetIKArmDeltaValue(isLeftSide || isRightSide, ikBlendSpeedIntro, ikBlendSpeedOutro, deltaTime);

            // isAlive requires the puppet to be standing and the pilot not ejected.
            bool isAlive = av.mechStanding && !isEjectionSeat;
            // equipmentActionStage is written by SetEquipmentActionStage during UpdateUnit, so
            // this pass sees the stage from the most recent UpdateUnit; torso IK is on in every
            // stage except Inactive and Outro.
            float torsoIkWeight = av.equipmentActionStage == EquipmentActionStage.Inactive || av.equipmentActionStage == EquipmentActionStage.Outro ? 0f : 1f;
            float torsoIkWeightTarget = chestYRotationWithinLimits ? torsoIkWeight : 0f; 

            // uwLArm is 1 when the right side is acting in an active stage with the right hand
            // unholstered and the unit alive.
            bool aimCriteriaLeft = isAlive && av.equipmentActionSide == EquipmentActionSide.Right && rightHandState == CombatMechHandState.unholstered && (av.equipmentActionStage != EquipmentActionStage.Outro && av.equipmentActionStage != EquipmentActionStage.Inactive);
            bool aimCriteriaRight = supportCoutionCondition && !av.isUpcomingActionLeft && !av.holsteringAnimPlaying;

            // uwRArm is 1 when the left side is acting in an active stage with the left hand
            // unholstered, or when the support grip applies and no left action is upcoming or
            // holster animation playing.
            bool aimCriteriaHeavyRight = isAlive && (((av.equipmentActionSide == EquipmentActionSide.Left) && leftHandState == CombatMechHandState.unholstered && (av.equipmentActionStage != EquipmentActionStage.Outro && av.equipmentActionStage != EquipmentActionStage.Inactive)) || aimCriteriaRight);
            float uwLArm = aimCriteriaLeft ? 1f : 0f;
            float uwRArm = aimCriteriaHeavyRight ? 1f : 0f;

            float rArmPoleWeight = isAlive && (rightHandState == CombatMechHandState.unholstered) && supportCoutionCondition && aimCriteriaHeavyRight ? a.maxIKPoleWeightSupport : 0f;

            float distRArmTarget = Vector3.Distance(av.ikFullBodyIK.solver.leftHandEffector.target.position, av.leftArmPuppetMasterMech[0].transform.position);
            float distLArmTarget = Vector3.Distance(av.ikFullBodyIK.solver.rightHandEffector.target.position, av.rightArmPuppetMasterMech[0].transform.position) ;

            float rArmTargetNormalized = distRArmTarget / a.armStraightLength;
            float lArmTargetNormalized = distLArmTarget / a.armStraightLength;

            // Fixed-rate step used while a holstering animation plays.
            float ikHolsterBlend = a.mechIKBlendDeltaHolster * deltaTime;

            // Normalized distance from each hand effector's target to the first joint of the
            // matching arm chain, 0 when close and 1 when far.
            float holsteringWeight = ReturnNormalizedDistance(av, 
                av.ikFullBodyIK.solver.leftHandEffector.target.position, 
                av.leftArmPuppetMasterMech[0].transform.position);

            float holsteringWeight1 = ReturnNormalizedDistance(av, 
                av.ikFullBodyIK.solver.rightHandEffector.target.position, 
                av.rightArmPuppetMasterMech[0].transform.position);

            // During the holstering animation, a right-side light or heavy weapon late in its
            // intro or early in its outro (progress past or below 0.6) lets the right weight
            // follow target distance instead of a timed blend.
            bool canBypassIk = av.equipmentActionSide == EquipmentActionSide.Right && ((isHeavyWeight || isLightRight) && av.holsteringAnimPlaying && ((av.equipmentActionStage == EquipmentActionStage.Outro && av.actionStageProgress < 0.6f) || (av.equipmentActionStage == EquipmentActionStage.Intro && av.actionStageProgress > 0.6f)));
            
            // While a holster animation plays, arm weights move at the fixed holster rate;
            // otherwise CalculateIKWeight times the blend to finish at the action's first shot or
            // end.
            float ikLArmWeight = av.holsteringAnimPlaying ? Mathf.MoveTowards(lHandWeight, uwLArm, ikHolsterBlend) : CalculateIKWeight(av, lHandWeight, uwLArm, actor, ikBlendDelta, deltaTime, false);
            // With the bypass, the weight is 1 minus the normalized distance; for example an arm
            // length of 10 with bounds 0.5 and 1 maps a distance of 7.5 to 0.5, giving weight 0.5.
            float ikRArmWeight = av.holsteringAnimPlaying ? (canBypassIk ? 1 - holsteringWeight : Mathf.MoveTowards(rHandWeight, uwRArm, ikHolsterBlend)) : CalculateIKWeight(av, rHandWeight, uwRArm, actor, ikBlendDelta, deltaTime, av.debugIK);
            // The elbow pole weight is set to the support maximum whenever the right weapon is
            // light class and not holstered.
            float rArmPoleWeightFinal = isLightRight && rightHandState != CombatMechHandState.holstered ? a.maxIKPoleWeightSupport : 0f;

            // A general equipment action without a specific current one keeps the torso aimed,
            // even past the chest rotation limit.
            if(actor.hasCurrentEquipmentActionGeneral && !actor.hasCurrentEquipmentAction)
            {
                torsoIkWeightTarget = 1f;
            }

            // The torso solver's current weight is blended toward its target on the same timeline
            // as the arms and stored on the view, where the aim overrides above read it next
            // frame.
            float torsoIkWeightFinal = CalculateIKWeight(av, lAimWeight, torsoIkWeightTarget, actor, ikBlendDelta, deltaTime, false);
            av.ikBlendDelta = ikBlendDelta;

            av.torsoIKWeight = torsoIkWeightFinal;

            float lAimPositionFinal = av.ikAimHead.solver.IKPositionWeight;
            
            // The head weight aims for the raw stage-based weight, so the chest yaw limit does not
            // turn head aiming off.
            lAimPositionFinal = CalculateIKWeight(av, lAimPositionFinal, torsoIkWeight, actor, ikBlendDelta, deltaTime, false);

            // Turning off ikUpperBody zeroes arm and torso weights, but the head weight set below
            // is unaffected.
            if(!a.ikUpperBody)
            {
                ikLArmWeight = 0f;
                ikRArmWeight = 0f;
                torsoIkWeightFinal = 0f;
            }

            av.ikAimTorso.solver.IKPositionWeight = torsoIkWeightFinal;
            av.ikAimTorso.solver.poleWeight = torsoIkWeightFinal;

            // The torso aim solver is stepped here by hand, before the arm pivots are positioned
            // from the torso pose.
            av.ikAimTorso.solver.Update();

            updateIkTorsoDrivenOffsets(av, isShield, targetAngle, perpendicularToTarget);

            // The weight named for the left arm drives the right arm mapping and effector,
            // matching how lHandWeight was read above.
            av.ikFullBodyIK.solver.rightArmMapping.weight = ikLArmWeight;
            av.ikFullBodyIK.solver.rightHandEffector.positionWeight = ikLArmWeight;
            av.ikFullBodyIK.solver.rightHandEffector.rotationWeight = ikLArmWeight;

            av.ikFullBodyIK.solver.leftArmMapping.weight = ikRArmWeight;
            av.ikFullBodyIK.solver.leftHandEffector.positionWeight = ikRArmWeight;
            av.ikFullBodyIK.solver.leftHandEffector.rotationWeight = ikRArmWeight;

            if(a.fineTuneAimIkUsed)
            {
                // Light or heavy right weapons that are out aim through an offset rotation; all
                // other cases aim through a pivot constraint.
                if(rightHandState != CombatMechHandState.holstered && (isHeavyWeight || isLightRight))
                {
                    av.ikWeaponAimTarget.position = ReturnIkAimTargetPosition(av, actor, av.ikRArmGoalRootHeavy.position);
                    // Points the aim offset at the aim target, using the negated right axis of the
                    // animation goal as up.
                    av.ikRAnimAimTargetOffsetHeavy.LookAt(av.ikWeaponAimTarget.position, av.ikRAnimGoal.right * -1f);
                    float aimPositionWt = av.equipmentActionStage == EquipmentActionStage.Inactive || av.equipmentActionStage == EquipmentActionStage.Outro ? 0f : 1f;
                    // Intro ramps from 0 to 1 with stage progress, outro from 1 to 0, other active
                    // stages stay at 1 and Inactive at 0; a quarter through the intro gives a
                    // quarter of the aim rotation.
                    float stageProgress = av.equipmentActionStage == EquipmentActionStage.Intro ? av.actionStageProgress : av.equipmentActionStage == EquipmentActionStage.Outro ? 1 - av.actionStageProgress : aimPositionWt;
                    av.ikRAnimTargetOffsetHeavy.rotation = Quaternion.Lerp(av.ikRAnimDefaultTargetOffsetHeavy.rotation, av.ikRAnimAimTargetOffsetHeavy.rotation, stageProgress);
                }
                else
                {
                    // With the right weapon out or coming out, the right arm pivot and constraint
                    // are used; otherwise the left ones.
                    bool oneHandedHolsterState = rightHandState == CombatMechHandState.unholstered || rightHandState == CombatMechHandState.unholstering;
                    var targetOffsetRot = oneHandedHolsterState ? av.ikRArmTargetPivot : av.ikLArmTargetPivot;
                    var targetPosOrigin = ReturnIkAimTargetPosition(av, actor, targetOffsetRot.position);
                    av.ikWeaponAimTarget.position = targetPosOrigin;
                    if (PhantomBrigade.Data.DataShortcuts.uiDebug.showTargetingAim)
                    {
                        ShapesDrawer.DrawSphere(targetPosOrigin, 0.5f, PhantomBrigade.Data.DataShortcuts.uiDebug.colorDefaultRed);
                        ShapesDrawer.DrawSphere(av.actionTarget.position, 0.5f, PhantomBrigade.Data.DataShortcuts.uiDebug.colorDefaultBlue);
                    }
                    var aimCompRArm = oneHandedHolsterState ? av.ikRanimPivotConstraint : av.ikLanimPivotConstraint;
                    float aimPositionWt = av.equipmentActionStage == EquipmentActionStage.Inactive || av.equipmentActionStage == EquipmentActionStage.Outro ? 0f : 1f;
                    // Constraint weight blends toward 1 in active stages and 0 otherwise, timed to
                    // the action's first shot or end.
                    float ikRigAimWeight = CalculateIKWeight(av, aimCompRArm.weight, aimPositionWt, actor, ikBlendDelta, deltaTime, false);

                    bool stateAnimBlendActive = !UtilityMath.RoughlyEqual(ikRigAimWeight, 0f);

                    aimCompRArm.constraintActive = stateAnimBlendActive;
                    // When the blended weight is near zero the constraint is switched off and its
                    // rest rotation and weight cleared, so it restarts from zero next time.
                    if (!stateAnimBlendActive)
                    {
                        aimCompRArm.rotationAtRest = Vector3.zero;
                        aimCompRArm.weight = 0f;
                    }
                    else
                    {
                        aimCompRArm.weight = ikRigAimWeight;
                    }
                }
            }

            // Pushes the final arm and torso weights back into animator parameters with the same
            // crossed pairing as the effectors.
            av.animator.SetFloat(AnimParamsHashed.IKRArmWeight, ikLArmWeight);
            av.animator.SetFloat(AnimParamsHashed.IKLArmWeight, ikRArmWeight);
            av.animator.SetFloat(AnimParamsHashed.IKTorsoWeight, torsoIkWeightFinal);

            // The head solver runs after the torso solver and arm targets are set, so it aims from
            // the updated torso pose.
            av.ikAimHead.solver.IKPositionWeight = lAimPositionFinal;
            av.ikAimHead.solver.poleWeight = lAimPositionFinal;

            av.ikAimHead.solver.Update();

            av.ikFullBodyIK.solver.leftArmChain.bendConstraint.weight = rArmPoleWeightFinal;
            float rArmMaintainRot = av.ikFullBodyIK.solver.rightArmMapping.maintainRotationWeight;

            // The right arm keeps its rotation only while the right side acts with a heavyweight
            // weapon and the unit moves; the weight blends toward 0 or 1 at the arm blend step.
            int rArmMaintainRotTarget = isRightSide && isHeavyWeight && isMoving ? 1 : 0;

            bool rArmMaintainRot_Match = UtilityMath.RoughlyEqual(rArmMaintainRot, rArmMaintainRotTarget);

            if (!rArmMaintainRot_Match)
            {
                float rArmMaintainRot_New = Mathf.MoveTowards(rArmMaintainRot, rArmMaintainRotTarget, ikBlendDelta);
                av.ikFullBodyIK.solver.rightArmMapping.maintainRotationWeight = rArmMaintainRot_New;
            }

            // Left arm rotation keeping is behind a global setting and applies to a shield in use
            // while moving.
            if (a.mechIKMaintainRotation)
            {
                float lArmMaintainRot = av.ikFullBodyIK.solver.leftArmMapping.maintainRotationWeight;
                int lArmMaintainRotTarget = isLeftSide && isShield && isMoving ? 1 : 0;

                bool lArmMaintainRot_Match = UtilityMath.RoughlyEqual(lArmMaintainRot, lArmMaintainRotTarget);

                if (!lArmMaintainRot_Match)
                {
                    float lArmMaintainRot_New = Mathf.MoveTowards(lArmMaintainRot, lArmMaintainRotTarget, ikBlendDelta);
                    av.ikFullBodyIK.solver.leftArmMapping.maintainRotationWeight = lArmMaintainRot_New;
                }
            }
            
            // First full-body solve for arms and rotation keeping; foot effector weights used here
            // are still those written on the previous call.
            av.ikFullBodyIK.solver.Update();

            // Copies the right weapon palm after the solve, so the support hand target tracks the
            // solved pose.
            if(heavyCond)
            {
                av.rHandMatcherForIkLArmSupportHand.position = av.rWeaponParentSpacePalm.position;
                av.rHandMatcherForIkLArmSupportHand.rotation = av.rWeaponParentSpacePalm.rotation;
            }

            // Leg mappings fade to 1 only when the animator's disableIKFeet curve is near zero and
            // feet IK is enabled, at ikFeetWeightBlendSpeed per second.
            float movingWeight = UtilityMath.RoughlyEqual(av.animator.GetFloat(AnimParamsHashed.disableIKFeet), 0f) && a.ikFeetOn ? 1f : 0f;
            float movingWeightDelta = deltaTime * a.ikFeetWeightBlendSpeed;

            av.ikFullBodyIK.solver.rightLegMapping.weight = Mathf.MoveTowards(av.ikFullBodyIK.solver.rightLegMapping.weight, movingWeight, movingWeightDelta);
            av.ikFullBodyIK.solver.leftLegMapping.weight = Mathf.MoveTowards(av.ikFullBodyIK.solver.leftLegMapping.weight, movingWeight, movingWeightDelta);

            // While crashing, the unit counts as moving only if the puppet's get-up state is
            // non-zero and it was moving last frame.
            if (actor.isCrashing)
            {
                isMoving = (int)actor.puppetView.view.puppetBehaviour.getUpState != 0 && av.isMovingLast;
            }

            // The animator provides inverted foot weight curves, so 1 minus each curve gives the
            // foot effector weight.
            float footWeight = 1f - av.animator.GetFloat(AnimParamsHashed.IK_L_Leg_Weight_inverted);
            float footWeight1 = 1f - av.animator.GetFloat(AnimParamsHashed.IK_R_Leg_Weight_inverted);

            if (debugLog && av.debugDamage)
            {
                var weaponsDestroyed = person.isWrecked;
                var mechDestroyed = person.isDestroyed;
                var isCrash = actor.isCrashing;
                var isDead = av.puppet.state == RootMotion.Dynamics.PuppetMaster.State.Dead;
                
                if (weaponsDestroyed)
                    Debug.Log("\nisWrecked");
                if (mechDestroyed)
                    Debug.Log("\nisDestroyed");
                if (isCrash)
                    Debug.Log("\nisCrashing");
                if (isDead)
                    Debug.Log("\nisDead");
                if (isEjectionSeat)
                    Debug.Log("\nisEjected");
            }

            // Ejected or pilotless units get no foot IK.
            footWeight = isEjectionSeat ? 0f : footWeight;
            footWeight1 = isEjectionSeat ? 0f : footWeight1; 

            av.ikFullBodyIK.solver.leftFootEffector.positionWeight = footWeight;
            av.ikFullBodyIK.solver.leftFootEffector.rotationWeight = footWeight;

            av.ikFullBodyIK.solver.rightFootEffector.positionWeight = footWeight1;
            av.ikFullBodyIK.solver.rightFootEffector.rotationWeight = footWeight1;

            // This local hides the class constant for the rest of the method and uses the
            // configured IK tolerance.
            float threshold = a.ikThreshold;
            av.rightFootHeightAnimated = av.ikFullBodyIK.references.rightFoot.position.y - av.transform.position.y;
            av.leftFootHeightAnimated = av.ikFullBodyIK.references.leftFoot.position.y - av.transform.position.y;

            // A foot is grounded when its planted curve is near 1; planted needs grounded and not
            // sliding, and sliding only counts while grounded.
            av.rightFootGrounded = UtilityMath.RoughlyEqual(av.animator.GetFloat(AnimParamsHashed.R_Foot_Planted), 1f, threshold);
            av.leftFootGrounded = UtilityMath.RoughlyEqual(av.animator.GetFloat(AnimParamsHashed.L_Foot_Planted), 1f, threshold);

            bool rightFootSliding = UtilityMath.RoughlyEqual(av.animator.GetFloat(AnimParamsHashed.R_Foot_Sliding), 1f, threshold);
            bool leftFootSliding = UtilityMath.RoughlyEqual(av.animator.GetFloat(AnimParamsHashed.L_Foot_Sliding), 1f, threshold);

            bool rightFootPlanted = av.rightFootGrounded && !rightFootSliding;
            rightFootSliding = av.rightFootGrounded && rightFootSliding;

            bool leftFootPlanted = av.leftFootGrounded && !leftFootSliding;
            leftFootSliding = av.leftFootGrounded && leftFootSliding;

            // Default ground height is the root height plus the view's ground offset; it stays in
            // use for a foot when no raycast runs.
            float groundedRightHeight = av.transform.position.y + av.groundYOffset;
            float groundedLeftHeight = av.transform.position.y + av.groundYOffset;

            // Without advanced feet the current goals follow the exported animation every frame.
            if (!a.ikFeetAdvancedOn)
            {
                av.ikRBallFootGoalCurrent = av.ikRBallFootExportedAnimation.position;
                av.ikLBallFootGoalCurrent = av.ikLBallFootExportedAnimation.position;
            }

            if (av.debugIKFeetAdvanced)
            {
                av.debugVisualsIKFeetAdvanced[2].transform.position = av.ikRBallFootExportedAnimation.position;
                av.debugVisualsIKFeetAdvanced[3].transform.position = av.ikLBallFootExportedAnimation.position;
            }

            if (a.ikFeetAdvancedOn)
            {
                // Raycasts only run while at least one foot is lifted; when both are grounded,
                // both ground heights keep the default.
                if (!av.leftFootGrounded || !av.rightFootGrounded)
                {
                    if (!av.leftFootGrounded)
                    {
                        // A lifted left foot casts down from its current goal; the hit distance is
                        // stored and the ground height is the goal height minus it. For example a
                        // goal at y 2.0 hitting 0.5 below gives ground 1.5.
                        ReturnGroundYPosition(av.ikLBallFootGoalCurrent, Vector3.down, a.maxGroundHitRayCast, LayerMasks.environmentMask, out float yGroundDistance, out Vector3 groundNormal, out bool hitSuccess, out bool aboveGround);

                        if (hitSuccess)
                        {
                            av.leftFootGroundYDistanceLast = yGroundDistance;
                            av.leftFootGroundNormalLast = groundNormal;

                            av.ikLBallFootGoalCached = av.ikLBallFootGoalCurrent;

                            groundedLeftHeight = av.ikLBallFootGoalCurrent.y - yGroundDistance;
                        }
                        else
                        {
                            // When the downward cast misses, the foot may be under the surface, so
                            // the cast goes up; the distance is stored negated and added instead,
                            // e.g. a goal at 1.0 hitting 0.3 above gives ground 1.3.
                            ReturnGroundYPosition(av.ikLBallFootGoalCurrent, Vector3.up, a.maxGroundHitRayCast, LayerMasks.environmentMask, out yGroundDistance, out groundNormal, out hitSuccess, out aboveGround);
                            if (hitSuccess)
                            {
                                av.leftFootGroundYDistanceLast = -yGroundDistance;
                                av.leftFootGroundNormalLast = groundNormal;

                                av.ikLBallFootGoalCached = av.ikLBallFootGoalCurrent;

                                groundedLeftHeight = av.ikLBallFootGoalCurrent.y + yGroundDistance;
                            }
                        }
                    }
                    else
                    {
                        // A grounded foot reuses the last measurement: cached goal height minus
                        // the signed distance, so 1.0 minus -0.3 still gives 1.3.
                        groundedLeftHeight = av.ikLBallFootGoalCached.y - av.leftFootGroundYDistanceLast;
                    }

                    if (!av.rightFootGrounded)
                    {
                        // The right foot follows the same down-then-up casting, with the
                        // environment-and-debris layer mask.
                        ReturnGroundYPosition(av.ikRBallFootGoalCurrent, Vector3.down, a.maxGroundHitRayCast, LayerMasks.environmentAndDebrisMask, out float yGroundDistance, out Vector3 groundNormal, out bool hitSuccess, out bool aboveGround);

                        if (hitSuccess)
                        {
                            av.rightFootGroundYDistanceLast = yGroundDistance;
                            av.rightFootGroundNormalLast = groundNormal;

                            av.ikRBallFootGoalCached = av.ikRBallFootGoalCurrent;

                            groundedRightHeight = av.ikRBallFootGoalCurrent.y - yGroundDistance;
                        }
                        else
                        {
                            ReturnGroundYPosition(av.ikRBallFootGoalCurrent, Vector3.up, a.maxGroundHitRayCast, LayerMasks.environmentAndDebrisMask, out yGroundDistance, out groundNormal, out hitSuccess, out aboveGround);

                            if (hitSuccess)
                            {
                                av.rightFootGroundYDistanceLast = -yGroundDistance;
                                av.rightFootGroundNormalLast = groundNormal;

                                av.ikRBallFootGoalCached = av.ikRBallFootGoalCurrent;

                                groundedRightHeight = av.ikRBallFootGoalCurrent.y + yGroundDistance;
                            }
                        }
                    }
                    else
                    {
                        // Grounded right foot reuses its cached goal and signed distance the same
                        // way.
                        groundedRightHeight = av.ikRBallFootGoalCached.y - av.rightFootGroundYDistanceLast;
                    }
                }
            }

            if (debugLog && av.debugIKLegs && a.ikFeetAdvancedOn)
            {
                Debug.Log("\nGround height right foot : " + groundedRightHeight.ToString() + " || left foot: " + groundedLeftHeight.ToString());
            }

            // When the ball of the foot sits lower than the heel, the difference is added to the
            // ground height so the heel does not sink: ball at 0.9 and heel at 1.0 give an offset
            // of 0.1.
            Vector3 ballFootDir = av.ikRBallFootGoal.position - av.ikRHeelFoot.position;
            Vector3 ballLFootDir = av.ikLBallFootGoal.position - av.ikLHeelFoot.position;

            float yOffsetHeelContact = ballFootDir.y < 0f ? Mathf.Abs(ballFootDir.y) : 0f;
            float yOffsetHeelContact1 = ballLFootDir.y < 0f ? Mathf.Abs(ballLFootDir.y) : 0f;

            if (a.ikFeetAdvancedOn)
            {
                // The advanced variant also pins grounded feet to the ground height; the plain one
                // only lifts goals that are below it.
                av.ikRBallFootGoalCurrent = RemoveFootGroundPenetration(av.ikRBallFootGoalCurrent, yOffsetHeelContact, groundedRightHeight, av.rightFootGrounded);
                av.ikLBallFootGoalCurrent = RemoveFootGroundPenetration(av.ikLBallFootGoalCurrent, yOffsetHeelContact1, groundedLeftHeight, av.leftFootGrounded);
            }
            else
            {
                av.ikRBallFootGoalCurrent = RemoveFootGroundPenetration(av.ikRBallFootGoalCurrent, groundedRightHeight);
                av.ikLBallFootGoalCurrent = RemoveFootGroundPenetration(av.ikLBallFootGoalCurrent, groundedLeftHeight);
            }

            if (a.ikFootLockStepStationaryTurning)
            {
                // While neither turning in place nor moving, the exported foot positions are
                // recorded as the idle stance.
                if (!av.isStationaryTurningCycleLast && !isMoving)
                {
                    av.lFootIdlePos = av.ikLBallFootExportedAnimation.position;
                    av.rFootIdlePos = av.ikRBallFootExportedAnimation.position;
                }

                // During a stationary turn the idle stance is rotated about the root by the wait
                // direction, and each foot goal blends from its captured origin toward that
                // rotated position by the animator's final-plant curve.
                if (av.isStationaryTurningCycleLast)
                {
                    float toRecoveryWt = av.animator.GetFloat(AnimParamsHashed.L_Foot_Final_Plant);
                    float toRecoveryWt1 = av.animator.GetFloat(AnimParamsHashed.R_Foot_Final_Plant);
                    Quaternion waitDirectionRot = Quaternion.LookRotation(av.waitTargetDirection, Vector3.up);
                    Vector3 lFootIdlePoseRot = (waitDirectionRot * (av.lFootIdlePos - av.rootJoint.position)) + av.rootJoint.position;
                    Vector3 rFootIdlePoseRot = (waitDirectionRot * (av.rFootIdlePos - av.rootJoint.position)) + av.rootJoint.position;

                    av.ikRBallFootGoalCurrent = ReturnLockSteppedForStationaryTurn(av, toRecoveryWt, av.ikLBallFootGoal.position, lFootIdlePoseRot, ref av.ikLFootCachedPosition);
                    av.ikLBallFootGoalCurrent = ReturnLockSteppedForStationaryTurn(av, toRecoveryWt1, av.ikRBallFootGoal.position, rFootIdlePoseRot, ref av.ikRFootCachedPosition);
                }
            }

            if(a.ikFeetAdvancedOn)
            {
                // Base foot blend step for this frame.
                float footDelta = deltaTime * a.mechIKFootBlendSpeed;

                av.ikRHyperExtension.localPosition = av.ikRFootExportedAnimation.localPosition;
                av.ikLHyperExtension.localPosition = av.ikLFootExportedAnimation.localPosition;

                av.ikRBallFootGoal.position = av.ikRBallFootGoalCurrent;
                av.ikRBallFootGoal.rotation = av.ikRBallFootExportedAnimation.rotation;

                // Distance from each thigh to its hyper-extension marker, which copies the
                // exported foot's local position.
                float rThighPosToRHyperExt = Vector3.Distance(av.ikFullBodyIK.references.rightThigh.position, av.ikRHyperExtension.position);
                float lThighPosToLHyperExt = Vector3.Distance(av.ikFullBodyIK.references.leftThigh.position, av.ikLHyperExtension.position);

                // Leg length is taken from the left calf and foot local offsets and used for both
                // legs.
                av.legHyperExtensionLimit = Mathf.Abs(av.ikFullBodyIK.references.leftCalf.localPosition.y) + Mathf.Abs(av.ikFullBodyIK.references.leftFoot.localPosition.y);

                // A leg counts as hyper-extended when the thigh-to-marker distance exceeds the leg
                // length minus the threshold.
                av.rightLegHyperExtended = av.legHyperExtensionLimit - a.legHyperExtensionThreshold < rThighPosToRHyperExt;
                av.leftLegHyperExtended = av.legHyperExtensionLimit - a.legHyperExtensionThreshold < lThighPosToLHyperExt;

                if (av.debugIKFeetAdvanced)
                {
                    if (av.rightLegHyperExtended)
                    {
                        Debug.DrawLine(av.ikFullBodyIK.references.rightThigh.position, av.ikRHyperExtension.position, Color.red);
                    }

                    if (av.leftLegHyperExtended)
                    {
                        Debug.DrawLine(av.ikFullBodyIK.references.leftThigh.position, av.ikLHyperExtension.position, Color.blue);
                    }
                }

                // An over-extended goal is shifted along the ankle-to-thigh direction by the limit
                // length.
                if (av.rightLegHyperExtended)
                {
                    Vector3 solvedPosition = SolveHyperExtension(av.ikRBallFootGoalCurrent, av.ikFullBodyIK.references.rightThigh.position, av.ikRHyperExtension.position, av.legHyperExtensionLimit - a.legHyperExtensionThreshold);
                    av.ikRBallFootGoalCurrent = solvedPosition;
                }

                if (av.leftLegHyperExtended)
                {
                    Vector3 solvedPosition = SolveHyperExtension(av.ikLBallFootGoalCurrent, av.ikFullBodyIK.references.leftThigh.position, av.ikLHyperExtension.position, av.legHyperExtensionLimit - a.legHyperExtensionThreshold);
                    av.ikLBallFootGoalCurrent = solvedPosition;
                }

                float deltaIKRFootDistance = Vector3.Distance(av.ikRBallFootGoalCurrent, av.rBallFoot.position);
                float deltaIKLFootDistance = Vector3.Distance(av.ikLBallFootGoalCurrent, av.lBallFoot.position);

                // Foot blending speeds up with distance: distance divided by distanceFootReduction
                // plus 1, e.g. 0.5 away with 0.25 reduction gives 3 times the base step; at
                // near-zero distance the multiplier is 1.
                av.deltaIKRFootDistanceMultiplier = UtilityMath.RoughlyEqual(deltaIKRFootDistance, 0f) ? 1f : deltaIKRFootDistance / a.distanceFootReduction + 1f;
                av.deltaIKLFootDistanceMultiplier = UtilityMath.RoughlyEqual(deltaIKLFootDistance, 0f) ? 1f : deltaIKLFootDistance / a.distanceFootReduction + 1f;

                av.ikRFootDelta = footDelta * av.deltaIKRFootDistanceMultiplier;
                av.ikLFootDelta = footDelta * av.deltaIKLFootDistanceMultiplier;

                // A foot stays locked at its last goal only while planted, not over-extended and
                // turning in place; otherwise it blends toward or snaps to the animated joint.
                av.ikRBallFootGoalCurrent = ReturnBallFootPositon(rightFootPlanted && !av.rightLegHyperExtended, av.isStationaryTurningCycleLast, av.ikRBallFootGoalCurrent, av.ikRBallFootGoalLast, av.ikRBallFootExportedAnimationLast, av.ikRBallFootExportedAnimation.position, av.ikRFootDelta, "right", av.debugIKLegs);
                av.ikLBallFootGoalCurrent = ReturnBallFootPositon(leftFootPlanted && !av.leftLegHyperExtended, av.isStationaryTurningCycleLast, av.ikLBallFootGoalCurrent, av.ikLBallFootGoalLast, av.ikLBallFootExportedAnimationLast, av.ikLBallFootExportedAnimation.position, av.ikLFootDelta, "left", av.debugIKLegs);
            }

            if(debugLog)
            {
                if (av.debugFootPlacement)
                {
                    if (rightFootPlanted)
                    {
                        Debug.Log("\nGoal Current R: " + av.ikRBallFootGoalCurrent.ToString());
                    }

                    if (leftFootPlanted)
                    {
                        Debug.Log("\nGoal Current L: " + av.ikLBallFootGoalCurrent.ToString());
                    }
                }
            }

            // The ball goals receive the final positions with the animated rotation, while the
            // foot effector targets copy the exported foot pose directly.
            av.ikRBallFootGoal.position = av.ikRBallFootGoalCurrent;
            av.ikRBallFootGoal.rotation = av.ikRBallFootExportedAnimation.rotation;

            av.ikFullBodyIK.solver.rightFootEffector.target.localPosition = av.ikRFootExportedAnimation.localPosition;
            av.ikFullBodyIK.solver.rightFootEffector.target.rotation = av.ikRFootExportedAnimation.rotation;

            av.ikLBallFootGoal.position = av.ikLBallFootGoalCurrent;
            av.ikLBallFootGoal.rotation = av.ikLBallFootExportedAnimation.rotation;

            av.ikFullBodyIK.solver.leftFootEffector.target.localPosition = av.ikLFootExportedAnimation.localPosition;
            av.ikFullBodyIK.solver.leftFootEffector.target.rotation = av.ikLFootExportedAnimation.rotation;

            // Stored for the next frame's lock and blend decisions in ReturnBallFootPositon.
            av.ikRBallFootGoalLast = av.ikRBallFootGoalCurrent;
            av.ikLBallFootGoalLast = av.ikLBallFootGoalCurrent;

            av.ikRBallFootExportedAnimationLast = av.ikRBallFootExportedAnimation.position;
            av.ikLBallFootExportedAnimationLast = av.ikLBallFootExportedAnimation.position;

            // The cached offsets are added to each effector's position offset before the final
            // solve, so they apply to this solve.
            av.ikFullBodyIK.solver.bodyEffector.positionOffset += av.ikFullBodyIK.solver.bodyEffector.positionOffsetCache;

            av.ikFullBodyIK.solver.leftFootEffector.positionOffset += av.ikFullBodyIK.solver.leftFootEffector.positionOffsetCache;
            av.ikFullBodyIK.solver.rightFootEffector.positionOffset += av.ikFullBodyIK.solver.rightFootEffector.positionOffsetCache;

            av.ikFullBodyIK.solver.leftThighEffector.positionOffset += av.ikFullBodyIK.solver.leftThighEffector.positionOffsetCache;
            av.ikFullBodyIK.solver.rightThighEffector.positionOffset += av.ikFullBodyIK.solver.rightThighEffector.positionOffsetCache;

            av.ikFullBodyIK.solver.leftHandEffector.positionOffset += av.ikFullBodyIK.solver.leftHandEffector.positionOffsetCache;
            av.ikFullBodyIK.solver.rightHandEffector.positionOffset += av.ikFullBodyIK.solver.rightHandEffector.positionOffsetCache;

            av.ikFullBodyIK.solver.leftShoulderEffector.positionOffset += av.ikFullBodyIK.solver.leftShoulderEffector.positionOffsetCache;
            av.ikFullBodyIK.solver.rightShoulderEffector.positionOffset += av.ikFullBodyIK.solver.rightShoulderEffector.positionOffsetCache;

            // Second full-body solve, now with the frame's foot goals and offsets.
            av.ikFullBodyIK.solver.Update();

            // Tells the animator which side's equipment is in use this frame.
            av.animator.SetBool(AnimParamsHashed.rWeaponInUse, isRightSide);
            av.animator.SetBool(AnimParamsHashed.lWeaponInUse, isLeftSide);

            // Rig palm transforms copy the solved weapon palm poses.
            av.rWeaponParentSpaceRigPalm.position = av.rWeaponParentSpacePalm.position;
            av.rWeaponParentSpaceRigPalm.rotation = av.rWeaponParentSpacePalm.rotation;

            av.lWeaponParentSpaceRigPalm.position = av.lWeaponParentSpacePalm.position;
            av.lWeaponParentSpaceRigPalm.rotation = av.lWeaponParentSpacePalm.rotation;

            bool drawRight = isRightSide || (isLeftSide && !isShield);
            bool drawLeft = isRightPart && !isHeavyWeight && !isLightRight && !isRightMeele;
            // Both hands skip holstering when the right part is of none of the light, heavy or
            // melee classes and the left part is not a shield; for example a lightweight-tagged
            // right firearm with a left firearm keeps both weapons in hand.
            bool skipUnholster = drawLeft && isLeftPart && !isShield;

            // Outside a crash the palm-local weapon pose is recorded; during a crash it is
            // restored each frame, so weapons stay where they were held.
            if (!actor.isCrashing)
            {
                av.rPalmWeaponJointLocalPositionLast = av.rWeaponJointPalmLocal.localPosition;
                av.rPalmWeaponJointLocalRotationLast = av.rWeaponJointPalmLocal.localRotation;

                av.lPalmWeaponJointLocalPositionLast = av.lWeaponJointPalmLocal.localPosition;
                av.lPalmWeaponJointLocalRotationLast = av.lWeaponJointPalmLocal.localRotation;
            }
            else
            {
                av.rWeaponJointPalmLocal.localPosition = av.rPalmWeaponJointLocalPositionLast;
                av.rWeaponJointPalmLocal.localRotation = av.rPalmWeaponJointLocalRotationLast;

                av.lWeaponJointPalmLocal.localPosition = av.lPalmWeaponJointLocalPositionLast;
                av.lWeaponJointPalmLocal.localRotation = av.lPalmWeaponJointLocalRotationLast;
            }

            if (isRightPart)
            {
                //Control right arm and hands
                if (debugLog)
                {
                    if (av.debugHolster)
                    {
                        Debug.Log("\nR holster before lshield check: " + rightHandState.ToString());
                    }
                }

                // Melee weapons use their own holster transform on each side.
                Transform rightHolster = isRightMeele ? av.rMeleeParentSpaceHolster : av.rWeaponParentSpaceHolster;

                // Heavyweight, skip-holster and shield setups always keep the right weapon in
                // hand, whatever the animator phase.
                rightHandState = isHeavyWeight || skipUnholster || isShield ? CombatMechHandState.unholstered : rightHandState;

                if (debugLog)
                {
                    if (av.debugHolster)
                    {
                        Debug.Log("\nR holster after lshield check: " + rightHandState.ToString());
                    }
                }

                // Settled states are applied directly.
                if (rightHandState == CombatMechHandState.holstered || rightHandState == CombatMechHandState.unholstered)
                {
                    av.mechRightHandState = rightHandState;
                }
                else if(rightHandState == CombatMechHandState.unholstering || rightHandState == CombatMechHandState.holstering)
                {
                    // A transitional state is resolved to holstered or unholstered once the
                    // animated holster weight reaches that end; otherwise it stays transitional
                    // and the weapon is interpolated below.
                    if(canHolsterRight)
                    {
                        av.mechRightHandState = CombatMechHandState.holstered;
                    }
                    else if(canUnholsterRight)
                    {
                        av.mechRightHandState = CombatMechHandState.unholstered;
                    }
                    else
                    {
                        av.mechRightHandState = rightHandState;
                    }
                }

                if (debugLog)
                {
                    if (av.debugHolster)
                    {
                        Debug.Log("\nR holster after anim state check: " + rightHandState.ToString());
                    }
                }

                if (av.mechRightHandState == CombatMechHandState.unholstered)
                {
                    if (debugLog)
                    {
                        if (av.debugHolster)
                        {
                            Debug.Log("R weapon unholstered and active");
                        }
                    }

                    //Right hand weapon transform
                    av.rWeaponTransformGoalPos = av.rWeaponJointPalmLocal.position;
                    av.rWeaponTransformGoalRot = av.rWeaponJointPalmLocal.rotation;
                }
                else if (av.mechRightHandState == CombatMechHandState.holstered)
                {
                    if (debugLog)
                    {
                        if (av.debugHolster)
                        {
                            Debug.Log("R weapon holstered");
                        }
                    }

                    av.rWeaponTransformGoalPos = rightHolster.position;
                    av.rWeaponTransformGoalRot = rightHolster.rotation;
                }
                else if (av.mechRightHandState == CombatMechHandState.unholstering || av.mechRightHandState == CombatMechHandState.holstering)
                {
                    if (debugLog)
                    {
                        if (av.debugHolster)
                        {
                            Debug.Log("R weapon lerping to target");
                        }
                    }

                    //If holstering or unholstering, transit between two points
                    Vector3 holsterStart = isRightSide ? av.rWeaponJointPalmLocal.position : rightHolster.position;
                    Quaternion holsterStartRot = isRightSide ? av.rWeaponJointPalmLocal.rotation : rightHolster.rotation;

                    Vector3 holsterEndPos = isRightSide ? rightHolster.position : av.rWeaponJointPalmLocal.position;
                    Quaternion holsterEndRot = isRightSide ? rightHolster.rotation : av.rWeaponJointPalmLocal.rotation;

                    // Both branches give the same placement: the weapon sits rightHolsterWt of the
                    // way from palm to holster. With the weight at 0.25 the weapon is a quarter of
                    // the way toward the holster.
                    var rEquipWeight = isRightSide ? 1 - rightHolsterWt : rightHolsterWt;

                    if (debugLog)
                    {
                        if (av.debugHolster)
                        {
                            Debug.Log("R weapon lerping to target");
                            Debug.Log("lerpAmount: " + rEquipWeight.ToString());

                            if (isRightSide)
                            {
                                Debug.Log("Unholstering");
                            }
                            else
                            {
                                Debug.Log("Holstering");
                            }
                        }
                    }

                    av.rWeaponTransformGoalPos = Vector3.Lerp(holsterEndPos, holsterStart, rEquipWeight);
                    av.rWeaponTransformGoalRot = Quaternion.Lerp(holsterEndRot, holsterStartRot, rEquipWeight);
                }

                // The weapon transform is written every frame from the goal chosen above.
                av.rWeaponTransform.position = av.rWeaponTransformGoalPos;
                av.rWeaponTransform.rotation = av.rWeaponTransformGoalRot;
            }

            if (isLeftPart)
            {
                //Control left arm and hands
                Transform leftHolster = isLeftMeele ? av.lMeleeParentSpaceHolster : av.lWeaponParentSpaceHolster;
                
                // Left weapon stays in hand for skip-holster and shield setups.
                leftHandState = skipUnholster || isShield ? CombatMechHandState.unholstered : leftHandState;

                if (leftHandState == CombatMechHandState.holstered || leftHandState == CombatMechHandState.unholstered)
                {
                    av.mechLeftHandState = leftHandState;
                }
                else if(leftHandState == CombatMechHandState.unholstering || leftHandState == CombatMechHandState.holstering)
                {
                    // Transitional left states resolve to their end once the left holster weight
                    // reaches 1 or 0.
                    if(canHolsterLeft)
                    {
                        av.mechLeftHandState = CombatMechHandState.holstered;
                    }
                    else if(canUnholsterLeft)
                    {
                        av.mechLeftHandState = CombatMechHandState.unholstered;
                    }
                    else
                    {
                        av.mechLeftHandState = leftHandState;
                    }
                }

                if (av.mechLeftHandState == CombatMechHandState.holstered)
                {
                    av.lWeaponTransformGoalPos = leftHolster.position;
                    av.lWeaponTransformGoalRot = leftHolster.rotation;
                }
                else if (av.mechLeftHandState == CombatMechHandState.unholstered)
                {
                    av.lWeaponTransformGoalPos = av.lWeaponJointPalmLocal.position;
                    av.lWeaponTransformGoalRot = av.lWeaponJointPalmLocal.rotation;
                }
                else if (av.mechLeftHandState == CombatMechHandState.unholstering || av.mechLeftHandState == CombatMechHandState.holstering)
                {
                    //If holstering or unholstering, transit between two points
                    Vector3 holsterStart = isLeftSide ? av.lWeaponJointPalmLocal.position : leftHolster.position;
                    Quaternion holsterStartRot = isLeftSide ? av.lWeaponJointPalmLocal.rotation : leftHolster.rotation;

                    Vector3 holsterEndPos = isLeftSide ? leftHolster.position : av.lWeaponJointPalmLocal.position;
                    Quaternion holsterEndRot = isLeftSide ? leftHolster.rotation : av.lWeaponJointPalmLocal.rotation;

                    // As on the right, both branches place the weapon leftHolsterWt of the way
                    // from palm to holster.
                    var lEquipWeight = isLeftSide ? 1 - leftHolsterWt : leftHolsterWt;
                    av.lWeaponTransformGoalPos = Vector3.Lerp(holsterEndPos, holsterStart, lEquipWeight);
                    av.lWeaponTransformGoalRot = Quaternion.Lerp(holsterEndRot, holsterStartRot, lEquipWeight);
                }

                av.lWeaponTransform.position = av.lWeaponTransformGoalPos;
                av.lWeaponTransform.rotation = av.lWeaponTransformGoalRot;
            }

            // Debug check: logs animator state when the shield transform drifts from the rig palm
            // by more than the squared threshold while standing and after combat loading.
            if (isShield && av.debugShieldDrift)
            {
                var shieldDriftPosApprox = av.lWeaponParentSpaceRigPalm.position - av.lWeaponTransform.position;
                bool shieldDrift = shieldDriftPosApprox.sqrMagnitude > a.shieldDriftDebugSqrThreshold;
                bool combatReady = IDUtility.IsGameState("combat");
                bool combatLoadPassed = !Contexts.sharedInstance.persistent.isCombatLoading;

                if ((shieldDrift && av.mechStanding) && combatLoadPassed)
                {
                    int animState = av.animator.GetInteger(AnimParamsHashed.audioAnimStateIndex);

                    float animSlideIntensity = av.animator.GetFloat(AnimParamsHashed.slidingIntensity);
                    float animSlideParallel = av.animator.GetFloat(AnimParamsHashed.slidingParallel);
                    float animSlideLateral = av.animator.GetFloat(AnimParamsHashed.slidingLateral);

                    float curMovementSpeed = av.animator.GetFloat(AnimParamsHashed.currentMovementSpeedDamped);
                    float maxMovementSpeed = av.animator.GetFloat(AnimParamsHashed.speedLimit);

                    bool slidingAnim = av.animator.GetBool(AnimParamsHashed.isSliding);
                    bool limpingAnim = av.animator.GetBool(AnimParamsHashed.isLimping);

                    bool bracingAnim = av.animator.GetBool(AnimParamsHashed.isBracing);
                    
                    float animBraceParallel = av.animator.GetFloat(AnimParamsHashed.braceParallel);
                    float animBraceLateral = av.animator.GetFloat(AnimParamsHashed.braceLateral);

                    var animStateEnumVal = (audioAnimState)animState;
                    var stateString = animStateEnumVal.ToString();

                    if (debugLog)
                    {
                        Debug.Log("\nAnim state: " + stateString);

                        var slidingString = slidingAnim ? "is" : "isn't";
                        var slidingAddendum = slidingAnim ? " slidingIntensity " + animSlideIntensity.ToString() + " slidingParallel " + animSlideParallel.ToString() + " slidingLateral: " + animSlideLateral.ToString() : "";

                        var bracingString = bracingAnim ? "is" : "isn't";
                        var bracingAddendum = bracingAnim ? " braceParallel " + animBraceParallel.ToString() + " braceLateral: " + animBraceLateral.ToString() : "";

                        var unitID = actor.id.id;

                        Debug.Log("\nUnit id: " + unitID.ToString());
                        Debug.Log("\nRight Equipment in use: " + isRightSide.ToString() + " Left Equipment in use: " + isLeftSide.ToString());
                        Debug.Log("\nBracing info: " + bracingString + " bracing || " + bracingAddendum);
                        Debug.Log("\nSliding info: " + slidingString + " sliding || " + slidingAddendum);
                        Debug.Log("\nMoving: " + isMoving.ToString() + " || Limping: " + limpingAnim.ToString());
                        Debug.Log("\ncurrentMovementSpeedDamped: " + curMovementSpeed.ToString() + " speedLimit || " + maxMovementSpeed.ToString());
                        Debug.Log("\nAnim state: " + stateString);
                        Debug.LogError("\nShield has Drifted, check console for info on animator state");
                    }
                }
            }

            // Counts down frames; when the count reaches zero the puppet's blend time returns to
            // 0.1.
            if (av.framesWithoutBlend > 0)
            {
                av.framesWithoutBlend--;
                if (av.framesWithoutBlend <= 0)
                {
                    av.puppet.blendTime = 0.1f;
                }
            }

            // Manual animator step for the late pass when that mode is enabled.
            if (animatorUpdateLate)
            {
                av.animator.Update(deltaTime);
            }
        }

        /// <summary>
        /// Sets the late-pass request, then updates every mech with the simulation delta. The
        /// collected list is not read, and non-functional units take UpdateUnit's early exit
        /// because updateNonFunctional is left false.
        /// </summary>
        protected override void Execute(List<CombatEntity> entities)
        {
            lateExecuteRequested = true;

            var actors = mechCollector.GetEntities(entityBuffer);
            float deltaTime = combatContext.simulationDeltaTime.f;
            float simulationTime = combatContext.simulationTime.f;
            float simulationSpeed = combatContext.simulationTimeScale.f;

            for (int i = 0; i < actors.Count; i++)
            {
                var actor = actors[i];
                UpdateUnit(actor, deltaTime, simulationTime, simulationSpeed);
            }
        }

        /// <summary>
        /// First per-unit pass, run before LateUpdateUnit. After early exits it writes movement,
        /// jump, injury, dash and melee parameters, resolves equipment indices and holster speed
        /// flags, detects chained actions and the equipment stage, blends weapon and idle layers,
        /// then handles banking, sliding, stopping, idle breaks, torso twist and recoil. Wrecked or
        /// (unless forced) non-functional units only have their hand IK zeroed, and crashing units
        /// stop after the sliding block.
        /// </summary>
        public static void UpdateUnit(CombatEntity actor, float deltaTime, float simulationTime, float simulationSpeed, bool updateNonFunctional = false)
        {
            if (!actor.hasMechAnimationView)
                return;

            if (actor.isHidden)
                return;

            var a = Data.DataShortcuts.anim;

            // The view itself is checked before its gameObject is read.
            if(actor.mechAnimationView.view == null || actor.mechAnimationView.view.gameObject == null)
            {
                // Units whose view or game object is gone are skipped.
                return;
            }

            var av = actor.mechAnimationView.view;

            if (av == null || av.visual == null)
                return;

            // pauseUpdates freezes the view in this pass too.
            if (av.pauseUpdates)
                return;

            var person = actor.GetLinkedPersistentEntity();
            if (person == null)
                return;

            // In crash debugging the animator receives the wrecked, destroyed and crashing flags
            // directly.
            if (av.debugCrashing)
            {
                av.animator.SetBool(AnimParamsHashed.isWrecked, person.isWrecked);
                av.animator.SetBool(AnimParamsHashed.isDestroyed, person.isDestroyed);
                av.animator.SetBool(AnimParamsHashed.isCrashing, actor.isCrashing);
            }

            // Hand effectors and the left bend constraint are zeroed so a disabled unit's arms
            // fall back to pure animation; the manual animator step still runs when enabled.
            if (person.isWrecked || (!person.isFunctional && !updateNonFunctional))
            {
                av.ikFullBodyIK.solver.rightHandEffector.positionWeight = 0f;
                av.ikFullBodyIK.solver.rightHandEffector.rotationWeight = 0f;
                av.ikFullBodyIK.solver.leftHandEffector.positionWeight = 0f;
                av.ikFullBodyIK.solver.leftHandEffector.rotationWeight = 0f;
                av.ikFullBodyIK.solver.leftArmChain.bendConstraint.weight = 0f;

                if (animatorUpdateMain) { av.animator.Update(deltaTime); }

                return;
            }

            // Normal movement counts only when no melee action is current.
            bool standardMovementIsActive = actor.hasCurrentMovementAction && !actor.hasCurrentMeleeAction;
            bool meleeReacedOptimallyEarly = actor.hasUpcomingMovementAction && actor.hasCurrentMeleeAction;

            // When a melee is current and a movement is upcoming, the time the movement starts
            // after the melee ends is movement countdown minus time left in the melee; with 1.0 s
            // of melee left and a countdown of 1.2 that is 0.2, compared against
            // movementFollowMeleeThreshold.
            if (meleeReacedOptimallyEarly && actor.currentMeleeAction != null && actor.upcomingMovementAction != null)
            {
                var meleeCurrent = actor.currentMeleeAction.actionID.GetActionEntity();
                var movementCounter = actor.upcomingMovementAction.countdown;

                if (meleeCurrent != null)
                {
                    var movementCounterStart = meleeCurrent.startTime.f + meleeCurrent.duration.f;
                    var upcomingMovementPastPoint = movementCounter - (movementCounterStart - simulationTime);
                    meleeReacedOptimallyEarly = upcomingMovementPastPoint < a.movementFollowMeleeThreshold;
                }
            }

            // A current melee action always counts as movement for the animator.
            if (actor.hasCurrentMeleeAction)
            {
                meleeReacedOptimallyEarly = true;
            }

            bool isMoving = standardMovementIsActive || meleeReacedOptimallyEarly;
            bool wasMovingLast = av.isMovingLast;

            // While crashing, moving depends on the puppet getting up and the last moving state;
            // the helper gets isMovingLast by reference only when the get-up state is zero.
            if (actor.isCrashing)
            {
                isMoving = (int)actor.puppetView.view.puppetBehaviour.getUpState != 0 && av.isMovingLast;

                if ((int)actor.puppetView.view.puppetBehaviour.getUpState == 0)
                {
                    av.SetBool(AnimParamsHashed.isMoving, isMoving, ref av.isMovingLast);
                }
                else
                {
                    av.SetBool(AnimParamsHashed.isMoving, isMoving, ref isMoving);
                }
            }
            else
            {
                // Outside a crash the parameter and the view's last state are set directly.
                av.animator.SetBool(AnimParamsHashed.isMoving, isMoving);
                av.isMovingLast = isMoving;
            }

            Vector3 vel = actor.velocity.v;
            float actorMoveMagnitude = vel.magnitude;

            // Full 3D speed is kept for later blends and the sliding/running parameters.
            av.movementDeltaMagnitudeLast = actorMoveMagnitude;

            Vector3 velFlat = actor.velocity.v.Flatten();
            float velFlatMag = velFlat.magnitude;

            // Damped SetFloat lets the animator smooth the flattened speed over paramDampenValue
            // seconds.
            av.animator.SetFloat(AnimParamsHashed.currentMovementSpeedFlattened, velFlatMag, a.paramDampenValue, deltaTime);
            av.currentMovementSpeedFlattened = velFlatMag;

            av.velocityNormalized = actor.velocity.v.normalized;

            av.SetFloat(AnimParamsHashed.currentMovementSpeed, actorMoveMagnitude, ref av.currentMovementSpeedLast);
            av.animator.SetFloat(AnimParamsHashed.currentMovementSpeedDamped, actorMoveMagnitude, a.paramDampenValue, deltaTime);
            float maxSpeed = actor.movementSpeedCurrent.f;
            // Speed as a fraction of the unit's current maximum movement speed; it feeds the
            // normalized-speed parameter, quick-turn check and, if enabled, the speed multiplier.
            float normalizedVelocity = actorMoveMagnitude / maxSpeed;
            float moveSpeedBlend = enableSmoothDamping ? normalizedVelocity : 1f;
            // The minimum-speed check uses horizontal speed only.
            bool viableSpeed = (velFlatMag / maxSpeed) > a.minViableSpeedRatio;

            av.animator.SetBool(AnimParamsHashed.aboveMinViableSpeed, viableSpeed);
            av.animator.SetFloat(AnimParamsHashed.speedLimit, maxSpeed);
            av.animator.SetFloat(AnimParamsHashed.speedNormalized, normalizedVelocity);
            // Quick turns are allowed only strictly between the minimum and maximum normalized
            // speeds.
            bool quickTurnable = normalizedVelocity < a.maxNormalizedSpeedQuickTurn && normalizedVelocity > a.minNormalizedSpeedQuickTurn;

            av.animator.SetBool(AnimParamsHashed.quickTurnWarranted, quickTurnable);

            if (av.debugSpeed)
            {
                Debug.Log("\nNormalized speed: " + normalizedVelocity.ToString());
            }

            av.SetFloat(AnimParamsHashed.movementSpeedMultiplier, moveSpeedBlend, ref av.movementSpeedMultiplierLast);

            var torsoForward = actor.rotation.q * Vector3.forward;

            var velocity = actor.velocity.v;
            var velNormalized = velocity / maxSpeed;
            var inputDirection = actor.targetFacing.v;
            var navLink = actor.hasNavigationLinkCurrent ? actor.navigationLinkCurrent : null;

            bool hasNavLink = navLink != null;
            // The navigation link's enum becomes jumpType; a missing link gives 0 and link ID -1.
            var jumpType = hasNavLink ? (int)navLink.e : 0;
            var linkID = hasNavLink ? navLink.id : -1;

            // A different link ID from last frame marks a new link.
            bool isNewJump = linkID != av.linkIDLast;

            // Scripted departure links are treated as no jump.
            if (jumpType == (int)JumpType.NavScriptedDeparture)
            {
                jumpType = 0;
            }

            // isNewJump is only raised here, for a changed link with a real jump type.
            if (isNewJump && jumpType != 0)
            {
                av.animator.SetBool(AnimParamsHashed.isNewJump, true);
            }

            av.linkIDLast = linkID;
            av.SetInteger(AnimParamsHashed.jumpType, jumpType, ref av.jumpTypeLast);
            av.animator.SetInteger(AnimParamsHashed.linkID, linkID);

            bool injuryPresent = false;
            // Injury comes from the part in the "secondary" socket being non-functional or
            // wrecked.
            EquipmentEntity injuredParent = EquipmentUtility.GetPartInUnit(person, "secondary");
            if (injuredParent != null)
            {
                if (!injuredParent.isFunctional || injuredParent.isWrecked)
                {
                    injuryPresent = true;
                }
            }

            float animLayerBlendSpeed = deltaTime * a.animLayerBlendSpeed;
            float injuredIntensityAnim = av.animator.GetFloat(AnimParamsHashed.injuredIntensity);
            float injuredIntensity = injuryPresent ? 1f : 0f;

            // The intensity starts from the animator's current value and moves toward 0 or 1 at
            // animLayerBlendSpeed per second, driving the parameter and layers 1 and 8 together.
            if (!injuredIntensity.RoughlyEqual(injuredIntensityAnim))
            {
                injuredIntensity = Mathf.MoveTowards(injuredIntensityAnim, injuredIntensity, animLayerBlendSpeed);
            }

            av.animator.SetFloat(AnimParamsHashed.injuredIntensity, injuredIntensity);
            av.animator.SetLayerWeight(1, injuredIntensity);
            av.animator.SetLayerWeight(8, injuredIntensity);

            av.animator.SetBool(AnimParamsHashed.isLimping, injuryPresent);

            bool unitIsSelected;
            if (Contexts.sharedInstance.combat.hasUnitSelected)
            {
                unitIsSelected = Contexts.sharedInstance.combat.unitSelected.id == actor.id.id;
            }
            else
            {
                unitIsSelected = false;
            }

            ActionEntity upcomingDash = null;
            if (actor.hasUpcomingDashAction)
            {
                upcomingDash = actor.upcomingDashAction.actionID.GetActionEntity();
            }

            ActionEntity meleeAction = null;
            if (actor.hasUpcomingMeleeAction)
            {
                meleeAction = actor.upcomingMeleeAction.actionID.GetActionEntity();
            }

            EquipmentEntity meleeActionPart = GetActionPart(meleeAction);
            ActionEntity meleeActionNext = null;
            if (actor.hasUpcomingMeleeAction)
            {
                meleeActionNext = actor.upcomingMeleeAction.actionID.GetActionEntity();
            }
            EquipmentEntity meleeActionNextMelee = null;
            // The dash-to-melee transition part is only resolved once the upcoming melee is within
            // dashToMeleeTransitionMaxLength seconds.
            if(meleeActionNext == null || actor.upcomingMeleeAction.countdown > a.dashToMeleeTransitionMaxLength)
            {
                meleeActionNextMelee = null;
            }
            else
            {
                meleeActionNextMelee = GetActionPart(meleeActionNext);
            }

            // Either an upcoming melee or an upcoming dash inside the anticipation window raises
            // isDashUpcoming.
            if ((meleeAction != null && actor.upcomingMeleeAction.countdown < a.animationLengthDashAnticipation) || (upcomingDash != null && actor.upcomingDashAction.countdown < a.animationLengthDashAnticipation))
            {
                av.SetBool(AnimParamsHashed.isDashUpcoming, true, ref av.isDashUpcomingLast);
            }
            else
            {
                av.SetBool(AnimParamsHashed.isDashUpcoming, false, ref av.isDashUpcomingLast);
            }

            ActionEntity currentDash = null;
            if (actor.hasCurrentDashAction)
            {
                currentDash = actor.currentDashAction.actionID.GetActionEntity();
            }

            ActionEntity currentMelee = null;
            if (actor.hasCurrentMeleeAction)
            {
                currentMelee = actor.currentMeleeAction.actionID.GetActionEntity();
            }

            EquipmentEntity meleeActionPartDouble = GetActionPart(currentMelee);

            float rightSideMeleeDash = 0f;

            // The upcoming and transition flags only apply while no melee is current.
            bool isMeleeUpcoming = meleeAction != null && currentMelee == null;
            bool isMeleeTransition = meleeActionNextMelee != null && currentMelee == null;

            av.animator.SetBool(AnimParamsHashed.isMeleeUpcoming, isMeleeUpcoming);
            av.animator.SetBool(AnimParamsHashed.transitionDashToMelee, isMeleeTransition);

            bool transitionOutOfDash = false;

            // A current dash takes precedence over a current melee.
            if (currentDash != null)
            {
                var startTime = currentDash.startTime.f;
                var dashProgression = simulationTime - startTime;
                float dashProgress = dashProgression / currentDash.duration.f;

                int dashStage = currentDash.executionStage.i;

                // Transition out starts when the remaining dash time drops below the threshold: a
                // 2 s dash 1.8 s in has 0.2 s left, which is under a 0.3 threshold.
                transitionOutOfDash = currentDash.duration.f - dashProgression < a.transitionOutOfDashThreshold;

                // The main stage raises isDashingIn and clears the any-state flag; the finishing
                // stage lowers isDashingIn.
                if (dashStage == (int)MovementDashStage.Main)
                {
                    av.SetBool(AnimParamsHashed.isDashingIn, true, ref av.isDashingInLast);
                    av.dashAnyStatePossibleLast = false;
                }
                else if (dashStage == (int)MovementDashStage.Finishing)
                {
                    av.SetBool(AnimParamsHashed.isDashingIn, false, ref av.isDashingInLast);
                }
            }
            else if (currentMelee != null)
            {
                var startTime = currentMelee.startTime.f;
                var durationTime = currentMelee.duration.f;

                var durationStart = durationTime + startTime;

                var meleeProgression = simulationTime - startTime;
                // Fraction of the melee elapsed, sent to the animator each frame.
                float meleeProgress = meleeProgression / durationTime;

                int meleeStage = currentMelee.executionStage.i;

                av.animator.SetFloat(AnimParamsHashed.meleeNormalizedProgression, meleeProgress);

                if (meleeStage == (int)MovementDashStage.Main)
                {
                    // During the main stage the attack side and animation variant are sent and
                    // further melee transitions blocked.
                    rightSideMeleeDash = currentMelee.movementMeleeAttacker.isOffsetRight ? 1f : 0f;
                    av.animator.SetFloat(AnimParamsHashed.isRightSideMelee, rightSideMeleeDash);

                    av.meleePossibleLast = false;

                    int animationVariant = currentMelee.movementMeleeAttacker.animationVariant;
                    // Without a resolved part the variant comes from movement speed when fallbacks
                    // are enabled: above the light threshold 0, above the medium threshold 1,
                    // otherwise 2; with fallbacks off it is always 2.
                    if(meleeActionPartDouble == null)
                    {
                        if(PhantomBrigade.Data.DataShortcuts.sim.meleeFallbackVariantsUsed)
                        {
                            var mechVel = actor.movementSpeedCurrent.f;
                            if(mechVel > a.meleeSpeedThresholdLight)
                            {
                                animationVariant = 0;
                            }
                            else if(mechVel > a.meleeSpeedThresholdMedium)
                            {
                                animationVariant = 1;
                            }
                            else
                            {
                                animationVariant = 2;
                            }
                        }
                        else
                        {
                            animationVariant = 2;
                        }
                    }

                    av.SetFloat(AnimParamsHashed.meleeAnimationVariant, animationVariant, ref av.meleeAnimationVariantLast);
                    av.SetBool(AnimParamsHashed.isMeleeAttacker, true, ref av.isMeleeAttackerLast);
                }
                else if (meleeStage == 3)
                {
                    av.SetBool(AnimParamsHashed.isMeleeAttacker, false, ref av.isMeleeAttackerLast);
                }

                // Strike timing depends on whether the attack used a part; the strike begins once
                // progress reaches the x of the chosen range.
                Vector2 clipRange = currentMelee.movementMeleeAttacker.partUsed ? a.meleeAnimationTimingsStandard : a.meleeAnimationTimingsFallback;
                bool meleeShouldStrike = meleeProgress >= clipRange.x;

                // The lunge effect fires only on the frame the strike starts.
                if(av.isMeleeCurrentlyStriking != meleeShouldStrike)
                {
                    av.isMeleeCurrentlyStriking = meleeShouldStrike;
                    if(meleeShouldStrike)
                    {
                        av.visual.vfx.OnMeleeLungeStart();
                    }
                }

                av.animator.SetBool(AnimParamsHashed.isMeleeCurrentlyStriking, meleeShouldStrike);
            }
            else
            {
                av.SetBool(AnimParamsHashed.isDashingIn, false, ref av.isDashingInLast);
                av.SetBool(AnimParamsHashed.isMeleeAttacker, false, ref av.isMeleeAttackerLast);
                av.animator.SetBool(AnimParamsHashed.isMeleeCurrentlyStriking, false);
                av.isMeleeCurrentlyStriking = false;

                av.SetBool(AnimParamsHashed.dashAnyStatePossible, true, ref av.dashAnyStatePossibleLast);
                av.SetBool(AnimParamsHashed.meleePossible, true, ref av.meleePossibleLast);
            }

            av.SetBool(AnimParamsHashed.transitionOutOfDash, transitionOutOfDash, ref av.transitionOutOfDashLast);

            EquipmentIndex currentEquipmentActionIndex = EquipmentIndex.unarmed;
            EquipmentIndex nextEquipmentActionIndex = EquipmentIndex.unarmed;
            EquipmentIndex futureEquipmentActionIndex = EquipmentIndex.unarmed;

            ActionEntity currentEquipmentAction = null;
            if (actor.hasCurrentEquipmentAction)
            {
                currentEquipmentAction = actor.currentEquipmentAction.actionID.GetActionEntity();
            }

            EquipmentEntity currentEquipmentActionPart = GetActionPart(currentEquipmentAction);

            ActionEntity upcomingEquipmentAction = null;
            if (actor.hasUpcomingEquipmentAction)
            {
                upcomingEquipmentAction = actor.upcomingEquipmentAction.actionID.GetActionEntity();
            }

            EquipmentEntity upcomingEquipmentActionPart = null;

            // As in the late pass, the upcoming part is only resolved inside the firing-prep
            // window.
            if(upcomingEquipmentAction != null && actor.upcomingEquipmentAction.countdown <= a.animationLengthFiringPrep)
            {
                upcomingEquipmentActionPart = GetActionPart(upcomingEquipmentAction);
            }

            EquipmentEntity meleeActionNextMeleeNext = null;
            // The upcoming melee part is kept only when within upcomingMeleeThreshold seconds.
            if (meleeAction == null || actor.upcomingMeleeAction.countdown > a.upcomingMeleeThreshold)
            {
                meleeActionNextMeleeNext = null;
            }
            else
            {
                meleeActionNextMeleeNext = meleeActionPart;
            }

            ActionEntity upcomingWaitAction = null;
            if (actor.hasUpcomingWaitAction)
            {
                upcomingWaitAction = actor.upcomingWaitAction.actionID.GetActionEntity();
            }

            ActionEntity currentWaitAction = null;
            if (actor.hasCurrentWaitAction)
            {
                currentWaitAction = actor.currentWaitAction.actionID.GetActionEntity();
            }

            ActionEntity currentMovement = null;
            if (actor.hasCurrentMovementAction)
            {
                currentMovement = actor.currentMovementAction.actionID.GetActionEntity();
            }

            // These flags only mean an equipment action entity resolved for the upcoming or
            // current slot.
            bool hasUpcomingDashSustainedAction = upcomingEquipmentAction != null;
            bool hasCurrentDashSustainedAction = currentEquipmentAction != null;
            av.currentActionActive = hasCurrentDashSustainedAction;

            bool upcomingEquipmentIsActiveNow = currentWaitAction != null;
            bool isCurrentDash = currentMovement != null;

            bool upcomingEquipmentIsExists = upcomingWaitAction != null;

            bool rightHandEquipmentInUse = false;
            bool leftHandEquipmentInUse = false;

            bool isRightSideMelee = false;
            bool isLeftSideMelee = false;

            bool isDefensive = false;

            // Both in-use flags are still false at this point, so these lines clear the view's
            // upcoming side flags before they are recomputed below.
            bool isUpcomingLeft = leftHandEquipmentInUse;
            bool isUpcomingRight = rightHandEquipmentInUse;

            av.isUpcomingActionLeft = isUpcomingLeft;
            av.isUpcomingActionRight = isUpcomingRight;


            // The current equipment action is preferred over the upcoming one, and likewise for
            // melee.
            ActionEntity targetedAction = actor.hasCurrentEquipmentAction ? currentEquipmentAction :
                                            actor.hasUpcomingEquipmentAction ? upcomingEquipmentAction :
                                            null;

            ActionEntity meleeTarget = actor.hasCurrentMeleeAction ? currentMelee :
                                        actor.hasUpcomingMeleeAction ? meleeAction :
                                        null;

            bool hasTargetedAction = targetedAction != null;
            bool hasTargetedMelee = meleeTarget != null;

            // Time until the targeted action's first shot (start plus buffer): start 10, buffer
            // 0.5 and time 9.8 give 0.7. It is 0 when nothing is targeted.
            float targetedActionCountDown = hasTargetedAction ? targetedAction.startTime.f + a.targetedActionBuffer - simulationTime : 0f;
            float meleeCountDown = hasTargetedMelee ? meleeTarget.startTime.f - simulationTime : 0f;

            // Zero when nothing is upcoming, which the holster window check treats as already
            // within the window.
            float upcomingEquipmentCountDown = upcomingEquipmentAction != null ? actor.upcomingEquipmentAction.countdown : 0f;
            av.animator.SetFloat(AnimParamsHashed.upcomingEquipmentActionCountDown, upcomingEquipmentCountDown);

            if (av.debugMelee)
            {
                Debug.Log("\nmeleeCountDown: " + meleeCountDown.ToString());
                Debug.Log("\nDEBUG MELEE");
            }


            bool currentActionIsActive = false;

            // Firing window of the current action: with start 10, duration 3 and buffer 0.5 the
            // first shot is at 10.5, the last at 12.5, firing lasts 2 and the action ends at 13.
            if (hasCurrentDashSustainedAction)
            {
                float buffer = a.targetedActionBuffer;

                av.currentEquipmentStartTime = currentEquipmentAction.startTime.f;
                av.currentEquipmentFirstShotTime = currentEquipmentAction.startTime.f + buffer;
                av.currentEquipmentLastShotTime = currentEquipmentAction.startTime.f + currentEquipmentAction.duration.f - buffer;
                av.currentEquipmentFiringDurationTime = currentEquipmentAction.duration.f - 2 * buffer;
                av.currentEquipmentEndTime = currentEquipmentAction.startTime.f + currentEquipmentAction.duration.f;

                // The action is active strictly between first and last shot; its end time is
                // cached only during that span so it survives after the action ends.
                currentActionIsActive = simulationTime > av.currentEquipmentFirstShotTime && simulationTime < av.currentEquipmentLastShotTime;

                if(currentActionIsActive)
                {
                    av.currentEquipmentEndTimeCached = av.currentEquipmentEndTime;
                }
            }

            // Compares the current start with the start cached by SetEquipmentActionStage on the
            // previous call, so it must run before that method refreshes the cache later in this
            // pass; it is true on the first frame of a different action.
            av.newEquipmentAction = !av.currentEquipmentStartTime.RoughlyEqual(av.currentEquipmentStartTimeCached);
            av.currentActionActive = currentActionIsActive;

            // Index: left socket 1, or 3 when defensive; right socket 2; anything else 0. An
            // upcoming part in the prep window fills the next index and takes precedence over the
            // current part.
            if (upcomingEquipmentActionPart != null)
            {
                rightHandEquipmentInUse = upcomingEquipmentActionPart.partParentUnit.socket == "equipment_right";
                leftHandEquipmentInUse = upcomingEquipmentActionPart.partParentUnit.socket == "equipment_left";
                isDefensive = upcomingEquipmentActionPart.IsPartTaggedAs("type_defensive");

                int index = leftHandEquipmentInUse ? isDefensive ? 3 : 1
                                               : rightHandEquipmentInUse ? 2
                                               : 0;

                nextEquipmentActionIndex = (EquipmentIndex)index;
            }
            else if (currentEquipmentActionPart != null)
            {
                rightHandEquipmentInUse = currentEquipmentActionPart.partParentUnit.socket == "equipment_right";
                leftHandEquipmentInUse = currentEquipmentActionPart.partParentUnit.socket == "equipment_left";
                isDefensive = currentEquipmentActionPart.IsPartTaggedAs("type_defensive");

                var index = leftHandEquipmentInUse ? isDefensive ? 3 : 1
                                               : rightHandEquipmentInUse ? 2
                                               : 0;

                currentEquipmentActionIndex = (EquipmentIndex)index;

                // Sides are cached only while the current action is firing, so they describe the
                // last action that actually fired.
                if (currentActionIsActive)
                {
                    av.wasPreviousActionLeftCached = leftHandEquipmentInUse;
                    av.wasPreviousActionRightCached = rightHandEquipmentInUse;
                }
            }

            // View side flags are reset each frame and set independently from the current and
            // upcoming parts.
            av.isCurrentActionLeft = false;
            av.isCurrentActionRight = false;

            av.isUpcomingActionLeft = false;
            av.isUpcomingActionRight = false;

            if (upcomingEquipmentActionPart != null)
            {
                av.isUpcomingActionLeft = upcomingEquipmentActionPart.partParentUnit.socket == "equipment_left";
                av.isUpcomingActionRight = upcomingEquipmentActionPart.partParentUnit.socket == "equipment_right";
            }

            if (currentEquipmentActionPart != null)
            {
                av.isCurrentActionLeft = currentEquipmentActionPart.partParentUnit.socket == "equipment_left";
                av.isCurrentActionRight = currentEquipmentActionPart.partParentUnit.socket == "equipment_right";
            }

            // When a new action begins, the cached sides and end time of the one before become the
            // previous action's values used for chaining.
            if (av.newEquipmentAction)
            {
                av.wasPreviousActionLeft = av.wasPreviousActionLeftCached;
                av.wasPreviousActionRight = av.wasPreviousActionRightCached;

                av.previousEquipmentActionEndTime = av.currentEquipmentEndTimeCached;
            }

            // The near upcoming melee part decides the melee side; otherwise the current melee
            // part does.
            if (meleeActionNextMeleeNext != null)
            {
                isRightSideMelee = meleeActionPart.partParentUnit.socket == "equipment_right";
                isLeftSideMelee = meleeActionPart.partParentUnit.socket == "equipment_left";
            }
            else if (meleeActionPartDouble != null)
            {
                isRightSideMelee = meleeActionPartDouble.partParentUnit.socket == "equipment_right";
                isLeftSideMelee = meleeActionPartDouble.partParentUnit.socket == "equipment_left";
            }

            if (upcomingEquipmentAction != null)
            {
                float buffer = a.targetedActionBuffer;

                av.upcomingEquipmentStartTime = upcomingEquipmentAction.startTime.f;
                av.upcomingEquipmentFirstShotTime = upcomingEquipmentAction.startTime.f + buffer;
                av.upcomingEquipmentLastShotTime = upcomingEquipmentAction.startTime.f + upcomingEquipmentAction.duration.f - buffer;
                av.upcomingEquipmentFiringDurationTime = upcomingEquipmentAction.duration.f - 2 * buffer;
                av.upcomingEquipmentEndTime = upcomingEquipmentAction.startTime.f + upcomingEquipmentAction.duration.f;

                // Target ID 0 marks a point target; the location defaults to zero when there is no
                // targeted point.
                av.targetUpcomingCombatIDLast = upcomingEquipmentAction.hasTargetedEntity ? upcomingEquipmentAction.targetedEntity.combatID : 0;
                av.targetUpcomingCombatLocation = upcomingEquipmentAction.hasTargetedPoint ? upcomingEquipmentAction.targetedPoint.v : Vector3.zero;
            }

            if (currentEquipmentAction != null)
            {
                av.targetCurrentCombatIDLast = currentEquipmentAction.hasTargetedEntity ? currentEquipmentAction.targetedEntity.combatID : 0;
                av.targetCurrentCombatLocation = currentEquipmentAction.hasTargetedPoint ? currentEquipmentAction.targetedPoint.v : Vector3.zero;
            }

            if (av.debugMelee)
            {
                Debug.Log("\nrightMeleeInUse: " + isRightSideMelee.ToString());
                Debug.Log("\nleftMeleeInUse: " + isLeftSideMelee.ToString());
                Debug.Log("\nDEBUG MELEE");
            }

            // Getting equipment to holster if action requires different equipment than what's currently being used

            EquipmentEntity upcomingEquipmentActionHolster = null;
            // Uses a third window, holsterCheckBuffer, to decide which side must be drawn for the
            // upcoming action.
            if (upcomingEquipmentAction != null && actor.upcomingEquipmentAction.countdown <= a.holsterCheckBuffer)
            {
                upcomingEquipmentActionHolster = GetActionPart(upcomingEquipmentAction);
            }

            bool upcomingActionIsRightSide = false;
            bool upcomingActionIsLeftSide = false;
            if (upcomingEquipmentActionHolster != null)
            {
                upcomingActionIsRightSide = upcomingEquipmentActionHolster.partParentUnit.socket == "equipment_right";
                upcomingActionIsLeftSide = upcomingEquipmentActionHolster.partParentUnit.socket == "equipment_left";

                // isDefensive here still holds the value computed from the upcoming-or-current
                // part above.
                int index = upcomingActionIsLeftSide ? isDefensive ? 3 : 1
                                               : upcomingActionIsRightSide ? 2
                                               : 0;

                futureEquipmentActionIndex = (EquipmentIndex)index;
            }

            // The left socket, the optional left socket and the right socket; the right one is
            // held in a variable named for melee.
            EquipmentEntity equipmentParent = EquipmentUtility.GetPartInUnit(person, "equipment_left");
            EquipmentEntity optinalEquipmentParent = EquipmentUtility.GetPartInUnit(person, "optional_left");
            EquipmentEntity meleeEquipmentParent = EquipmentUtility.GetPartInUnit(person, "equipment_right");

            bool leftHasParent = equipmentParent != null;
            bool rightHasParent = meleeEquipmentParent != null;
            bool optionalHasParent = optinalEquipmentParent != null;

            bool leftPartIsWrecked = false;
            bool rightPartIsWrecked = false;

            if (leftHasParent)
            {
                // Same wrecked rule as the late pass: flagged wrecked and destruction progress
                // above 0.99, or the unit crashing.
                leftPartIsWrecked = equipmentParent.isWrecked && equipmentParent.hasDestructionProgress && equipmentParent.destructionProgress.f > 0.99f;

                if (actor.isCrashing)
                {
                    leftPartIsWrecked = true;
                }
            }

            if (rightHasParent)
            {
                rightPartIsWrecked = meleeEquipmentParent.isWrecked && meleeEquipmentParent.hasDestructionProgress && meleeEquipmentParent.destructionProgress.f > 0.99f;

                if (actor.isCrashing)
                {
                    rightPartIsWrecked = true;
                }
            }

            //Checking variants
            bool isShield = leftHasParent && equipmentParent.IsPartTaggedAs("type_defensive");
            bool hasMeleeRight = rightHasParent && meleeEquipmentParent.IsPartTaggedAs("type_melee");
            bool hasMeleeLeft = leftHasParent && equipmentParent.IsPartTaggedAs("type_melee");

            // Same class split as in the late pass: untagged right parts form one class and
            // heavyweight-tagged ones the other, both excluded by a left shield or right melee.
            bool rightSideHeavyWeapon = rightHasParent && !meleeEquipmentParent.IsPartTaggedAs("type_lightweight") && !meleeEquipmentParent.IsPartTaggedAs("type_heavyweight") && !isShield && !hasMeleeRight;
            bool rightExcessiveWeight = rightHasParent && meleeEquipmentParent.IsPartTaggedAs("type_heavyweight") && !isShield && !hasMeleeRight;
            bool isRightSideLightWeapon = rightHasParent && meleeEquipmentParent.IsPartTaggedAs("type_lightweight");
            bool isLeftSideLightWeapon = leftHasParent && equipmentParent.IsPartTaggedAs("type_lightweight");

            int equipmentActionIdleState = 0;
            // Later checks override earlier ones, so the order sets priority: heavyweight 5,
            // untagged class 4, defensive 3, right in use 2, left non-defensive 1. A right
            // heavyweight part with the left side in use still yields 5.
            if (leftHandEquipmentInUse && !isDefensive)
            {
                equipmentActionIdleState = 1;
            }
            if (rightHandEquipmentInUse)
            {
                equipmentActionIdleState = 2;
            }
            if (isDefensive)
            {
                equipmentActionIdleState = 3;
            }
            if (rightSideHeavyWeapon)
            {
                equipmentActionIdleState = 4;
            }
            if (rightExcessiveWeight)
            {
                equipmentActionIdleState = 5;
            }

            // Aiming starts once the countdown to the first shot drops below the intro duration; a
            // negative countdown, after the first shot, also passes.
            bool isAimingLeftIntro = !isDefensive && leftHandEquipmentInUse && targetedActionCountDown < a.animationFiringIntroDuration;
            bool isAimingRightIntro = rightHandEquipmentInUse && !rightSideHeavyWeapon && !rightExcessiveWeight && !hasMeleeRight && targetedActionCountDown < a.animationFiringIntroDuration;
            bool isAimingHeavy = rightHandEquipmentInUse && rightSideHeavyWeapon && targetedActionCountDown < a.animationFiringIntroDuration;
            bool isAimingExcessive = rightHandEquipmentInUse && rightExcessiveWeight && targetedActionCountDown < a.animationFiringIntroDuration;

            bool rArmStrike = isRightSideMelee && hasMeleeRight;
            bool lArmStrike = isLeftSideMelee && hasMeleeLeft;

            // Two windows on the upcoming countdown: quickHolsterBuffer for fast holstering and
            // immediateHolsterBuffer for immediate holstering.
            bool upcomingEquipmentSoon = upcomingEquipmentAction != null && actor.upcomingEquipmentAction.countdown < a.quickHolsterBuffer;
            bool upcomingEquipmentImmediately = upcomingEquipmentAction != null && actor.upcomingEquipmentAction.countdown < a.immediateHolsterBuffer;

            bool rightCurActive = currentEquipmentActionPart != null ? string.Equals(currentEquipmentActionPart.partParentUnit.socket, "equipment_right") : false;
            bool leftCurActive = currentEquipmentActionPart != null ? string.Equals(currentEquipmentActionPart.partParentUnit.socket, "equipment_left") : false;

            if (av.debugMelee)
            {
                Debug.Log("\nisStrikingMeleePrimary: " + rArmStrike.ToString());
                Debug.Log("\nisStrikingMeleeSecondary: " + lArmStrike.ToString());
                Debug.Log("\nDEBUG MELEE");
            }

            if (av.debugHolster)
            {
                Debug.Log("\nDebug melee holster");
            }
            if ((upcomingEquipmentAction != null) && av.debugHolster)
            {
                Debug.Log("\nThreshold: " + (a.quickHolsterBuffer - a.targetedActionBuffer).ToString() + "|| Action Countdown: " + actor.upcomingEquipmentAction.countdown.ToString());
            }


            bool holsterFast = false;
            bool holsterImmediate = false;


            // When the upcoming side's weapon is not yet in hand, the closer window picks
            // immediate, the wider one fast; outside both, both flags are cleared. The left block
            // runs second and can overwrite the right block's result.
            if (upcomingActionIsRightSide && av.mechRightHandState != CombatMechHandState.unholstered)
            {
                if (upcomingEquipmentImmediately)
                {
                    holsterImmediate = true;
                }
                else if (upcomingEquipmentSoon)
                {
                    holsterFast = true;
                }
                else
                {
                    holsterImmediate = false;
                    holsterFast = false;
                }
            }

            if (upcomingActionIsLeftSide && av.mechLeftHandState != CombatMechHandState.unholstered)
            {
                if (upcomingEquipmentImmediately)
                {
                    holsterImmediate = true;
                }
                else if (upcomingEquipmentSoon)
                {
                    holsterFast = true;
                }
                else
                {
                    holsterImmediate = false;
                    holsterFast = false;
                }
            }

            // A current action on a side whose weapon is not in hand always forces an immediate
            // holster swap.
            if ((rightCurActive && av.mechRightHandState != CombatMechHandState.unholstered) || (leftCurActive && av.mechLeftHandState != CombatMechHandState.unholstered))
            {
                holsterImmediate = true;
            }


            // An untagged right weapon turns a right firearm index into the heavy index for all
            // three slots.
            currentEquipmentActionIndex = (rightSideHeavyWeapon && currentEquipmentActionIndex == EquipmentIndex.rightFirearm) ? EquipmentIndex.heavy : currentEquipmentActionIndex;
            nextEquipmentActionIndex = (rightSideHeavyWeapon && nextEquipmentActionIndex == EquipmentIndex.rightFirearm) ? EquipmentIndex.heavy : nextEquipmentActionIndex;
            futureEquipmentActionIndex = (rightSideHeavyWeapon && futureEquipmentActionIndex == EquipmentIndex.rightFirearm) ? EquipmentIndex.heavy : futureEquipmentActionIndex;

            // Indices go to the animator and are kept on the view.
            av.animator.SetInteger(AnimParamsHashed.currentEquipmentActionIndex, (int)currentEquipmentActionIndex);
            av.animator.SetInteger(AnimParamsHashed.nextEquipmentActionIndex, (int)nextEquipmentActionIndex);
            av.animator.SetInteger(AnimParamsHashed.futureEquipmentActionIndex, (int)futureEquipmentActionIndex);

            av.currentEquipmentActionIndex = currentEquipmentActionIndex;
            av.nextEquipmentActionIndex = nextEquipmentActionIndex;
            av.futureEquipmentActionIndex = futureEquipmentActionIndex;

            // The window length depends on whether the future index is heavy; with no upcoming
            // action the countdown is 0, so the window reads as open.
            bool holsterCountdownPastHeavyThreshold = futureEquipmentActionIndex == EquipmentIndex.heavy ? upcomingEquipmentCountDown < a.heavyUnholsterWindow : upcomingEquipmentCountDown < a.sideUnholsterWindow;

            av.SetBool(AnimParamsHashed.holsterWindow, holsterCountdownPastHeavyThreshold, ref av.holsterWindow);

            // Chaining is only evaluated with both an upcoming action and a current part;
            // otherwise it is cleared once time passes the upcoming first shot, and between those
            // cases the previous value is kept.
            if (upcomingEquipmentAction != null && currentEquipmentActionPart != null)
            {
                av.isSameActionChained = ReturnIfSameActionChained(av, actor,
                                                                futureEquipmentActionIndex, nextEquipmentActionIndex,
                                                                currentEquipmentActionIndex, simulationTime, a.chainedActionThreshold);
            }
            else if (simulationTime > av.upcomingEquipmentFirstShotTime)
            {
                av.isSameActionChained = false;
            }

            av.SetBool(AnimParamsHashed.isSameActionChained, av.isSameActionChained, ref av.isSameActionChainedLast);

            // Same entity target when both IDs match and are non-zero; same point target when both
            // are zero and the locations are close.
            bool targetIdMatches_isEntity = av.targetCurrentCombatIDLast == av.targetUpcomingCombatIDLast;
            bool targetedEntityIsValid = targetIdMatches_isEntity && av.targetCurrentCombatIDLast != 0;

            bool targetIdMatches_isPoint = av.targetCurrentCombatIDLast == av.targetUpcomingCombatIDLast;
            bool targetedPointIsValid = targetIdMatches_isPoint && av.targetCurrentCombatIDLast == 0;

            if (av.debugIK)
            {
                float pointTargetDistance = (av.targetCurrentCombatLocation - av.targetUpcomingCombatLocation).sqrMagnitude;
                float closePointTargetDistance = a.closePointTargetDistance;
                bool closePointTarget = pointTargetDistance < closePointTargetDistance;
                Debug.Log("\nPoint target distance sqrMag: " + pointTargetDistance.ToString());
                Debug.Log("\nDistance to be considered close enough: " + closePointTargetDistance.ToString());
                Debug.Log("\nClose enough to be considered some point target? " + closePointTarget.ToString());
            }

            // closePointTargetDistance is compared with a squared distance, so a value of 4
            // accepts points within 2 units.
            targetedPointIsValid = targetedPointIsValid && (av.targetCurrentCombatLocation - av.targetUpcomingCombatLocation).sqrMagnitude < a.closePointTargetDistance;

            av.isChainedActionSameTarget = (targetedEntityIsValid || targetedPointIsValid) && av.isSameActionChained;

            // Must follow the chaining and side fields above, which it reads to choose the stage.
            SetEquipmentActionStage(av, actor);

            bool actionIsStatic = av.equipmentActionStage == EquipmentActionStage.ChainedBlend || av.equipmentActionStage == EquipmentActionStage.ChainedAction || av.equipmentActionStage == EquipmentActionStage.InitialAction;

            // A side counts as aiming during its intro, or while a firing or chained stage belongs
            // to that side.
            bool isCurrentActionRight = isAimingRightIntro || (actionIsStatic && av.equipmentActionSide == EquipmentActionSide.Right);
            bool isCurrentActionLeft = isAimingLeftIntro || (actionIsStatic && av.equipmentActionSide == EquipmentActionSide.Left);
            
            av.SetBool(AnimParamsHashed.isAimingL, isCurrentActionLeft, ref av.isAimingLLast);


            av.SetBool(AnimParamsHashed.isAimingR, isCurrentActionRight, ref av.isAimingRLast);
            av.SetBool(AnimParamsHashed.holsterImmediate, holsterImmediate, ref av.holsterImmediateLast);
            av.SetBool(AnimParamsHashed.holsterFast, holsterFast, ref av.holsterFastLast);
            bool isAiming = isCurrentActionLeft || isCurrentActionRight || isAimingHeavy || isAimingExcessive;
            
            av.animator.SetBool(AnimParamsHashed.isAiming, isAiming);
            av.SetBool(AnimParamsHashed.isAimingHeavy, isAimingHeavy, ref av.isAimingHeavyLast);
            av.SetBool(AnimParamsHashed.isAimingExcessive, isAimingExcessive, ref av.isAimingExcessiveLast);
            av.animator.SetBool(AnimParamsHashed.isWeaponMeleePrimary, hasMeleeRight);
            av.animator.SetBool(AnimParamsHashed.isWeaponMeleeSecondary, hasMeleeLeft);

            // The fallback melee flag is raised when a melee exists but neither side has a tagged
            // melee part striking.
            bool isUsingFallbackMeleeAttack = (meleeAction != null || currentMelee != null) && !rArmStrike && !lArmStrike;
            av.animator.SetBool(AnimParamsHashed.isStrikingMeleePrimary, rArmStrike);
            av.animator.SetBool(AnimParamsHashed.isStrikingMeleeSecondary, lArmStrike);


            if (av.debugMelee)
            {
                Debug.Log("\nisStrikingMeleePrimary: " + rArmStrike.ToString());
                Debug.Log("\nisStrikingMeleeSecondary: " + lArmStrike.ToString());
                Debug.Log("\nDEBUG MELEE");
            }

            av.SetBool(AnimParamsHashed.isBracing, isDefensive && leftHandEquipmentInUse, ref av.isBracingLast);
            av.SetFloat(AnimParamsHashed.equipmentActionIdleState, (float)equipmentActionIdleState, ref av.equipmentActionIdleStateLast);
            av.animator.SetBool(AnimParamsHashed.isRightEquipmentHeavy, rightSideHeavyWeapon);
            av.animator.SetBool(AnimParamsHashed.isRightEquipmentExcessive, rightExcessiveWeight);
            av.animator.SetBool(AnimParamsHashed.isLeftEquipmentShield, isShield);
            av.animator.SetBool(AnimParamsHashed.isMeleeWeapon, hasMeleeRight);
            av.animator.SetBool(AnimParamsHashed.isFallBackMeleeAttack, isUsingFallbackMeleeAttack);
            av.animator.SetBool(AnimParamsHashed.hasCurrentEquipmentAction, actor.hasCurrentEquipmentAction);

            // While the animator reports a melee state, BlendAnimationLayer holds every weapon
            // layer at its last value.
            bool isMeleeState = av.animator.GetBool(AnimParamsHashed.inMeleeState);

            // canRightFire is true when a left shield is present and the left part not wrecked.
            bool canRightFire = isShield && !leftPartIsWrecked;
            bool leftFirearmPossible = leftHasParent && !isShield && !leftPartIsWrecked;
            bool canLeftFire = leftFirearmPossible && !hasMeleeLeft;
            bool canLeftMelee = leftFirearmPossible && hasMeleeLeft;

            bool canRightHeavy1 = rightExcessiveWeight || rightSideHeavyWeapon;
            bool rightLightPossible = rightHasParent && !canRightHeavy1 && !rightPartIsWrecked;
            bool canRightFire1 = rightLightPossible && !hasMeleeRight;
            bool canRightMelee = rightLightPossible && hasMeleeRight;
            // The override applies when the right melee weapon is in hand, or before the view's
            // first full pass has finished.
            bool canRightMeleeSafetyOverride = canRightMelee && (av.mechRightHandState == CombatMechHandState.unholstered || !av.initialized);

            bool canRightHeavy = rightHasParent && canRightHeavy1 && !rightPartIsWrecked;
            bool leftIsFunctional = leftHasParent && equipmentParent.isFunctional;
            bool leftFunctionalHolstered = leftIsFunctional && av.mechLeftHandState == CombatMechHandState.holstered;
            bool optionalIsFunctional = optionalHasParent && optinalEquipmentParent.isFunctional;
            bool optionalReplacesLeft = !leftHasParent && optionalIsFunctional;

            // Melee prep holds when a right weapon of either heavy class is usable and the left
            // hand is free: either a functional left part is holstered or a functional optional
            // part stands in for a missing left one.
            bool meleePrep = canRightHeavy && (optionalReplacesLeft || leftFunctionalHolstered);

            // Each weight resumes from the value stored on the previous pass, so layer blends
            // continue smoothly.
            float shieldWeightCur = av.leftFireArmWeightLast;
            float fastMeleeWeightCur = av.leftMeleeArmWeightLast;
            float rightFireArmWeightCur = av.rightFireArmWeightLast;
            float rightMeleeArmWeightCur = av.rightMeleeArmWeightLast;

            float heavyWeightWeightCur = av.heavyWeightWeightLast;
            float excessiveWeightWeightCur = av.excessiveWeightLast;
            float shieldLWeightWeightCur = av.shieldWeightWeightLast;
            float braceWeightWeightCur = av.braceWeightWeightLast;

            av.animator.SetBool(AnimParamsHashed.hasFunctionalRightEquipment, !rightPartIsWrecked);

            int uwPoseIndex = 0;
            int uwLArmPoseIndex = 0;
            int uwRArmPoseIndex = 0;

            // Each block turns a 0 or 1 target into a blended weight, stores it and applies it to
            // its animator layer; this one drives layer 9 and needs a usable left firearm with no
            // melee prep and no right melee override.
            float shieldWeight = canLeftFire && !meleePrep && !canRightMeleeSafetyOverride ? 1f : 0f;

            shieldWeight = BlendAnimationLayer(shieldWeight, shieldWeightCur, !isMeleeState, animLayerBlendSpeed);
            av.leftFireArmWeightLast = shieldWeight;
            av.animator.SetLayerWeight(9, shieldWeight);

            bool meleePosHasSwappedFiringTo100 = !canRightMeleeSafetyOverride;
            float leftMeleeArmWeight = (canLeftMelee && !meleePrep) && meleePosHasSwappedFiringTo100 ? 1f : 0f;

            if (av.debugMelee)
            {
                Debug.Log("\nleftMeleeArmWeight: " + leftMeleeArmWeight.ToString());
            }

            leftMeleeArmWeight = BlendAnimationLayer(leftMeleeArmWeight, fastMeleeWeightCur, !isMeleeState, animLayerBlendSpeed);
            av.leftMeleeArmWeightLast = leftMeleeArmWeight;
            av.animator.SetLayerWeight(3, leftMeleeArmWeight);

            if (av.debugMelee)
            {
                Debug.Log("\nleftMeleeArmWeight: " + leftMeleeArmWeight.ToString());
            }

            // The right firearm layer is used for light right weapons, or for a heavy one when
            // there is no melee prep and no functional optional part.
            float rightFireArmWeight = canRightFire1 || (canRightHeavy && !meleePrep && !optionalIsFunctional) ? 1f : 0f;
            rightFireArmWeight = BlendAnimationLayer(rightFireArmWeight, rightFireArmWeightCur, !isMeleeState, animLayerBlendSpeed);
            av.rightFireArmWeightLast = rightFireArmWeight;
            av.animator.SetLayerWeight(10, rightFireArmWeight);


            // The right melee layer waits until the side holster flag from the last late pass is
            // set, or the left part is not functional.
            float rightMeleeArmWeight = canRightMelee && (av.sideHolsteringHolsteredLast || !leftIsFunctional) ? 1f : 0f;
            rightMeleeArmWeight = BlendAnimationLayer(rightMeleeArmWeight, rightMeleeArmWeightCur, !isMeleeState, animLayerBlendSpeed);
            av.rightMeleeArmWeightLast = rightMeleeArmWeight;
            av.animator.SetLayerWeight(2, rightMeleeArmWeight);

            float shieldLeftWeight = leftHasParent && canRightFire ? 1f : 0f;
            shieldLeftWeight = BlendAnimationLayer(shieldLeftWeight, shieldLWeightWeightCur, !isMeleeState, animLayerBlendSpeed);
            av.shieldWeightWeightLast = shieldLeftWeight;
            av.animator.SetLayerWeight(4, shieldLeftWeight);

            // Layer 6 takes the untagged heavy class during melee prep and layer 7 the heavyweight
            // class; with aimDebugLayerSwap the latter is placed on layer 6 instead and layer 7
            // zeroed.
            float heavyWeight = rightSideHeavyWeapon && meleePrep ? 1f : 0f;
            heavyWeight = BlendAnimationLayer(heavyWeight, heavyWeightWeightCur, !isMeleeState, animLayerBlendSpeed);
            av.heavyWeightWeightLast = heavyWeight;
            av.animator.SetLayerWeight(6, heavyWeight);

            float excessiveWeight = rightExcessiveWeight && meleePrep ? 1f : 0f;

            excessiveWeight = BlendAnimationLayer(excessiveWeight, excessiveWeightWeightCur, !isMeleeState, animLayerBlendSpeed);
            av.excessiveWeightLast = excessiveWeight;

            if(av.aimDebugLayerSwap)
            {
                av.animator.SetLayerWeight(6, excessiveWeight);
                av.animator.SetLayerWeight(7, 0f);
            }
            else
            {
                av.animator.SetLayerWeight(7, excessiveWeight);
            }

            // The brace layer uses its own blend speed and needs a usable shield with the left
            // side in use.
            float braceWeight = canRightFire && leftHandEquipmentInUse ? 1f : 0f;
            float braceWeightSpeed = deltaTime * a.braceAnimLayerBlendSpeed;
            braceWeight = BlendAnimationLayer(braceWeight, braceWeightWeightCur, !isMeleeState, braceWeightSpeed);
            av.braceWeightWeightLast = braceWeight;
            av.animator.SetLayerWeight(5, braceWeight);

            var linkedPilot = person.GetLinkedPilot();
            bool pilotIsAssigned = linkedPilot != null ? linkedPilot.hasPilotPersonality : false;

            // Animator states are copied into the view here; the late pass reads them for
            // holstering weights and isAlive.
            av.holsteringAnimPlaying = av.animator.GetBool(AnimParamsHashed.isInHolsteringState);
            av.holsteringFiringAnimPlaying = av.animator.GetBool(AnimParamsHashed.isHolsteringFiringAnimation);
            bool equipmentLastActionFinished = av.equipmentActionStage != EquipmentActionStage.Inactive && av.equipmentActionStage != EquipmentActionStage.Outro;
            av.mechStanding = actor.puppetView.view.puppetBehaviour.getUpState == RootMotion.Dynamics.BehaviourPuppet.GetUpState.Standing;

            bool brace = isShield && leftHandEquipmentInUse;
            // Personality idles play only when enabled, uninjured, not aiming, bracing, chaining
            // or holster-firing, with a pilot personality and a standing puppet.
            bool isSubSelected = (a.pilotPersonalityUsed && (!injuryPresent && !isAiming && !brace && !av.isSameActionChained && !av.holsteringFiringAnimPlaying)) && pilotIsAssigned && av.mechStanding;
            int personalityIndex = av.personalityIndex;
            personalityIndex = SetPilotPersonalityIdleType(av, linkedPilot, personalityIndex);

            float idlePoseWeightAnim = av.animator.GetFloat(AnimParamsHashed.idlePoseWeight);
            // An unmatched personality gives index -1, which keeps the idle pose target at 0.
            float idlePoseWeightTarget = isSubSelected && personalityIndex >= 0 ? 1 : 0;

            // The target is scaled by the animator's own idle pose curve before blending.
            float idlePoseWeight = idlePoseWeightAnim * idlePoseWeightTarget;

            // The base idle weight is the complement of a blend toward the personality target at
            // animIdleToIdlePoseBlend per second.
            av.usingPilotBasePersonalityWeightLast = Mathf.MoveTowards(av.usingPilotBasePersonalityWeightLast, idlePoseWeightTarget, a.animIdleToIdlePoseBlend * deltaTime);
            av.animator.SetFloat(AnimParamsHashed.animatedBaseIdleWeight, 1f - av.usingPilotBasePersonalityWeightLast);


            av.idlePoseWeightLast = Mathf.MoveTowards(av.idlePoseWeightLast, idlePoseWeight, a.valuePopThreshold * deltaTime);
            if (av.debugAnimator)
            {
                Debug.Log("\nidlePoseWeightLast: " + av.idlePoseWeightLast.ToString());
                Debug.Log("\ndeltaTime: " + deltaTime.ToString());
                Debug.Log("\nTarget Weight: " + idlePoseWeight.ToString());
                Debug.Log("\nvaluePopThreshold: " + a.valuePopThreshold.ToString());
            }

            // Layers 16 to 18 share the idle pose weight.
            av.animator.SetLayerWeight(16, av.idlePoseWeightLast);
            av.animator.SetLayerWeight(17, av.idlePoseWeightLast);
            av.animator.SetLayerWeight(18, av.idlePoseWeightLast);

            float pelvisHeight = av.pelvisJoint.transform.position.y;
            float vertDelta = pelvisHeight - av.mechHipHeightLast;
            // Vertical hip speed from the pelvis height change over the step: a 0.05 drop in 0.1 s
            // gives -0.5; hipDrop fires when this is below hipDropThreshold while moving.
            av.mechHipVertVelocity = vertDelta / deltaTime;

            bool hipdrop = av.mechHipVertVelocity < a.hipDropThreshold && isMoving;
            av.animator.SetBool(AnimParamsHashed.hipDrop, hipdrop);
            av.mechHipHeightLast = pelvisHeight;

            float upperBodyWeight = 1f;
            av.animator.SetLayerWeight(11, upperBodyWeight);
            av.upperBodyOverrideLastWeightLast = upperBodyWeight;

            // Layer 12 is on for right weapons of none of the heavy, melee or shield cases; layer
            // 13 also for shields or left melee.
            float lAEquipWt = !rightSideHeavyWeapon && !hasMeleeRight && !isShield && !rightExcessiveWeight ? 1f : 0f;
            av.animator.SetLayerWeight(12, lAEquipWt);
            av.lArmActionOverrideWeightLast = lAEquipWt;

            float rAEquipWt = (!hasMeleeRight && !rightSideHeavyWeapon && !rightExcessiveWeight) || isShield || hasMeleeLeft ? 1f : 0f;
            av.animator.SetLayerWeight(13, rAEquipWt);
            av.rArmActionOverrideWeightLast = rAEquipWt;

            // The opposite-arm weight multiplies the two layer weights involved, so it reaches 1
            // only when both layers are fully on.
            float torsOppEquipWt = (isShield) ? shieldLeftWeight * rightFireArmWeight : (canLeftFire && canRightFire1) ? shieldWeight * rightFireArmWeight : 0f;
            av.animator.SetFloat(AnimParamsHashed.oppositeArmEquippedWeight, torsOppEquipWt);

            // Later checks override earlier ones once a weight reaches 1, so priority runs from
            // heavyweight (3) down to the left firearm (1). A single heavy weapon sets all three
            // indices; other cases set one arm plus the shared index.
            if (shieldWeight.RoughlyEqual(1f))
            {
                uwLArmPoseIndex = 1;
                uwPoseIndex = 1;
            }

            if (leftMeleeArmWeight.RoughlyEqual(1f))
            {
                uwLArmPoseIndex = 5;
                uwPoseIndex = 5;
            }

            if (rightFireArmWeight.RoughlyEqual(1f))
            {
                uwRArmPoseIndex = 1;
                uwPoseIndex = 1;
            }

            if (rightMeleeArmWeight.RoughlyEqual(1f))
            {
                uwRArmPoseIndex = 4;
                uwPoseIndex = 4;
            }

            if (shieldLeftWeight.RoughlyEqual(1f))
            {
                uwLArmPoseIndex = 6;
                uwPoseIndex = 6;
            }

            if (heavyWeight.RoughlyEqual(1f))
            {
                uwPoseIndex = 2;
                uwRArmPoseIndex = 2;
                uwLArmPoseIndex = 2;
            }

            if (excessiveWeight.RoughlyEqual(1f))
            {
                uwPoseIndex = 3;
                uwRArmPoseIndex = 3;
                uwLArmPoseIndex = 3;
            }



            av.SetFloat(AnimParamsHashed.weaponPoseIndex, (float)uwPoseIndex, ref av.weaponPoseIndexLast);
            av.SetFloat(AnimParamsHashed.weaponLArmPoseIndex, uwLArmPoseIndex, ref av.weaponLArmPoseIndexLast);
            av.SetFloat(AnimParamsHashed.weaponRArmPoseIndex, uwRArmPoseIndex, ref av.weaponRArmPoseIndexLast);
            float equipmentActionDuration = hasCurrentDashSustainedAction ? currentEquipmentAction.duration.f : hasUpcomingDashSustainedAction ? upcomingEquipmentAction.duration.f : 0f;

            float countDownToActionEnd = hasCurrentDashSustainedAction ? currentEquipmentAction.startTime.f + currentEquipmentAction.duration.f - simulationTime : 0f;
            av.countDownToActionEnd = countDownToActionEnd;
            float actionEndCountDownTimer = a.endCurrentActionPoseBuffer;

            // Time left in the stored pose window; negative once it has passed.
            float stopTimeContinuedAnim = av.equipmentActionStart + av.equipmentActionDuration - simulationTime;
            float pilotActionPoseIntensity = 0f;

            if (stopTimeContinuedAnim < 0f)
            {
                // When the window has passed and an action is current, a new window starts; an
                // upcoming action starting soon enough is folded in. For example a 10 to 13 action
                // followed by a 2 s action at 13.2 with a 0.5 threshold gives a window of 5.2 s.
                if (hasCurrentDashSustainedAction)
                {
                    av.equipmentActionDuration = currentEquipmentAction.duration.f;
                    av.equipmentActionStart = currentEquipmentAction.startTime.f;

                    if (hasUpcomingDashSustainedAction)
                    {
                        var timeBetweenActions = av.upcomingEquipmentStartTime - av.currentEquipmentEndTime;
                        av.equipmentActionDuration = timeBetweenActions < a.timeBetweenChainedActionsThreshold ? av.equipmentActionDuration + timeBetweenActions + upcomingEquipmentAction.duration.f : av.equipmentActionDuration;
                    }

                    av.equipmentActionEndTimer = av.equipmentActionStart + av.equipmentActionDuration;
                }
            }
            else
            {
                // Inside the window, intensity heads for 1 once more than shortActionThreshold
                // seconds have passed in it, else 0, blended at poseBlendSpeed; on the frame a
                // window is restarted intensity is sent as 0.
                float poseIntensity = (av.equipmentActionDuration - stopTimeContinuedAnim) > a.shortActionThreshold ? 1f : 0f;

                float intensityDelta = deltaTime * a.poseBlendSpeed;

                av.poseIntensityCurrent = Mathf.MoveTowards(av.poseIntensityCurrent, poseIntensity, intensityDelta);
                pilotActionPoseIntensity = av.poseIntensityCurrent;
            }

            av.animator.SetFloat(AnimParamsHashed.pilotActionPoseIntensity, pilotActionPoseIntensity);


            // Look-ahead stays on while moving or while the pose window runs.
            float idleLookAheadWeightTarget = isMoving || (stopTimeContinuedAnim > 0f) ? 1f : 0f;

            float idleLookAheadDelta = deltaTime * a.lookAheadBlendSpeed;
            av.currentIdleLookAheadWeight = Mathf.MoveTowards(av.currentIdleLookAheadWeight, idleLookAheadWeightTarget, idleLookAheadDelta);

            av.animator.SetFloat(AnimParamsHashed.idleLookAheadWeight, av.currentIdleLookAheadWeight);

            float banking = 0f;
            float actorMaxSpeed = maxSpeed;



            // Maximum speed as a fraction of the fastest mech speed selects a point on the banking
            // curve, scaled by bankingMultiplier.
            float normalizedStrafe = actorMaxSpeed / av.fastestMechSpeed;


            banking = a.bankingSpeedWarp.Evaluate(normalizedStrafe) * a.bankingMultiplier;

            av.animator.SetFloat(AnimParamsHashed.bankingMultiplier, banking);

            // The cached target only changes when the animator's target curve reaches 0 or 1, so
            // intermediate values leave it where it was.
            float bankingCondition = av.animator.GetFloat(AnimParamsHashed.bankingIntensityTarget);
            // Intensity resumes from the animator's value and moves toward the cached target at
            // mechBankingBlendSpeed per second.
            av.bankingIntensityCurrent = av.animator.GetFloat(AnimParamsHashed.bankingIntensity);

            if (bankingCondition.RoughlyEqual(0f))
            {
                av.bankingIntensityTargetCached = 0f;
            }

            if (bankingCondition.RoughlyEqual(1f))
            {
                av.bankingIntensityTargetCached = 1f;
            }

            float bankingMechIntensityRate = deltaTime * a.mechBankingBlendSpeed;
            av.bankingIntensityCurrent = Mathf.MoveTowards(av.bankingIntensityCurrent, av.bankingIntensityTargetCached, bankingMechIntensityRate);

            av.animator.SetFloat(AnimParamsHashed.bankingIntensity, av.bankingIntensityCurrent);

            float velocityRotFlat = actor.hasAngularVelocity ? actor.angularVelocity.v.y : 0f;
            float thresholdSpeedTest = actor.hasRotationSpeedCurrent ? actor.rotationSpeedCurrent.f : 0f;

            if (av.debugBanking)
            {
                Debug.Log("\n1a.)AngularVelocity: " + velocityRotFlat.ToString());
                Debug.Log("\n1b.)Rotation Speed: " + thresholdSpeedTest.ToString());
            }

            // Yaw rate is remapped from plus or minus bankingAngularRange to plus or minus 1 and
            // clamped: with a range of 90, a rate of 45 gives 0.5.
            float angularVelocity = Mathf.Clamp(UtilityMath.RemapToRange(velocityRotFlat, -a.bankingAngularRange, a.bankingAngularRange, -1f, 1f), -1f, 1f);

            if (av.debugBanking)
            {
                Debug.Log("\n2.)AngularVelocityClamped: " + angularVelocity.ToString());
            }

            // This evaluation feeds the raw maximum speed into the banking curve, unlike the
            // normalized ratio used above.
            var strafeWarpMech = a.bankingSpeedWarp.Evaluate(actorMaxSpeed);

            float rotationDeltaMult = angularVelocity * strafeWarpMech;

            if (av.debugBanking)
            {
                Debug.Log("\n3.)AngularVelocityEvaluated: " + rotationDeltaMult.ToString());
            }

            av.animator.SetFloat(AnimParamsHashed.deltaRotation, rotationDeltaMult, a.paramDampenValue, bankingMechIntensityRate);

            // Banking is turn rate times intensity times the speed-based multiplier, then eased
            // toward at the banking rate.
            float banking_bare = rotationDeltaMult * av.bankingIntensityCurrent * banking;

            if (av.debugBanking)
            {
                Debug.Log("\n5.)banking: " + banking_bare.ToString());
            }

            av.bankingVectorXCurrent = Mathf.MoveTowards(av.bankingVectorXCurrent, banking_bare, bankingMechIntensityRate);

            if (av.debugBanking)
            {
                Debug.Log("\n5.)banking damped: " + av.bankingVectorXCurrent.ToString());
            }

            av.animator.SetFloat(AnimParamsHashed.bankingVectorX, av.bankingVectorXCurrent, a.paramDampenValue, bankingMechIntensityRate);

            if (av.debugSpeed)
            {
                Debug.Log("\nDebugging Banking");
            }

            // The pilot head follows banking except during a current equipment action, when it
            // returns to 0.
            float headTurnTarget = hasCurrentDashSustainedAction ? 0f : av.bankingVectorXCurrent;
            av.headTurnCurrent = Mathf.MoveTowards(av.headTurnCurrent, headTurnTarget, animLayerBlendSpeed);

            av.animator.SetFloat(AnimParamsHashed.pilotHeadTurn, av.headTurnCurrent, a.paramDampenValue, bankingMechIntensityRate);

            //Sliding Setup

            bool slidingFasterSpeed = equipmentActionDuration < a.slidingActionLengthThreshold;
            // && binds tighter than ||: aiming with a qualifying weapon during a short action,
            // bracing, or a top speed above slidingSpeedThreshold each enable sliding.
            bool inSlidingState = ((isAiming && !isRightSideLightWeapon && !hasMeleeRight) || isAimingExcessive || isAimingHeavy) && slidingFasterSpeed || brace || actorMaxSpeed > a.slidingSpeedThreshold;

            av.animator.SetBool(AnimParamsHashed.skipRunToSlideTransition, slidingFasterSpeed);
            // Sliding also needs an equipment action current or one upcoming within
            // animationSlidingPrep.
            bool slidingEquipmentIsAvailable = ((actor.hasUpcomingEquipmentAction && actor.upcomingEquipmentAction.countdown < a.animationSlidingPrep) || actor.hasCurrentEquipmentAction) && inSlidingState;

            float animSlideIntensityTarget = slidingEquipmentIsAvailable ? 1 : 0;

            // Sliding intensity moves at 1 per second toward its target.
            av.slidingIntensityCurrent = Mathf.MoveTowards(av.slidingIntensityCurrent, animSlideIntensityTarget, deltaTime);


            Vector3 velocityDirection = actor.velocityDirection.v;
            // Velocity in the unit's local frame: z is along the body and x across it, negated so
            // lateral values are positive to the left.
            Vector3 localVelocityDirection = Quaternion.Inverse(actor.rotation.q) * velocityDirection;

            float slidingParallelAnim = localVelocityDirection.z;
            float slidingLateralAnim = -localVelocityDirection.x;

            float bankingCond = Vector3.Dot(torsoForward, velocityDirection);
            // The start direction is captured while sliding intensity is zero, and re-captured at
            // the first frame of sliding if the stored values are both near zero.
            if (UtilityMath.RoughlyEqual(av.slidingIntensityCurrent, 0f, threshold))
            {
                av.startDirectionParallelLast = slidingParallelAnim;
                av.startDirectionLateralLast = slidingLateralAnim;
            }
            else
            {
                if (UtilityMath.RoughlyEqual(av.startDirectionParallelLast, 0f, threshold) && UtilityMath.RoughlyEqual(av.startDirectionLateralLast, 0f, threshold))
                {
                    av.startDirectionParallelLast = slidingParallelAnim;
                    av.startDirectionLateralLast = slidingLateralAnim;
                }
            }

            //Checking for sliding FX
            bool equipmentPossible = (currentMovement != null && currentEquipmentAction != null) || (actor.hasUpcomingEquipmentAction && actor.upcomingEquipmentAction.countdown < 0.2f);


            // Sliding effects switch fully on or off with no blend.
            if (equipmentPossible)
            {
                av.slidingEffectsTarget = 1.0f;
            }
            else
            {
                av.slidingEffectsTarget = 0.0f;
            }

            av.slidingEffectsCurrent = av.slidingEffectsTarget;
            av.UpdateSlidingEffects(velocityDirection, av.slidingEffectsCurrent, actor);



            //Movement VFX events

            if (isMoving != wasMovingLast && currentDash == null && currentMelee == null)
            {
                // Movement start and stop effects fire on the frame the moving state changes,
                // except during a dash or melee.
                if (isMoving)
                {
                    av.visual.vfx.OnMovementStart();
                }
                else
                {
                    av.visual.vfx.OnMovementStop();
                }
            }

            // Movement counts as forward when lateral speed is within the threshold and parallel
            // speed is positive; sliding is then used only when bracing.
            bool movingForwardOrBackAlmost = slidingLateralAnim > -a.transitionToSlidingThreshold && slidingLateralAnim < a.transitionToSlidingThreshold && slidingParallelAnim > 0f;
            inSlidingState = isMoving && (!movingForwardOrBackAlmost || brace) ? slidingEquipmentIsAvailable : false;
            inSlidingState = isMoving ? inSlidingState : false;

            // Slide values are cached every frame unless the animator raises cacheSlideValues to
            // hold the last ones.
            if (!av.animator.GetBool(AnimParamsHashed.cacheSlideValues))
            {
                av.slidingParallelCached = slidingParallelAnim;
                av.slidingLateralCached = slidingLateralAnim;
            }

            // Running parameters scale the local direction by full speed.
            float slidingParallel = slidingParallelAnim * actorMoveMagnitude;
            float slidingLateral = slidingLateralAnim * actorMoveMagnitude;

            av.animator.SetFloat(AnimParamsHashed.lastMovingSlidingParallel, av.slidingParallelCached);
            av.animator.SetFloat(AnimParamsHashed.lastMovingSlidingLateral, av.slidingLateralCached);
            av.animator.SetFloat(AnimParamsHashed.slidingIntensity, av.slidingIntensityCurrent, a.paramDampenValue, deltaTime);

            av.animator.SetFloat(AnimParamsHashed.slidingParallel, slidingParallelAnim, a.paramDampenValue, deltaTime);
            av.animator.SetFloat(AnimParamsHashed.slidingLateral, slidingLateralAnim, a.paramDampenValue, deltaTime);
            av.animator.SetBool(AnimParamsHashed.isSliding, inSlidingState);

            av.animator.SetFloat(AnimParamsHashed.runningParallel, slidingParallel, a.paramDampenValue, deltaTime);
            av.animator.SetFloat(AnimParamsHashed.runningLateral, slidingLateral, a.paramDampenValue, deltaTime);

            av.isSlidingLast = inSlidingState;

            // Brace parameters scale the direction by the current sliding intensity.
            float braceLateral_Raw = slidingLateralAnim * av.slidingIntensityCurrent;
            float braceParallel_Raw = slidingParallelAnim * av.slidingIntensityCurrent;

            av.animator.SetFloat(AnimParamsHashed.braceLateral, braceLateral_Raw, a.paramDampenValue, deltaTime);
            av.animator.SetFloat(AnimParamsHashed.braceParallel, braceParallel_Raw, a.paramDampenValue, deltaTime);

            // Crashing units stop here, after the manual animator step if enabled.
            if (actor.isCrashing)
            {
                if (animatorUpdateMain) { av.animator.Update(deltaTime); }

                return;
            }

            float inIdleBreak = av.animator.GetFloat(AnimParamsHashed.inIdleBreak);

            float ikBlendDelta = deltaTime * a.mechIkBlendSpeed;

            int idleBreakType = 0;
            // Idle breaks only happen with neither hand's equipment in use.
            if (!leftHandEquipmentInUse && !rightHandEquipmentInUse)
            {
                float idleBreakCounter = actor.hasIdlingTimer ? actor.idlingTimer.f : 0f;

                // While no break plays the head aim fades out and the timer counts down; at zero a
                // break type from 1 to 4 is picked (the upper bound of Random.Range is exclusive
                // for integers).
                if (inIdleBreak < 1f)
                {
                    av.ikAimHead.solver.IKPositionWeight = Mathf.Clamp01(Mathf.MoveTowards(av.ikAimHead.solver.IKPositionWeight, 0f, ikBlendDelta));
                    idleBreakCounter -= deltaTime;
                    if (idleBreakCounter <= 0f)
                    {
                        idleBreakType = UnityEngine.Random.Range(1, 5);
                        idleBreakCounter = 0f;
                    }
                    actor.ReplaceIdlingTimer(idleBreakCounter);
                }
                else
                {
                    // While a break plays, a new cooldown between the configured bounds starts
                    // once the timer has run out.
                    if (idleBreakCounter <= 0f)
                    {
                        idleBreakCounter = UnityEngine.Random.Range(a.idleBreakCoolDownMin, a.idleBreakCoolDownMax);
                        actor.ReplaceIdlingTimer(idleBreakCounter);
                    }
                    av.ikAimHead.solver.IKPositionWeight = Mathf.Clamp01(Mathf.MoveTowards(av.ikAimHead.solver.IKPositionWeight, 0f, ikBlendDelta));
                }
            }

            // Every other frame sends 0, so the break type acts as a one-frame pulse.
            av.SetInteger(AnimParamsHashed.idleBreakType, idleBreakType, ref av.idleBreakTypeLast);

            av.animator.SetFloat(AnimParamsHashed.rotationSpeed, velocityRotFlat, a.paramDampenValue, deltaTime);

            // Turning in place means a yaw rate beyond plus or minus rotSpeedThreshold while not
            // moving; the stored flag drives foot locking in the late pass.
            bool isStationaryTurningCycle = velocityRotFlat > a.rotSpeedThreshold || velocityRotFlat < -a.rotSpeedThreshold;

            bool imminentMeleeIsUpcoming = actor.hasUpcomingWaitAction ? actor.upcomingWaitAction.countdown < a.targetedActionBuffer : false;

            imminentMeleeIsUpcoming = actor.hasCurrentWaitAction ? true : imminentMeleeIsUpcoming;

            bool isStationaryTurningDesired = isStationaryTurningCycle && !isMoving;

            av.isStationaryTurningCycleLast = isStationaryTurningDesired;

            av.animator.SetBool(AnimParamsHashed.isStationaryTurningCycle, isStationaryTurningDesired);

            //Mech stopping setup

            bool toStopping = hasUpcomingDashSustainedAction || hasCurrentDashSustainedAction || upcomingEquipmentIsExists;
            // Stays slow only when no equipment or wait action is near.
            MechStoppingDuration stoppingDurationType = MechStoppingDuration.slow;

            if (toStopping)
            {
                float currentMechCountDown;
                float currentMeleeCountDown;
                float nextUpMeChangeover = a.targetedActionBuffer;
                float faster = a.animationStopLimitFast;
                float slower = a.animationStopLimitSlow;

                bool pastThreshold = false;

                if (hasUpcomingDashSustainedAction)
                {
                    currentMechCountDown = actor.upcomingEquipmentAction.countdown;
                    var startData = upcomingEquipmentAction.startTime.f;
                    

                    float toStoppingFast = currentMechCountDown + faster + nextUpMeChangeover;
                    float toStoppingSlow = currentMechCountDown + slower + nextUpMeChangeover;

                    // Below the slow limit the stop is fast; below the fast limit it becomes
                    // immediate, and that check runs second so it wins. With limits 1.0 and 0.3, a
                    // countdown of 0.6 gives fast and 0.2 gives immediate.
                    if (currentMechCountDown < slower)
                    {
                        pastThreshold = true;
                        stoppingDurationType = MechStoppingDuration.fast;

                        if (av.debugStopping)
                        {
                            Debug.Log($"F: {Time.frameCount} | Fast stop for upcoming equipment | Countdown to action/to align: {currentMechCountDown:F3} / {toStoppingSlow:F3} | Buffer: {slower:F3}");
                        }
                    }

                    if (currentMechCountDown < faster)
                    {
                        pastThreshold = true;
                        stoppingDurationType = MechStoppingDuration.immediate;

                        if (av.debugStopping)
                        {
                            Debug.Log($"F: {Time.frameCount} | Immediate stop for upcoming equipment | Countdown to action/to align: {currentMechCountDown:F3} / {toStoppingFast:F3} | Buffer: {faster:F3}");
                        }
                    }
                }

                if (upcomingEquipmentIsExists)
                {
                    currentMeleeCountDown = actor.upcomingWaitAction.countdown;
                    var startData = upcomingWaitAction.startTime.f;

                    // These combined times are only shown in the debug logs.
                    float toStoppingFast = currentMeleeCountDown + faster + nextUpMeChangeover;
                    float toStoppingSlow = currentMeleeCountDown + slower + nextUpMeChangeover;

                    if (currentMeleeCountDown < slower)
                    {
                        pastThreshold = true;
                        stoppingDurationType = MechStoppingDuration.fast;

                        if (av.debugStopping)
                        {
                            Debug.Log($"F: {Time.frameCount} | Fast stop for upcoming wait | Countdown to action/to align: {currentMeleeCountDown:F3} / {toStoppingSlow:F3} | Buffer: {slower:F3}");
                        }
                    }

                    if (currentMeleeCountDown < faster)
                    {
                        pastThreshold = true;
                        stoppingDurationType = MechStoppingDuration.immediate;

                        if (av.debugStopping)
                        {
                            Debug.Log($"F: {Time.frameCount} | Immediate stop for upcoming wait | Countdown to action/to align: {currentMeleeCountDown:F3} / {toStoppingFast:F3} | Buffer: {faster:F3}");
                        }
                    }
                }

                // A current equipment or current wait action always forces an immediate stop.
                if(hasCurrentDashSustainedAction || upcomingEquipmentIsActiveNow)
                {
                    pastThreshold = true;
                    stoppingDurationType = MechStoppingDuration.immediate;
                }

                // If no countdown crossed a limit, the stop is also immediate, so within this
                // block the slow type never remains.
                if(pastThreshold == false)
                {
                    stoppingDurationType = MechStoppingDuration.immediate;
                }
            }

            av.animator.SetBool(AnimParamsHashed.hasCurrentMovementAction, isCurrentDash);
            av.animator.SetInteger(AnimParamsHashed.stoppingDurationIndex, (int)stoppingDurationType);

            // Stop recovery counts as ready when the animator's recovery curve is near 1.
            bool movementReady = av.animator.GetFloat(AnimParamsHashed.IS_STOP_RECOVERY).RoughlyEqual(1f, threshold);

            float startParallel = av.startDirectionParallelLast;
            float startLateral = av.startDirectionLateralLast;

            av.SetFloat(AnimParamsHashed.startParallel, startParallel, ref av.startParallelLast);
            av.SetFloat(AnimParamsHashed.startLateral, startLateral, ref av.startLateralLast);

            // Outside recovery the stopping direction is cleared; on the first ready frame with
            // cleared values the current slide direction is captured and held until recovery ends.
            if (!movementReady)
            {
                av.stoppingLateralCached = 0f;
                av.stoppingParallelCached = 0f;
            }

            if (movementReady && UtilityMath.RoughlyEqual(av.stoppingParallelCached, 0f, threshold) && UtilityMath.RoughlyEqual(av.stoppingLateralCached, 0f, threshold))
            {
                av.stoppingLateralCached = slidingLateralAnim;
                av.stoppingParallelCached = slidingParallelAnim;
            }

            float stoppingLateral = av.stoppingLateralCached;
            float stoppingParallel = av.stoppingParallelCached;

            av.SetFloat(AnimParamsHashed.stoppingParallel, stoppingParallel, ref av.stoppingParallelLast);
            av.SetFloat(AnimParamsHashed.stoppingLateral, stoppingLateral, ref av.stoppingLateralLast);

            bool inPossiblyFastMechMode = maxSpeed > a.fastMechTransitionThreshold;
            bool fastMechStopPossible = actor.hasUpcomingStop ? actor.upcomingStop.countdown < a.animationLengthMovementStopFastMechs : false;

            // Slower mechs stop whenever a stop is upcoming; faster ones only inside
            // animationLengthMovementStopFastMechs of it.
            bool fastMechStop = !inPossiblyFastMechMode && actor.hasUpcomingStop;
            bool fastMechStopping = inPossiblyFastMechMode && fastMechStopPossible;

            // Moving without a current movement action, as during a melee, also counts as
            // stopping.
            bool nonELWeapon = !actor.hasCurrentMovementAction && isMoving;

            // Injured units never enter the stopping state.
            bool stopping = !injuryPresent && (fastMechStop || fastMechStopping || nonELWeapon);

            if (av.debugStopping && actor.hasUpcomingStop)
            {
                Debug.Log("\nStop countdown: " + actor.upcomingStop.countdown.ToString() + " || fastMechStopping: " + fastMechStopPossible.ToString() + " || stopping: " + stopping.ToString());
                Debug.Log("\nfastMechTransition: " + inPossiblyFastMechMode.ToString() + " || maxSpeed: " + maxSpeed.ToString() + " || fastMechTransitionThreshold: " + a.fastMechTransitionThreshold.ToString());
            }

            int slidingRecoveryIndex = 0;

            // While sliding, the recovery index follows the direction quadrant: forward-left 1,
            // forward-right 2, backward-left 3, backward-right 4. Otherwise the left foot blend
            // curve picks 1 or 2.
            if (av.slidingIntensityCurrent > 0f)
            {
                if (slidingParallelAnim >= 0f)
                {
                    slidingRecoveryIndex = slidingLateralAnim >= 0f ? 1 : 2;
                }
                else
                {
                    slidingRecoveryIndex = slidingLateralAnim >= 0f ? 3 : 4;
                }
            }
            else
            {
                slidingRecoveryIndex = UtilityMath.RoughlyEqual(av.animator.GetFloat(AnimParamsHashed.L_Foot_Blend), 0f, threshold) ? 1 : 2;
            }

            bool isMoveStop = actor.hasCurrentMovementAction && !actor.hasUpcomingStop;

            av.SetInteger(AnimParamsHashed.stoppingRecoveryIndex, slidingRecoveryIndex, ref av.stoppingRecoveryIndexLast);

            av.SetBool(AnimParamsHashed.isStopping, stopping, ref av.isStoppingLast);

            av.currentMovementSpeedCached = actorMoveMagnitude;


            //Jetpack setup

            float jetpackIntensity = av.animator.GetFloat(AnimParamsHashed.jetpackIntensityAnim);

            // The animator's jetpack value passes through whenever there is no jump, a dash or
            // melee is active, or speed is viable; it is zeroed only for a jump below viable speed
            // with no dash or melee.
            float jetpackIntensityMultiplier = (viableSpeed && jumpType != 0) || (jumpType == 0 || av.isDashingInLast || av.isMeleeAttackerLast) ? jetpackIntensity : 0;

            av.animator.SetFloat(AnimParamsHashed.jetpackIntensity, jetpackIntensityMultiplier, a.paramDampenValue, deltaTime);




            // Marks that one full pass has run; the right melee override checks this flag.
            if (!av.initialized)
            {
                av.initialized = true;
            }

            //Torso twist Setup after equipment action

            av.torsoTwistInfluence = 0f;
            // The first round is at start plus buffer of the current action, else the upcoming
            // one, else 0.
            float buffer1 = PhantomBrigade.Data.DataShortcuts.anim.targetedActionBuffer;

            av.firstRoundFiredTime = hasCurrentDashSustainedAction ? currentEquipmentAction.startTime.f + buffer1: hasUpcomingDashSustainedAction ? upcomingEquipmentAction.startTime.f + buffer1 : 0f;

            av.torsoTwistInfluence = 0f;
            av.actionCountDown = av.firstRoundFiredTime - simulationTime;

            // The twist runs only while the first round is between 0 and twistTimeThreshold
            // seconds away; the duration is captured once when the window opens.
            if (av.actionCountDown < a.twistTimeThreshold && av.actionCountDown > 0f)
            {
                if (!av.torsoTwistInitiated)
                {
                    av.twistDuration = av.actionCountDown;
                    av.torsoTwistInitiated = true;
                }

                // threshold here is the class constant, so a 0.4 s twist with a 0.5 buffer
                // normalizes to about 0.8.
                float twistDurationNormalized = av.twistDuration / (threshold + PhantomBrigade.Data.DataShortcuts.anim.targetedActionBuffer);

                // Progress through the twist from 0 to 1: halfway when 0.2 of a 0.4 s twist
                // remains.
                var upcomingTime = av.actionCountDown.RoughlyEqual(0f) ? 0f : 1 - (av.actionCountDown / av.twistDuration);

                var timeBasedTorsoTwistImpulse = a.timeTorsoTwistImpulse.Evaluate(upcomingTime);
                av.torsoTwistInfluence = timeBasedTorsoTwistImpulse * a.twistTorsoMax * twistDurationNormalized;

                if (av.debugTorsoIKPivot)
                {
                    Debug.Log("\nDebugging torso twist");
                }
            }
            else
            {
                av.torsoTwistInitiated = false;
                av.torsoTwistInfluence = Mathf.MoveTowards(av.torsoTwistInfluence, 0f, deltaTime);
            }

            if (av.debugTorsoIKPivot)
            {
                Debug.Log("\nDebugging torso twist");
            }

            // The twist is applied in proportion to lateral movement direction.
            float twistingVectorX = slidingLateralAnim * av.torsoTwistInfluence;

            av.animator.SetFloat(AnimParamsHashed.twistingVectorX, twistingVectorX, a.paramDampenValue, deltaTime);

            // With recoil disabled the pass ends here.
            if(!a.recoilUsed)
            {
                if (animatorUpdateMain) { av.animator.Update(deltaTime); }
                return;
            }

            var actionContextShared = Contexts.sharedInstance.action;

            var equipmentActions = actionEquipmentGroup.GetEntities(actionBuffer1);
            RootMotion.FinalIK.PBFinalIKRecoil.Handedness handedness = RootMotion.FinalIK.PBFinalIKRecoil.Handedness.Right;
            bool twoHanded = canRightHeavy;
            bool weaponInUse = false;

            float rateOfFire = 0f;

            if (equipmentActions != null)
            {
                // Only the first completed equipment action in group order that belongs to this
                // actor, has a part with recoil data and has not ended is used; every path through
                // that case leaves the loop.
                for (int i = 0; i < equipmentActions.Count; i++)
                {
                    var action = equipmentActions[i];
                    var combatEntity = IDUtility.GetCombatEntity(action.actionOwner.combatID);

                    if (combatEntity != null)
                    {
                        if (action.actionOwner.combatID == actor.id.id)
                        {
                            var activeEquipmentPart = IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID);

                            if (activeEquipmentPart != null)
                            {

                                handedness = string.Equals(activeEquipmentPart.partParentUnit.socket, "equipment_right") ? RootMotion.FinalIK.PBFinalIKRecoil.Handedness.Right : RootMotion.FinalIK.PBFinalIKRecoil.Handedness.Left;
                                if (activeEquipmentPart.hasDataLinkEquipmentRecoil)
                                {
                                    float actionCount = PhantomBrigade.Data.DataHelperStats.GetCachedStatForPart("act_count", activeEquipmentPart);
                                    // The part's action count stat gives rounds per action, with 0
                                    // treated as 1.
                                    if (actionCount == 0)
                                        actionCount = 1f;

                                    var buffer = PhantomBrigade.Data.DataShortcuts.anim.targetedActionBuffer;
                                    // Seconds between rounds: a 3 s action with a 0.5 buffer and 4
                                    // rounds gives 0.5.
                                    rateOfFire = (action.duration.f - (buffer * 2)) / actionCount;

                                    // The sum reduces to start plus duration, so actions that have
                                    // already ended are skipped.
                                    if (action.startTime.f + buffer + (action.duration.f - buffer) < simulationTime)
                                        continue;

                                    av.timeFirstShotCountdown = action.startTime.f + buffer - simulationTime;
                                    av.timeLastShotCountdown = action.startTime.f + action.duration.f - buffer - simulationTime;
                                    av.lastActionsFirstRoundStartTime = action.startTime.f + buffer;
                                    av.lastActionDuration = action.duration.f - buffer;
                                    av.lastActionEndTime = action.startTime.f + action.duration.f - buffer;
                                    av.lastActionFiringDuration = av.lastActionDuration - buffer;

                                    // Left-hand recoil mirrors the z rotation and the y offset.
                                    var orderMult = handedness == RootMotion.FinalIK.PBFinalIKRecoil.Handedness.Right ? 1f : -1f;

                                    av.perActionRecoilOffset = activeEquipmentPart.dataLinkEquipmentRecoil.data.perActionRecoilOffset;
                                    av.recoil.rotationRandom = new Vector3(activeEquipmentPart.dataLinkEquipmentRecoil.data.rotationRandom.x, activeEquipmentPart.dataLinkEquipmentRecoil.data.rotationRandom.y, activeEquipmentPart.dataLinkEquipmentRecoil.data.rotationRandom.z * orderMult);
                                    av.recoil.handRotationOffset = new Vector3(activeEquipmentPart.dataLinkEquipmentRecoil.data.handRotationOffset.x, activeEquipmentPart.dataLinkEquipmentRecoil.data.handRotationOffset.y, activeEquipmentPart.dataLinkEquipmentRecoil.data.handRotationOffset.z * orderMult);
                                    av.recoil.blendTime = activeEquipmentPart.dataLinkEquipmentRecoil.data.blendTime;
                                    av.recoil.shotRotRecoveryDuration = rateOfFire;

                                    av.shotDuration = activeEquipmentPart.dataLinkEquipmentRecoil.data.shotDuration;
                                    av.recoilOffset = new Vector3(activeEquipmentPart.dataLinkEquipmentRecoil.data.recoilOffset.x, activeEquipmentPart.dataLinkEquipmentRecoil.data.recoilOffset.y * orderMult, activeEquipmentPart.dataLinkEquipmentRecoil.data.recoilOffset.z);
                                    av.additivity = activeEquipmentPart.dataLinkEquipmentRecoil.data.additivity;
                                    av.recoilMag = activeEquipmentPart.dataLinkEquipmentRecoil.data.recoilMag;

                                    var actionShots = actionShotGroup.GetEntities(actionBuffer2);
                                    if (actionShots == null)
                                        break;

                                    // The weapon is in use strictly between the first round and
                                    // the last round time.
                                    weaponInUse = simulationTime > av.lastActionsFirstRoundStartTime && simulationTime < av.lastActionEndTime;
                                    av.perRoundRecoilInfluence = GetPerRoundRecoilInfluence(simulationSpeed, rateOfFire, deltaTime, av);

                                    bool hasEnergyWeaponCheckBuffer = activeEquipmentPart.dataLinkEquipmentRecoil.data.isBeamWeapon && av.perActionRecoilOffset != null;

                                    // Beam weapons with per-action offsets mark a shot on every
                                    // firing frame instead of matching shot entities.
                                    if (hasEnergyWeaponCheckBuffer && weaponInUse)
                                    {
                                        av.shotFired = true;
                                        av.isEnergyWeaponFiring = true;
                                        av.lastShotStartTime = action.startTime.f + buffer;
                                        av.lastShotCountdown = action.startTime.f - simulationTime;

                                        av.perShotRecoilOffset = activeEquipmentPart.dataLinkEquipmentRecoil.data.perShotRecoilOffset;
                                        break;
                                    }

                                    // Finds a disposed shot belonging to this action and records
                                    // its start for per-shot recoil.
                                    for (int j = 0; j < actionShots.Count; j++)
                                    {
                                        var actionShot = actionShots[j];
                                        if (actionShot.scheduledAttack.parentActionID == action.id.id)
                                        {
                                            av.shotFired = true;
                                            av.lastShotStartTime = actionShot.startTime.f;
                                            av.lastShotCountdown = actionShot.startTime.f - simulationTime;

                                            av.perShotRecoilOffset = activeEquipmentPart.dataLinkEquipmentRecoil.data.perShotRecoilOffset;
                                            av.recoilAdditiveOffsetGoal = activeEquipmentPart.dataLinkEquipmentRecoil.data.additiveOffsetGoal;
                                            break;
                                        }
                                    }

                                    if (weaponInUse)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        av.isEnergyWeaponFiring = false;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                av.isEnergyWeaponFiring = false;
            }

            // Assigned from the per-action offset but not read afterwards in this method.
            var CheckForActive = av.perActionRecoilOffset;

            if (av.recoil != null)
            {
                // Beam weapons use the whole firing duration as one shot.
                av.recoil.shotDuration = av.isEnergyWeaponFiring ? av.lastActionFiringDuration : av.shotDuration;
                av.recoil.handedness = handedness;

                // Two-handed recoil needs a right-hand action with a usable heavy-class right
                // weapon.
                twoHanded = handedness == RootMotion.FinalIK.PBFinalIKRecoil.Handedness.Right && canRightHeavy;
                av.recoil.braceRotMultiplier = a.braceRotRecoilMult;
                av.recoil.twoHanded = twoHanded;
                av.recoil.hasShield = isShield;
                av.recoil.offsets[0].maxAdditiveOffsetMag = a.maxAdditiveOffsetMag;
                av.recoil.magnitudeRandom = 0.1f;

                av.recoil.simulationTime = simulationTime;
                av.recoil.deltaTime = deltaTime;
            }

            av.simulationTime = simulationTime;

            // Recoil translation keeps updating while a residual offset remains, even after firing
            // stops.
            bool applyRecoil = !UtilityMath.RoughlyEqual(av.recoilCurrentOffset, 0f) || weaponInUse;
            bool updatedRecoilOffsets = false;
            if (applyRecoil)
            {
                av.UpdateRecoilTranslation(simulationTime);
                updatedRecoilOffsets = true;
            }

            if (av.perShotRecoilOffset != null)
            {
                av.currentShotTime = simulationTime - av.lastShotStartTime;

                // shotFired is consumed here: recoil is applied once per recorded shot and the
                // flag cleared.
                if (av.shotFired && av.recoil != null)
                {
                    av.recoil.recoilWeight = av.perShotRecoilOffset.recoilOffsetPosZ;
                    av.ApplyRecoil(true, false, av.recoilOffset, av.additivity, av.recoilMag);
                    updatedRecoilOffsets = true;
                }

                av.shotFired = false;
            }

            // The offset target is the recoil transform for the active hand; the point is built in
            // world space by the view and converted with that transform's own
            // InverseTransformPoint before assigning its localPosition.
            if (updatedRecoilOffsets)
            {
                Vector3 pelvisOffset = av.recoilPerRoundOffset + new Vector3(0, 0, -av.recoilAdditiveOffset);

                var ikPositionBaseGoal = canRightHeavy ? rightExcessiveWeight ? av.ikRArmTargetExcessiveWeaponRecoilOffset : av.ikRArmTargetHeavyWeaponRecoilOffset : av.ikRArmTargetWeaponRecoil;

                Transform ikDrivenOffset = handedness == RootMotion.FinalIK.PBFinalIKRecoil.Handedness.Right ? ikPositionBaseGoal : av.ikLArmTargetWeaponRecoilOffset;

                Vector3 wepInWorldSpace = av.LocalToWorld(ikDrivenOffset.position, av.recoilOrientation, pelvisOffset);
                Vector3 wepInLocalSpace = ikDrivenOffset.InverseTransformPoint(wepInWorldSpace);

                ikDrivenOffset.localPosition = wepInLocalSpace;
            }

            if (av.hitShield)
            {
                av.currentShotTime = simulationTime - av.lastShotStartTime;

                av.hitShield = false;
            }

            // With no action active and no recoil left, the additive offset is cleared and both
            // hand targets ease back to rest at recoilResetRotBlendOut per second.
            if (!av.currentActionActive && !applyRecoil)
            {
                float returnRate = deltaTime * a.recoilResetRotBlendOut;

                av.recoilAdditiveOffset = 0f;

                var ikPositionBaseGoal = canRightHeavy ? rightExcessiveWeight ? av.ikRArmTargetExcessiveWeaponRecoilOffset : av.ikRArmTargetHeavyWeaponRecoilOffset : av.ikRArmTargetWeaponRecoil;

                if (av.ikFullBodyIK != null)
                {
                    if (av.ikFullBodyIK.solver.rightHandEffector != null)
                    {
                        ResetRecoilTransformOffset(av.ikFullBodyIK.solver.rightHandEffector.target, ikPositionBaseGoal, returnRate);
                    }
                    if (av.ikFullBodyIK.solver.leftHandEffector != null)
                    {
                        ResetRecoilTransformOffset(av.ikFullBodyIK.solver.leftHandEffector.target, av.ikLArmTargetWeaponRecoilOffset, returnRate);
                    }
                }

                if (av.debugRecoil)
                {
                    Debug.Log("\nResetting rotation");
                }
            }

            if (av.debugRecoil)
            {
                Debug.Log("\nDebugging Recoil");
            }

            if(av.debugAnimator)
            {
                string currentClipName = av.animator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
                Debug.Log("\nCurrent clip name: " + currentClipName);
            }

            if (av.debugDamage)
            {
                var weaponsDestroyed = person.isWrecked;
                var mechDestroyed = person.isDestroyed;
                var isCrash = actor.isCrashing;
                var isDead = av.puppet.state == RootMotion.Dynamics.PuppetMaster.State.Dead;
                var isEject = linkedPilot != null ? linkedPilot.isEjected : false;

                if (weaponsDestroyed)
                    Debug.Log("\nisWrecked");
                if (mechDestroyed)
                    Debug.Log("\nisDestroyed");
                if (isCrash)
                    Debug.Log("\nisCrashing");
                if (isDead)
                    Debug.Log("\nisDead");
                if (isEject)
                    Debug.Log("\nisEjected");
            }

            if (av.debugHitReact)
            {
                av.hitPositionTransform.position = av.hitPositionShield;
            }

            // Manual animator step at the end of the full path.
            if (animatorUpdateMain) { av.animator.Update(deltaTime); }
        }

        /// <summary>
        /// Returns 1 when the interval between rounds exceeds maxRateOfFire; otherwise 1 minus
        /// simulation speed over maxSimSpeed, clamped to 0..1, so speed 0.5 of a maximum 1 gives
        /// 0.5.
        /// </summary>
        private static float GetPerRoundRecoilInfluence(float simulationSpeed, float rateOfFire, float deltaTime, CombatMechAnimationView av)
        {
            var a = Data.DataShortcuts.anim;
            float eval = 1f - simulationSpeed / a.maxSimSpeed;
            eval = Mathf.Clamp(eval, 0f, 1f);

            float perRoundRecoilInfluence = rateOfFire > a.maxRateOfFire ? 1f : eval;

            if (av.debugRecoil)
            {
                Debug.Log("\nResetting rotation");
            }

            return perRoundRecoilInfluence;
        }

        /// <summary>
        /// Rotates the hand target toward identity by the given step in degrees and moves the
        /// offset transform toward zero; the position is only moved while its squared length
        /// exceeds 0.01, so a residual under 0.1 units remains.
        /// </summary>
        private static void ResetRecoilTransformOffset(Transform recoilTransform, Transform recoilTransformPosition, float deltaTime)
        {
            if (recoilTransform != null)
            {
                float recoilTransformPosMax = 0.01f;

                if (recoilTransformPosition.localPosition.sqrMagnitude > recoilTransformPosMax)
                {
                    recoilTransformPosition.localPosition = Vector3.MoveTowards(recoilTransformPosition.localPosition, Vector3.zero, deltaTime);
                }

                recoilTransform.localRotation = Quaternion.RotateTowards(recoilTransform.localRotation, Quaternion.identity, deltaTime);
            }
        }

        /// <summary>
        /// Chooses the intro speed while a weapon side is in use and the outro speed otherwise,
        /// scaled by the step.
        /// </summary>
        private static float GetIKArmDeltaValue(bool weaponCriteria, float ikBlendSpeedIntro, float ikBlendSpeedOutro, float deltaTime)
        {
            float ikBlendDeltaSpeed = weaponCriteria ? ikBlendSpeedIntro : ikBlendSpeedOutro;

            return deltaTime * ikBlendDeltaSpeed;
        }

        /// <summary>
        /// True when the right foot is further forward than the left along the root's local z.
        /// </summary>
        private static bool IsFrontFootRight(Vector3 rightFoot, Vector3 leftFoot, Transform root)
        {
            Vector3 localRightFootPos = root.InverseTransformPoint(rightFoot);
            Vector3 localLeftFootPos = root.InverseTransformPoint(leftFoot);

            if (localRightFootPos.z > localLeftFootPos.z)
                return true;

            return false;
        }

        /// <summary>
        /// Reports the clip on the requested layer, falling back to the base layer when that layer
        /// has no clip.
        /// </summary>
        private static string StateInfoDebugLog(Animator anim, int animLayer, int baseAnimLayer)
        {
            string animName = null;
            int activeAnimLayer = animLayer;

            animName = ReturnCurrentClip(anim, animLayer);

            if (animName == null)
            {
                animName = ReturnCurrentClip(anim, baseAnimLayer);
                activeAnimLayer = baseAnimLayer;
            }

            return "Anim Layer " + activeAnimLayer.ToString() + ": " + animName;
        }

        /// <summary>
        /// Returns the first clip's name on the layer, or null when the layer has none.
        /// </summary>
        private static string ReturnCurrentClip(Animator anim, int animLayer)
        {
            AnimatorClipInfo[] clipInfos;
            string returnedClip = null;

            clipInfos = anim.GetCurrentAnimatorClipInfo(animLayer);

            if (clipInfos.Length > 0)
            {
                if (clipInfos[0].clip != null)
                {
                    returnedClip = clipInfos[0].clip.name;
                }
            }

            return returnedClip;
        }

        /// <summary>
        /// Raycasts along the direction; on a hit it returns the distance and normal and sets
        /// aboveGround only for downward casts. On a miss the distance is 0, the normal up and
        /// aboveGround true.
        /// </summary>
        private static void ReturnGroundYPosition(Vector3 origin, Vector3 direction, float distance, int layerMask, out float yGroundDistance, out Vector3 groundNormal, out bool hitSuccess, out bool aboveGround)
        {
            if (Physics.Raycast(origin, direction, out RaycastHit groundHit, distance, layerMask))
            {
                yGroundDistance = groundHit.distance;
                groundNormal = groundHit.normal;
                hitSuccess = true;
                aboveGround = direction == Vector3.down;

                Debug.DrawLine(origin, groundHit.point, Color.white);

                return;
            }

            yGroundDistance = 0f;
            groundNormal = Vector3.up;
            hitSuccess = false;
            aboveGround = true;
        }

        /// <summary>
        /// Decides the ball-of-foot goal from the previous frame: a locked foot keeps its last
        /// goal; an unlocked foot that has drifted from the last animated position blends toward
        /// the animated joint; otherwise it snaps to it.
        /// </summary>
        private static Vector3 ReturnBallFootPositon(bool footLockOn, bool animStateWarrantsFootLock, Vector3 ikBallFootGoalCurrent, Vector3 ikBallFootGoalLast, Vector3 ikBallFootExportedAnimationLast, Vector3 ikBallFootFkJoint, float ikFootDelta, string side, bool debugIkFeet)
        {
            // Zero vectors mean no previous value has been stored yet, so the animated joint
            // position stands in.
            if (ikBallFootGoalLast == Vector3.zero)
            {
                ikBallFootGoalLast = ikBallFootFkJoint;
            }

            if (ikBallFootExportedAnimationLast == Vector3.zero)
            {
                ikBallFootExportedAnimationLast = ikBallFootFkJoint;
            }

            if (footLockOn && animStateWarrantsFootLock)
            {
                ikBallFootGoalCurrent = ikBallFootGoalLast;
                if (debugIkFeet)
                {
                    Debug.Log("\nLockedstep " + side);
                }
            }
            else
            {
                // A squared gap above 0.01 (0.1 units) counts as drifted and is closed by at most
                // ikFootDelta per frame.
                if ((ikBallFootGoalLast - ikBallFootExportedAnimationLast).sqrMagnitude > 0.01f)
                {
                    ikBallFootGoalCurrent = Vector3.MoveTowards(ikBallFootGoalLast, ikBallFootFkJoint, ikFootDelta);
                    if (debugIkFeet)
                    {
                        Debug.Log("\nBLENDING " + side);
                    }
                }
                else
                {
                    ikBallFootGoalCurrent = ikBallFootFkJoint;
                    if (debugIkFeet)
                    {
                        Debug.Log("\nANIM DRIVEN FOOT " + side);
                    }
                }
            }

            return ikBallFootGoalCurrent;
        }

        /// <summary>
        /// The origin is captured while the blend value is near zero, then the foot lerps from it
        /// to the destination as the animator's plant curve rises.
        /// </summary>
        private static Vector3 ReturnLockSteppedForStationaryTurn(CombatMechAnimationView av, float blendValue, Vector3 currentFootPlantPos, Vector3 destinationFootPlant, ref Vector3 originFootPlantPosition)
        {
            if (UtilityMath.RoughlyEqual(blendValue, 0f))
            {
                originFootPlantPosition = currentFootPlantPos;
            }

            return Vector3.Lerp(originFootPlantPosition, destinationFootPlant, blendValue);
        }

        /// <summary>
        /// Sets the goal to ground height plus heel offset when it is below that, and also for any
        /// grounded foot: ground 1.5 with offset 0.1 lifts a free goal at 1.55 to 1.6 and pins a
        /// grounded goal at 1.8 to 1.6.
        /// </summary>
        private static Vector3 RemoveFootGroundPenetration(Vector3 ikBallFootGoalCurrent, float yOffsetHeelContact, float groundHeight, bool footGrounded)
        {
            if (ikBallFootGoalCurrent.y < groundHeight + yOffsetHeelContact)
            {
                ikBallFootGoalCurrent = new Vector3(ikBallFootGoalCurrent.x, groundHeight + yOffsetHeelContact, ikBallFootGoalCurrent.z);
            }
            else if (footGrounded)
            {
                ikBallFootGoalCurrent = new Vector3(ikBallFootGoalCurrent.x, groundHeight + yOffsetHeelContact, ikBallFootGoalCurrent.z);
            }

            return ikBallFootGoalCurrent;
        }

        /// <summary>
        /// Lifts a goal below the ground height to it and leaves higher goals unchanged.
        /// </summary>
        private static Vector3 RemoveFootGroundPenetration(Vector3 ikBallFootGoalCurrent, float groundHeight)
        {
            if(ikBallFootGoalCurrent.y < groundHeight)
            {
                ikBallFootGoalCurrent = new Vector3(ikBallFootGoalCurrent.x, groundHeight, ikBallFootGoalCurrent.z);
            }

            return ikBallFootGoalCurrent;
        }

        /// <summary>
        /// Shifts the goal along the direction from ankle to thigh by the given limit length.
        /// </summary>
        private static Vector3 SolveHyperExtension(Vector3 ikGoalParentNodePosition, Vector3 thighPosition, Vector3 anklePosition, float hyperExtensionLimit)
        {

            Vector3 normalizedDir = (thighPosition - anklePosition).normalized * hyperExtensionLimit;

            ikGoalParentNodePosition += normalizedDir;

            return ikGoalParentNodePosition;
        }

        /// <summary>
        /// If the target differs from the current weight, the weight moves by at most the step when
        /// the condition holds and stays at the current value otherwise; a target already equal
        /// within tolerance is returned as is.
        /// </summary>
        private static float BlendAnimationLayer(float equipmentWeight, float equipmentWeightCurrent, bool blendCondition, float animLayerBlendDelta)
        {
            if (!UtilityMath.RoughlyEqual(equipmentWeight, equipmentWeightCurrent))
            {
                if (blendCondition)
                {
                    equipmentWeight = Mathf.MoveTowards(equipmentWeightCurrent, equipmentWeight, animLayerBlendDelta);
                }
                else
                {
                    equipmentWeight = equipmentWeightCurrent;
                }
            }

            return equipmentWeight;
        }

        /// <summary>
        /// Returns null for a null action or one without an active part; otherwise looks the part
        /// up by ID.
        /// </summary>
        private static EquipmentEntity GetActionPart(ActionEntity equipmentAction)
        {
            if (equipmentAction == null)
                return null;

            if (!equipmentAction.hasActiveEquipmentPart)
                return null;

            return IDUtility.GetEquipmentEntity(equipmentAction.activeEquipmentPart.equipmentID);
        }

        /// <summary>
        /// Moves the transform's position around the pivot by the rotation; its orientation is left
        /// unchanged.
        /// </summary>
        private static void RotateAround(Transform transform, Vector3 pivotPoint, Quaternion rot)
        {
            transform.position = rot * (transform.position - pivotPoint) + pivotPoint;
        }

        /// <summary>
        /// Places the arm pivots on the upper arms, pitched by the vertical aim angle about the
        /// given axis, and copies the right animation goal into the right master target; the torso
        /// arm pivot follows the torso pivot only with a shield, otherwise the torso parent space.
        /// </summary>
        private static void updateIkTorsoDrivenOffsets(CombatMechAnimationView av, bool leftEquipmentIsShield, float aimVerticalAngle, Vector3 perpendicularToTarget)
        {
            av.ikTargetTorsoPivotArms.position = av.torsoJoint.position;
            Transform torsoParentSpace = av.torsoParentSpaceJoint;
            av.ikTargetTorsoPivotArms.rotation = leftEquipmentIsShield ? Quaternion.AngleAxis(aimVerticalAngle, perpendicularToTarget) * av.torsoIKPivotRotation : torsoParentSpace.rotation;

            av.ikRArmTargetMaster.localPosition = av.ikRAnimGoal.localPosition;
            av.ikRArmTargetPivot.position = av.rUpperArm.position;
            av.ikRArmTargetPivot.rotation = Quaternion.AngleAxis(aimVerticalAngle, perpendicularToTarget) * av.torsoIKPivotRotation;
            av.ikRArmTargetMaster.localRotation = av.ikRAnimGoal.localRotation;

            av.ikLArmTargetPivot.position = av.lUpperArm.position;
            av.ikLArmTargetPivot.rotation = Quaternion.AngleAxis(aimVerticalAngle, perpendicularToTarget) * av.torsoIKPivotRotation;
        }

        /// <summary>
        /// A follow-up action is chained when its index matches the current or next index and it
        /// starts less than the buffer after the current action ends; overlaps give a negative gap
        /// and also count. With an end at 13, a start at 13.2 and a 0.5 buffer, the actions chain.
        /// </summary>
        private static bool ReturnIfSameActionChained(CombatMechAnimationView av, CombatEntity actor, EquipmentIndex upcomingEquipmentActionIndex, EquipmentIndex nextEquipmentActionIndex, EquipmentIndex currentEquipmentActionIndex, float simulationTime, float chainedActionBuffer)
        {
            float actionWindow = av.upcomingEquipmentStartTime - av.currentEquipmentEndTime;
            bool sameIndex = upcomingEquipmentActionIndex == currentEquipmentActionIndex || upcomingEquipmentActionIndex == nextEquipmentActionIndex;
            bool isSameActionChained = sameIndex ? actionWindow < chainedActionBuffer : false;

            if (PhantomBrigade.Data.DataShortcuts.anim.debugChains)
            {
                Debug.Log("\nUpcoming Start time: " + av.upcomingEquipmentStartTime.ToString());
                Debug.Log("\nCurrent End time: " + av.currentEquipmentEndTime.ToString());
                Debug.Log("\nChained buffer: " + chainedActionBuffer.ToString());
                Debug.Log("\nAction Window: " + actionWindow.ToString());
                Debug.Log("\nisSameActionChained(condition): " + (actionWindow < chainedActionBuffer).ToString());
                Debug.Log("\nisSameActionChained: " + isSameActionChained.ToString());
            }

            return isSameActionChained;
        }

        private static int SetPilotPersonalityIdleType(CombatMechAnimationView av, PersistentEntity pilot, int personalityIndex)
        {
            // Without a pilot the cached index is reused; with one, the personality key selects an
            // idle index and unknown keys give -1. The index is cached on the view and sent to the
            // animator either way.
            if (pilot == null)
            {
                personalityIndex = av.personalityIndex;

                if (av.debugPilot)
                {
                    Debug.Log("\npilot null using cached personality index");
                    Debug.Log("\nav.personalityIndex: " + av.personalityIndex.ToString());
                }
            }
            else
            {
                string personalityKey = pilot.hasPilotPersonality ? pilot.pilotPersonality.key : "No Personality";

                if (personalityKey == "pilot_personality_aggressive")
                    personalityIndex = 2;
                else if (personalityKey == "pilot_personality_brave")
                    personalityIndex = 0;
                else if (personalityKey == "pilot_personality_cautious")
                    personalityIndex = 3;
                else if (personalityKey == "pilot_personality_cocky")
                    personalityIndex = 1;
                else if (personalityKey == "pilot_personality_sneaky")
                    personalityIndex = 4;
                else if (personalityKey == "pilot_personality_menacing")
                    personalityIndex = 0;
                else
                    personalityIndex = -1;

                if (av.debugPilot)
                {
                    Debug.Log("\npersonality type: " + personalityKey);
                    Debug.Log("\npersonalityIndex: " + personalityIndex.ToString());
                    Debug.Log("\nav.personalityIndex: " + av.personalityIndex.ToString());
                }

                av.personalityIndex = personalityIndex;
            }

            av.animator.SetFloat(AnimParamsHashed.idlePersonalityIndex, (float)personalityIndex);
            return personalityIndex;
        }

        /// <summary>
        /// Returns the linear blend at elapsed/duration before the duration and the end value from
        /// then on; a duration of 0 always returns the end value.
        /// </summary>
        private static float LerpVertAimAngle(float startValue, float endValue, float timeElapsed, float lerpDuration)
        {
            float valueToLerp;

            if (timeElapsed < lerpDuration)
            {
                valueToLerp = Mathf.Lerp(startValue, endValue, timeElapsed / lerpDuration);
                timeElapsed += Time.deltaTime;
            }
            else
            {
                valueToLerp = endValue;
            }

            return valueToLerp;
        }

        /// <summary>
        /// True after the current action starts and before its last shot, or before the upcoming
        /// last shot while the actions are chained.
        /// </summary>
        private static bool IsCurrentChainableActionSequenceActive(CombatMechAnimationView av)
        {
            return av.currentEquipmentStartTime < av.simulationTime && (av.currentEquipmentLastShotTime > av.simulationTime || (av.isSameActionChained && av.upcomingEquipmentLastShotTime > av.simulationTime));
        }

        /// <summary>
        /// Returns a step that makes the weight arrive exactly at the target time: a gap of 1 with
        /// 0.5 s left and a 0.1 s step gives 0.2. Once the target time has passed the fallback step
        /// is used, and no gap returns 0.
        /// </summary>
        private static float CalculateActionBlend(CombatMechAnimationView av, float constraintChangeTargetTime, float currentFloat, float targetFloat, float fallbackBlendDelta, float deltaTime, bool debug)
        {
            if (debug)
            {
                Debug.Log("\nsimlationTime: " + av.simulationTime.ToString());
                Debug.Log("\nchange target time: " + constraintChangeTargetTime.ToString());
                Debug.Log("\nCountdownCompletion: " + (constraintChangeTargetTime - av.simulationTime).ToString());
            }

            if (constraintChangeTargetTime < av.simulationTime)
                return fallbackBlendDelta;

            float weightDifference = Mathf.Abs(targetFloat - currentFloat);
            float timeRemaining = constraintChangeTargetTime - av.simulationTime;

            if (!(weightDifference > 0f))
                return 0f;

            return weightDifference / timeRemaining * deltaTime;
        }

        /// <summary>
        /// Blending to 0 is timed to the current action's end and blending up to its first shot;
        /// the result is clamped to 0..1, and a weight already at target returns the target
        /// exactly.
        /// </summary>
        private static float CalculateIKWeight(CombatMechAnimationView av, float currentWeight, float targetWeight, CombatEntity actor, float fallbackBlendDelta, float deltaTime, bool debug)
        {
            if (!UtilityMath.RoughlyEqual(currentWeight, targetWeight))
            {
                float constraintChangeTargetTime = UtilityMath.RoughlyEqual(targetWeight, 0f) ? av.currentEquipmentEndTime : av.currentEquipmentFirstShotTime;
                float blendDelta = CalculateActionBlend(av, constraintChangeTargetTime, currentWeight, targetWeight, fallbackBlendDelta, deltaTime, debug);
                return Mathf.Clamp(Mathf.MoveTowards(currentWeight, targetWeight, blendDelta), 0f, 1f);
            }

            return targetWeight;
        }

        /// <summary>
        /// During a current action the direction points at the action target and is stored;
        /// otherwise the last stored direction is reused. The aim point is
        /// safeRotateDistanceThreshold along it from the source.
        /// </summary>
        private static Vector3 ReturnIkAimTargetPosition(CombatMechAnimationView av, CombatEntity actor, Vector3 sourceOffset)
        {
            Vector3 aimDirection = actor.hasCurrentEquipmentAction ? (av.actionTarget.position - sourceOffset).normalized : av.aimTargetDirectionLast;
            av.aimTargetDirectionLast = aimDirection;
            return sourceOffset + PhantomBrigade.Data.DataShortcuts.anim.safeRotateDistanceThreshold * aimDirection;
        }

        /// <summary>
        /// Elapsed fraction of the stage between the two times.
        /// </summary>
        private static float ReturnCurrentStageProgress(CombatMechAnimationView av, float startTime, float endTime)
        {
            float stageDuration = endTime - startTime;
            return (av.simulationTime - startTime) / stageDuration;
        }

        /// <summary>
        /// Classifies the current moment into one equipment stage in priority order (Intro, Outro,
        /// InitialAction, ChainedAction, ChainedBlend, Inactive) and sets the stage's progress and
        /// acting side on the view; the first match returns.
        /// </summary>
        private static void SetEquipmentActionStage(CombatMechAnimationView av, CombatEntity actor)
        {
            var a = Data.DataShortcuts.anim;

            // Chaining needs the same side as the previous (or cached) action and the same target,
            // from the fields UpdateUnit filled just before.
            bool chainedSameSideCurrent = ((av.wasPreviousActionLeft && av.isCurrentActionLeft) || (av.wasPreviousActionRight && av.isCurrentActionRight)) && av.isChainedActionSameTarget;
            bool chainedSameSideUpcoming = ((av.isUpcomingActionLeft && av.wasPreviousActionLeftCached) || (av.isUpcomingActionRight && av.wasPreviousActionRightCached)) && av.isChainedActionSameTarget;

            float gapToPrevious = av.currentEquipmentStartTime - av.previousEquipmentActionEndTime;
            float gapToUpcoming = av.upcomingEquipmentStartTime - av.currentEquipmentEndTime;

            // Gaps count as chained only when non-negative and under chainedActionThreshold.
            bool previousWithinChain = !(gapToPrevious < 0f) && gapToPrevious < a.chainedActionThreshold;
            bool upcomingWithinChain = !(gapToUpcoming < 0f) && gapToUpcoming < a.chainedActionThreshold;

            bool chainedFromPrevious = previousWithinChain && chainedSameSideCurrent;
            bool chainedToUpcoming = upcomingWithinChain && chainedSameSideUpcoming;

            bool standaloneAction = (actor.hasCurrentEquipmentAction || av.simulationTime < av.currentEquipmentLastShotTime) && (!chainedFromPrevious || (chainedFromPrevious && !av.isChainedActionSameTarget));
            bool chainedAction = actor.hasCurrentEquipmentAction && chainedFromPrevious;

            // The sequence runs from the current start until its last shot, extended to the
            // upcoming last shot when chained.
            bool sequenceActive = av.currentEquipmentStartTime < av.simulationTime && (av.currentEquipmentLastShotTime > av.simulationTime || (chainedToUpcoming && av.upcomingEquipmentLastShotTime > av.simulationTime));

            // The stage window is start to first shot during the sequence and last shot to end
            // after it.
            float stageStart = sequenceActive ? av.currentEquipmentStartTime : av.currentEquipmentLastShotTime;
            float stageEnd = sequenceActive ? av.currentEquipmentFirstShotTime : av.currentEquipmentEndTime;

            // Past the intro once firing began, or from the start for an action chained to the
            // previous one, which skips its intro.
            bool pastIntro = (actor.hasCurrentEquipmentAction && av.simulationTime > av.currentEquipmentFirstShotTime) || ((actor.hasCurrentEquipmentAction && av.simulationTime < av.currentEquipmentFirstShotTime) && chainedAction);

            bool isIntro = sequenceActive && av.simulationTime > stageStart && av.simulationTime < stageEnd && !pastIntro && standaloneAction;
            bool isOutro = !sequenceActive && av.simulationTime > stageStart && av.simulationTime < stageEnd;

            // Firing lies strictly between first and last shot; a standalone action there is
            // InitialAction and a chained one ChainedAction.
            bool isFiring = av.simulationTime > av.currentEquipmentFirstShotTime && av.simulationTime < av.currentEquipmentLastShotTime;
            bool isInitialAction = isFiring && standaloneAction;
            bool isChainedAction = isFiring && chainedAction;
            // Between chained actions, before the current first shot or at or after its last shot,
            // the stage is a blend with zero progress.
            bool isChainedBlend = !isFiring && ((chainedSameSideCurrent && av.simulationTime < av.currentEquipmentFirstShotTime) || (chainedSameSideUpcoming && (av.simulationTime > av.currentEquipmentLastShotTime || UtilityMath.RoughlyEqual(av.simulationTime, av.currentEquipmentLastShotTime))));

            // Cached for the next UpdateUnit, which compares it to detect a new action.
            av.currentEquipmentStartTimeCached = av.currentEquipmentStartTime;

            if (isIntro)
            {
                if (av.debugIK)
                {
                    Debug.Log("\nDebugging");
                }

                av.equipmentActionStage = EquipmentActionStage.Intro;
                av.actionStageProgress = ReturnCurrentStageProgress(av, av.currentEquipmentStartTime, av.currentEquipmentFirstShotTime);
                av.equipmentActionSide = av.isCurrentActionRight ? EquipmentActionSide.Right : EquipmentActionSide.Left;
                return;
            }

            if (isOutro)
            {
                if (av.debugIK)
                {
                    Debug.Log("\nDebugging");
                }

                av.equipmentActionStage = EquipmentActionStage.Outro;
                av.actionStageProgress = ReturnCurrentStageProgress(av, av.currentEquipmentLastShotTime, av.currentEquipmentEndTime);
                // The outro side comes from the side cached while the action was firing.
                av.equipmentActionSide = av.wasPreviousActionRightCached ? EquipmentActionSide.Right : EquipmentActionSide.Left;
                return;
            }

            if (isInitialAction)
            {
                if (av.debugIK)
                {
                    Debug.Log("\nDebugging");
                }

                av.equipmentActionStage = EquipmentActionStage.InitialAction;
                av.actionStageProgress = ReturnCurrentStageProgress(av, av.currentEquipmentFirstShotTime, av.currentEquipmentLastShotTime);
                // The right side also holds when the previous firing action was right and the last
                // shot has not passed.
                av.equipmentActionSide = av.isCurrentActionRight || (!av.isCurrentActionRight && av.wasPreviousActionRightCached && av.simulationTime < av.currentEquipmentLastShotTime) ? EquipmentActionSide.Right : EquipmentActionSide.Left;
                return;
            }

            if (isChainedAction)
            {
                if (av.debugIK)
                {
                    Debug.Log("\nDebugging");
                }

                av.equipmentActionStage = EquipmentActionStage.ChainedAction;
                av.actionStageProgress = ReturnCurrentStageProgress(av, av.currentEquipmentFirstShotTime, av.currentEquipmentLastShotTime);
                av.equipmentActionSide = av.isCurrentActionRight ? EquipmentActionSide.Right : EquipmentActionSide.Left;
                return;
            }

            if (isChainedBlend)
            {
                if (av.debugIK)
                {
                    Debug.Log("\nDebugging");
                }

                av.equipmentActionStage = EquipmentActionStage.ChainedBlend;
                av.actionStageProgress = 0f;
                av.equipmentActionSide = av.wasPreviousActionRightCached ? EquipmentActionSide.Right : EquipmentActionSide.Left;
                return;
            }

            if (av.debugIK)
            {
                Debug.Log("\nDebugging");
            }

            av.equipmentActionStage = EquipmentActionStage.Inactive;
            av.actionStageProgress = 0f;
            av.equipmentActionSide = EquipmentActionSide.Inactive;
        }

        /// <summary>
        /// Maps the distance between lowerIKBlendBound and upperIKBlendBound times the arm length
        /// onto 0..1, clamped: with length 10 and bounds 0.5 and 1, a distance of 7.5 gives 0.5.
        /// </summary>
        private static float ReturnNormalizedDistance(CombatMechAnimationView av, Vector3 ikGoalPosition, Vector3 shoulderJointPosition)
        {
            var a = Data.DataShortcuts.anim;
            float distance = Vector3.Distance(ikGoalPosition, shoulderJointPosition);
            float upperBound = a.armStraightLength * a.upperIKBlendBound;
            float lowerBound = a.armStraightLength * a.lowerIKBlendBound;
            return Mathf.Clamp(UtilityMath.RemapToRange(distance, lowerBound, upperBound, 0f, 1f), 0f, 1f);
        }
    }
}
