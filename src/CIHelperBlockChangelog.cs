/*
 * Turns a changelog section into text for two labels: a header, which falls back to "Unknown", and
 * a list built entry by entry. A null section hides the whole object. Each entry becomes either a
 * bulleted line or, when it starts with the "[pr=...]" prefix, a line led by the tag text. A
 * trailing "[br]" marker adds a blank line after that entry.
 */
using PhantomBrigade.Data;
using System.Text;
using UnityEngine;

public class CIHelperBlockChangelog : MonoBehaviour
{
    public UILabel labelHeader;
    public UILabel labelList;

    public int heightReserved = 48;

    /// <summary>
    /// Markers recognised at the start and at the end of each change line.
    /// </summary>
    const string prefixStart = "[pr=";
    const string prefixEnd = "]";
    const string breakTag = "[br]";

    public void Activate(DataBlockInfoSection section)
    {
        if (section == null)
        {
            Deactivate();
            return;
        }
        gameObject.SetActive(true);

        labelHeader.text = (!string.IsNullOrEmpty(section.textHeader)) ? section.textHeader : "Unknown";
        // A section without changes still shows its header, with a single placeholder line in the
        // list.
        if (section.textChanges == null || section.textChanges.Count == 0)
        {
            labelList.text = "■ No changes";
            return;
        }

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < section.textChanges.Count; i++)
        {
            string line = section.textChanges[i];

            // The separator is added before the emptiness check, so an empty or null entry still
            // leaves a blank line.
            if (i > 0)
            {
                sb.Append("\n");
            }
            if(!string.IsNullOrEmpty(line))
            {
                bool lineBreak = line.EndsWith(breakTag);
                if (lineBreak)
                {
                    // The break marker is stripped first so that the prefix parsing below never
                    // sees it.
                    line = line.Substring(0, line.Length - breakTag.Length);
                }

                if (line.StartsWith(prefixStart))
                {
                    // The first "]" ends the tag, so "[pr=Fix]Crash on load[br]" gives the tag
                    // "Fix" and the body "Crash on load".
                    int iEnd = line.IndexOf(prefixEnd, 0, System.StringComparison.OrdinalIgnoreCase);
                    string tag = line.Substring(prefixStart.Length, iEnd - prefixStart.Length);
                    // An empty tag, as in "[pr=]Text", drops the tag markup and leaves only the
                    // body, with no bullet.
                    if (!string.IsNullOrEmpty(tag))
                    {
                        sb.Append("[aa]");
                        sb.Append(tag);
                        sb.Append("[ff]");
                    }
                    sb.Append(line.Substring(iEnd + 1, line.Length - iEnd - 1));
                }
                else
                {
                    sb.Append("[aa]■ [ff]");
                    sb.Append(line);
                }

                // The extra newline is skipped on the last entry so the list does not end with a
                // blank line.
                if (lineBreak && i < section.textChanges.Count - 1)
                {
                    sb.Append("\n");
                }
            }
        }
        labelList.text = sb.ToString();
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
