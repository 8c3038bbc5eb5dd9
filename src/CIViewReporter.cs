/*
 * Runs an in-game report form for bugs, suggestions and feedback. Opening it freezes overworld
 * time, clears the comment, resets the rating to 3 and the category to "Bug", and switches input
 * to the form's own context. The buttons set the rating, category and include-save flag, and
 * typing enables Submit. Submitting opens a confirmation dialog. Confirming closes the view and,
 * once the hide animation has had time to finish, sends comment, category, rating and the three
 * include flags to BugTools.UploadBugReport. Ctrl+B opens the form through the pause footer when
 * it is closed and closes it when it is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data;

public class CIViewReporter : CIView
{
    /// <summary>
    /// Set to the most recent instance in Awake; the static IsSafe check and other views reach the
    /// reporter through it.
    /// </summary>
    public static CIViewReporter ins;
    /// <summary>
    /// Entered in TryEntry and exited in TryExit; the Cancel and Ctrl+B checks in UpdateActive only
    /// respond while this context has input.
    /// </summary>
    static string inputContext = "SharedReporter";
    public float confirmationHue = 0.6f;

    /// <summary>
    /// Nothing in this class changes reportScreenshot or reportLog, so they reach the upload as
    /// set. reportSaveFile is flipped by the toggle button and is not reset on entry, so the choice
    /// carries over between openings.
    /// </summary>
    [NonSerialized]
    public bool reportScreenshot = true;
    [NonSerialized]
    public bool reportLog = true;
    [NonSerialized]
    public bool reportSaveFile = true;

    public UILabel labelMain;
    public UIInput input;
    public UILabel labelRatingContext;
    public CIButton buttonExit;
    public CIButton buttonRating1;
    public CIButton buttonRating2;
    public CIButton buttonRating3;
    public CIButton buttonRating4;
    public CIButton buttonRating5;
    public CIButton buttonToggleIncludeSave;
    /// <summary>
    /// Index i stands for rating i+1. SetRating makes the button for the current rating unavailable
    /// to mark the selection, and fills sprites up to that index.
    /// </summary>
    public List<CIButton> buttonsRating;
    public List<UISprite> spritesRating;
    public string spriteNameRatingFull;
    public string spriteNameRatingEmpty;
    public CIButton buttonCategoryBug;
    public CIButton buttonCategorySuggestion;
    public CIButton buttonCategoryFeedback;
    public CIButton buttonSubmit;

    [NonSerialized]
    public string reportComment;
    [NonSerialized]
    public string reportCategory;
    [NonSerialized]
    public int reportRating;
    
    private static bool IsSafe()
    {
        return (ins != null && Application.isPlaying);
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();

        buttonExit.callbackOnClick = new UICallback(() => { TryExit(); });
        buttonRating1.callbackOnClick = new UICallback(SetRating, 1);
        buttonRating2.callbackOnClick = new UICallback(SetRating, 2);
        buttonRating3.callbackOnClick = new UICallback(SetRating, 3);
        buttonRating4.callbackOnClick = new UICallback(SetRating, 4);
        buttonRating5.callbackOnClick = new UICallback(SetRating, 5);
        buttonCategoryBug.callbackOnClick = new UICallback(SetCategory, "Bug");
        buttonCategorySuggestion.callbackOnClick = new UICallback(SetCategory, "Suggestion");
        buttonCategoryFeedback.callbackOnClick = new UICallback(SetCategory, "Feedback");
        buttonToggleIncludeSave.callbackOnClick = new UICallback(ToggleIncludeSave);
        buttonSubmit.callbackOnClick = new UICallback(OnSubmit);

        // Replacing the list discards any delegates assigned in the inspector, so only
        // OnInputChange reacts to typing.
        input.onChange = new List<EventDelegate>();
        input.onChange.Add(new EventDelegate(OnInputChange));
    }

    public override void TryEntry()
    {
        // Without this guard a second entry would wipe the comment and selections the player had
        // already entered.
        if (entered)
            return;

        base.TryEntry();

        // Overworld time is frozen while the form is open.
        if (PhantomBrigade.IDUtility.IsGameState("overworld"))
            CIViewOverworldRoot.ForceTimeScale(0f, true, false);

        input.value = string.Empty;
        labelMain.text = string.Empty;

        // The comment is cleared and Submit is disabled here directly, so an empty report cannot
        // be sent until the player types.
        reportComment = string.Empty;
        buttonSubmit.available = false;
        buttonToggleIncludeSave.UpdateToggle(reportSaveFile);
        SetRating(3);
        SetCategory("Bug");

        InputHelper.EnterInputContext(inputContext);
        CIViewPauseRoot.ins.RefreshFadeAllowed();

        // Any edit in progress in the base editor is cancelled when the form opens.
        if (CIViewBaseEditor.ins.IsEntered())
        {
            CIViewBaseEditor.ins.OnEditCancel();
        }
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        InputHelper.ExitInputContext(inputContext);
        CIViewPauseRoot.ins.RefreshFadeAllowed();
    }

    protected override void UpdateActive()
    {
        // Cancel is consumed only within this context. The Ctrl+B close also requires that this
        // context currently has input.
        bool hotkey = InputHelper.CheckAndConsumeAction(InputAction.Cancel, inputContext);
        bool hotkeyShortcut = InputHelper.IsInputAvailableInContext(inputContext) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.B);

        if (hotkey || hotkeyShortcut)
        {
            TryExit();
            InputHelper.BlockFrame();
        }
    }

    protected override void UpdateInactive()
    {
        // Opening goes through the pause footer rather than calling TryEntry directly.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.B))
        {
            CIViewPauseFooter.ins.OnReporter();
            InputHelper.BlockFrame();
        }
    }

    private void OnInputChange()
    {
        reportComment = input.value;
        // Any character, whitespace included, enables Submit.
        buttonSubmit.available = reportComment.Length > 0;
    }

    void SetCategory(object categoryArg)
    {
        // Arguments that are not strings are ignored, and the current category is kept.
        if (!(categoryArg is string category))
            return;

        reportCategory = category;
        Debug.LogWarning($"Setting report category: {reportCategory}");

        // The buttons act as a radio group: the selected category's button is unavailable and the
        // other two stay clickable.
        buttonCategoryBug.available = reportCategory != "Bug";
        buttonCategorySuggestion.available = reportCategory != "Suggestion";
        buttonCategoryFeedback.available = reportCategory != "Feedback";

        // The hint above the rating changes with the category: Bug shows severity, Suggestion
        // shows priority, and any other category shows rating.
        if (reportCategory == "Bug")
        {
            labelRatingContext.text = Txt.Get("ui_pause", "reporter_hint_severity");
        }
        else if (reportCategory == "Suggestion")
        {
            labelRatingContext.text = Txt.Get("ui_pause", "reporter_hint_priority");
        }
        else
        {
            labelRatingContext.text = Txt.Get("ui_pause", "reporter_hint_rating");
        }
    }

    void SetRating(int rating)
    {
        // Example with rating 3: the button at index 2 becomes unavailable, sprites 0–2 show the
        // full sprite, and sprites 3 and up show the empty one. A rating of 0 is raised to 1.
        rating = Mathf.Clamp(rating, 1, 6);
        reportRating = rating;
        Debug.LogWarning($"Setting report category: {reportRating}");

        for (int i = 0; i < buttonsRating.Count; ++i)
        {
            buttonsRating[i].available = rating - 1 != i;
        }
        
        for (int i = 0; i < spritesRating.Count; ++i)
        {
            string spriteName = i <= (rating - 1) ? spriteNameRatingFull : spriteNameRatingEmpty;
            spritesRating[i].spriteName = spriteName;
        }
    }

    void ToggleIncludeSave()
    {
        reportSaveFile = !reportSaveFile;
        Debug.LogWarning($"Setting 'include save file': {reportSaveFile}");

        buttonToggleIncludeSave.UpdateToggle(reportSaveFile);
    }

    // Open confirmation dialog
    public void OnSubmit()
    {
        // Disabled while the dialog is open, so Submit cannot open a second dialog.
        buttonSubmit.available = false;

        CIViewDialogConfirmation.ins.Open
        (
            Txt.Get("ui_pause", "reporter_dialog_upload_header"),
            Txt.Get("ui_pause", "reporter_dialog_upload_desc"),
            ConfirmSubmit,
            CancelSubmit,
            null,
            null,
            confirmationHue,
            true,
            true
        );
    }

    // Confirm the upload, start exiting the reporter immediately
    void ConfirmSubmit()
    {
        buttonSubmit.available = true;

        TryExit();
        // The delay equals the hide duration of the main holder, so the upload starts only after
        // the view has finished hiding.
        Co.Delay(hideableMainHolder.duration, OnSubmitLate);
    }

    // Cancel the upload, reset the buttons
    void CancelSubmit()
    {
        buttonSubmit.available = true;
    }

    // Initialize upload after the reporter has closed
    void OnSubmitLate()
    {
        // reportRating is public, so it is clamped again before upload and sent as text; for
        // example, 4 becomes "4".
        int intRating = Mathf.Clamp(reportRating, 1, 6);
        BugTools.UploadBugReport(
            reportComment,
            reportCategory,
            intRating.ToString(),
            reportScreenshot,
            reportLog,
            reportSaveFile
        );
    }
}
