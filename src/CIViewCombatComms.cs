/*
 * Queues scenario comms in the combat context and plays them in this view one by one.
 * ScheduleMessageGroup appends keyed entries with their delays. While no message is shown,
 * UpdateInactive calls TryShowNextMessage, which counts every entry down by unscaled time, shows
 * the first one that is due and enters the view. While a message is shown, UpdateActive runs that
 * message's own timer and, when it runs out, exits and looks for the next message in the same
 * frame. The static time shift only decreases, and only while a message is on screen; other code
 * reads it and resets it through the two static accessors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

/// <summary>
/// Scenario comms: messages scheduled by steps and states wait in the combat context's comms
/// queue, counted down in real time, and are shown one at a time (a random variant of the text,
/// with its source). While a message is shown the step's real-time clock is held back by the same
/// amount, so timed transitions wait for the comms.
/// </summary>
public class CIViewCombatComms : CIView
{
    public static CIViewCombatComms ins;

    public UILabel labelSource;
    public UILabel labelText;
    public UISprite spriteSource;
    /// <summary>
    /// Seconds each message stays up, counted in unscaled time, so pausing the game does not
    /// stretch it.
    /// </summary>
    public float messageDuration = 4f;

    /// <summary>
    /// Static, so it outlives the view instance; it only goes down here, and ResetTimeShiftInStep
    /// is the only way back to zero.
    /// </summary>
    private static double timeShiftInStep;
    private float messageTimeLeft;

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    public static void ScheduleMessageGroup(List<DataBlockScenarioCommLink> comms)
    {
        if (comms == null)
            return;

        var combat = Contexts.sharedInstance.combat;
        var queue = GetQueue();
        foreach (var link in comms)
        {
            // Links without a key are dropped. link.time becomes the delay in unscaled seconds,
            // and it only counts down while no message is on screen.
            if (link == null || string.IsNullOrEmpty(link.key))
                continue;

            queue.Add(new ScenarioScheduledComms { key = link.key, timeRemaining = link.time });
        }

        // The same list object is edited in place and then passed back through Replace, as also
        // happens after removal and clearing below.
        combat.ReplaceScenarioPlaybackQueueComms(queue);
    }

    public static bool AreCommsActive()
    {
        return ins != null && ins.IsEntered();
    }

    public static bool AreCommsScheduled()
    {
        var combat = Contexts.sharedInstance.combat;
        return combat.hasScenarioPlaybackQueueComms && combat.scenarioPlaybackQueueComms.queue != null && combat.scenarioPlaybackQueueComms.queue.Count > 0;
    }

    public static double GetTimeShiftInStep()
    {
        return timeShiftInStep;
    }

    public static void ResetTimeShiftInStep()
    {
        timeShiftInStep = 0.0;
    }

    public void ClearAndExit()
    {
        var combat = Contexts.sharedInstance.combat;
        if (combat.hasScenarioPlaybackQueueComms && combat.scenarioPlaybackQueueComms.queue != null)
        {
            combat.scenarioPlaybackQueueComms.queue.Clear();
            combat.ReplaceScenarioPlaybackQueueComms(combat.scenarioPlaybackQueueComms.queue);
        }

        messageTimeLeft = 0f;
        TryExit();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        // A second call while already out does nothing, so the gameplay UI check below runs once
        // per exit.
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        // The intro leaves the gameplay UI hidden while comms are scheduled; it comes back once
        // the last message is gone.
        if (!AreCommsScheduled() && IDUtility.IsGameState(GameStates.combat) && !ScenarioUtility.IsCombatResolved())
            CIViewLoader.SetGameplayUIVisible(true);
    }

    protected override void UpdateActive()
    {
        float deltaTime = Time.unscaledDeltaTime;
        // The shift builds up frame by frame while a message is shown; a 4 s message takes about 4
        // s off in total.
        timeShiftInStep -= deltaTime;
        messageTimeLeft -= deltaTime;

        // Queued delays are not counted down while a message is showing; they resume only after
        // this one ends.
        if (messageTimeLeft > 0f)
            return;

        // Exit and the next lookup happen in the same frame, so a message that is already due
        // follows with no idle frame in between.
        TryExit();
        TryShowNextMessage();
    }

    protected override void UpdateInactive()
    {
        TryShowNextMessage();
    }

    private static List<ScenarioScheduledComms> GetQueue()
    {
        var combat = Contexts.sharedInstance.combat;
        if (!combat.hasScenarioPlaybackQueueComms || combat.scenarioPlaybackQueueComms.queue == null)
            combat.ReplaceScenarioPlaybackQueueComms(new List<ScenarioScheduledComms>());
        return combat.scenarioPlaybackQueueComms.queue;
    }

    /// <summary>
    /// Counts the queue down and shows the first message whose time has come.
    /// </summary>
    private void TryShowNextMessage()
    {
        // Outside combat the queue is left untouched, so the delays hold until the combat state
        // returns.
        if (!IDUtility.IsGameState(GameStates.combat) || !AreCommsScheduled())
            return;

        var combat = Contexts.sharedInstance.combat;
        var queue = combat.scenarioPlaybackQueueComms.queue;
        float deltaTime = Time.unscaledDeltaTime;
        foreach (var entry in queue)
            entry.timeRemaining -= deltaTime;

        // Takes the first due entry in list order, not the most overdue: with entries at -0.5 and
        // -2, the -0.5 one shows first if it was queued first. Only one message is shown per call.
        int index = queue.FindIndex(entry => entry.timeRemaining <= 0.0);
        if (index < 0)
            return;

        var scheduled = queue[index];
        queue.RemoveAt(index);
        combat.ReplaceScenarioPlaybackQueueComms(queue);

        // An unknown key is still taken out of the queue, and nothing is shown for it.
        var data = DataMultiLinker<DataContainerCombatComms>.GetEntry(scheduled.key, false);
        if (data == null)
        {
            Debug.LogWarning($"Skipping comms {scheduled.key}: no such comms data");
            return;
        }

        var source = !string.IsNullOrEmpty(data.source) ? DataMultiLinker<DataContainerCombatCommsSource>.GetEntry(data.source, false) : null;
        // A text variant is picked at random each time; with no variants the text is empty, but
        // the message still shows.
        string text = data.textContent != null && data.textContent.Count > 0 ? data.textContent[UnityEngine.Random.Range(0, data.textContent.Count)] : string.Empty;
        string sourceText = source != null ? source.text : string.Empty;

        if (labelSource != null)
        {
            labelSource.text = sourceText;
            // Without a source, the label keeps the previous message's colour and the sprite keeps
            // its image.
            if (source != null)
                labelSource.color = source.color;
        }

        if (labelText != null)
            labelText.text = text;

        if (spriteSource != null && source != null && !string.IsNullOrEmpty(source.image))
            spriteSource.spriteName = source.image;

        // The timer is set before entry, so the next UpdateActive sees a live message.
        messageTimeLeft = messageDuration;
        TryEntry();
        CIViewCombatEventLog.AddMessage(string.IsNullOrEmpty(sourceText) ? text : $"{sourceText}: {text}");
    }
}
