using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;

namespace Area
{
    /// <summary>
    /// Conversions between positions in an area's volume grid and indexes into its point list. Points
    /// are ordered by x, then z, then y.
    /// </summary>
    public static class AreaUtility
    {
        public static Vector3Int GetVolumePositionFromIndex(int index, Vector3Int bounds)
        {
            int layer = bounds.x * bounds.z;
            int y = index / layer;
            int rest = index - y * layer;
            int z = rest / bounds.x;
            int x = rest - z * bounds.x;
            return new Vector3Int(x, y, z);
        }

        /// <summary>
        /// Returns -1 for a position outside the bounds.
        /// </summary>
        public static int GetIndexFromInternalPosition(Vector3Int position, Vector3Int bounds)
        {
            if (position.x < 0 || position.y < 0 || position.z < 0 || position.x >= bounds.x || position.y >= bounds.y || position.z >= bounds.z)
                return -1;
            return position.y * bounds.x * bounds.z + position.z * bounds.x + position.x;
        }

        /// <summary>
        /// Writes the integrity of every damaged point, so a save can bring the damage back.
        /// </summary>
        public static void SaveIntegrityToList(AreaManager areaManager, List<DataBlockAreaIntegrity> list)
        {
            if (areaManager == null || areaManager.points == null || list == null)
                return;

            foreach (var point in areaManager.points)
            {
                if (point != null && point.integrity < 1f)
                    list.Add(new DataBlockAreaIntegrity { i = point.spotIndex, v = point.integrity });
            }
        }
    }
}
