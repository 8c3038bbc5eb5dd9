/*
 * Checks where UI hint text comes from: the English library under Configs/Text/Library, then a
 * localization folder chosen by key, whose entries replace the library's and whose missing ones
 * fall back, until the localization is flushed.
 */
using System.IO;
using PhantomBrigade.Data;
using UnityEngine;
using Xunit;

namespace Tests.Data
{
    public class DataManagerTextTests
    {
        [Fact]
        public void HintsComeFromTheLibraryOrTheChosenLocalization()
        {
            string text = Path.Combine(Application.dataPath, "Configs", "Text");
            string library = Path.Combine(text, "Library");
            string german = Path.Combine(text, "Localizations", "Deutsch");
            Directory.CreateDirectory(Path.Combine(library, "Sectors"));
            Directory.CreateDirectory(Path.Combine(german, "Sectors"));
            File.WriteAllText(Path.Combine(library, "core.yaml"), "name: English\ninsertNewLines: true\n");
            // Single quotes keep the backslash in YAML, so the file holds a backslash and n; with
            // insertNewLines set, the hint is expected to come back with a real line break.
            File.WriteAllText(Path.Combine(library, "Sectors", "ui_hints.yaml"),
                "entries:\n  hint_move:\n    text: Move here\n  hint_wait:\n    text: 'Wait\\nthen fire'\n");
            // allowItalic is false here, and the German hint's [i] tags are expected to be gone
            // from the returned text.
            File.WriteAllText(Path.Combine(german, "core.yaml"), "name: Deutsch\nallowItalic: false\n");
            File.WriteAllText(Path.Combine(german, "Sectors", "ui_hints.yaml"),
                "entries:\n  hint_move:\n    text: '[i]Hierhin[/i] bewegen'\n");

            DataManagerText.LoadLibrary();
            DataManagerText.RefreshLocalizationListBuiltin();
            Assert.Equal("Deutsch", DataManagerText.optionLevels["Deutsch"].textCustom);
            Assert.True(DataManagerText.optionLevels.ContainsKey("English"));

            Assert.Equal("Move here", TextShortcuts.GetUIHint("hint_move"));
            Assert.Equal("Wait\nthen fire", TextShortcuts.GetUIHint("hint_wait"));
            // An unknown key yields an empty string, not null.
            Assert.Equal(string.Empty, TextShortcuts.GetUIHint("hint_missing"));

            DataManagerText.LoadLocalizationFromKey("Deutsch");
            Assert.Equal("Deutsch", DataManagerText.localizationKeyLast);
            Assert.Equal("Hierhin bewegen", TextShortcuts.GetUIHint("hint_move"));
            // hint_wait has no German entry, so the library text still answers.
            Assert.Equal("Wait\nthen fire", TextShortcuts.GetUIHint("hint_wait"));

            DataManagerText.FlushLocalization();
            Assert.Null(DataManagerText.GetLocalizationData());
            Assert.Equal("Move here", TextShortcuts.GetUIHint("hint_move"));
        }
    }
}
