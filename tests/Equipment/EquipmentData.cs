using System.IO;
using UnityEngine;

namespace Tests.Equipment
{
    /// <summary>Config files written into the test run's data folder, and fresh shared contexts.</summary>
    internal static class EquipmentData
    {
        /// <summary>Fresh shared contexts with ids given on creation, as the game's start does.</summary>
        public static Contexts FreshContexts()
        {
            var contexts = new Contexts();
            contexts.SubscribeToId();
            Contexts.sharedInstance = contexts;
            return contexts;
        }

        public static void Write(string folder, string name, string yaml)
        {
            string path = Path.Combine(Application.dataPath, "Configs", "Data", folder);
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, name + ".yaml"), yaml);
        }
    }
}
