/*
 * Checks mod loading against a movement_mode config in the game data folder. An enabled mod's
 * edits change an existing entry, and its override adds a new one. A mod whose metadata has no id
 * is flagged as a loading issue without counting as active. Disabling the mod through the saved
 * config restores the base data. Version string parsing is checked separately.
 */
using System.IO;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;
using UnityEngine;
using Xunit;

namespace Tests.Mods
{
    public class ModManagerTests
    {
        /// <summary>
        /// Makes a mod folder under persistentDataPath with empty edit and override folders for
        /// movement_mode, which callers then fill.
        /// </summary>
        private static string WriteMod(string id, string metadata)
        {
            string folder = Path.Combine(Application.persistentDataPath, "Mods", id);
            Directory.CreateDirectory(Path.Combine(folder, "ConfigEdits", "movement_mode"));
            Directory.CreateDirectory(Path.Combine(folder, "ConfigOverrides", "movement_mode"));
            File.WriteAllText(Path.Combine(folder, "metadata.yaml"), metadata);
            return folder;
        }

        [Fact]
        public void EnabledModsEditAndOverrideConfigsAndDisabledOnesDoNot()
        {
            // The base config lives under Application.dataPath; mods change what is loaded from
            // it, not the file.
            string configs = Path.Combine(Application.dataPath, "Configs", "Data", "movement_mode");
            Directory.CreateDirectory(configs);
            File.WriteAllText(Path.Combine(configs, "cruise.yaml"), "haltBaseActions: false\nstatMovementSpeed: speed_base\n");

            // Both include flags are set, so the edit file and the override file below are read.
            string mod = WriteMod("faster", "id: faster\nver: 1.0\nincludesConfigEdits: true\nincludesConfigOverrides: true\n");
            // Each edit line replaces one field of the base cruise entry: speed_base becomes
            // speed_boost, and haltBaseActions goes from false to true.
            File.WriteAllText(Path.Combine(mod, "ConfigEdits", "movement_mode", "cruise.yaml"), "edits:\n- 'statMovementSpeed: speed_boost'\n- 'haltBaseActions: true'\n");
            File.WriteAllText(Path.Combine(mod, "ConfigOverrides", "movement_mode", "sprint.yaml"), "statMovementSpeed: speed_sprint\n");
            // Its metadata has no id. It is not counted among active mods (the count stays 1), but
            // IsLoadingIssueDetected reports it.
            WriteMod("broken", "ver: 2.0\n");

            ModManager.LoadEverything(true);
            var data = DataMultiLinker<DataContainerMovementMode>.data;
            Assert.Equal("speed_boost", data["cruise"].statMovementSpeed);
            Assert.True(data["cruise"].haltBaseActions);
            // The override file has no key field, so the entry's key comes from its file name.
            Assert.Equal("sprint", data["sprint"].key);
            Assert.True(ModManager.AreModsActive(out int count) && count == 1);
            Assert.True(ModManager.IsLoadingIssueDetected());

            // Disabling the mod in the config, saving, and reloading outside startup must undo
            // both the edit and the added entry.
            ModManager.config.overrides = new System.Collections.Generic.List<ModConfigEntry> { new ModConfigEntry { id = "faster", enabled = false } };
            ModManager.SaveConfig();
            ModManager.LoadModsOutsideStartup();
            data = DataMultiLinker<DataContainerMovementMode>.data;
            Assert.Equal("speed_base", data["cruise"].statMovementSpeed);
            Assert.False(data.ContainsKey("sprint"));
            Assert.False(ModManager.AreModsActive());
        }

        [Fact]
        public void VersionStringsReadMissingPartsAsZeroAndRejectNonNumbers()
        {
            // A missing patch reads as 0, and the letter after 4 doesn't fail the parse. A leading
            // letter or a fourth part does fail it.
            Assert.True(ModManager.TryParseVersionString("1.4b", out int major, out int minor, out int patch));
            Assert.Equal((1, 4, 0), (major, minor, patch));
            Assert.False(ModManager.TryParseVersionString("v1.2", out _, out _, out _));
            Assert.False(ModManager.TryParseVersionString("1.2.3.4", out _, out _, out _));
        }
    }
}
