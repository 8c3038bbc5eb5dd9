/*
 * A base Unity view that tracks whether it has been entered and, on entry or exit, switches its
 * subtree colliders and its UIHideable holder on or off. Awake caches Rewired player 0, falls back
 * to a UIHideable on the same object, registers obstructions and collects colliders. TryEntry and
 * TryExit check the entered flag, so repeated calls only log. Exit also exits subordinate views
 * and raises a ViewExit event. OnManualUpdate must be driven from outside and calls UpdateActive
 * or UpdateInactive depending on that flag.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PhantomBrigade;
using PhantomBrigade.Data;
using Rewired;

public class CIView : MonoBehaviour
{
    [NonSerialized]
    public bool awoken;
    [NonSerialized]
    public bool started;
    
    protected bool inputActive = false;
    protected bool entered = false; //Prevent multiple universal entry calls which would play the entry animation twice
    /// <summary>
    /// Views exited together with this one through TryExitSubordinates; a null or empty list is
    /// skipped.
    /// </summary>
    protected List<CIView> subordinates;

    public UIHideable hideableMainHolder;
    public Player player;
    [NonSerialized]
    public bool hidden;
    public bool permanent;
    public bool logEntry = false;
    public bool logInputState = false;

    /// <summary>
    /// Filled by RefreshColliderList; enabled on entry and disabled on exit, with destroyed entries
    /// skipped.
    /// </summary>
    [NonSerialized]
    protected List<Collider> colliders = new List<Collider>();

    /// <summary>
    /// Awake reads Count, so this list must be assigned, even if empty, before Awake runs.
    /// </summary>
    public List<CIObstruction> obstructions;

    protected virtual void Awake()
    {
        awoken = true;
        player = ReInput.players.GetPlayer(0);

        if (hideableMainHolder == null)
            LocateHideable();

        for (int i = 0; i < obstructions.Count; i++)
            CIInputHelper.RegisterObstruction(obstructions[i]);

        // Colliders are collected only here, so colliders added later are not toggled until
        // RefreshColliderList runs again.
        RefreshColliderList();
    }

    protected void RefreshColliderList()
    {
        colliders.Clear();
        FindCollidersRecursive(transform);
    }

    /// <summary>
    /// Depth-first walk that includes the starting transform and takes at most one Collider per
    /// transform, because it uses GetComponent.
    /// </summary>
    void FindCollidersRecursive(Transform parent)
    {
        if (parent == null) return;

        var c = parent.GetComponent<Collider>();
        if (c != null) colliders.Add(c);

        for (int i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i);
            FindCollidersRecursive(child);
        }
    }

    protected virtual void Start()
    {
        started = true;
    }

    /// <summary>
    /// Not a Unity message, so nothing updates a view unless this is called.
    /// </summary>
    public void OnManualUpdate()
    {
        if (entered)
            UpdateActive();
        else
            UpdateInactive();
    }

    protected virtual void UpdateActive()
    {

    }

    protected virtual void UpdateInactive()
    {

    }

    /// <summary>
    /// Colliders are enabled before entered is set and the holder is shown. The hidden flag goes to
    /// SetVisible, and the log treats such an entry as not visible.
    /// </summary>
    public virtual void TryEntry()
    {
        if (entered)
        {
            if (logEntry)
                Debug.Log($"View {name} ({GetType()}) | Ignored entry request, already entered");

            return;
        }

        if (logEntry)
            Debug.Log($"View {name} ({GetType()}) | Entering ({(hidden ? "hidden, activation not visible" : "visible")}) | Enabling {colliders?.Count} colliders");

        if (colliders != null)
        {
            foreach (var col in colliders)
            {
                if (col == null) continue;
                col.enabled = true;
            }
        }

        entered = true;
        if (hideableMainHolder != null)
            hideableMainHolder.SetVisible(true, false, 0f, 0f, OnVisibilityAnimationEnd, false, hidden);
        GameEventUtility.OnEventObject(GameEventObject.ViewEntry, this);
    }
    
    /// <summary>
    /// A UI physics sync is requested only while the game state is combat.
    /// </summary>
    void OnVisibilityAnimationEnd()
    {
        if (IDUtility.IsGameState("combat"))
        {
            UIPhysicsService.RequestSync();
        }
    }

    /// <summary>
    /// entered is cleared first. If there is a holder, the callback goes to its hide animation;
    /// otherwise it runs at once, before subordinates exit and colliders are disabled.
    /// </summary>
    public virtual void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
        {
            if (logEntry)
                Debug.Log($"View {name} ({GetType()}) | Ignored exit request, already not entered");

            return;
        }

        entered = false;

        if (hideableMainHolder != null)
        {
            if (callbackOnComplete != null)
                hideableMainHolder.SetVisible(false, false, 0f, 0f, callbackOnComplete, false, false);
            else
                hideableMainHolder.SetVisible(false, false, 0f, 0f, null, false, false);
        }
        else if (callbackOnComplete != null)
            callbackOnComplete.Invoke();
        
        TryExitSubordinates();

        if (colliders != null)
        {
            if (logEntry)
                Debug.Log($"View {name} ({GetType()}) | Exiting... | Disabling {colliders.Count} colliders");

            foreach (var col in colliders)
            {
                if (col == null) continue;
                col.enabled = false;
            }
        }
        else
        {
            if (logEntry)
                Debug.Log($"View {name} ({GetType()}) | Exiting...");
        }

        GameEventUtility.OnEventObject(GameEventObject.ViewExit, this);
    }

    /// <summary>
    /// The exception view is the only one left entered; all others get TryExit.
    /// </summary>
    public void TryExitSubordinates(CIView exception = null)
    {
        if (subordinates == null || subordinates.Count == 0)
            return;

        if (exception == null)
        {
            foreach (var v in subordinates)
                v.TryExit();
        }
        else
        {
            foreach (var v in subordinates)
            {
                if (v != exception)
                    v.TryExit();
            }
        }
    }

    public void SetInputActive()
    {
        SetInputState(true);
    }

    public void SetInputLocked()
    {
        SetInputState(false);
    }

    public void SetInputState(bool inputActive)
    {
        // The parameter hides the field. Enabling input is refused while not entered, unless input
        // is already on; locking is always applied. Example: not entered and locked, a request for
        // true returns unchanged.
        if (!entered && inputActive && !this.inputActive)
            return;

        this.inputActive = inputActive;
        if (logInputState)
            Debug.Log($"UIC ({GetType()}) | {(inputActive ? "Enabling input" : "Disabling input")}");
    }

    public bool GetInputState()
    {
        return inputActive;
    }

    public bool IsEntered()
    {
        return entered;
    }

    void LocateHideable()
    {
        hideableMainHolder = gameObject.GetComponent<UIHideable>();
    }

    protected void RefreshInputHintToWidgets(string dataKey, UILabel labelPrimary, UILabel labelSecondary, out bool visible)
    {
        // Labels are written only when the hint entry has actions and both labels exist; otherwise
        // they keep their old text.
        var tutorial = DataMultiLinker<DataContainerInputHint>.GetEntry(dataKey, false);
        bool hasActionList = tutorial != null && tutorial.actions != null && tutorial.actions.Count > 0;
        bool hasLabelPrimary = labelPrimary != null;
        bool hasLabelSecondary = labelSecondary != null;

        if (hasActionList && hasLabelPrimary && hasLabelSecondary)
        {
            sb.Clear();
            bool newLineConditionMet = false;
            foreach (var actionName in tutorial.actions)
            {
                if (actionName == null || string.IsNullOrEmpty(actionName.action))
                    continue;

                // Input names are joined with no separator. A newline goes before a flagged action
                // only if an earlier action was already appended, so a flagged first action adds
                // none.
                if (actionName.newline && newLineConditionMet)
                    sb.Append("\n");
                newLineConditionMet = true;

                string inputName = SettingUtility.GetValueTextForInputAction(actionName.action, true);
                sb.Append(inputName);
            }

            labelPrimary.text = tutorial.textList;
            labelSecondary.text = sb.ToString();
        }

        // Also requires hints to be enabled globally.
        visible = hasActionList && hasLabelPrimary && hasLabelSecondary && InputHelper.inputHintsEnabled;
    }

    /// <summary>
    /// Shared by every view and cleared at the start of each use.
    /// </summary>
    static StringBuilder sb = new StringBuilder();
}
