/*
 * Checks difficulty and game settings against their definitions. Each setting starts at its
 * default, options with levels take that level's raw value, and bad input leaves the previous
 * value in place. The second test writes an options.yaml into the persistent data folder, loads it
 * through SettingUtility, and applies each selection to Unity's frame rate, vsync and combat
 * damage text.
 */
using System.IO;
using PhantomBrigade.Data;
using UnityEngine;
using Xunit;
using static Tests.Equipment.EquipmentData;

namespace Tests.Equipment
{
    [Collection("Equipment")]
    public class SettingsTests
    {
        public SettingsTests() => FreshContexts();

        [Fact]
        public void DifficultyStartsFromEachDefinitionsDefaultWithLevelsReadAsTheirValues()
        {
            // Three modes are covered: Bool reads its default as a flag, Slider reads it as a
            // number, and String with levelsUsedForInput maps a named level to its valueRaw.
            Write("difficulty_setting", "eq_permadeath", "mode: Bool\nvalueDefault: 'true'\n");
            Write("difficulty_setting", "eq_damage_taken", "mode: Slider\nvalueDefault: '1.25'\n");
            Write("difficulty_setting", "eq_salvage", "mode: String\nlevelsUsedForInput: true\nvalueDefault: scarce\n" +
                "levels:\n  scarce: {valueRaw: '0.5'}\n  plenty: {valueRaw: '2'}\n  broken: {valueRaw: ''}\n");
            DataMultiLinker<DataContainerDifficultySetting>.LoadData();

            DifficultyUtility.ResetDifficultySelections();

            Assert.Equal("scarce", DifficultyUtility.GetDifficultySelections()["eq_salvage"]);
            Assert.True(DifficultyUtility.GetFlag("eq_permadeath"));
            Assert.Equal(1.25f, DifficultyUtility.GetMultiplier("eq_damage_taken"));
            // eq_salvage defaults to the level scarce, whose valueRaw of 0.5 becomes the
            // multiplier.
            Assert.Equal(0.5f, DifficultyUtility.GetMultiplier("eq_salvage"));

            // Unknown or empty levels and unparsable numbers keep what was applied before.
            DifficultyUtility.ApplyDifficultyOption("eq_salvage", "plenty");
            DifficultyUtility.ApplyDifficultyOption("eq_salvage", "lavish");
            DifficultyUtility.ApplyDifficultyOption("eq_salvage", "broken");
            DifficultyUtility.ApplyDifficultyOption("eq_damage_taken", "lots");
            Assert.Equal(2f, DifficultyUtility.GetMultiplier("eq_salvage"));
            Assert.Equal(1.25f, DifficultyUtility.GetMultiplier("eq_damage_taken"));
            // A Bool option given "no" reads as false.
            DifficultyUtility.ApplyDifficultyOption("eq_permadeath", "no");
            Assert.False(DifficultyUtility.GetFlag("eq_permadeath"));
        }

        [Fact]
        public void StoredOptionsAreMendedAgainstTheirDefinitionsAndApplied()
        {
            Write("game_setting", "display_fps_limit", "mode: String\nlevelsUsedForInput: true\nvalueDefault: high\n" +
                "levels:\n  low: {valueRaw: '30'}\n  high: {valueRaw: '144'}\n");
            Write("game_setting", "display_sync", "mode: Slider\nvalueDefault: '1'\n");
            Write("game_setting", "game_combat_damage_numbers", "mode: Bool\nvalueDefault: 'false'\n");
            DataMultiLinker<DataContainerGameSetting>.LoadData();
            string folder = Path.Combine(Application.persistentDataPath, "Settings");
            Directory.CreateDirectory(folder);
            // The stored file has an unknown level (ultra), a valid override ('true') and a key
            // with no definition, and it lacks display_sync.
            File.WriteAllText(Path.Combine(folder, "options.yaml"), "display_fps_limit: ultra\ngame_combat_damage_numbers: 'true'\nretired_option: '3'\n");

            SettingUtility.LoadData();
            var selections = SettingUtility.GetSelections();
            // Loading mends the selections: retired_option is dropped and display_sync is added,
            // which leaves exactly the three defined keys in this order.
            Assert.Equal(new[] { "display_fps_limit", "display_sync", "game_combat_damage_numbers" }, selections.Keys);
            foreach (var key in selections.Keys)
                SettingUtility.ApplyOption(key, true);

            // ultra is not a level, so the selection falls back to the default high, whose
            // valueRaw of 144 becomes the target frame rate.
            Assert.Equal("high", selections["display_fps_limit"]);
            Assert.Equal(144, Application.targetFrameRate);
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.True(CIViewCombatPopups.damageTextEnabled);
        }
    }
}
