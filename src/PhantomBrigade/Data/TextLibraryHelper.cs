using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Text processing shared by the text library and the views: line break markers, input
    /// bindings in text and hints, and the marking and pruning of a sector around an export of text from
    /// the data into the library.
    /// </summary>
    public static partial class TextLibraryHelper
    {
        /// <summary> The marker of a line break in stored text: a backslash and an "n". </summary>
        private const string newlineMarker = "\\n";

        /// <summary> The tag of an input binding in text: "[input=action_key]". </summary>
        private const string tagInputStart = "[input=";
        private const char tagInputEnd = ']';

        private static readonly StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Replaces every line break marker in the stored text with a line break for display.
        /// </summary>
        public static string FindAndInsertNewlines(string text)
        {
            if (string.IsNullOrEmpty(text) || !text.Contains(newlineMarker))
                return text;
            return text.Replace(newlineMarker, "\n");
        }

        /// <summary>
        /// Removes carriage returns and the line breaks before and after the text, which editors
        /// leave behind; line breaks inside the text are kept. Reports how many were removed.
        /// </summary>
        public static string RemoveUnwantedNewlines(string text, out int removedNewlineCount)
        {
            removedNewlineCount = 0;
            if (string.IsNullOrEmpty(text))
                return text;

            int lengthOriginal = text.Length;
            string result = text.Replace("\r", string.Empty).Trim('\n');
            removedNewlineCount = lengthOriginal - result.Length;
            return result;
        }

        /// <summary>
        /// Replaces every input tag ("[input=action_key]") with the current binding of the action.
        /// </summary>
        public static string ReplaceTags(string text)
        {
            if (string.IsNullOrEmpty(text) || !text.Contains(tagInputStart))
                return text;

            sb.Clear();
            int index = 0;
            while (index < text.Length)
            {
                int start = text.IndexOf(tagInputStart, index, StringComparison.Ordinal);
                int end = start >= 0 ? text.IndexOf(tagInputEnd, start + tagInputStart.Length) : -1;
                if (start < 0 || end < 0)
                {
                    sb.Append(text, index, text.Length - index);
                    break;
                }

                sb.Append(text, index, start - index);
                string actionKey = text.Substring(start + tagInputStart.Length, end - start - tagInputStart.Length);
                sb.Append(GetInputActionText(actionKey, true));
                index = end + 1;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fills the numbered places of the text ("{0}", "{1}", ...) with the current bindings of
        /// the input actions, in list order.
        /// </summary>
        public static string InsertInputActionList(string text, List<string> inputActionKeys, bool spriteWrap = false)
        {
            if (string.IsNullOrEmpty(text) || inputActionKeys == null || inputActionKeys.Count == 0)
                return text;

            sb.Clear();
            sb.Append(text);
            for (int i = 0; i < inputActionKeys.Count; i++)
                sb.Replace("{" + i + "}", GetInputActionText(inputActionKeys[i], spriteWrap));
            return sb.ToString();
        }

        /// <summary>
        /// The current binding of an input action as display text; the action key itself while the
        /// input settings are not part of the build (see ResolveInputActionText).
        /// </summary>
        private static string GetInputActionText(string actionKey, bool spriteWrap)
        {
            string result = actionKey;
            ResolveInputActionText(actionKey, spriteWrap, ref result);
            return result;
        }

        static partial void ResolveInputActionText(string actionKey, bool spriteWrap, ref string result);

        /// <summary>
        /// Before the text of a type is exported into a sector, its entries (those starting with the
        /// prefix, when one is given) are marked temporary; the export marks what it writes as final.
        /// </summary>
        public static void OnBeforeTextExport(Type dataType, string sectorKey, string prefix = null)
        {
            var sector = DataManagerText.GetLibrarySector(sectorKey);
            if (sector == null || sector.entries == null)
            {
                Debug.LogWarning($"Text export of {dataType?.Name}: sector {sectorKey} not found in the text library");
                return;
            }

            foreach (var kvp in sector.entries)
            {
                if (kvp.Value != null && (string.IsNullOrEmpty(prefix) || kvp.Key.StartsWith(prefix, StringComparison.Ordinal)))
                    kvp.Value.temp = true;
            }
        }

        /// <summary>
        /// After the export, entries still marked temporary were not written again: they are removed
        /// and the library is saved.
        /// </summary>
        public static void OnAfterTextExport(Type dataType, string sectorKey)
        {
            var sector = DataManagerText.GetLibrarySector(sectorKey);
            if (sector == null || sector.entries == null)
                return;

            var keysRemoved = new List<string>();
            foreach (var kvp in sector.entries)
            {
                if (kvp.Value == null || kvp.Value.temp)
                    keysRemoved.Add(kvp.Key);
            }

            foreach (var key in keysRemoved)
                sector.entries.Remove(key);

            Debug.Log($"Text export of {dataType?.Name} into sector {sectorKey}: {sector.entries.Count} entries, {keysRemoved.Count} stale ones removed");
            DataManagerText.SaveLibrary();
        }
    }
}
