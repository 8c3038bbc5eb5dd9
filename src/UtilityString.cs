using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// String helpers and the text forms of collections used in logs and debug views.
/// </summary>
public static class UtilityString
{
    /// <summary>
    /// "null" for a missing (or destroyed) object, the entry count for a collection, otherwise
    /// the object's own text.
    /// </summary>
    public static string ToStringNullCheck(this object obj)
    {
        if (obj == null || obj is UnityEngine.Object unityObject && unityObject == null)
            return "null";
        if (obj is ICollection collection)
            return collection.Count.ToString();
        return obj.ToString();
    }

    /// <summary>
    /// The entries of a collection as text. On one line they are separated by commas and, with
    /// brackets, enclosed in square brackets: "[a, b, c]". Multi-line puts each entry on its own
    /// line after the prefix. The conversion, when given, replaces each entry's own text.
    /// </summary>
    public static string ToStringFormatted<T>(this IEnumerable<T> collection, bool multiLine = false, Func<T, string> conversion = null, bool brackets = true, string prefix = null)
    {
        if (collection == null)
            return "null";

        var sb = new StringBuilder();
        bool inline = !multiLine;
        if (inline && brackets)
            sb.Append('[');

        bool first = true;
        foreach (T entry in collection)
        {
            if (!first)
                sb.Append(inline ? ", " : "\n");
            first = false;

            if (prefix != null)
                sb.Append(prefix);
            sb.Append(conversion != null ? conversion(entry) : EntryToString(entry));
        }

        if (inline && brackets)
            sb.Append(']');
        return sb.ToString();
    }

    /// <summary>
    /// The entries built by fBuilderPost, on one line separated by commas, or one a line.
    /// </summary>
    public static string ToStringFormatted<T>(this IEnumerable<T> collection, bool useCommas, Func<T, object> fBuilderPost)
    {
        if (collection == null)
            return "null";

        var sb = new StringBuilder();
        bool first = true;
        foreach (T entry in collection)
        {
            if (!first)
                sb.Append(useCommas ? ", " : "\n");
            first = false;
            sb.Append(fBuilderPost != null ? EntryToString(fBuilderPost(entry)) : EntryToString(entry));
        }
        return sb.ToString();
    }

    /// <summary>
    /// The entries built by fBuilderPost, one a line.
    /// </summary>
    public static string ToStringFormatted<T>(this IEnumerable<T> collection, Func<T, object> fBuilderPost)
    {
        return ToStringFormatted(collection, false, fBuilderPost);
    }

    /// <summary>
    /// Key-value pairs as "key: value", formatted like ToStringFormatted.
    /// </summary>
    public static string ToStringFormattedKeyValuePairs<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> dictionary, bool multiLine = false, Func<KeyValuePair<TKey, TValue>, string> conversion = null, string prefix = null)
    {
        if (dictionary == null)
            return "null";
        return ToStringFormatted(dictionary, multiLine, conversion ?? (pair => EntryToString(pair.Key) + ": " + EntryToString(pair.Value)), true, prefix);
    }

    /// <summary>
    /// Only the keys of a dictionary, formatted like ToStringFormatted.
    /// </summary>
    public static string ToStringFormattedKeys<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> dictionary, bool multiLine = false, string prefix = null)
    {
        if (dictionary == null)
            return "null";
        return ToStringFormatted(dictionary, multiLine, pair => EntryToString(pair.Key), true, prefix);
    }

    /// <summary>
    /// A tag filter, where true marks a required tag and false an excluded one, as "+tag" and
    /// "-tag" entries; colored tints required tags green and excluded ones red.
    /// </summary>
    public static string ToStringFormattedFilter(this IEnumerable<KeyValuePair<string, bool>> filter, bool multiLine = false, bool colored = false, string prefix = null)
    {
        if (filter == null)
            return "null";
        return ToStringFormatted(filter, multiLine, pair =>
        {
            string text = (pair.Value ? "+" : "-") + pair.Key;
            return colored ? (pair.Value ? "[99ff99]" : "[ff9999]") + text + "[-]" : text;
        }, true, prefix);
    }

    public static bool Contains(string source, string value, StringComparison comparison)
    {
        if (source == null || value == null)
            return false;
        return source.IndexOf(value, comparison) >= 0;
    }

    /// <summary>
    /// Removes every leading character that appears in trimChars.
    /// </summary>
    public static string TrimStart(string source, string trimChars)
    {
        if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(trimChars))
            return source;
        return source.TrimStart(trimChars.ToCharArray());
    }

    /// <summary>
    /// The number of lines in the text: 0 for empty text, else one more than its line breaks.
    /// </summary>
    public static int LineCount(string text)
    {
        if (string.IsNullOrEmpty(text))
            return 0;
        int count = 1;
        foreach (char c in text)
        {
            if (c == '\n')
                count++;
        }
        return count;
    }

    private static string EntryToString(object entry)
    {
        return entry == null ? "null" : entry.ToString();
    }
}
