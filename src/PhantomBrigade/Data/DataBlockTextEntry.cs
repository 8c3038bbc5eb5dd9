/*
 * Defines the serializable text entries: a main entry with source text, an optional colour,
 * developer and writer notes, and a localization entry with translated text plus an English copy.
 * Before serialization, both pass their text through TextLibraryHelper.RemoveUnwantedNewlines and
 * keep the cleaned result only when the reported count is above zero, logging a warning tagged
 * with the entry key. After deserialization, the main entry rebuilds its unserialized
 * textProcessed field itself, while the localization entry's textProcessed is filled by its owning
 * sector.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockTextColor
    {
        [ColorUsage(false)]
        public Color value;
    }

    [Serializable]
    public class DataBlockTextNote
    {
        [TextArea(1, 10)]
        public string text;
    }

    [Serializable]
    public class DataBlockTextEntryMain
    {
        /// <summary>
        /// Starts as true; the sector's Mark helpers overwrite it for every entry, and the sector's
        /// entriesTemp view keeps only entries where it is true.
        /// </summary>
        [HideInInspector]
        public bool temp = true;

        // Format and export

        public DataBlockTextColor color;
        public DataBlockTextNote noteDev;
        public DataBlockTextNote noteWriter;
        [TextArea(1, 10)]
        public string text = "";
        [TextArea(1, 10), YamlIgnore]
        public string textProcessed = "";

        /// <summary>
        /// Computed, never stored: if both notes have text they are joined with one blank line
        /// between them, otherwise whichever note has text is returned, and an empty string if
        /// neither does.
        /// </summary>
        [YamlIgnore]
        public string noteCombined
        {
            get
            {
                bool existsDev = noteDev != null && !string.IsNullOrEmpty(noteDev.text);
                bool existsWriter = noteWriter != null && !string.IsNullOrEmpty(noteWriter.text);

                if (existsDev && existsWriter)
                {
                    return noteDev.text + "\n\n" + noteWriter.text;
                }
                else if (existsDev)
                {
                    return noteDev.text;
                }
                else if (existsWriter)
                {
                    return noteWriter.text;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The key is used only in the warning; text is reassigned only when newlines were actually
        /// removed, so clean text is left untouched.
        /// </summary>
        public void OnBeforeSerialization(string key)
        {
            string textCleaned = TextLibraryHelper.RemoveUnwantedNewlines(text, out int removedNewlineCount);

            if (removedNewlineCount > 0)
            {
                Debug.LogWarning($"{key} | Detected and cleaned {removedNewlineCount} unwanted newlines in text {text}");
                text = textCleaned;
            }
        }

        /// <summary>
        /// Called per entry by the main sector with insertNewlines taken from the library core;
        /// null or empty text always yields an empty textProcessed.
        /// </summary>
        public void OnAfterDeserialization(string key, bool insertNewlines)
        {
            if (string.IsNullOrEmpty(text))
            {
                textProcessed = string.Empty;
            }
            else
            {
                textProcessed = text;

                if (insertNewlines)
                {
                    // Works from the raw text, replacing the plain copy assigned just above.
                    textProcessed = TextLibraryHelper.FindAndInsertNewlines(text);
                }
            }
        }
    }

    [Serializable]
    public class DataBlockTextEntryLocalization
    {
        /// <summary> Localized text. </summary>
        [TextArea(1, 10)]
        public string text = "";

        /// <summary> Localized text, with processing applied during deserialization. Not serialized. </summary>
        [TextArea(1, 10), YamlIgnore]
        public string textProcessed = "";

        /// <summary> English version of the text. </summary>
        [HideInInspector, TextArea(1,10)]
        public string textEng = "";

        /// <summary>
        /// Same cleanup as the main entry; it is virtual, so subclasses can extend it, and this
        /// class has no deserialization hook because the localization sector computes
        /// textProcessed.
        /// </summary>
        public virtual void OnBeforeSerialization(string key)
        {
            string textCleaned = TextLibraryHelper.RemoveUnwantedNewlines(text, out int removedNewlineCount);

            if (removedNewlineCount > 0)
            {
                Debug.LogWarning($"{key} | Detected and cleaned {removedNewlineCount} unwanted newlines in text {text}");
                text = textCleaned;
            }
        }
    }
}
