/*
 * Reveals a UILabel's text a few characters at a time, then can hold, fade out, and either stop or
 * start over. StartAnimation writes the text into the label, takes the label's processedText as
 * fullText, resets every counter and sets `reset` and `used`. Update then does all the work each
 * frame on unscaled time, so it keeps running while Time.timeScale is zero. Pauses are added after
 * line breaks and after sentence-ending punctuation. Finish jumps to the complete text and invokes
 * the finish callback, while Stop only halts the reveal.
 */
using System;
using UnityEngine;

public class UILabelAnimator : MonoBehaviour
{
	public int charsPerSecond = 20;

	public float fadeInTime;

	public float delayOnPeriod;

	public float delayOnNewLine;

	public UIScrollView scrollView;

	public bool keepFullDimensions;

	public bool updateAnchoring;

	public bool playOnStart;

	public bool loop;

	public bool fadeoutOnCompletion = true;

	public float fadeoutWait = 2f;

	public float fadeoutDuration = 1f;

	public bool callbackOnFinishCleared;

	public Action callbackOnFinish;

	public UILabel label;

	private int currentOffset;

	private float nextChar;

	private float completionTimerWait;

	private float completionTimerProgress;

	private bool used;

	private string fullText = "";

	private string originalText;

	private bool reset = true;

	[Multiline(5)]
	public string testText = string.Empty;

	/// <summary>
	/// True from StartAnimation until the reveal completes without looping, or until Finish or Stop
	/// is called.
	/// </summary>
	public bool isActive => used;

	private void Awake()
	{
		CacheTextFromLabel();
		if (label != null)
		{
			// The label stays invisible until StartAnimation sets alpha back to 1.
			label.alpha = 0f;
		}
	}

	public void CacheTextFromLabel()
	{
		if (label != null)
		{
			CacheText(label.text);
		}
	}

	public void CacheText(string text)
	{
		originalText = label.text;
	}

	private void Start()
	{
		if (playOnStart)
		{
			StartAnimation(originalText, fadeoutOnCompletion: true);
		}
	}

	private void Update()
	{
		if (!used)
		{
			return;
		}
		// The first Update after a start takes processedText again and empties the label, so the
		// reveal begins from nothing.
		if (reset)
		{
			currentOffset = 0;
			reset = false;
			fullText = label.processedText;
			label.text = string.Empty;
			if (keepFullDimensions && scrollView != null)
			{
				scrollView.UpdatePosition();
			}
		}
		if (string.IsNullOrEmpty(fullText))
		{
			return;
		}
		// nextChar advances by a fixed interval rather than from the current time, so a long frame
		// reveals several characters. For example, at 20 chars per second the interval is 0.05 s;
		// a frame 0.12 s past nextChar reveals three characters.
		while (currentOffset < fullText.Length && nextChar <= Time.unscaledTime)
		{
			int charIndex = currentOffset;
			// Clamped to at least 1 so the interval below never divides by zero.
			charsPerSecond = Mathf.Max(1, charsPerSecond);
			if (label.supportEncoding)
			{
				// ParseSymbol moves currentOffset past any markup tags at this position, so a tag
				// appears together with the next visible character instead of being typed out.
				while (NGUIText.ParseSymbol(fullText, ref currentOffset))
				{
				}
			}
			currentOffset++;
			if (currentOffset > fullText.Length)
			{
				break;
			}
			float interval = 1f / (float)charsPerSecond;
			char c = ((charIndex < fullText.Length) ? fullText[charIndex] : '\n');
			// A line break always adds delayOnNewLine. Punctuation adds delayOnPeriod only when it
			// ends the text or is followed by a space or control character, so "Hi. There" pauses
			// after the period but "3.5" does not.
			if (c == '\n')
			{
				interval += delayOnNewLine;
			}
			else if (charIndex + 1 == fullText.Length || fullText[charIndex + 1] <= ' ')
			{
				if (c == '.')
				{
					if (charIndex + 2 < fullText.Length && fullText[charIndex + 1] == '.' && fullText[charIndex + 2] == '.')
					{
						interval += delayOnPeriod * 3f;
						charIndex += 2;
					}
					else
					{
						interval += delayOnPeriod;
					}
				}
				else if (c == '!' || c == '?')
				{
					interval += delayOnPeriod;
				}
			}
			// A zero nextChar marks the first character after a start or a loop restart, so the
			// schedule is anchored to the current time.
			if (nextChar == 0f)
			{
				nextChar = Time.unscaledTime + interval;
			}
			else
			{
				nextChar += interval;
			}
			// With keepFullDimensions set, the unrevealed remainder stays in the label after a
			// "[00]" marker, so the label's layout covers the whole text throughout the reveal.
			label.text = ((!keepFullDimensions) ? fullText.Substring(0, currentOffset) : (fullText.Substring(0, currentOffset) + "[00]" + fullText.Substring(currentOffset)));
			if (!keepFullDimensions && scrollView != null)
			{
				scrollView.UpdatePosition();
			}
		}
		if (currentOffset < fullText.Length)
		{
			return;
		}
		// After the reveal, the full text is held for fadeoutWait seconds, then alpha drops
		// linearly over fadeoutDuration. With a duration of 1 s, alpha is 0.5 at 0.5 s into the
		// fade.
		if (fadeoutOnCompletion && completionTimerProgress < fadeoutDuration)
		{
			if (completionTimerWait < fadeoutWait)
			{
				if (completionTimerWait == 0f)
				{
					label.text = fullText;
				}
				completionTimerWait += Time.unscaledDeltaTime;
				return;
			}
			completionTimerProgress += Time.unscaledDeltaTime;
			label.alpha = 1f - Mathf.Clamp01(completionTimerProgress / fadeoutDuration);
		}
		else if (!loop)
		{
			// Clearing `used` first means later frames return at once, so the callback runs a
			// single time.
			used = false;
			if (!fadeoutOnCompletion)
			{
				label.text = fullText;
			}
			if (callbackOnFinish != null)
			{
				callbackOnFinish();
			}
		}
		else
		{
			// `reset` stays false, so the looped pass reuses the cached fullText and restarts from
			// offset 0 at full alpha.
			currentOffset = 0;
			nextChar = 0f;
			completionTimerProgress = 0f;
			completionTimerWait = 0f;
			currentOffset = 0;
			label.alpha = 1f;
		}
	}

	public void StartAnimationAfterDelay(string text, bool fadeoutOnCompletion, Action callbackOnFinish, float delay)
	{
		// When delay is positive, the start is handed to Co.Delay together with the delay;
		// otherwise the animation starts at once.
		if (delay>0f)
		{
			Co.Delay(delay, delegate
			{
				StartAnimation(text, fadeoutOnCompletion, callbackOnFinish);
			});
			return;
		}
		StartAnimation(text, fadeoutOnCompletion, callbackOnFinish);
	}

	/// <summary>
	/// Replaces the target text without restarting; the reveal continues from the current offset.
	/// </summary>
	public void SetFullText(string text)
	{
		label.text = text;
		fullText = label.processedText;
	}

	private void Test()
	{
		StartAnimation(testText, fadeoutOnCompletion: true);
	}

	public void StartAnimationOriginal(bool fadeoutOnCompletion, Action callbackOnFinish = null)
	{
		StartAnimation(originalText, fadeoutOnCompletion, callbackOnFinish);
	}

	public void StartAnimation(string text, bool fadeoutOnCompletion = true, Action callbackOnFinish = null)
	{
		if (label == null)
		{
			label = base.gameObject.GetComponent<UILabel>();
		}
		if (label != null)
		{
			if (!base.gameObject.activeSelf)
			{
				// The object is activated so that Update can run.
				base.gameObject.SetActive(true);
			}
			// Ending a running animation here may invoke the previous callback before the new one
			// is stored below.
			Finish();
			label.alpha = 1f;
			label.text = text;
			fullText = label.processedText;
			reset = true;
			used = true;
			this.fadeoutOnCompletion = fadeoutOnCompletion;
			this.callbackOnFinish = callbackOnFinish;
			nextChar = 0f;
			completionTimerProgress = 0f;
			completionTimerWait = 0f;
			currentOffset = 0;
			// Calling Update directly lets the first character appear in this same frame.
			Update();
		}
	}

	public void Finish()
	{
		if (used)
		{
			used = false;
			// If `reset` is still set, Update never ran for this start, so there is no prepared
			// text to show.
			if (!reset)
			{
				currentOffset = fullText.Length;
				label.text = fullText;
			}
			if (keepFullDimensions && scrollView != null)
			{
				scrollView.UpdatePosition();
			}
			if (callbackOnFinish != null)
			{
				callbackOnFinish();
				if (callbackOnFinishCleared)
				{
					callbackOnFinish = null;
				}
			}
		}
	}

	/// <summary>
	/// Halts the reveal, leaves the label as it is, and invokes no callback.
	/// </summary>
	public void Stop()
	{
		if (used)
		{
			used = false;
		}
	}
}
