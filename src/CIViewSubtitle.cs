/*
 * Shows one subtitle at a time in a label, and exits the view when it finishes. The text either
 * appears all at once and stays for a given duration, or is typed out by a label animator whose
 * speed fits the text to that duration.
 */
using System.Collections;
using System.Collections.Generic;
using PhantomBrigade.Game.Systems;
using UnityEngine;

public class CIViewSubtitle : CIView
{
    public UILabelAnimator animator;
    public UILabel label;
    /// <summary>
    /// Static and true by default, so every subtitle view uses the instant mode until this is
    /// changed.
    /// </summary>
    public static bool instantSubtitlesForced = true;

    public string buffer = string.Empty;
    Coroutine instantDurationCoroutine;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
        label.text = string.Empty;
    }

    public void PushSubtitle(float duration, string content)
    {
        if (!Application.isPlaying || string.IsNullOrEmpty(content)) { return; }
        // A non-empty buffer is appended after the content, not placed before it.
        if (!string.IsNullOrEmpty(buffer)) { content += buffer; }

        TryEntry();
        // Stopping the pending wait keeps an earlier subtitle's timer from closing this one early.
        if (instantDurationCoroutine !=  null) {  Co.Stop(instantDurationCoroutine); }
        if (instantSubtitlesForced)
        {
            if(label.alignment != NGUIText.Alignment.Center)
            {
                label.alignment = NGUIText.Alignment.Center;
            }
            label.text = content;
            label.alpha = 1; //Animator uses 0 opacity, start from there
            instantDurationCoroutine = Co.Run(InstantDurationWait(duration));
        } else { 
            if(label.alignment != NGUIText.Alignment.Left)
            { 
                label.alignment = NGUIText.Alignment.Left;
            }
            // Example: 120 characters over 4 seconds gives 30 characters per second.
            animator.charsPerSecond = Mathf.RoundToInt(content.Length / duration);
            animator.StartAnimation(content, true, OnAnimationCompletion);
        }
    }

    private void OnAnimationCompletion()
    {
        TryExit();
    }

    private IEnumerator InstantDurationWait(float duration)
    {
        yield return new WaitForSecondsRealtimeCustom(duration);
        TryExit();
    }
}
