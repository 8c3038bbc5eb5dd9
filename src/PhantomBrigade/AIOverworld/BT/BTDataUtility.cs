/*
 * Maps a behavior tree name to a YAML file in the relative folder ./Configs/Behaviors, and saves
 * or loads a BehaviorTree there through UtilitiesYAML. Save and load both build the path with
 * GetPathFor. An empty name does nothing: save writes nothing and load returns null.
 */
using PhantomBrigade.Data;
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT
{
    public static class BTDataUtility
    {
        static readonly string[] s_pathBehaviors = { ".", "Configs", "Behaviors" };

        const string s_fileExtension = ".yaml";

        public static string GetPath ()
        {
            return Path.Combine(s_pathBehaviors);
        }

        public static string GetPathFor (string p_name)
        {
            // Path.ChangeExtension replaces any extension the name already has, so "patrol.txt"
            // becomes "./Configs/Behaviors/patrol.yaml". A name with no extension just gets
            // ".yaml" added.
            return Path.ChangeExtension(Path.Combine(GetPath(), p_name), s_fileExtension);
        }

        public static void SaveBehavior (string p_name, BehaviorTree p_bt)
        {
            if (p_name.Length <= 0)
                return;

            string path = GetPathFor(p_name);
            UtilitiesYAML.SaveDataToFile(path, p_bt, true);
        }

        public static BehaviorTree LoadBehavior (string p_name)
        {
            if (p_name.Length <= 0)
                return null;

            string path = GetPathFor(p_name);
            return UtilitiesYAML.LoadDataFromFile<BehaviorTree>(path, true, true);
        }
    }
}
