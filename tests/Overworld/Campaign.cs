/*
 * Sets up a fresh overworld campaign in the shared contexts for each test and writes the YAML
 * files that the data linkers read. Start resets the contexts and ID cache, seeds the save key,
 * game state, levels, hope and simulation time, writes a mobile base blueprint, loads the
 * blueprint linker and instantiates the player base from it. Site then adds bare linked entity
 * pairs to that campaign. Tests call Config and Settings before the matching LoadData call.
 */
using System.IO;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace Tests.Overworld
{
    /// <summary>
    /// A loaded campaign in the shared contexts: a save key, the game state, the levels and the
    /// player base made from its blueprint; plain linked sites; config files for the data linkers.
    /// </summary>
    internal static class Campaign
    {
        /// <summary>
        /// The field is static, so the ID subscription made on the first Start is kept for every
        /// later call, while Reset runs on each call.
        /// </summary>
        private static bool subscribed;

        public static PersistentEntity Start(string state = "overworld")
        {
            var contexts = Contexts.sharedInstance;
            if (!subscribed)
                contexts.SubscribeToId();
            subscribed = true;
            contexts.Reset();
            IDUtility.ResetCache();
            contexts.persistent.ReplaceDataKeySave("test");
            contexts.game.ReplaceGameControllerStateCurrent(state);
            contexts.persistent.ReplaceCombatLevelLast(1);
            contexts.persistent.ReplaceWorkshopLevel(1);
            contexts.persistent.ReplaceBaseProvinceLevel(1);
            contexts.overworld.ReplaceHope(0);
            contexts.overworld.ReplaceSimulationTime(0f);
            // The blueprint is written before the blueprint linker loads, so squad_mobilebase is
            // on disk when InstantiateFromBlueprint looks it up by key.
            Config("overworld_entity_blueprint", "squad_mobilebase", "core: {faction: Phantoms}\n");
            DataMultiLinker<DataContainerOverworldEntityBlueprint>.LoadData();
            return OverworldUtility.InstantiateFromBlueprint("squad_mobilebase", Vector3.zero, Quaternion.identity, -1, "base").GetLinkedPersistentEntity();
        }

        public static PersistentEntity Site(string name, string faction)
        {
            var persistent = Contexts.sharedInstance.persistent.CreateEntity();
            var overworld = Contexts.sharedInstance.overworld.CreateEntity();
            // Each entity stores the other's ID, so either side of the pair can reach the other.
            persistent.ReplaceContextLinkOverworld(overworld.id.id);
            overworld.ReplaceContextLinkPersistent(persistent.id.id);
            persistent.ReplaceNameInternal(name);
            persistent.ReplaceFaction(faction);
            persistent.isOverworldTag = true;
            overworld.ReplacePosition(Vector3.zero);
            return persistent;
        }

        /// <summary>Writes Configs/Data/Settings/name.yaml for a settings linker.</summary>
        public static void Settings(string name, string yaml)
        {
            string path = Path.Combine(Application.dataPath, "Configs", "Data", "Settings");
            Directory.CreateDirectory(path);
            // WriteAllText replaces an existing file, so a later test's YAML with the same name
            // overwrites an earlier one.
            File.WriteAllText(Path.Combine(path, name + ".yaml"), yaml);
        }

        /// <summary>Writes Configs/Data/folder/key.yaml for a multi-linker.</summary>
        public static void Config(string folder, string key, string yaml)
        {
            string path = Path.Combine(Application.dataPath, "Configs", "Data", folder);
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, key + ".yaml"), yaml);
        }
    }
}
