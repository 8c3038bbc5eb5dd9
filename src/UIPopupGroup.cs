/*
 * Shows short floating text lines using a fixed pool of labels that CheckSetup copies from a
 * prototype on first play. AddLine queues a TextData with a staggered start delay. Update counts
 * that delay down, then binds a pooled label, gives it a random start position, and afterwards
 * moves it upward and fades it each frame. When a line's lifetime passes lineLimitLifetime, the
 * head of the queue is removed. High-priority lines take their style from labelPrototypeHigh,
 * start higher, rise at half speed and get a depth base of 50; callbackOnLastRemoval fires when
 * the queue empties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIPopupGroup : MonoBehaviour
{
	[Serializable]
	public class TextData
	{
		public LabelData ld;

		public string text;

		public float lifetime;

		public float delay;

		public bool started;

		public Vector3 positionStart;

		public bool highPriority;
	}

	[Serializable]
	public class LabelData
	{
		public UILabel label;

		public bool highPriority;
	}

	/// <summary>
	/// Lines in the order they were added; RemoveLine always takes index 0.
	/// </summary>
	public List<TextData> db;

	public List<LabelData> labels;

	public int labelLimit = 10;

	public UILabel labelPrototype;

	public UILabel labelPrototypeHigh;

	public float lineLimitLifetime = 3f;

	public float lineAdditionDelay = 0.5f;

	public float lineSpeed = 10f;

	public string testLine = "test";

	private int testIndex;

	/// <summary>
	/// Round-robin pointer into the label pool.
	/// </summary>
	private int labelUsedLast = -1;

	/// <summary>
	/// Delay given to the most recently added line; each new line gets this value plus
	/// lineAdditionDelay. Three lines added in one frame with an addition of 0.5 get 0.5, 1.0 and
	/// 1.5 s.
	/// </summary>
	private float lineDelayLast;

	private bool setup;

	private bool linesAbsent = true;

	public Action callbackOnLastRemoval;

	private StringBuilder sb;

	private char segmentLeftBracket = '[';

	private char segmentRightBracket = ']';

	private void Awake()
	{
		db = new List<TextData>();
	}

	private void Start()
	{
		CheckSetup();
	}

	public void CheckSetup()
	{
		// Runs only in play mode and only once, even when both Start and outside callers invoke
		// it.
		if (!Application.isPlaying)
		{
			return;
		}
		if (setup)
		{
			return;
		}
		setup = true;
		labels = new List<LabelData>();
		for (int i = 0; i < labelLimit; i++)
		{
			LabelData labelData = new LabelData();
			UILabel label = NGUITools.AddWidget<UILabel>(base.gameObject, int.MaxValue);
			label.name = $"LabelPooled{i}";
			label.text = string.Empty;
			label.overflowMethod = UILabel.Overflow.ResizeFreely;
			label.pivot = labelPrototype.pivot;
			label.width = labelPrototype.width;
			label.height = labelPrototype.height;
			label.fontStyle = labelPrototype.fontStyle;
			label.fontSize = labelPrototype.fontSize;
			label.trueTypeFont = labelPrototype.trueTypeFont;
			label.spacingX = labelPrototype.spacingX;
			label.spacingY = labelPrototype.spacingY;
			label.applyGradient = false;
			label.effectColor = labelPrototype.effectColor;
			label.effectStyle = labelPrototype.effectStyle;
			label.effectDistance = labelPrototype.effectDistance;
			label.AssumeNaturalSize();
			// Pooled labels stay disabled until Update binds them to a started line.
			label.enabled = false;
			labelData.label = label;
			labelData.highPriority = false;
			labels.Add(labelData);
		}
		// The prototypes only serve as style sources and are never displayed.
		labelPrototype.enabled = false;
		labelPrototypeHigh.enabled = false;
	}

	private void AddLineTestA()
	{
		AddLine($"Test_{testIndex}", highPriority: false);
	}

	private void AddLineTestB()
	{
		AddLine($"Test_{testIndex}", highPriority: true);
	}

	public void AddLine(string text, bool highPriority)
	{
		// Lines are dropped while the pool holds no labels.
		if (Application.isPlaying && labels.Count != 0)
		{
			TextData textData = new TextData
			{
				text = text,
				lifetime = 0f,
				delay = lineDelayLast + lineAdditionDelay,
				started = false,
				highPriority = highPriority
			};
			db.Add(textData);
			lineDelayLast = textData.delay;
			linesAbsent = false;
		}
	}

	private void RemoveLine()
	{
		if (db.Count == 0)
		{
			Debug.Log("Removed last line");
			callbackOnLastRemoval?.Invoke();
			return;
		}
		TextData textData = db[0];
		if (textData.ld != null)
		{
			// Hands the label back to the pool: hidden, not high priority, depth 0.
			textData.ld.highPriority = false;
			textData.ld.label.enabled = false;
			textData.ld.label.depth = 0;
		}
		db.RemoveAt(0);
		if (db.Count == 0)
		{
			Debug.Log("Removed last line");
			linesAbsent = true;
			callbackOnLastRemoval?.Invoke();
		}
	}

	private void RenderData(TextData td)
	{
		// ld is null while the line waits to start, or after a newer line has taken its label.
		if (td.ld == null)
		{
			return;
		}
		if (sb == null)
		{
			sb = new StringBuilder();
		}
		else
		{
			sb.Clear();
		}
		sb.Append(segmentLeftBracket);
		// The alpha in the colour tag is 1 - lifetime/limit; with a 3 s limit and 1.5 s lifetime
		// it is 0.5. ColorUtility.ToHtmlStringRGBA yields eight hex digits, which sit inside the
		// brackets.
		sb.Append(ColorUtility.ToHtmlStringRGBA(Color.white.WithAlpha(Mathf.Clamp01(1f - td.lifetime / lineLimitLifetime))));
		sb.Append(segmentRightBracket);
		sb.Append(td.text);
		td.ld.label.text = sb.ToString();
		// Normal lines rise at twice lineSpeed and high-priority lines at lineSpeed, both scaled
		// by lifetime.
		td.ld.label.transform.localPosition = td.positionStart + Vector3.up * td.lifetime * (td.highPriority ? lineSpeed : (lineSpeed * 2f));
	}

	private void Update()
	{
		if (linesAbsent)
		{
			return;
		}
		if (lineDelayLast > 0f)
		{
			lineDelayLast -= Time.unscaledDeltaTime;
			// The countdown stops once the value is no longer positive, so a line added after an
			// idle spell waits roughly lineAdditionDelay.
			if (lineDelayLast < (0f - lineAdditionDelay))
			{
				lineDelayLast = 0f - lineAdditionDelay;
			}
		}
		if (db.Count <= 0)
		{
			return;
		}
		for (int i = 0; i < db.Count; i++)
		{
			TextData textData = db[i];
			if (textData.started)
			{
				textData.lifetime += Time.unscaledDeltaTime;
				RenderData(textData);
				if (textData.lifetime > lineLimitLifetime)
				{
					RemoveLine();
				}
			}
			else
			{
				textData.delay -= Time.unscaledDeltaTime;
				if (!(textData.delay <= 0f))
				{
					continue;
				}
				textData.started = true;
				// The start x is random in [-60, 60]; high-priority lines start at y 30, others at
				// 0.
				textData.positionStart = new Vector3(textData.highPriority ? UnityEngine.Random.Range(-60f, 60f) : UnityEngine.Random.Range(-60f, 60f), textData.highPriority ? 30f : 0f, 0f);
				int labelIndex = labelUsedLast + 1;
				if (labelIndex < 0 || labelIndex > labels.Count - 1)
				{
					labelIndex = 0;
				}
				LabelData labelData = labels[labelIndex];
				// Labels held by high-priority lines are skipped. If every label is high priority,
				// the loop stops after one pass and takes the label it ends on.
				for (int j = 0; labelData.highPriority && j < labels.Count; j++)
				{
					labelIndex++;
					if (labelIndex < 0 || labelIndex > labels.Count - 1)
					{
						labelIndex = 0;
					}
					labelData = labels[labelIndex];
				}
				labelUsedLast = labelIndex;
				textData.ld = labelData;
				textData.ld.label.enabled = true;
				// The new depth is the highest depth among other labels of the same priority plus
				// 1, or plus 50 for high priority.
				int depthMax = 0;
				for (int k = 0; k < labels.Count; k++)
				{
					LabelData labelDataOther = labels[k];
					if (labelDataOther != labelData && labelDataOther.highPriority == textData.highPriority)
					{
						int depth = labelDataOther.label.depth;
						if (depthMax < depth)
						{
							depthMax = depth;
						}
					}
				}
				textData.ld.highPriority = textData.highPriority;
				textData.ld.label.depth = (textData.highPriority ? 50 : 1) + depthMax;
				textData.ld.label.trueTypeFont = (textData.highPriority ? labelPrototypeHigh.trueTypeFont : labelPrototype.trueTypeFont);
				textData.ld.label.color = (textData.highPriority ? labelPrototypeHigh.color : labelPrototype.color);
				textData.ld.label.fontSize = (textData.highPriority ? labelPrototypeHigh.fontSize : labelPrototype.fontSize);
				textData.ld.label.modifier = (textData.highPriority ? labelPrototypeHigh.modifier : labelPrototype.modifier);
				textData.ld.label.spacingX = (textData.highPriority ? labelPrototypeHigh.spacingX : labelPrototype.spacingX);
				// Any other line still pointing at the taken label is detached, so it stops
				// rendering to that label.
				for (int l = 0; l < db.Count; l++)
				{
					TextData textDataOther = db[l];
					if (textDataOther != textData && textDataOther.ld == labelData)
					{
						textDataOther.ld = null;
					}
				}
			}
		}
	}
}
