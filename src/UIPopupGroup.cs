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

	private int labelUsedLast = -1;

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
			// The pool is created once; labels are reused in rotation and never destroyed.
			UILabel uILabel = NGUITools.AddWidget<UILabel>(base.gameObject, int.MaxValue);
			uILabel.name = $"LabelPooled{i}";
			uILabel.text = string.Empty;
			uILabel.overflowMethod = UILabel.Overflow.ResizeFreely;
			uILabel.pivot = labelPrototype.pivot;
			uILabel.width = labelPrototype.width;
			uILabel.height = labelPrototype.height;
			uILabel.fontStyle = labelPrototype.fontStyle;
			uILabel.fontSize = labelPrototype.fontSize;
			uILabel.trueTypeFont = labelPrototype.trueTypeFont;
			uILabel.spacingX = labelPrototype.spacingX;
			uILabel.spacingY = labelPrototype.spacingY;
			uILabel.applyGradient = false;
			uILabel.effectColor = labelPrototype.effectColor;
			uILabel.effectStyle = labelPrototype.effectStyle;
			uILabel.effectDistance = labelPrototype.effectDistance;
			uILabel.AssumeNaturalSize();
			uILabel.enabled = false;
			labelData.label = uILabel;
			labelData.highPriority = false;
			labels.Add(labelData);
		}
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
		if (Application.isPlaying && labels.Count != 0)
		{
			TextData item = new TextData
			{
				text = text,
				lifetime = 0f,
				delay = lineDelayLast + lineAdditionDelay,
				started = false,
				highPriority = highPriority
			};
			db.Add(item);
			lineDelayLast = item.delay;
			linesAbsent = false;
		}
	}

	/// <summary>
	/// Always removes the oldest entry, not necessarily the one that expired; lines share the same
	/// lifetime so the oldest normally expires first.
	/// </summary>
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
		// Prefixes an NGUI colour tag whose alpha falls linearly from 1 to 0 over
		// lineLimitLifetime, e.g. halfway gives alpha 0.5.
		sb.Append(ColorUtility.ToHtmlStringRGBA(Color.white.WithAlpha(Mathf.Clamp01(1f - td.lifetime / lineLimitLifetime))));
		sb.Append(segmentRightBracket);
		sb.Append(td.text);
		td.ld.label.text = sb.ToString();
		// Low-priority lines rise at twice lineSpeed.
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
			// Clamped to -lineAdditionDelay so after a long quiet period the next line appears at
			// once (delay 0) rather than much later.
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
				textData.positionStart = new Vector3(textData.highPriority ? UnityEngine.Random.Range(-60f, 60f) : UnityEngine.Random.Range(-60f, 60f), textData.highPriority ? 30f : 0f, 0f);
				// Picks the next pool label round-robin, skipping labels currently held by
				// high-priority lines; if all are high priority, one is reused anyway after a full
				// pass.
				int num = labelUsedLast + 1;
				if (num < 0 || num > labels.Count - 1)
				{
					num = 0;
				}
				LabelData labelData = labels[num];
				for (int j = 0; labelData.highPriority && j < labels.Count; j++)
				{
					num++;
					if (num < 0 || num > labels.Count - 1)
					{
						num = 0;
					}
					labelData = labels[num];
				}
				labelUsedLast = num;
				textData.ld = labelData;
				textData.ld.label.enabled = true;
				int num2 = 0;
				for (int k = 0; k < labels.Count; k++)
				{
					LabelData labelData2 = labels[k];
					if (labelData2 != labelData && labelData2.highPriority == textData.highPriority)
					{
						int depth = labelData2.label.depth;
						if (num2 < depth)
						{
							num2 = depth;
						}
					}
				}
				textData.ld.highPriority = textData.highPriority;
				// Placed above the deepest other label so the newest line draws on top;
				// high-priority lines get an offset of 50.
				textData.ld.label.depth = (textData.highPriority ? 50 : 1) + num2;
				textData.ld.label.trueTypeFont = (textData.highPriority ? labelPrototypeHigh.trueTypeFont : labelPrototype.trueTypeFont);
				textData.ld.label.color = (textData.highPriority ? labelPrototypeHigh.color : labelPrototype.color);
				textData.ld.label.fontSize = (textData.highPriority ? labelPrototypeHigh.fontSize : labelPrototype.fontSize);
				textData.ld.label.modifier = (textData.highPriority ? labelPrototypeHigh.modifier : labelPrototype.modifier);
				textData.ld.label.spacingX = (textData.highPriority ? labelPrototypeHigh.spacingX : labelPrototype.spacingX);
				// A reused label is detached from any older line still using it, so the older line
				// stops rendering and will not disable the label on removal.
				for (int l = 0; l < db.Count; l++)
				{
					TextData textData2 = db[l];
					if (textData2 != textData && textData2.ld == labelData)
					{
						textData2.ld = null;
					}
				}
			}
		}
	}
}
