/*
 * Keeps a short list of lines shown together in one UILabel. Each line is written as an alpha
 * colour tag, its text and the NGUI "[-]" closing tag. Lines given an id are tracked in dbLookup,
 * so adding the same id again updates that line and moves it to the newest position instead of
 * adding another. With decay on, Update counts down each line's start delay, ages started lines,
 * removes expired ones from the front and rebuilds the label every lineUpdateInterval seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class UITextListSimple : MonoBehaviour
{

	[Serializable]
	public class LineData
	{
		public string text;

		public string id;

		public float lifetime;

		public float delay;

		public bool started;
	}

	public List<LineData> db;

	public UILabel label;

	/// <summary>
	/// Holds only lines with a non-empty id; RemoveLine drops the entry when its line leaves db.
	/// </summary>
	private Dictionary<string, LineData> dbLookup = new Dictionary<string, LineData>();

	public int lineLimitChars = 20;

	public int lineLimitCount = 4;

	public bool decay = true;

	public bool upsideDown = true;

	public float lineLimitLifetime = 3f;

	public float lineUpdateInterval = 0.1f;

	public float lineAdditionDelay = 0.5f;

	private float lineDelayLast;

	private bool linesAbsent = true;

	private float lineUpdateTimer;

	public Action callbackOnLastRemoval;

	private StringBuilder sb = new StringBuilder();

	private string segmentTerminator = "[-]";

    private string segmentNewline = "\n";

	private void Awake()
	{
		db = new List<LineData>();
	}

	private void Start()
	{
		Clear(updateLabel: true);
	}

	public void Clear(bool updateLabel = true)
	{
		db.Clear();
		dbLookup.Clear();
		if (updateLabel)
		{
			UpdateLabel();
		}
	}

	public void AddLine(string text, string id = null, bool updateLabel = true)
	{
		bool isKnownId = !string.IsNullOrEmpty(id) && dbLookup.ContainsKey(id);
		// When the list is full and the id is new, the oldest line is dropped first. With a limit
		// of 4 and four lines, adding a fifth removes the first.
		if (db.Count >= lineLimitCount && !isKnownId)
		{
			RemoveLine();
		}
		float lineDelay = lineDelayLast + lineAdditionDelay;
		if (!isKnownId)
		{
			LineData lineData = new LineData
			{
				text = text,
				lifetime = 0f,
				delay = lineDelay,
				started = false,
				id = id
			};
			db.Add(lineData);
			if (!string.IsNullOrEmpty(id))
			{
				dbLookup.Add(id, lineData);
			}
		}
		else
		{
			LineData lineData = dbLookup[id];
			lineData.text = text;
			lineData.lifetime = 0f;
			lineData.delay = lineDelay;
			lineData.started = false;
			// Moving the line to the end makes it the newest, so RemoveLine will drop it last.
			if (db[db.Count - 1] != lineData)
			{
				db.Remove(lineData);
				db.Add(lineData);
			}
		}
		lineDelayLast = lineDelay;
		linesAbsent = false;
		if (updateLabel)
		{
			UpdateLabel();
			// Restarting the timer makes the next periodic rebuild wait a full interval.
			lineUpdateTimer = 0f;
		}
	}

	/// <summary>
	/// The line's delay is left unchanged, so a line whose delay has already run out starts ageing
	/// again on the next Update.
	/// </summary>
	public void ResetLastLine(string text)
	{
		if (db.Count != 0)
		{
			LineData lineData = db[db.Count - 1];
			lineData.text = text;
			lineData.lifetime = 0f;
			lineData.started = false;
			UpdateLabel();
			lineUpdateTimer = 0f;
		}
	}

	public void ResetAndShiftLine(string text, string id)
	{
		if (dbLookup.Count != 0 && !string.IsNullOrEmpty(id) && dbLookup.ContainsKey(id))
		{
			LineData lineData = dbLookup[id];
			db.Remove(lineData);
			db.Add(lineData);
			lineData.text = text;
			lineData.lifetime = 0f;
			lineData.started = false;
			UpdateLabel();
			lineUpdateTimer = 0f;
		}
	}

	private void RemoveLine()
	{
		if (db.Count == 0)
		{
			return;
		}
		string key = db[0].id;
		db.RemoveAt(0);
		if (dbLookup.Count > 0 && !string.IsNullOrEmpty(key) && dbLookup.ContainsKey(key))
		{
			dbLookup.Remove(key);
		}
		if (db.Count == 0)
		{
			Debug.Log("Removed last line");
			callbackOnLastRemoval?.Invoke();
		}
	}

	public void UpdateLabel()
	{
		if (db.Count == 0)
		{
			// An empty list lets Update idle until AddLine is called again.
			linesAbsent = true;
		}
		sb.Clear();
		// In upsideDown mode the newest line is written first; every line except the first one
		// written gets a preceding newline.
		if (upsideDown)
		{
			for (int i = db.Count - 1; i >= 0; i--)
			{
				AppendLine(sb, i, i != db.Count - 1);
			}
		}
		else
		{
			for (int i = 0; i < db.Count; i++)
			{
				AppendLine(sb, i, i != 0);
			}
		}
		string text = sb.ToString();
		if (label == null)
		{
			Debug.Log("UITextListSimple | UpdateLabel | Label object reference is null", base.gameObject);
		}
		label.text = text;
	}

	private void AppendLine(StringBuilder sb, int i, bool newline)
	{
		LineData lineData = db[i];
		// Alpha is 1 - (lifetime/limit)^2, so the fade starts slowly and speeds up. With a 3 s
		// limit and 1.5 s lifetime: ratio 0.5, squared 0.25, alpha 0.75.
		float alpha = Mathf.Clamp01(1f - lineData.lifetime / lineLimitLifetime);
        alpha = 1f - alpha;
        alpha = Mathf.Pow(alpha, 2f);
        alpha = 1f - alpha;
		string colorTag = UtilityColor.ToHexTagA(alpha);
		if (newline)
		{
			sb.Append(segmentNewline);
		}
        sb.Append(colorTag);
        sb.Append(lineData.text);
        sb.Append(segmentTerminator);
	}

	private void Update()
	{
		// With decay off, lines neither expire nor redraw on their own.
		if (linesAbsent || !decay)
		{
			return;
		}
		lineUpdateTimer += Time.unscaledDeltaTime;
		if (lineDelayLast > 0f)
		{
			lineDelayLast -= Time.unscaledDeltaTime;
			if (lineDelayLast < (0f - lineAdditionDelay))
			{
				lineDelayLast = 0f - lineAdditionDelay;
			}
		}
		if (db.Count > 0)
		{
			for (int i = 0; i < db.Count; i++)
			{
				LineData lineData = db[i];
				if (lineData.started)
				{
					lineData.lifetime += Time.unscaledDeltaTime;
					if (lineData.lifetime > lineLimitLifetime)
					{
						RemoveLine();
					}
				}
				else
				{
					lineData.delay -= Time.unscaledDeltaTime;
					if (lineData.delay <= 0f)
					{
						lineData.started = true;
					}
				}
			}
		}
		// The label is rebuilt at most once per interval instead of every frame.
		if (lineUpdateTimer > lineUpdateInterval)
		{
			lineUpdateTimer = 0f;
			UpdateLabel();
		}
	}
}
