/*
 * Describes a box of grid cells by integer origin and size, with helpers that clamp both.
 * TryGetVolumeData returns the stored origin and size directly. ValidatePoints walks every cell of
 * the box against the combat area manager's point list. It logs each cell, draws debug cubes for
 * destructible points, and finally logs a count summary with an integrity ratio.
 */
using System;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockAreaVolume
    {
        public Vector3Int origin = new Vector3Int(50, 2, 50);
        public Vector3Int size = new Vector3Int(4, 4, 4);

        /// <summary>
        /// Always returns true with a null key, reporting the box exactly as stored.
        /// </summary>
        public bool TryGetVolumeData(out string volumeKey, out Vector3Int volumeOrigin, out Vector3Int volumeSize)
        {
            volumeKey = null;
            volumeOrigin = origin;
            volumeSize = size;
            return true;
        }

        public void ValidateSize()
        {
            // Forces each axis to at least 1, so (0, -3, 5) becomes (1, 1, 5) and the box always
            // has at least one cell.
            size = new Vector3Int(Mathf.Max(1, size.x), Mathf.Max(1, size.y), Mathf.Max(1, size.z));
        }
        
        public void ValidateOrigin()
        {
            // Keeps x and z within 0..100 and y within 0..30; for example (120, -4, 7) becomes
            // (100, 0, 7).
            origin = new Vector3Int(Mathf.Clamp(origin.x, 0, 100), Mathf.Clamp(origin.y, 0, 30), Mathf.Clamp(origin.z, 0, 100));
        }

        private void ValidatePoints()
        {
            float integrity = 0f;
            int count = 0;
            int countPointsDestructible = 0;
            int countPointsDestroyed = 0;

            var areaManager = CombatSceneHelper.ins.areaManager;
            // Returns without logging when there is no area manager, no point list, or fewer than
            // 8 points.
            if (areaManager == null || areaManager.points == null || areaManager.points.Count < 8)
            {
                return;
            }

            var boundsFull = areaManager.boundsFull;
            var origin = this.origin;
            var size = this.size;

            // Number of cells in the box; the default 4x4x4 size gives 64 iterations.
            int length = size.x * size.y * size.z;
            var points = areaManager.points;
            int countPoints = points.Count;
            for (int i = 0; i < length; i++)
            {
                var positionLocal = Area.AreaUtility.GetVolumePositionFromIndex(i, size);
                var position = positionLocal + origin;
                // Each local cell is shifted by origin and mapped to an index in the full point
                // list; indices outside that list are skipped.
                int index = Area.AreaUtility.GetIndexFromInternalPosition(position, boundsFull);

                if (index < 0 || index >= countPoints)
                {
                    continue;
                }

                var point = points[index];

                Debug.Log($"P{i} | Local: {positionLocal} | Full: {position} | Index: {index} | State: {point.pointState}");
                
                if (point.pointState == Area.AreaVolumePointState.Empty)
                {
                    continue;
                }

                // count covers every non-empty point, whether destructible or not.
                count += 1; 
                
                // Points that are not destructible, or are flagged indestructibleIndirect, count
                // as full but take no part in integrity.
                if (!point.destructible || point.indestructibleIndirect)
                {
                    continue;
                }

                // Destroyed points add to both counters and are drawn yellow; intact destructible
                // points add only to the destructible count and are drawn green.
                if (point.pointState == Area.AreaVolumePointState.FullDestroyed)
                {
                    countPointsDestroyed += 1;
                    countPointsDestructible += 1;
                    
                    DebugExtensions.DrawCube(point.pointPositionLocal, Vector3.forward, Vector3.up, Vector3.right, Vector3.one, Color.yellow, 5f);
                }
                else
                {
                    countPointsDestructible += 1;
                    
                    DebugExtensions.DrawCube(point.pointPositionLocal, Vector3.forward, Vector3.up, Vector3.right, Vector3.one, Color.green, 5f);
                }
            }

            if (countPointsDestructible > 0)
            {
                // Integrity is the intact share of destructible points: 3 destroyed out of 12
                // gives 1 - 0.25 = 0.75. With no destructible points it stays 0.
                integrity = Mathf.Clamp01(1f - (float)countPointsDestroyed / countPointsDestructible);
            }
            
            Debug.Log($"Origin: {origin} | Size: {size} | Length: {length} | Full points: {count} | Destructible points: {countPointsDestructible} | Destroyed points: {countPointsDestroyed} | Integrity: {integrity}");
        }
    }
}
