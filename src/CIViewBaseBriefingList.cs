/*
 * Shows one pooled selector row for each persistent entity parented to the player base that passes
 * a virtual usability test, and can slide its panel between a bottom-right and a bottom-left
 * anchor. Redraw rebuilds the rows and wires each row's hover and click callbacks with the
 * entity's internal name. It then asks subclasses to fill each row and to refresh highlight state.
 * The instances map and idSelectedLast are shared with subclasses, so their selection refresh
 * walks exactly the rows drawn by the last Redraw. SetLocation reparents the holder and either
 * tweens the panel or snaps it, depending on whether the view is entered.
 */
using System.Collections.Generic;
using PhantomBrigade;
using UnityEngine;
using PhantomBrigade.Game;
using PhantomBrigade.Data;

public class CIViewBaseBriefingList : CIView
{
    /// <summary>
    /// Panel that is moved between positionRight and positionLeft; both vectors are applied as
    /// local positions.
    /// </summary>
    public UIPanel positionPanel;
    public Vector2 positionRight;
    public Vector2 positionLeft;
    public GameObject missingHolder;

    [Space(6f)]
    public CIButton buttonBack;
    public CIScrollView scrollView;
    public CIHelperSelectorSquad instancePrefab;

    // Runtime and internal stuff
    private List<CIHelperSelectorSquad> pool = new List<CIHelperSelectorSquad>();
    /// <summary>
    /// Rebuilt on every Redraw and keyed by entity id, so it only ever holds rows for entities that
    /// passed IsEntityUsable.
    /// </summary>
    protected Dictionary<int, CIHelperSelectorSquad> instances = new Dictionary<int, CIHelperSelectorSquad>();
    /// <summary>
    /// Id of the last confirmed entry, where invalidID means none; it survives Redraw unless
    /// resetSelection is true.
    /// </summary>
    protected int idSelectedLast = IDUtility.invalidID;

    [Space(6f)]
    private bool rightLast;
    private Vector3 shiftPosFrom;
    private Vector3 shiftPosTo;

    protected override void Awake()
    {
        base.Awake();
        scrollView.panel.transform.ClearChildren(); // Remove all placeholders in the editor
    }

    protected override void Start()
    {
        base.Start();
        buttonBack.callbackOnClick = new UICallback(OnBack);
        // The holder starts under the bottom-right anchor with the panel at positionRight, which
        // is the state rightLast = true describes.
        hideableMainHolder.transform.parent = CIViewLoader.ins.anchorBottomRight;
        positionPanel.transform.localPosition = positionRight;
        rightLast = true;
    }

    public override void TryEntry()
    {
        // Repeated entry requests are ignored while already entered; TryExit mirrors this for
        // exit.
        if (entered) { return; }

        base.TryEntry();
    }

    public override void TryExit(System.Action callbackOnComplete = null)
    {
        if (!entered) { return; }

        base.TryExit(callbackOnComplete);
    }

    /// <summary>
    /// Queries entities whose persistent parent link is the player base id. Scroll entries and
    /// instances are cleared first, so entities that are gone or no longer usable leave no stale
    /// rows.
    /// </summary>
    public virtual void Redraw(bool resetSelection)
    {
        var persistentContext = Contexts.sharedInstance.persistent;
        var idBase = IDUtility.playerBasePersistent.id.id;
        var selfParent = persistentContext.GetEntitiesWithEntityLinkPersistentParent(idBase);

        int instanceCount = 0;
        scrollView.ClearEntries();
        instances.Clear();

        int countInPool, index, countUsed;
        // Rows are reused from the pool; after the loop, pool instances past countUsed are hidden.
        // For example, with 5 pooled rows and 3 usable entities, the last 2 are hidden.
        UIHelper.PrepareForPoolIteration(ref pool, out countInPool, out index, out countUsed);
        foreach (var entity in selfParent)
        {
            if (!IsEntityUsable(entity)) { continue; }

            instanceCount += 1;
            var instance = UIHelper.GetInstanceFromPool(pool, instancePrefab, scrollView.panel.transform, countInPool, ref index, ref countUsed) as CIHelperSelectorSquad;
            scrollView.entries.Add(instance.scrollElement);
            // Dictionary.Add throws on a repeated key, so each entity id must appear only once
            // under the base.
            instances.Add(entity.id.id, instance);

            var entityName = entity.nameInternal.s;
            instance.gameObject.name = entityName; // Fixed name to refer to it later with hover/update/etc. calls
            // Handlers receive the entity name string as their argument and resolve it back to an
            // entity themselves.
            instance.scrollElement.buttonBody.callbackOnHoverStart = new UICallback(OnEntryHoverStart, entityName);
            instance.scrollElement.buttonBody.callbackOnHoverEnd = new UICallback(OnEntryHoverEnd);
            instance.scrollElement.buttonBody.callbackOnClick = new UICallback(OnEntryConfirm, entityName);
            instance.scrollElement.buttonBody.callbackOnClickLong = new UICallback(OnEntryConfirmLong, entityName);

            RedrawInstanceFromEntity(entity, instance);
        }
        UIHelper.HideUnusedPoolInstances(pool, countUsed);
        RefreshColliderList();

        // The empty-state holder shows only when no rows were drawn; the scroll update and
        // selection refresh are skipped in that case.
        bool any = scrollView.entries.Count > 0;
        missingHolder.SetActive(!any);
        if (resetSelection)
        {
            idSelectedLast = IDUtility.invalidID;
        }
        if (any)
        {
            scrollView.OnEntryListChanged(false);
            RefreshSelections();
        }
    }

    /// <summary>
    /// Accepts every entity; subclasses narrow this to pilots or units.
    /// </summary>
    protected virtual bool IsEntityUsable(PersistentEntity entity)
    {
        return true;
    }

    protected virtual void RedrawInstanceFromEntity(PersistentEntity entity, CIHelperSelectorSquad instance)
    {
    }

    protected virtual void RefreshSelections()
    {
    }

    // Highlights, etc. UI events

    protected virtual void OnBack()
    {
        CIViewBaseBriefingV2.ins.OnSlotDeselect();
    }

    protected virtual void OnEntryHoverStart(object arg)
    {
        if (!entered) { return; }
    }

    protected virtual void OnEntryHoverEnd()
    {
        if (!entered) { return; }
    }

    protected virtual void OnEntryConfirm(object arg)
    {
        if (!entered) { return; }
    }

    protected virtual void OnEntryConfirmLong(object arg)
    {
        if (!entered) { return; }
    }

    // Location change handling

    public void SetLocation(bool right)
    {
        // Returning on an unchanged side avoids restarting the tween or reparenting needlessly.
        if (rightLast == right) { return; }

        rightLast = right;
        if (right)
        {
            hideableMainHolder.transform.parent = CIViewLoader.ins.anchorBottomRight;
            shiftPosTo = positionRight;
        }
        else
        {
            hideableMainHolder.transform.parent = CIViewLoader.ins.anchorBottomLeft;
            shiftPosTo = positionLeft;
        }

        // Kill and reset current tweens
        LeanTween.cancelIfTweening(positionPanel.gameObject);
        // The holder's current offset becomes the tween start for the panel, and the holder itself
        // is zeroed under its new anchor.
        shiftPosFrom = hideableMainHolder.transform.localPosition;
        hideableMainHolder.transform.localPosition = Vector3.zero;

        // Check entered status and either move quickly or play the animation
        if (IsEntered())
        {
            positionPanel.transform.localPosition = shiftPosFrom;
            // Drives a value from 0 to 1 over 0.5 seconds with sine easing, ignoring time scale so
            // it still plays when game time is slowed. At t = 0.5 the panel sits at the midpoint
            // of the two positions.
            var tween = LeanTween.value(positionPanel.gameObject, 0f, 1f, 0.5f);
            tween.setEase(LeanTweenType.easeInOutSine);
            tween.setOnUpdate(OnShiftAnimation);
            tween.setIgnoreTimeScale(true);
        }
        else
        {
            // While the view is not entered, the panel jumps straight to the target without
            // animating.
            positionPanel.transform.localPosition = shiftPosTo;
        }
    }

    private void OnShiftAnimation(float time)
    {
        // The time value is the eased 0 to 1 progress from the tween started in SetLocation.
        positionPanel.transform.localPosition = Vector3.Lerp(shiftPosFrom, shiftPosTo, time);
    }
}
