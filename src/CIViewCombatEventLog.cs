/*
 * Collects combat messages from static entry points and shows them as a scrolling two-column log
 * with an animated popup for each new line. AddMessage stamps each message with the simulation
 * time and a running index, then puts it in a queue. UpdateActive moves at most one queued entry
 * into the visible list per logEntryDequeueTime seconds of real time, animates it in the popup,
 * pulses the filter button for its type and flags a redraw. RedrawLog rebuilds both columns from
 * newest to oldest, skipping filtered types. Whether the view is shown depends on the shared
 * logDisplayAllowed flag and on the combat state. Background height eases toward a target that the
 * size toggle sets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using UnityEngine;

public class CIViewCombatEventLog : CIView, IViewLocalized
{
    public static CIViewCombatEventLog ins;

    public CIButton buttonToggleSize;

    public CIButton buttonFilterComms;
    public CIButton buttonFilterEventsFriendly;
    public CIButton buttonFilterEventsEnemy;
    public CIButton buttonFilterOther;

    public float timeoutExitDelay = 5f;
    public bool timeoutExit;

    public bool debugIndexes;
    /// <summary>
    /// RedrawLog writes one entry past this limit before adding the "... +n" note; with 20, it
    /// writes 21 entries.
    /// </summary>
    public int logEntriesDisplayLimit = 20;

    public UILabel labelUnifiedBody;
    public UILabel labelUnifiedLeft;
    public UILabel labelUnifiedPreview;

    public UILabel labelUnifiedPopup;
    public UILabelAnimator labelUnifiedPopupAnim;
    /// <summary>
    /// Seconds of real time between two dequeued entries; it also sets the popup typing and fade
    /// durations.
    /// </summary>
    public float logEntryDequeueTime = 1f;

    /// <summary>
    /// Lerp factor from white toward an entry's colour; 0.75 gives a colour three quarters of the
    /// way to the entry colour.
    /// </summary>
    public float labelColorIntensity = 0.75f;

    public int spriteBackgroundHeightExpanded = 500;
    public int spriteBackgroundHeightCompact = 200;
    /// <summary>
    /// Subtracted from the background height to get the scroll frame height; with a compact height
    /// of 200 and an offset of 60, the frame is 140.
    /// </summary>
    public int spriteFrameOffset = 60;

    public UISprite spriteBackground;

    public UIWidget scrollWidgetFrame;
    public UIScrollView scrollView;

    public UIPanel scrollPanel;
    public Vector2 scrollPanelOrigin;

    public UIWidget scrollBarWidgetRoot;
    public UIWidget scrollBarWidgetForeground;

    [NonSerialized]
    private bool logExpanded;
    [NonSerialized]
    private bool logFilterComms;
    [NonSerialized]
    private bool logFilterEventsFriendly;
    [NonSerialized]
    private bool logFilterEventsEnemy;
    [NonSerialized]
    private bool logFilterOther;

    [NonSerialized]
    private float logBackgroundHeightTarget = 500;
    [NonSerialized]
    private float logBackgroundHeightCurrent = 500;

    [NonSerialized]
    private float logLastTime;
    [NonSerialized]
    private float logLastDequeueTime;

    [NonSerialized]
    private int logEntriesReceived;

    [NonSerialized]
    private bool logRedrawPending;

    /// <summary>
    /// Values are compared with == everywhere in this class, so each entry has exactly one type,
    /// and each type has its own filter flag and button.
    /// </summary>
    public enum MessageTypes
    {
        Other = 0,
        Comms = 1,
        EventFriendly = 2,
        EventEnemy = 4,
    }

    [Serializable]
    public class LogEntryState
    {
        public float time;
        public string sender;
        public string text;
        public Color color;
        public bool revealed;
        public int index;
        public MessageTypes type;
    }

    [NonSerialized]
    private List<LogEntryState> logEntries = new List<LogEntryState>();

    [NonSerialized]
    private List<LogEntryState> logEntriesQueue = new List<LogEntryState>();

    static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    public void LogTestComms()
    {
        // Debug helper; the sender and colour stay as white with no name when the message's source
        // key has no matching entry.
        DataContainerCombatComms dataMessage = DataMultiLinker<DataContainerCombatComms>.GetDataList().GetRandomEntry();
        string text = dataMessage.textContent.GetRandomEntry();

        if (text != null)
        {
            Color color = Color.white;
            string sender = null;

            DataContainerCombatCommsSource dataSource = DataMultiLinker<DataContainerCombatCommsSource>.GetEntry(dataMessage.source, true);
            if (dataSource != null)
            {
                sender = dataSource.text;
                color = dataSource.color;
            }

            AddMessage(sender, text, color, CIViewCombatEventLog.MessageTypes.Comms);
        }
    }

    readonly List<string> testMessagesUnit = new List<string>()
    {
        "Destroyed", "Crashed", "Concussed", "Lost a part"
    };

    public void LogTestUnit()
    {
        TextUtility.GetRandomUnitIdentification(out int idPrimary, out int idSecondary);
        string sender = TextUtility.GetUnitIdentificationText(idPrimary, idSecondary);
        string text = testMessagesUnit.GetRandomEntry();
        AddMessageEventUnit(sender, text, UnityEngine.Random.Range(0f, 1f) > 0.5f);
    }

    /// <summary>
    /// Used by Awake and at the end of combat; the redraw it requests runs on the next UpdateActive
    /// that allows display.
    /// </summary>
    public void LogClear()
    {
        logEntriesReceived = 0;
        ins.logEntries.Clear();
        ins.logEntriesQueue.Clear();
        ins.labelUnifiedPopupAnim.Stop();
        ins.labelUnifiedPopup.alpha = 0f;
        logRedrawPending = true;
        TryExit();
        ResetSettings();
    }

    protected override void Awake()
    {
        base.Awake();

        ins = this;

        buttonToggleSize.callbackOnClick = new UICallback(OnToggleSize);

        buttonFilterComms.callbackOnClick = new UICallback(OnFilterComms);
        buttonFilterEventsFriendly.callbackOnClick = new UICallback(OnFilterEventsFriendly);
        buttonFilterEventsEnemy.callbackOnClick = new UICallback(OnFilterEventsEnemy);
        buttonFilterOther.callbackOnClick = new UICallback(OnFilterEventsOther);

        LogClear();
    }

    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();

        // The false argument keeps the expanded state and filters, but snaps the current height to
        // the target so the view does not animate in from a stale size.
        ResetSettings(false);
        CIViewInternalBuildInfo.ins.RefreshPosition();
    }

    /// <summary>
    /// Opens the view only when display is allowed and there is at least one shown or queued entry.
    /// </summary>
    public void TryEntryIfNeeded()
    {
        if (!logDisplayAllowed)
            return;

        if (entered)
            return;

        if ((logEntries != null && logEntries.Count > 0) || (logEntriesQueue != null && logEntriesQueue.Count > 0))
            TryEntry();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);
        CIViewInternalBuildInfo.ins.RefreshPosition();
    }

    public static void AddMessage(string text)
    {
        AddMessage(null, text, Color.white, MessageTypes.Other);
    }

    public static void AddMessagePositive(string sender, string text)
    {
        AddMessage(sender, text, "positive_primary", UIColorType.Hover, MessageTypes.Other);
    }

    public static void AddMessageWarning(string sender, string text)
    {
        AddMessage(sender, text, "warning_primary", UIColorType.Hover, MessageTypes.Other);
    }

    public static void AddMessageNegative(string sender, string text)
    {
        AddMessage(sender, text, "negative_primary", UIColorType.Hover, MessageTypes.Other);
    }

    /// <summary>
    /// Null entities and entities without the unit tag are ignored; the unit's side picks both the
    /// colour key and the filter type.
    /// </summary>
    public static void AddMessageEventUnit(CombatEntity unitCombat, string message)
    {
        if (unitCombat == null || !unitCombat.isUnitTag)
            return;

        string sender = TextUtility.GetUnitIdentificationText(unitCombat.GetLinkedPersistentEntity());
        bool friendly = CombatUIUtility.IsUnitFriendly(unitCombat);

        string colorKey = friendly ? "faction_friendly" : "faction_enemy";
        var type = friendly ? CIViewCombatEventLog.MessageTypes.EventFriendly : CIViewCombatEventLog.MessageTypes.EventEnemy;
        AddMessage(sender, message, colorKey, UIColorType.Hover, type);
    }

    public static void AddMessageEventUnit(string sender, string text, bool friendly)
    {
        string colorKey = friendly ? "faction_friendly" : "faction_enemy";
        var type = friendly ? CIViewCombatEventLog.MessageTypes.EventFriendly : CIViewCombatEventLog.MessageTypes.EventEnemy;
        AddMessage(sender, text, colorKey, UIColorType.Hover, type);
    }

    /// <summary>
    /// A non-empty colorKey overrides the colour taken from the comm source; the sender name from
    /// the source is kept either way.
    /// </summary>
    public static void AddMessageFromCommSource(string commSourceKey, string text, string colorKey = null, 
        UIColorType colorType = UIColorType.Hover, CIViewCombatEventLog.MessageTypes type = MessageTypes.Comms)
    {
        Color color = Color.white;
        string sender = null;

        DataContainerCombatCommsSource dataSource = DataMultiLinker<DataContainerCombatCommsSource>.GetEntry(commSourceKey, false);
        if (dataSource != null)
        {
            sender = dataSource.text;
            color = dataSource.color;
        }

        if (!string.IsNullOrEmpty(colorKey))
        {
            color = DataHelperUI.GetColorNew(colorKey, colorType);
        }

        AddMessage(sender, text, color, type);
    }

    public static void AddMessage(string sender, string text, string colorKey, 
        UIColorType colorType = UIColorType.Hover, CIViewCombatEventLog.MessageTypes type = MessageTypes.Other)
    {
        Color color = DataHelperUI.GetColorNew(colorKey, colorType);
        AddMessage(sender, text, color, type);
    }

    /// <summary>
    /// All static add methods end here and use ins, so the view must have run Awake first; messages
    /// outside the combat state are dropped, and empty text is dropped with a warning.
    /// </summary>
    public static void AddMessage(string sender, string text, Color color, CIViewCombatEventLog.MessageTypes type)
    {
        if (!IDUtility.IsGameState("combat"))
            return;
        
        if (string.IsNullOrEmpty(text))
        {
            Debug.LogWarning("Received empty event log message");
            return;
        }

        ins.logLastTime = Time.realtimeSinceStartup;

        // Entries added when no simulation time exists are stamped 0.
        float time = 0f;
        CombatContext cc = Contexts.sharedInstance.combat;
        if (cc.hasSimulationTime)
        {
            time = cc.simulationTime.f;
        }

        ins.logEntriesQueue.Add(new LogEntryState() { time = time, sender = sender, text = text, color = color, revealed = false, index = ins.logEntriesReceived, type = type });
        ins.logEntriesReceived++;

        // The message is queued in every case; display only decides whether the view opens now.
        if (logDisplayAllowed && IsGameStateSuitable())
        {
            ins.TryEntry();
        }
    }

    /// <summary>
    /// Enabling display opens the view only in a suitable state and only if there are entries;
    /// disabling closes it but keeps all entries.
    /// </summary>
    public static void SetLogDisplayFlag(bool enabled)
    {
        logDisplayAllowed = enabled;
        if (logDisplayAllowed)
        {
            if (!ins.IsEntered() && IsGameStateSuitable())
                ins.TryEntryIfNeeded();
        }
        else if (ins.IsEntered())
        {
            ins.TryExit();
        }
    }

    private static bool IsGameStateSuitable()
    {
        // Suitable means in combat, not simulating, and combat not yet resolved.
        return IDUtility.IsGameState("combat") && !Contexts.sharedInstance.combat.Simulating && !Contexts.sharedInstance.persistent.hasCombatResolved;
    }

    private void ResetScroll()
    {
        // Puts the scroll panel back at its stored origin with no clip offset, so the newest
        // entries at the top are in view after every redraw or resize.
        scrollPanel.clipOffset = Vector2.zero;
        scrollPanel.transform.localPosition = scrollPanelOrigin;
        scrollView.UpdateScrollbars();
    }

    StringBuilder sbLeft = new StringBuilder();
    StringBuilder sbBody = new StringBuilder();

    private const string newline = "\n";
    private const string newlineDouble = "\n\n";

    /// <summary>
    /// Builds two labels that must line up line by line: the left label holds timestamps and icons,
    /// and the body label holds the messages. Every break added to the body is mirrored on the
    /// left, and wrapped lines are padded on the left.
    /// </summary>
    private void RedrawLog()
    {
        logRedrawPending = false;
        sbLeft.Clear();
        sbBody.Clear();
        
        // In case more than 1 entry, one group visible, or all entries revealed as was the case in the previous entry - add empty lines to align them
        // Issue is that label heights don't scale linearly.

        int entriesAdded = 0;

        if (logEntries != null)
        {
            int previousHeight = 0;
            float previousTime = -1;
            int count = logEntries.Count;
            
            for (int i = count-1; i >= 0; i--)
            {
                LogEntryState entry = logEntries[i];

                if (entry.type == MessageTypes.Comms && logFilterComms)
                    continue;

                if (entry.type == MessageTypes.EventFriendly && logFilterEventsFriendly)
                    continue;
                
                if (entry.type == MessageTypes.EventEnemy && logFilterEventsEnemy)
                    continue;
                
                if (entry.type == MessageTypes.Other && logFilterOther)
                    continue;

                string hexColorOuter = UtilityColor.ToHexTagRGB(Color.Lerp(Color.white, entry.color, labelColorIntensity));
                string line1 = string.IsNullOrEmpty(entry.sender) ? hexColorOuter + "[cc]" : hexColorOuter + "[b]" + entry.sender + "[cc][/b] — ";
                string line2 = entry.text + "[ff][-]";
                string iconString = hexColorOuter + "[sp=ch1][-]";

                if (entry.type == MessageTypes.Comms)
                {
                    line2 = "[i]" + line2 + "[/i]";
                }

                if (debugIndexes)
                {
                    line1 = $"[99]{entry.index}[ff] {line1}";
                }

                string message = line1 + line2;

                if (entriesAdded > 0)
                {
                    sbLeft.Append(newlineDouble);
                    sbBody.Append(newlineDouble);
                }

                // The previous message's wrapped line count, minus one, is added as padding on the
                // left; for example, a message that wrapped to 3 lines adds 2 newlines so the next
                // icon lines up with its text.
                if (previousHeight > 1)
                {
                    for (int pl = 1; pl < previousHeight; pl++)
                    {
                        sbLeft.Append(newline);
                    }
                }

                // A timestamp with two decimals is written only when the time is not within 0.1 of
                // the last one shown, so messages from the same moment share one header; the body
                // gets a matching blank break.
                if (!UtilityMath.RoughlyEqual(previousTime, entry.time, 0.1f))
                {
                    previousTime = entry.time;
                    sbLeft.Append($"[99]{entry.time:F2}[-]");
                    sbLeft.Append(newlineDouble);
                    sbBody.Append(newlineDouble);
                }

                sbLeft.Append(iconString);
                sbBody.Append(message);

                if (!entry.revealed)
                {
                    entry.revealed = true;
                }

                // Verify that the height in a way that takes text decorations into account
                labelUnifiedPreview.text = message;

                // Line count is height divided by line pitch; for example, height 60 with font
                // size 18 and spacing 2 gives 3. The Max keeps the divisor at least 1.
                int heightEstimate = Mathf.RoundToInt((float)labelUnifiedPreview.height / Mathf.Max(1f, (float)(labelUnifiedPreview.fontSize + labelUnifiedPreview.spacingY)));

                previousHeight = heightEstimate;
                entriesAdded += 1;

                if (entriesAdded > logEntriesDisplayLimit)
                {
                    sbLeft.Append(newlineDouble);
                    // Here i is the number of older entries not written, at indices 0 to i-1.
                    sbLeft.Append($"[99]... +{i}[-]");
                    break;
                }
            }
        }

        // When every entry is filtered out or the log is empty, a placeholder is shown; if entries
        // exist, it reports how many are hidden.
        if (entriesAdded <= 0)
        {
            sbLeft.Append(textEmptyHeader);
            sbLeft.Append(newlineDouble);
            sbLeft.Append("[sp=ch1]");
            sbBody.Append(newlineDouble);

            if (logEntries == null || logEntries.Count == 0)
            {
                sbBody.Append(textEmptyPrefixNone);
            }
            else
            {
                sbBody.Append(textEmptyPrefixHidden);
                sbBody.Append(": ");
                sbBody.Append(logEntries.Count);
            }
        }

        labelUnifiedBody.text = sbBody.ToString();
        labelUnifiedLeft.text = sbLeft.ToString();
        ResetScroll();
    }

    /// <summary>
    /// English fallbacks, replaced by RefreshLocalization.
    /// </summary>
    string textEmptyHeader = "Nothing to display";
    string textEmptyPrefixNone = "No hidden messages";
    string textEmptyPrefixHidden = "Messages hidden";

    public void RefreshLocalization()
    {
        textEmptyHeader = Txt.Get("ui_combat", "event_log_empty_header");
        textEmptyPrefixNone = Txt.Get("ui_combat", "event_log_empty_text_none");
        textEmptyPrefixHidden = Txt.Get("ui_combat", "event_log_empty_text_hidden");
    }

    protected override void UpdateActive()
    {
        // Eases the height toward the target, and writes it to the widget only when the rounded
        // value changes, which avoids per-frame relayout.
        logBackgroundHeightCurrent = UtilityEasing.SmoothOverTime(logBackgroundHeightCurrent, logBackgroundHeightTarget, 0.2f);
        int logBackgroundHeightCurrentInt = Mathf.RoundToInt(logBackgroundHeightCurrent);
        if (spriteBackground.height != logBackgroundHeightCurrentInt)
        {
            spriteBackground.height = logBackgroundHeightCurrentInt;
        }

        // When the frame height changes, the clip region is centred at minus half the height so it
        // spans from the top of the frame down, and the scroll bar is resized to match.
        int heightLog = logBackgroundHeightCurrentInt - spriteFrameOffset;
        if (scrollWidgetFrame.height != heightLog)
        {
            scrollWidgetFrame.height = heightLog;
            scrollPanel.transform.localPosition = Vector3.zero;
            Vector4 crOriginal = scrollPanel.baseClipRegion;
            scrollPanel.baseClipRegion = new Vector4(crOriginal.x, -heightLog / 2f, crOriginal.z, heightLog);
            scrollBarWidgetRoot.transform.SetPositionLocalY(-heightLog / 2f);
            scrollBarWidgetRoot.height = heightLog;
            scrollBarWidgetForeground.height = heightLog - 2;
            ResetScroll();
        }

        if (logEntriesQueue.Count > 0)
        {
            float timeDequeue = Time.realtimeSinceStartup;
            // Throttles the queue to one entry per interval, measured in real time so it still
            // advances while game time is paused or scaled.
            if (timeDequeue - logLastDequeueTime > logEntryDequeueTime)
            {
                LogEntryState entry = logEntriesQueue[0];
                logEntriesQueue.RemoveAt(0);
                logEntries.Add(entry);
                logRedrawPending = true;
                logLastDequeueTime = timeDequeue;

                // The popup types in half the interval, waits a quarter, then fades for a quarter;
                // for example, with a 1 second interval, a 40-character message types at 80
                // characters per second over 0.5 seconds.
                float durationType = logEntryDequeueTime * 0.5f;
                float durationFade = logEntryDequeueTime * 0.25f;

                string line1 = string.IsNullOrEmpty(entry.sender) ? "[cc]" : "[b]" + entry.sender + "[cc][/b] — ";
                string line2 = entry.text + "[ff][-]";

                if (entry.type == MessageTypes.Comms)
                {
                    line2 = "[i]" + line2 + "[/i]";
                }

                if (debugIndexes)
                {
                    line1 = $"[99]{entry.index}[ff] {line1}";
                }

                string message = line1 + line2;

                labelUnifiedPopupAnim.fadeoutWait = durationFade;
                labelUnifiedPopupAnim.fadeoutDuration = durationFade;
                
                // The length includes the markup tags, so the speed is based on the raw string.
                labelUnifiedPopupAnim.charsPerSecond = Mathf.RoundToInt(message.Length / durationType);
                labelUnifiedPopupAnim.StartAnimation(message);

                UIWidget widgetTarget = null;
                if (entry.type == MessageTypes.Comms)
                {
                    widgetTarget = buttonFilterComms.widget;
                }
                else if (entry.type == MessageTypes.EventEnemy)
                {
                    widgetTarget = buttonFilterEventsEnemy.widget;
                }
                else if (entry.type == MessageTypes.EventFriendly)
                {
                    widgetTarget = buttonFilterEventsFriendly.widget;
                }
                else
                {
                    widgetTarget = buttonFilterOther.widget;
                }

                if (widgetTarget != null)
                {
                    CIViewSharedPopups.AddPopupOnWidget(widgetTarget, default(Vector3), 0f, "center_expand");
                }

                AudioUtility.CreateAudioEvent("ui_action_log");

                if (!entered && logDisplayAllowed)
                {
                    TryEntry();
                }
            }
        }

        // While display is not allowed the redraw flag stays set, so the log redraws once display
        // is allowed again.
        if (logRedrawPending && logDisplayAllowed)
        {
            logRedrawPending = false;
            RedrawLog();
        }
    }

    /// <summary>
    /// A full reset also collapses the log and clears all filters; a partial reset only applies the
    /// current target height to the background, frame, clip region and scroll bar.
    /// </summary>
    private void ResetSettings(bool fullReset = true)
    {
        // reset size
        if (fullReset)
        {
            logExpanded = false;
            logBackgroundHeightTarget = spriteBackgroundHeightCompact;
        }

        buttonToggleSize.available = true;

        // reset filters

        if (fullReset)
        {
            logFilterComms = false;
            logFilterEventsFriendly = false;
            logFilterEventsEnemy = false;
            logFilterOther = false;
            
            buttonFilterComms.available = true;
            buttonFilterEventsFriendly.available = true;
            buttonFilterEventsEnemy.available = true;
            buttonFilterOther.available = true;
        }

        logBackgroundHeightCurrent = logBackgroundHeightTarget;
        int logBackgroundHeightCurrentInt = Mathf.RoundToInt(logBackgroundHeightCurrent);
        spriteBackground.height = logBackgroundHeightCurrentInt;

        int heightLog = logBackgroundHeightCurrentInt - spriteFrameOffset;
        scrollWidgetFrame.height = heightLog;
        scrollPanel.transform.localPosition = Vector3.zero;
        Vector4 crOriginal = scrollPanel.baseClipRegion;
        scrollPanel.baseClipRegion = new Vector4(crOriginal.x, -heightLog / 2f, crOriginal.z, heightLog);
        scrollBarWidgetRoot.transform.SetPositionLocalY(-heightLog / 2f);
        scrollBarWidgetRoot.height = heightLog;
        scrollBarWidgetForeground.height = heightLog - 4;
        ResetScroll();
    }

    /// <summary>
    /// Shared by all static entry points; when false, messages are still queued but the view is not
    /// opened and no redraw happens.
    /// </summary>
    public static bool logDisplayAllowed = true;

    /// <summary>
    /// Only the target changes here; UpdateActive animates the height toward it. The button's
    /// available state mirrors the expanded state.
    /// </summary>
    private void OnToggleSize()
    {
        logExpanded = !logExpanded;
        buttonToggleSize.available = logExpanded;
        logBackgroundHeightTarget = logExpanded ? spriteBackgroundHeightExpanded : spriteBackgroundHeightCompact;
    }

    /// <summary>
    /// A filtered type shows its button as unavailable, and the log redraws at once rather than
    /// waiting for UpdateActive.
    /// </summary>
    private void OnFilterComms()
    {
        logFilterComms = !logFilterComms;
        buttonFilterComms.available = !logFilterComms;
        RedrawLog();
    }

    private void OnFilterEventsFriendly()
    {
        logFilterEventsFriendly = !logFilterEventsFriendly;
        buttonFilterEventsFriendly.available = !logFilterEventsFriendly;
        RedrawLog();
    }
    
    private void OnFilterEventsEnemy()
    {
        logFilterEventsEnemy = !logFilterEventsEnemy;
        buttonFilterEventsEnemy.available = !logFilterEventsEnemy;
        RedrawLog();
    }

    private void OnFilterEventsOther()
    {
        logFilterOther = !logFilterOther;
        buttonFilterOther.available = !logFilterOther;
        RedrawLog();
    }
}
