/*
 * Maps a behavior-tree name to a YAML file in the relative Configs/Behaviors folder and saves or
 * loads BehaviorTree objects there through UtilitiesYAML.
 */
using System.IO;
using PhantomBrigade.Data;

namespace PhantomBrigade.AI.BT
{
    public static class BTDataUtility
    {
        static readonly string[] s_pathBehaviors = { "Configs", "Behaviors" };
        const string s_fileExtension = ".yaml";

        public static string GetPath()
        {
            string path = Path.Combine(s_pathBehaviors);
            return path;
        }

        public static string GetPathFor(string p_name)
        {
            // ChangeExtension replaces any extension already on the name, so "Patrol" and
            // "Patrol.txt" both resolve to Configs/Behaviors/Patrol.yaml, using the platform's
            // path separator.
            string path = Path.ChangeExtension(Path.Combine(GetPath(), p_name), s_fileExtension);
            return path;
        }

        public static void SaveBehavior(string p_name, BehaviorTree p_bt)
        {
            // An empty name writes nothing.
            if (p_name.Length <= 0)
            {
                return;
            }

            string pathFile = GetPathFor(p_name);
            UtilitiesYAML.SaveDataToFile(pathFile, p_bt, true);
        }

        public static BehaviorTree LoadBehavior(string p_name)
        {
            // An empty name loads nothing and yields null.
            if (p_name.Length <= 0)
            {
                return null;
            }

            string pathFile = GetPathFor(p_name);
            BehaviorTree bt = UtilitiesYAML.LoadDataFromFile<BehaviorTree>(pathFile, true, true);
            if (bt != null)
            {
                // The loaded tree takes the requested name, overriding any Name read from the
                // file.
                bt.Name = p_name;
            }

            return bt;
        }
    }
}
