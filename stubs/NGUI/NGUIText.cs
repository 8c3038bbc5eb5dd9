// Stand-in for NGUI's NGUIText: the label alignment kinds and the markup reading and colour encoding the game calls; lays out no glyphs.
using UnityEngine;

public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }

    /// <summary>The colour as six hex digits, RRGGBB.</summary>
    public static string EncodeColor24(Color c)
    {
        int r = Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f);
        int g = Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f);
        int b = Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f);
        return ((r << 16) | (g << 8) | b).ToString("X6");
    }

    /// <summary>
    /// If a markup tag starts at index, moves index past it and returns true. The tags: [b] [i] [u]
    /// [s] [c] [sub] [sup] [t] and their closings, [-], [/url], [url=...], a two-digit alpha [AA] and
    /// a colour [RRGGBB] or [RRGGBBAA].
    /// </summary>
    public static bool ParseSymbol(string text, ref int index)
    {
        int length = text.Length;
        if (index + 2 >= length || text[index] != '[')
            return false;

        if (text[index + 2] == ']')
        {
            char c = text[index + 1];
            if (c == '-' || c == 'b' || c == 'i' || c == 'u' || c == 's' || c == 'c' || c == 't')
            {
                index += 3;
                return true;
            }
            return false;
        }

        if (index + 3 < length && text[index + 3] == ']')
        {
            if (text[index + 1] == '/')
            {
                char c = text[index + 2];
                if (c == 'b' || c == 'i' || c == 'u' || c == 's' || c == 'c' || c == 't')
                {
                    index += 4;
                    return true;
                }
                return false;
            }
            if (IsHex(text[index + 1]) && IsHex(text[index + 2]))
            {
                index += 4;
                return true;
            }
            return false;
        }

        if (StartsWith(text, index, "[sub]") || StartsWith(text, index, "[sup]"))
        {
            index += 5;
            return true;
        }
        if (StartsWith(text, index, "[/sub]") || StartsWith(text, index, "[/sup]") || StartsWith(text, index, "[/url]"))
        {
            index += 6;
            return true;
        }
        if (StartsWith(text, index, "[url="))
        {
            int end = text.IndexOf(']', index + 5);
            if (end < 0)
                return false;
            index = end + 1;
            return true;
        }
        if (index + 7 < length && text[index + 7] == ']' && IsHex(text, index + 1, 6))
        {
            index += 8;
            return true;
        }
        if (index + 9 < length && text[index + 9] == ']' && IsHex(text, index + 1, 8))
        {
            index += 10;
            return true;
        }
        return false;
    }

    private static bool StartsWith(string text, int index, string tag)
    {
        return string.CompareOrdinal(text, index, tag, 0, tag.Length) == 0 && index + tag.Length <= text.Length;
    }

    private static bool IsHex(string text, int start, int count)
    {
        for (int i = start; i < start + count; i++)
        {
            if (!IsHex(text[i]))
                return false;
        }
        return true;
    }

    private static bool IsHex(char c)
    {
        return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
    }
}
