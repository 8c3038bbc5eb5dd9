/*
 * Runs the overworld targeting mode for base actions that need a destination. EnterTargetedAction
 * stores the action key, enters the mode and freezes time; entering switches the input and camera
 * context and hides the main holders of six other entered overworld views. Each active frame,
 * UpdateActive either cancels on Cancel or right mouse, or calls AttemptTargeting.
 * AttemptTargeting raycasts the cursor, clamps the point into the action's range band around the
 * player base, snaps it to the ground and paints the target. A primary click on a valid point
 * exits, starts the ability and restores the time scale.
 */
using System;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using Pathfinding;
using UnityEngine;
using PhantomBrigade.Overworld.View;

public class CIViewOverworldTargeting : CIView
{
    public static CIViewOverworldTargeting ins;

    private static string inputContext = "OverworldTargeting";
    /// <summary>
    /// Key of the action being targeted; it is set after TryEntry in EnterTargetedAction and
    /// cleared on exit.
    /// </summary>
    private static string blueprintKeyLast = null;
    /// <summary>
    /// A province lookup returning this key marks a terrain point as outside every province.
    /// </summary>
    private static string provinceKeyEmpty = "empty";

    public UILabel labelDesc;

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
    }

    public override void TryEntry()
    {
        // A repeat entry is ignored, so the input context is not entered twice.
        if (entered)
            return;
        base.TryEntry();

        InputHelper.EnterInputContext(inputContext);
        GameCameraSystem.SetContext(inputContext);

        // Only views already entered are hidden, and TryExit shows again those that are still
        // entered.
        if (CIViewOverworldHotbar.ins.IsEntered())
            CIViewOverworldHotbar.ins.hideableMainHolder.SetVisible(false, false);

        if (CIViewOverworldRoot.ins.IsEntered())
            CIViewOverworldRoot.ins.hideableMainHolder.SetVisible(false, false);

        if (CIViewOverworldNav.ins.IsEntered())
            CIViewOverworldNav.ins.hideableMainHolder.SetVisible(false, false);

        if (CIViewOverworldProcess.ins.IsEntered())
            CIViewOverworldProcess.ins.hideableMainHolder.SetVisible(false, false);

        if (CIViewOverworldRoster.ins.IsEntered())
            CIViewOverworldRoster.ins.hideableMainHolder.SetVisible(false, false);

        if (CIViewOverworldSelectionInfo.ins.IsEntered())
            CIViewOverworldSelectionInfo.ins.hideableMainHolder.SetVisible(false, false);
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;
        base.TryExit(callbackOnComplete);

        InputHelper.ExitInputContext(inputContext);
        // The camera context goes back to OverworldMain, whatever it was before entry.
        GameCameraSystem.SetContext("OverworldMain");
        WorldUIOverworld.OnTargetingEnd();
        blueprintKeyLast = null;

        if (CIViewOverworldHotbar.ins.IsEntered())
            CIViewOverworldHotbar.ins.hideableMainHolder.SetVisible(true, false);

        if (CIViewOverworldRoot.ins.IsEntered())
            CIViewOverworldRoot.ins.hideableMainHolder.SetVisible(true, false);

        if (CIViewOverworldNav.ins.IsEntered())
            CIViewOverworldNav.ins.hideableMainHolder.SetVisible(true, false);

        if (CIViewOverworldProcess.ins.IsEntered())
            CIViewOverworldProcess.ins.hideableMainHolder.SetVisible(true, false);

        if (CIViewOverworldRoster.ins.IsEntered())
            CIViewOverworldRoster.ins.hideableMainHolder.SetVisible(true, false);

        if (CIViewOverworldSelectionInfo.ins.IsEntered())
            CIViewOverworldSelectionInfo.ins.hideableMainHolder.SetVisible(true, false);
    }

    protected override void UpdateActive()
    {
        if (!IDUtility.IsGameState("overworld"))
            return;
        if (!InputHelper.IsInputAvailableInContext(inputContext, true))
            return;

        OverworldContext co = Contexts.sharedInstance.overworld;
        // No targeting happens while an interaction event lock or a simulation lock is active.
        if (co.isInteractionEventLock || co.hasSimulationLockCountdown)
            return;

        // Cancel is checked before the primary click, so a cancel and a click in the same frame
        // cancel.
        if (InputHelper.CheckAndConsumeAction(InputAction.Cancel) || InputHelper.CheckAndConsumeAction(InputAction.MouseSecondary))
        {
            AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapCrawlerDeselect);
            TryExit();
            return;
        }

        // The target is previewed every frame; only a consumed primary click confirms it.
        bool execute = InputHelper.CheckAndConsumeAction(InputAction.MousePrimary);
        AttemptTargeting(execute);
    }

    private void AttemptTargeting(bool confirmationIntent)
    {
        OverworldEntity playerBase = IDUtility.playerBaseOverworld;
        if (playerBase == null)
            return;

        DataContainerBaseAction blueprint = DataMultiLinker<DataContainerBaseAction>.GetEntry(blueprintKeyLast, true);
        if (blueprint == null || blueprint.targeting == null)
            return;

        Camera cam = GameCameraSystem.GetCamera();
        Vector3 mousePosition = Input.mousePosition;
        // A cursor outside the game window gives no target this frame.
        if (mousePosition.x < 0 || mousePosition.x >= Screen.width || mousePosition.y < 0 || mousePosition.y >= Screen.height)
            return;
        Ray mouseRay = cam.ScreenPointToRay(mousePosition);

        // 射线检查
        bool hit = Physics.Raycast(mouseRay, out RaycastHit rayHit, Mathf.Infinity);
        if (!hit)
            return;

        Transform tHit = rayHit.transform;
        int hitLayer = tHit.gameObject.layer;
        bool pass = false;
        Vector3 targetPosition = Vector3.zero;
        if (hitLayer == LayerMasks.environmentLayerID)
        {
            // 地形图
            targetPosition = rayHit.point;
            pass = true;
             // For navigable actions, a point outside every province is moved to the nearest
             // walkable graph node, then pushed a further pathfindingPushbackDistance away from
             // the clicked point.
             if (blueprint.targeting.navigable)
             {
                 string targetProvinceKey = DataHelperProvince.GetProvinceKeyAtPositionExpensive(rayHit.point);
                 if (string.Equals(targetProvinceKey, provinceKeyEmpty))
                 {
                     Vector3 targetPositionFix = AstarPath.active.GetNearest(rayHit.point, new NNConstraint { walkable = true, constrainWalkability = true }).position;
                     if (string.Equals(targetProvinceKey, provinceKeyEmpty))
                     {
                         Vector3 direction = (rayHit.point - targetPositionFix).normalized;
                         targetPositionFix -= direction * DataShortcuts.sim.pathfindingPushbackDistance;
                         targetPosition = targetPositionFix;
                     }
                 }
             }
        }
        else if (hitLayer == LayerMasks.overlapTriggersID)
        {
            // 实体图
            OverworldTriggerListener listenerTrigger = tHit.GetComponent<OverworldTriggerListener>();

            // Base click
            targetPosition = rayHit.point;
            pass = true;

            int targetEntityID = listenerTrigger.linkedParentEntityID;
            // Pointing at the player base itself gives no target.
            if (targetEntityID == playerBase.id.id)
                return;

            OverworldEntity targetEntity = targetEntityID.GetOverworldEntity();
            if (targetEntity == null)
                return;

            // The entity view's transform position replaces the collider hit point when a view
            // exists.
            OverworldView targetView = targetEntity.hasOverworldView ? targetEntity.overworldView.view : null;
            if (targetView != null && targetView.transform != null)
            {
                targetPosition = targetView.transform.position;
            }
        }

        if (!pass)
            return;

        float targetingRangeMin = blueprint.targeting.rangeMin;
        float targetingRangeMax = blueprint.targeting.rangeMax;

        Vector3 basePosition = playerBase.position.v;
        Vector3 basePositionFlat = basePosition.Flatten();
        Vector3 targetPositionFlat = targetPosition.Flatten();


        Vector3 targetOffset = targetPositionFlat - basePositionFlat;
        Vector3 targetDirection = targetOffset.normalized;
        float targetRange = targetOffset.magnitude;
        // Example: with a range of 10 to 30, a cursor 50 units out lands 30 along the same
        // direction, and one 5 out is pushed to 10. A cursor directly on the base gives a zero
        // direction, so the target stays at the base.
        targetRange = Mathf.Clamp(targetRange, targetingRangeMin, targetingRangeMax);

        // 修正目标点, 实际使用的是一条向下的射线
        targetPositionFlat = basePositionFlat + targetDirection * targetRange;

        // A vertical ray from height 200, 400 units long against the environment mask, finds the
        // ground under the clamped point; with no ground there, the frame gives no target.
        bool hitNearby = Physics.Raycast(new Ray(new Vector3(targetPositionFlat.x, 200f, targetPositionFlat.z), Vector3.down), out RaycastHit rayHitNearby, 400f, LayerMasks.environmentMask);
        if (!hitNearby)
            return;

        // 根据向下的射线, 修正最终的目标点
        targetPosition = rayHitNearby.point;
        Debug.DrawLine(targetPosition, targetPosition + Vector3.up * 16f, Color.white, 3f);

        // The painted target and the range preview update on every successful frame, not only on
        // confirm.
        Contexts.sharedInstance.overworld.ReplacePaintedAbilityTarget(targetPosition);
        WorldUIOverworld.OnTargetingUpdate(basePosition, targetPosition, targetingRangeMin, targetingRangeMax);

        if (confirmationIntent)
        {
            // Exits first, which restores the hidden views and clears blueprintKeyLast; the
            // blueprint local is still held for the start call.
            TryExit();
            BaseAbilityUtility.OnAbilityStart(blueprint);
            CIViewOverworldRoot.ins.RestoreTimeScale(true, false);
        }
    }

    public void EnterTargetedAction(DataContainerBaseAction blueprint)
    {
        if (blueprint == null)
            return;

        TryEntry();

        // If the mode was already entered, TryEntry returns early and this only swaps the action.
        blueprintKeyLast = blueprint.key;
        string labelDescText = $"{blueprint.textDesc}" + "\n\n[a8e2ff]LMB to confirm destination\nRMB or Esc to cancel";
        labelDesc.text = labelDescText;
        // Time stays frozen while aiming; the confirm path in AttemptTargeting calls
        // RestoreTimeScale.
        CIViewOverworldRoot.ForceTimeScale(0f, false, false);
    }
}
