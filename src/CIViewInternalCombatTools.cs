/*
 * Hosts developer combat tools. Buttons here toggle simulation and AI flags, end the scenario,
 * switch enemy control, record or reset units, edit a temporary intro camera shot, and tune camera
 * parameters. Start syncs the toggles with the current flag values and wires every button to a
 * lambda or a private handler. Each shot or camera handler first changes state through
 * CombatIntroStartupSystem or GameCameraSystem. It then calls RefreshTooltips so labels match the
 * new values, and finally cycles the button's GameObject. Keyboard shortcuts are polled whether
 * the view is open or closed, but only in the "combat" game state with developer mode on.
 */
using PhantomBrigade;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using UnityEngine;

public class CIViewInternalCombatTools : CIView
{
    /// <summary>
    /// Static handle to the view, assigned in Awake.
    /// </summary>
    public static CIViewInternalCombatTools ins;

    public CIButton buttonGodMode, buttonHeatMode, buttonAIControllable, buttonKillEnemies, buttonKillFriendlies;

    public CIButton buttonScenarioVictory, buttonScenarioDefeat, buttonScenarioUI;

    public CIButton buttonEnemyDeactivate, buttonEnemyActivate, buttonEnemyReplan;

    public CIButton buttonRecordAllUnits, buttonResetAllUnits;

    public CIButton buttonShotSaveFrom, buttonShotSaveTo, buttonShotInvert, buttonShotEasing, buttonShotDuration, buttonShotPlay;

    public CIButton buttonCameraStable, buttonCameraOffset, buttonCameraFov, buttonCameraZoom;

    private bool projectileOriginDefined;

    private Vector3 projectileOriginLast = Vector3.zero;

    /// <summary>
    /// True only while an instance is registered and the player is running.
    /// </summary>
    static bool IsSafe() { return ins != null && Application.isPlaying; }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();

        // The toggle first shows the current flag value. Each click passes the flag by ref with
        // its negation, so the button flips the shared setting directly.
        buttonGodMode.UpdateToggle(DataShortcuts.sim.noDamageFriendly);
        buttonGodMode.callbackOnClick = new UICallback(() =>
        {
            buttonGodMode.SetToggle(ref DataShortcuts.sim.noDamageFriendly, !DataShortcuts.sim.noDamageFriendly);
        });

        buttonHeatMode.UpdateToggle(DataShortcuts.sim.noHeatModeFriendly);
        buttonHeatMode.callbackOnClick = new UICallback(() =>
        {
            buttonHeatMode.SetToggle(ref DataShortcuts.sim.noHeatModeFriendly, !DataShortcuts.sim.noHeatModeFriendly);
        });

        buttonAIControllable.UpdateToggle(DataShortcuts.ai.allowAIControlByPlayer);
        buttonAIControllable.callbackOnClick = new UICallback(() =>
        {
            buttonAIControllable.SetToggle(ref DataShortcuts.ai.allowAIControlByPlayer, !DataShortcuts.ai.allowAIControlByPlayer);
        });

        // Faction names are compared exactly with each unit's persistent faction string.
        buttonKillFriendlies.callbackOnClick = new UICallback(() =>
        {
            DestroyAllUnits("Phantoms");
        });

        buttonKillEnemies.callbackOnClick = new UICallback(() =>
        {
            DestroyAllUnits("Invaders");
        });

        buttonScenarioVictory.callbackOnClick = new UICallback(() =>
        {
            var combat = Contexts.sharedInstance.combat;
            // Ending the scenario is only allowed while combat is not simulating. Clicks during
            // simulation do nothing.
            if (!combat.Simulating)
            {
                ScenarioUtility.EndCombatWithOutcome(CombatOutcome.Victory, true, false);
            }
        });

        buttonScenarioDefeat.callbackOnClick = new UICallback(() =>
        {
            var combat = Contexts.sharedInstance.combat;
            if (!combat.Simulating)
            {
                ScenarioUtility.EndCombatWithOutcome(CombatOutcome.Defeat, true, false);
            }
        });

        buttonScenarioUI.callbackOnClick = new UICallback(() =>
        {
            var combat = Contexts.sharedInstance.combat;
            if (!combat.Simulating)
            {
                // Flips the debug flag and asks the scenario status view to reapply it, which
                // requires that view's static instance to exist.
                DataShortcuts.debug.combatScenarioInfo = !DataShortcuts.debug.combatScenarioInfo;
                CIViewCombatScenarioStatus.ins.ApplyDeveloperMode();
            }
        });

        buttonEnemyDeactivate.callbackOnClick = new UICallback(() =>
        {
            SetEnemiesActive(false);
        });

        buttonEnemyActivate.callbackOnClick = new UICallback(() =>
        {
            SetEnemiesActive(true);
        });

        buttonEnemyReplan.callbackOnClick = new UICallback(() =>
        {
            var ai = Contexts.sharedInstance.aI;
            // Only raises a request flag on the AI context. The replanning itself happens wherever
            // that flag is read.
            ai.isFullReplanningRequest = true;
        });

        buttonRecordAllUnits.callbackOnClick = new UICallback(() =>
        {
            // Relies on the unit view's static instance being set.
            CIViewInternalCombatUnit.ins.RecordAll();
        });

        buttonResetAllUnits.callbackOnClick = new UICallback(() =>
        {
            CIViewInternalCombatUnit.ins.ResetAll();
        });

        // The bool given to UICallback is passed to the handler: true records the start point,
        // false records the end point.
        buttonShotSaveFrom.callbackOnClick = new UICallback(ShotTempRecord, true);

        buttonShotSaveTo.callbackOnClick = new UICallback(ShotTempRecord, false);

        buttonShotInvert.callbackOnClick = new UICallback(ShotTempAdjustInvert);

        buttonShotPlay.callbackOnClick = new UICallback(CombatIntroStartupSystem.ShotTempPlay);

        // Primary click passes true to lengthen the shot, and secondary click passes false to
        // shorten it. The three camera buttons below follow the same pattern.
        buttonShotDuration.callbackOnClick = new UICallback(ShotTempAdjustDuration, true);

        buttonShotDuration.callbackOnClickSecondary = new UICallback(ShotTempAdjustDuration, false);

        buttonShotEasing.callbackOnClick = new UICallback(ShotTempAdjustEasing);

        buttonCameraStable.callbackOnClick = new UICallback(CameraAdjustStable);

        buttonCameraOffset.callbackOnClick = new UICallback(CameraAdjustOffset, true);

        buttonCameraOffset.callbackOnClickSecondary = new UICallback(CameraAdjustOffset, false);

        buttonCameraFov.callbackOnClick = new UICallback(CameraAdjustFov, true);

        buttonCameraFov.callbackOnClickSecondary = new UICallback(CameraAdjustFov, false);

        buttonCameraZoom.callbackOnClick = new UICallback(CameraAdjustZoom, true);

        buttonCameraZoom.callbackOnClickSecondary = new UICallback(CameraAdjustZoom, false);
    }

    /// <summary>
    /// Pulls current shot and camera state into button labels and tooltips. Shot labels are only
    /// rewritten when a temporary shot exists; otherwise they keep their previous text. The play,
    /// invert, easing and duration buttons are available only when both endpoints are recorded.
    /// </summary>
    void RefreshTooltips()
    {
        var shot = CombatIntroStartupSystem.shotTemp;
        bool shotActions = shot != null && shot.from != null && shot.to != null;

        if (shot != null)
        {
            // An endpoint that is not recorded shows a dash. A recorded one shows its backup time
            // with at most one decimal, so 3.0 becomes "3s" and 1.2 becomes "1.2s".
            buttonShotSaveFrom.TrySetLabelText(0, shot.from != null ? string.Format("{0:0.#}s", CombatIntroStartupSystem.timeBackupStart) : "—");
            buttonShotSaveTo.TrySetLabelText(0, shot.to != null ? string.Format("{0:0.#}s", CombatIntroStartupSystem.timeBackupEnd) : "—");

            string desc = "Set the duration of the animation between two recorded points.";
            buttonShotDuration.tooltipContent = string.Format("{0}\n\n[aa]◄ LMB | RMB ►[ff]\n[b]{1:0.#}s[/b]", desc, shot.duration);
            buttonShotDuration.TrySetLabelText(0, string.Format("{0:0.#}s", shot.duration));

            bool easing = CombatIntroStartupSystem.shotTempEased;
            buttonShotEasing.tooltipContent = easing ? "Camera is in eased mode: it will smoothly accelerate through the shot" : "Camera is in linear mode: it will move and rotate at constant speed";
            buttonShotEasing.TrySetLabelText(0, easing ? "on" : "off");
        }

        bool stable = GameCameraSystem.GetStableMode();
        buttonCameraStable.tooltipContent = stable ? "Camera is in stable mode: it will not adjust to landscape height" : "Camera is in default mode: it will adjust to landscape height";
        buttonCameraStable.TrySetLabelText(0, stable ? "on" : "off");

        float offset = GameCameraSystem.GetOffsetOverride();
        buttonCameraOffset.tooltipContent = string.Format("The offset from the ground used in stable camera mode.\n\n[aa]◄ LMB | RMB ►[ff]\n\nCurrent: [b]{0:F0}m[/b]", offset);
        // The offset label shows a dash unless stable mode is on, matching the tooltip's statement
        // that the offset applies in stable mode.
        buttonCameraOffset.TrySetLabelText(0, stable ? string.Format("{0:F0}m", offset) : "—");

        float fov = GameCameraSystem.GetCameraFieldOfView();
        buttonCameraFov.tooltipContent = string.Format("Vertical field of view of the camera lens. Will be recorded into the shots.\n\n[aa]◄ LMB | RMB ►[ff]\n\nCurrent: [b]{0:F0}°[/b]\n[aa]Default: 40°", fov);
        buttonCameraFov.TrySetLabelText(0, string.Format("{0:F0}°", fov));

        float zoom = GameCameraSystem.GetCameraZoomLimitCombat();
        buttonCameraZoom.tooltipContent = string.Format("The distance range the camera can zoom through.\n\n[aa]◄ LMB | RMB ►[ff][b]\n\nCurrent: [b]{0:F0}m[/b]\n[aa]Default: 160m", zoom);
        buttonCameraZoom.TrySetLabelText(0, string.Format("{0:F0}m", zoom));

        // These availability flags are set even when no shot exists, which disables all four
        // buttons.
        buttonShotPlay.available = shotActions;
        buttonShotInvert.available = shotActions;
        buttonShotEasing.available = shotActions;
        buttonShotDuration.available = shotActions;
    }

    void ShotTempRecord(bool start)
    {
        if (start)
        {
            CombatIntroStartupSystem.ShotTempRecord(true);
            RefreshTooltips();
            // Deactivating and reactivating the object makes Unity run the disable and enable
            // handlers on its components.
            buttonShotSaveFrom.gameObject.SetActive(false);
            buttonShotSaveFrom.gameObject.SetActive(true);
        }
        else
        {
            CombatIntroStartupSystem.ShotTempRecord(false);
            RefreshTooltips();
            buttonShotSaveTo.gameObject.SetActive(false);
            buttonShotSaveTo.gameObject.SetActive(true);
        }
    }

    void ShotTempAdjustInvert()
    {
        CombatIntroStartupSystem.ShotTempInvert();
        RefreshTooltips();
        buttonShotInvert.gameObject.SetActive(false);
        buttonShotInvert.gameObject.SetActive(true);
    }

    void CameraAdjustStable()
    {
        GameCameraSystem.SetStableMode(!GameCameraSystem.GetStableMode());
        RefreshTooltips();
        buttonCameraStable.gameObject.SetActive(false);
        buttonCameraStable.gameObject.SetActive(true);
    }

    void CameraAdjustOffset(bool increase)
    {
        // Steps by 0.5 within -100 to 100. For example, 99.8 + 0.5 = 100.3 is clamped to 100.
        GameCameraSystem.SetOffsetOverride(Mathf.Clamp(GameCameraSystem.GetOffsetOverride() + (increase ? 0.5f : -0.5f), -100f, 100f));
        RefreshTooltips();
        buttonCameraOffset.gameObject.SetActive(false);
        buttonCameraOffset.gameObject.SetActive(true);
    }

    void CameraAdjustFov(bool increase)
    {
        // Steps by 5 degrees within 15 to 110. For example, 40 becomes 45, and 110 + 5 stays at
        // 110.
        GameCameraSystem.SetCameraFieldOfView(Mathf.Clamp(GameCameraSystem.GetCameraFieldOfView() + (increase ? 5f : -5f), 15f, 110f));
        RefreshTooltips();
        buttonCameraFov.gameObject.SetActive(false);
        buttonCameraFov.gameObject.SetActive(true);
    }

    void CameraAdjustZoom(bool increase)
    {
        // Steps by 10 within 10 to 300. For example, 160 becomes 170, and 10 - 10 = 0 is clamped
        // back to 10.
        GameCameraSystem.SetZoomLimitCombat(Mathf.Clamp(GameCameraSystem.GetCameraZoomLimitCombat() + (increase ? 10f : -10f), 10f, 300f));
        RefreshTooltips();
        buttonCameraZoom.gameObject.SetActive(false);
        buttonCameraZoom.gameObject.SetActive(true);
    }

    void ShotTempAdjustDuration(bool increase)
    {
        // The step size and limits are applied inside CombatIntroStartupSystem. Only the direction
        // is chosen here.
        CombatIntroStartupSystem.ShotTempSetDuration(increase);
        RefreshTooltips();
        buttonShotDuration.gameObject.SetActive(false);
        buttonShotDuration.gameObject.SetActive(true);
    }

    void ShotTempAdjustEasing()
    {
        // Easing is a plain static flag, read back by RefreshTooltips for the label.
        CombatIntroStartupSystem.shotTempEased = !CombatIntroStartupSystem.shotTempEased;
        RefreshTooltips();
        buttonShotEasing.gameObject.SetActive(false);
        buttonShotEasing.gameObject.SetActive(true);
    }

    /// <summary>
    /// Targets only non-friendly units that have a projected position and are neither hidden nor
    /// destroyed. Deactivating turns AI control off and player control on. Activating does the
    /// reverse and also requests a full AI replan.
    /// </summary>
    void SetEnemiesActive(bool active)
    {
        var combat = Contexts.sharedInstance.combat;
        var units = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.ProjectedPosition).NoneOf(CombatMatcher.Hidden, CombatMatcher.Destroyed)).GetEntities();
        bool kills = !active; // If deactivating, also dispose the unit's pending actions
        bool control = active;
        bool playerControl = !active;
        foreach (var unit in units)
        {
            if (!CombatUIUtility.IsUnitFriendly(unit))
            {
                unit.isAIControllable = control;
                unit.isPlayerControllable = playerControl;
                if (kills)
                {
                    var actions = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unit.id.id);
                    foreach (var action in actions)
                    {
                        // Locked actions and actions that are already disposed are left as they
                        // are.
                        if (!action.isDisposed && !action.isLocked)
                        {
                            action.isDisposed = true;
                        }
                    }
                }
            }
        }

        // A replan is requested only on activation, so re-enabled enemies build fresh plans after
        // their old actions were disposed.
        if (active)
        {
            var ai = Contexts.sharedInstance.aI;
            ai.isFullReplanningRequest = true;
        }
    }

    /// <summary>
    /// Unlike an entered check, this always calls the base entry and then refreshes labels, so they
    /// are current each time the panel opens.
    /// </summary>
    public override void TryEntry()
    {
        base.TryEntry();
        RefreshTooltips();
    }

    protected override void UpdateActive()
    {
        // Outside the "combat" state, neither shortcuts nor the open toggle are processed.
        if (!IsStateCorrect())
            return;

        ProcessSharedInputs();
        if (DataShortcuts.debug.developerMode)
        {
            // Keypad9 or PageUp closes the open panel here and opens it from UpdateInactive. Both
            // paths also run the shared shortcuts.
            if (Input.GetKeyDown(KeyCode.Keypad9) || Input.GetKeyDown(KeyCode.PageUp))
            {
                TryExit();
            }
        }
    }

    protected override void UpdateInactive()
    {
        if (!IsStateCorrect())
            return;

        ProcessSharedInputs();
        if (DataShortcuts.debug.developerMode)
        {
            if (Input.GetKeyDown(KeyCode.Keypad9) || Input.GetKeyDown(KeyCode.PageUp))
            {
                TryEntry();
            }
        }
    }

    void ProcessSharedInputs()
    {
        bool dev = DataShortcuts.debug.developerMode;
        if (!dev)
            return;

        // The else-if chain handles at most one of Keypad4, 5 and 6 per frame, with that priority.
        if (Input.GetKeyDown(KeyCode.Keypad4))
        {
            ShotTempRecord(true);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            ShotTempRecord(false);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad6))
        {
            CombatIntroStartupSystem.ShotTempPlay();
        }

        // Keypad1 uses the high damage amount and Keypad2 the low one. If both are pressed in the
        // same frame, Keypad1 wins.
        if (Input.GetKeyDown(KeyCode.Keypad1) || Input.GetKeyDown(KeyCode.Keypad2))
        {
            Vector3 positionCursor, normalCursor;

            // With no surface under the cursor, the method returns and no damage is applied.
            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out positionCursor, out normalCursor))
                return;

            float amount = Input.GetKeyDown(KeyCode.Keypad1) ? DataShortcuts.sim.environmentalDebugDamageHigh : DataShortcuts.sim.environmentalDebugDamageLow;
            // The damage center is pushed off the surface along its normal. With an upward normal
            // and a shift of 2, it sits 2 units above the hit point.
            Vector3 center = positionCursor + normalCursor * DataShortcuts.sim.environmentalDebugDamageShift;
            CombatSceneHelper.ins.areaManager.ApplyDamageToPosition(center, amount, false);
        }
    }

    bool IsStateCorrect()
    {
        // Compares the current controller state name with the literal "combat".
        return Contexts.sharedInstance.game.gameControllerStateCurrent.s == "combat";
    }

    /// <summary>
    /// Scans every unit entity, including hidden or destroyed ones. It keeps only units that
    /// ScenarioUtility reports as active and whose persistent faction matches the argument, and
    /// raises the destruction event for each.
    /// </summary>
    void DestroyAllUnits(string faction)
    {
        foreach (var linked in Contexts.sharedInstance.combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag)).GetEntities())
        {
            var p = IDUtility.GetLinkedPersistentEntity(linked);
            bool active = ScenarioUtility.IsUnitActive(p, linked, true, true, true);
            if (!active)
                continue;

            if (p.faction.s != faction)
                continue;

            CombatActionEvent.OnDestruction(linked, null, true);
        }
    }
}
