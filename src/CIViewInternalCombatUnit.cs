/*
 * A developer-only combat panel whose buttons act on the currently selected combat unit. They can
 * destroy the whole unit or single parts, eject, crash, discard queued actions, flip AI or player
 * control, toggle animation debug flags, concuss the pilot, erase the unit, and save or restore
 * its position and facing. Most handlers look up the selected unit at click time, so they follow
 * the current selection and stop when there is none. Recorded transforms are kept per unit id in
 * one dictionary, which RecordAll clears and refills and ResetAll replays. The panel toggles with
 * Keypad8 or PageDown, but only while developer mode is on and combat is in progress.
 */
using System;
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.View;

public class CIViewInternalCombatUnit : CIView
{
    /// <summary>
    /// Set in Awake, so it holds the most recently awoken instance of this panel.
    /// </summary>
    public static CIViewInternalCombatUnit ins;

    public CIButton buttonUnitPrimaryDestroy;
    public CIButton buttonUnitPrimaryDestroyCore;
    public CIButton buttonUnitPrimaryDestroySecondary;
    public CIButton buttonUnitPrimaryDestroyLeftOptional;
    public CIButton buttonUnitPrimaryDestroyRightOptional;
    public CIButton buttonUnitPrimaryDestroyLeftEquipment;
    public CIButton buttonUnitPrimaryDestroyBack;
    public CIButton buttonUnitPrimaryEject;
    public CIButton buttonUnitPrimaryCrash;

    public CIButton buttonUnitPrimaryClearActions;
    public CIButton buttonUnitPrimaryControlAI;
    public CIButton buttonUnitPrimaryControlPC;
    public CIButton buttonUnitPrimaryDebugAnim;
    public CIButton buttonUnitPrimaryDebugActions;

    public CIButton buttonUnitPrimaryConcussPilot;
    public CIButton buttonUnitPrimaryDelete;

    public CIButton buttonUnitPrimaryRecord;
    public CIButton buttonUnitPrimaryReset;

    /// <summary>
    /// Static, so every instance shares it, and built lazily by CheckUnitGroup on first use by
    /// RecordAll or ResetAll.
    /// </summary>
    private static IGroup<CombatEntity> unitGroup;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();

        buttonUnitPrimaryCrash.callbackOnClick = new UICallback(() =>
        {
            CombatEntity unitCombat = IDUtility.GetSelectedCombatEntity();
            if (unitCombat != null)
            {
                CombatActionEvent.CrashUnit(unitCombat);
            }
        });

        // Whole-unit destruction goes through the console HP command with zero rather than through
        // DestroySocket; which unit that command affects is decided inside it.
        buttonUnitPrimaryDestroy.callbackOnClick = new UICallback(() =>
        {
            PhantomBrigade.DebugConsole.ConsoleCommandsCombat.SetUnitHP(0f);
        });

        // Each part button passes a fixed socket name to DestroySocket; a unit with no part in
        // that socket is left unchanged.
        buttonUnitPrimaryDestroyCore.callbackOnClick = new UICallback(() =>
        {
            DestroySocket("core");
        });

        buttonUnitPrimaryDestroySecondary.callbackOnClick = new UICallback(() =>
        {
            DestroySocket("secondary");
        });

        buttonUnitPrimaryDestroyLeftOptional.callbackOnClick = new UICallback(() =>
        {
            DestroySocket("optional_left");
        });

        buttonUnitPrimaryDestroyRightOptional.callbackOnClick = new UICallback(() =>
        {
            DestroySocket("optional_right");
        });

        buttonUnitPrimaryDestroyLeftEquipment.callbackOnClick = new UICallback(() =>
        {
            DestroySocket("equipment_left");
        });

        buttonUnitPrimaryDestroyBack.callbackOnClick = new UICallback(() =>
        {
            DestroySocket("back");
        });

        buttonUnitPrimaryEject.callbackOnClick = new UICallback(() =>
        {
            CombatEntity unitCombat = IDUtility.GetSelectedCombatEntity();
            if (unitCombat != null)
            {
                // Ejection only happens when "eject" is among the unit's available actions; the
                // ejection event is raised first and the unit is crashed right after it.
                var actions = PhantomBrigade.Data.DataHelperAction.GetAvailableActions(unitCombat, true, false);
                if (actions.Contains("eject"))
                {
                    CombatActionEvent.OnEjection(unitCombat);
                    CombatActionEvent.CrashUnit(unitCombat);
                }
            }
        });

        buttonUnitPrimaryClearActions.callbackOnClick = new UICallback(() =>
        {
            // Holding the CombatToggleTarget input while clicking widens the discard to every
            // action entity in the action context, whatever its owner; otherwise only actions
            // owned by the selected unit's id are discarded.
            if(InputHelper.player.GetButton(InputAction.CombatToggleTarget))
            {
                var actionEntities = Contexts.sharedInstance.action.GetEntities();
                Debug.LogWarning(string.Format("Discarding {0} actions (from any unit)", actionEntities.Length));
                foreach (var e in actionEntities)
                {
                    // Locked and already disposed actions are skipped, so the count in the warning
                    // above can be larger than the number of actions actually disposed.
                    if (e.isDisposed || e.isLocked)
                        continue;
                    e.isDisposed = true;
                }
            }
            else
            {
                CombatEntity unitCombat = IDUtility.GetSelectedCombatEntity();
                if (unitCombat != null)
                {
                    var actionEntities = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unitCombat.id.id);
                    Debug.LogWarning(string.Format("Discarding {0} actions (from current unit {1})", actionEntities.Count, IDUtility.ToLog(unitCombat)));
                    foreach (var e in actionEntities)
                    {
                        if (e.isDisposed || e.isLocked)
                            continue;
                        e.isDisposed = true;
                    }
                }
            }
        });

        buttonUnitPrimaryControlAI.callbackOnClick = new UICallback(() =>
        {
            CombatEntity unitCombat = IDUtility.GetSelectedCombatEntity();
            if (unitCombat != null)
            {
                // AI control and player control are separate flags toggled by separate buttons, so
                // a unit can end up with both set or neither.
                bool isAIControllable = unitCombat.isAIControllable;
                unitCombat.isAIControllable = !isAIControllable;
            }
        });

        buttonUnitPrimaryControlPC.callbackOnClick = new UICallback(() =>
        {
            CombatEntity unitCombat = IDUtility.GetSelectedCombatEntity();
            if (unitCombat != null)
            {
                bool isPlayerControllable = unitCombat.isPlayerControllable;
                unitCombat.isPlayerControllable = !isPlayerControllable;
            }
        });

        buttonUnitPrimaryDebugAnim.callbackOnClick = new UICallback(() =>
        {
            CombatEntity unitCombat = IDUtility.GetSelectedCombatEntity();
            // Both the animation view component and its gameObject must exist before the debug
            // flag is flipped.
            if (unitCombat != null && unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view.gameObject != null)
            {
                CombatMechAnimationView mav = unitCombat.mechAnimationView.view;
                if(mav != null)
                {
                    mav.debugCore = !mav.debugCore;
                }
            }
        });

        buttonUnitPrimaryDebugActions.callbackOnClick = new UICallback(() =>
        {
            CombatEntity unitCombat = IDUtility.GetSelectedCombatEntity();
            if (unitCombat != null && unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view.gameObject != null)
            {
                CombatMechAnimationView mav = unitCombat.mechAnimationView.view;
                if (mav != null)
                {
                    mav.debugActionPlayback = !mav.debugActionPlayback;
                }
            }
        });

        buttonUnitPrimaryConcussPilot.callbackOnClick = new UICallback(() =>
        {
            // The pilot is found through a chain: selected combat unit, then its linked persistent
            // unit, then that unit's linked pilot.
            PersistentEntity unitPersistent = IDUtility.GetLinkedPilot(IDUtility.GetLinkedPersistentEntity(IDUtility.GetSelectedCombatEntity()));
            if (unitPersistent != null)
            {
                // Pilot health is set to the pilot's own concussion threshold, or to 1 when the
                // pilot has no concussion inputs.
                float concussionThreshold = unitPersistent.hasPilotConcussionInputs ? unitPersistent.pilotConcussionInputs.concussionThreshold : 1f;
                unitPersistent.ReplacePilotHealth(concussionThreshold);
            }
        });


        buttonUnitPrimaryDelete.callbackOnClick = new UICallback(() =>
        {
            UnitUtilities.EraseUnit(IDUtility.GetSelectedCombatEntity());
            // The combat mode unit tabs are redrawn after erasing so that they stop listing the
            // removed unit.
            CIViewCombatMode.ins.RedrawUnitTabs();
        });

        buttonUnitPrimaryRecord.callbackOnClick = new UICallback(() =>
        {
            CombatEntity unitCombat = IDUtility.GetSelectedCombatEntity();
            RecordUnit(unitCombat);
        });

        buttonUnitPrimaryReset.callbackOnClick = new UICallback(() =>
        {
            CombatEntity unitCombat = IDUtility.GetSelectedCombatEntity();
            ResetUnit(unitCombat);
        });
    }

    /// <summary>
    /// Keyed by combat entity id; recording a unit again overwrites its entry, and ResetUnit only
    /// acts on ids found here.
    /// </summary>
    public Dictionary<int, UnitTransform> unitTransformsRecorded = new Dictionary<int, UnitTransform>();

    public struct UnitTransform
    {
        public Vector3 position;
        public Vector3 direction;
    }

    /// <summary>
    /// Stores the unit's position and primary target direction. A null unit does nothing, and the
    /// unit must have both of those components because they are read without checks.
    /// </summary>
    public void RecordUnit(CombatEntity unitCombat)
    {
        if (unitCombat != null)
        {
            Vector3 unitPosition = unitCombat.position.v;
            Vector3 unitDirection = unitCombat.directionTargetPrimary.v;
            unitTransformsRecorded[unitCombat.id.id] = new UnitTransform()
            {
                position = unitPosition,
                direction = unitDirection
            };

            Debug.Log(string.Format("Unit {0} recorded to position {1} and direction {2}",
                IDUtility.ToLog(unitCombat), unitPosition, unitDirection));
        }
    }

    public void ResetUnit(CombatEntity unitCombat)
    {
        UnitTransform ut;
        if (unitCombat != null && unitTransformsRecorded.TryGetValue(unitCombat.id.id, out ut))
        {
            // Moves and turns the unit back to the recorded position and direction; units with no
            // recorded entry never reach this line.
            TriggerEventDelegates.ForceUnitTransform(unitCombat, ut.position, ut.direction, false);

            Debug.Log(string.Format("Unit {0} reset to position {1} and direction {2}",
                IDUtility.ToLog(unitCombat), ut.position, ut.direction));
        }
    }

    /// <summary>
    /// The dictionary is cleared first, so units that are no longer active lose any earlier record.
    /// Only units that ScenarioUtility reports as active are recorded.
    /// </summary>
    public void RecordAll()
    {
        CheckUnitGroup();
        unitTransformsRecorded.Clear();
        var unitEntities = unitGroup.GetEntities();
        foreach (var unitCombat in unitEntities)
        {
            if (ScenarioUtility.IsUnitActive(IDUtility.GetLinkedPersistentEntity(unitCombat), unitCombat))
            {
                RecordUnit(unitCombat);
            }
        }
    }

    /// <summary>
    /// Unlike RecordAll, nothing is cleared here; active units without a record are skipped by
    /// ResetUnit.
    /// </summary>
    public void ResetAll()
    {
        CheckUnitGroup();
        var unitEntities = unitGroup.GetEntities();
        foreach (var unitCombat in unitEntities)
        {
            if (ScenarioUtility.IsUnitActive(IDUtility.GetLinkedPersistentEntity(unitCombat), unitCombat))
            {
                ResetUnit(unitCombat);
            }
        }
    }

    private void CheckUnitGroup()
    {
        if (unitGroup == null)
        {
            // The matched units carry UnitTag and ProjectedPosition and are neither Hidden nor
            // Destroyed, so hidden or destroyed units are never recorded or reset.
            unitGroup = Contexts.sharedInstance.combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.ProjectedPosition).NoneOf(CombatMatcher.Hidden, CombatMatcher.Destroyed));
        }
    }

    /// <summary>
    /// Destroys the part in one socket of the selected unit. The steps are: zero the part's
    /// normalized barrier and integrity, record its full cached barrier and hp stats as lost in the
    /// unit's execution history, tell the combat view that the socket's integrity is now zero, and
    /// then run the shared part destruction handling.
    /// </summary>
    private void DestroySocket(string socket)
    {
        CombatEntity unitCombat = IDUtility.GetSelectedCombatEntity();
        PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
        EquipmentEntity part = EquipmentUtility.GetPartInUnit(unitPersistent, socket);
        // All three lookups run before this check, so a missing unit, persistent link or part
        // simply ends the call without changing anything.
        if(unitCombat == null || unitPersistent == null || part == null)
        {
            return;
        }

        part.ReplaceBarrierNormalized(0f);
        part.ReplaceIntegrityNormalized(0f);

        float barrier = DataHelperStats.GetCachedStatForPart("barrier", part);
        float hp = DataHelperStats.GetCachedStatForPart("hp", part);
        unitCombat.executionHistory.values.lostBarrier = barrier;
        unitCombat.executionHistory.values.lostIntegrity = hp;

        if (unitCombat.hasCombatView)
        {
            unitCombat.combatView.view.visualManager.OnIntegrityChange(socket, 0f);
        }

        EquipmentUtility.OnPartDestruction(unitCombat, null, unitPersistent, part, "front");
    }

    /// <summary>
    /// The panel only reacts to input while developer mode is on and combat is in progress.
    /// </summary>
    private bool IsAvailable
    {
        get { return DataShortcuts.debug.developerMode && Contexts.sharedInstance.persistent.isCombatInProgress; }
    }

    /// <summary>
    /// While the panel is shown, the toggle keys close it; UpdateInactive uses the same keys to
    /// open it, so one key both opens and closes the panel.
    /// </summary>
    protected override void UpdateActive()
    {
        if(!IsAvailable)
        {
            return;
        }

        if (DataShortcuts.debug.developerMode)
        {
            if (Input.GetKeyDown(KeyCode.Keypad8) || Input.GetKeyDown(KeyCode.PageDown))
            {
                TryExit();
            }
        }
    }

    protected override void UpdateInactive()
    {
        if (!IsAvailable)
        {
            return;
        }

        if (DataShortcuts.debug.developerMode)
        {
            if (Input.GetKeyDown(KeyCode.Keypad8) || Input.GetKeyDown(KeyCode.PageDown))
            {
                TryEntry();
            }
        }
    }
}
