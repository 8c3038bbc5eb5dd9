using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A province of the overworld: its border and centre, its neighbours, the entities generated
    /// in it and its spawn points, its level range and starting memory, and how the war plays out
    /// in it.
    /// </summary>
    public class DataContainerOverworldProvinceBlueprint : DataContainerWithText
    {
        public bool used = true;
        public Vector3 position;

        /// <summary>
        /// The border polygon, on the ground plane (x and z).
        /// </summary>
        public List<Vector3> border;

        [YamlIgnore]
        public Bounds borderBounds;

        public string factionBranch;
        public int minLevelOffset;
        public int maxLevelOffset;

        public SortedDictionary<string, DataBlockOverworldProvinceNeighbor> neighbourData;
        public List<DataBlockOverworldProvinceEntityGenerator> entities = new List<DataBlockOverworldProvinceEntityGenerator> ();
        public SortedDictionary<string, List<DataBlockOverworldProvincePoint>> spawns;
        public SortedDictionary<string, float> startingMemory;
        public SortedDictionary<string, bool> tagFilterPatrol;

        public bool escalationDisabled;
        public bool alwaysVulnerable;
        public bool warDisabled;
        public bool warAutomated;
        public bool warDefeatScoreDecay;
        public bool warObjectivesOld;
        public List<DataBlockProvinceWarObjectiveDecisive> warObjectivesDecisive;
        public int warObjectivesDecisiveRequired;
        public int warVFXContainerIndex;
        public DataBlockOverworldProvinceBackdrops backdrops;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);

            borderBounds = new Bounds (position, Vector3.zero);
            if (border == null || border.Count == 0)
                return;

            borderBounds = new Bounds (border[0], Vector3.zero);
            foreach (var point in border)
                borderBounds.Encapsulate (point);
        }

        /// <summary>
        /// A random point inside the border, tried up to attempts times. When none is found, or
        /// the province has no border, the centre is returned and valid is false.
        /// </summary>
        public Vector3 GetRandomPointNavigable (int attempts, out bool valid)
        {
            valid = false;
            if (border == null || border.Count < 3)
                return position;

            Vector3 min = borderBounds.min;
            Vector3 max = borderBounds.max;
            for (int i = 0; i < attempts; ++i)
            {
                var point = new Vector3 (Random.Range (min.x, max.x), position.y, Random.Range (min.z, max.z));
                if (IsInsideBorder (point))
                {
                    valid = true;
                    return point;
                }
            }
            return position;
        }

        /// <summary>
        /// Even-odd test of the point against the border polygon on the ground plane.
        /// </summary>
        public bool IsInsideBorder (Vector3 point)
        {
            if (border == null || border.Count < 3)
                return false;

            bool inside = false;
            for (int i = 0, j = border.Count - 1; i < border.Count; j = i++)
            {
                Vector3 a = border[i];
                Vector3 b = border[j];
                if ((a.z > point.z) != (b.z > point.z) && point.x < (b.x - a.x) * (point.z - a.z) / (b.z - a.z) + a.x)
                    inside = !inside;
            }
            return inside;
        }

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("overworld_provinces", key + "__header", false);
            textDesc = DataManagerText.GetText ("overworld_provinces", key + "__text", false);
        }
    }
}
