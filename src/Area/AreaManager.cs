using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;

namespace Area
{
    /// <summary>
    /// Holds the loaded combat area as a grid of volume points (Constants.gridSize world units apart,
    /// starting at this object's position) and applies damage to it: a point loses integrity and is
    /// destroyed at zero, unless it is indestructible. The spot configurations the level shaders read
    /// are rebuilt for the points that change.
    /// </summary>
    public class AreaManager : MonoBehaviour, IAreaAccess
    {
        public List<AreaVolumePoint> points = new List<AreaVolumePoint>();
        public Vector3Int boundsFull;
        public int destructiblePointCount;

        /// <summary> Seconds a destroyed point takes to play out its destruction. </summary>
        public float destructionAnimationDuration = 1f;

        private static readonly Vector3Int[] spotCorners =
        {
            new Vector3Int(0, 0, 0), new Vector3Int(1, 0, 0), new Vector3Int(0, 0, 1), new Vector3Int(1, 0, 1),
            new Vector3Int(0, 1, 0), new Vector3Int(1, 1, 0), new Vector3Int(0, 1, 1), new Vector3Int(1, 1, 1)
        };

        /// <summary> Spots whose corners changed since the level instances were last updated. </summary>
        private readonly List<int> spotsPending = new List<int>();

        /// <summary>
        /// The level's collision on the environment layer: a box a grid cell wide around each filled point, so the
        /// surface lies halfway between a filled point and an empty one; a destroyed point's box is off. Null for an
        /// empty point.
        /// </summary>
        private readonly List<BoxCollider> colliders = new List<BoxCollider>();
        private GameObject collisionHolder;

        /// <summary>
        /// Builds the points from the area's core data; a point not listed as filled is empty.
        /// </summary>
        public void LoadArea(AreaDataCore core)
        {
            UnloadArea(false);
            boundsFull = core.bounds;
            int count = boundsFull.x * boundsFull.y * boundsFull.z;
            for (int i = 0; i < count; i++)
            {
                bool full = core.points != null && i < core.points.Count && core.points[i];
                points.Add(new AreaVolumePoint
                {
                    spotIndex = i,
                    pointPositionIndex = AreaUtility.GetVolumePositionFromIndex(i, boundsFull),
                    pointPositionLocal = (Vector3)AreaUtility.GetVolumePositionFromIndex(i, boundsFull) * Constants.gridSize,
                    tileset = core.tilesets != null && i < core.tilesets.Count ? core.tilesets[i] : -1,
                    pointState = full ? AreaVolumePointState.Full : AreaVolumePointState.Empty
                });
            }

            collisionHolder = new GameObject("Collision") { layer = PhantomBrigade.LayerMasks.environmentLayerID };
            collisionHolder.transform.SetParent(transform, false);
            foreach (var point in points)
            {
                BoxCollider box = null;
                if (point.pointState == AreaVolumePointState.Full)
                {
                    box = collisionHolder.AddComponent<BoxCollider>();
                    box.center = point.pointPositionLocal;
                    box.size = Vector3.one * Constants.gridSize;
                }
                colliders.Add(box);
            }

            if (core.integrities != null)
            {
                foreach (var entry in core.integrities)
                {
                    if (entry.index < 0 || entry.index >= points.Count)
                        continue;
                    points[entry.index].integrity = entry.integrity;
                    points[entry.index].destructible = entry.destructible;
                    if (entry.integrity <= 0f && points[entry.index].pointState == AreaVolumePointState.Full)
                        points[entry.index].pointState = AreaVolumePointState.FullDestroyed;
                }
            }

            RebuildEverything();
        }

        /// <summary>
        /// Drops the loaded area. With immediate set the spot data the shaders read is cleared at once.
        /// </summary>
        public void UnloadArea(bool immediate)
        {
            points.Clear();
            spotsPending.Clear();
            colliders.Clear();
            if (collisionHolder != null)
                Destroy(collisionHolder);
            boundsFull = Vector3Int.zero;
            destructiblePointCount = 0;
            if (immediate)
                UpdateShaderGlobals();
        }

        /// <summary>
        /// Links every point to the corners of its spot, marks the points held up only by
        /// indestructible ones, counts the destructible points and rebuilds every spot.
        /// </summary>
        public void RebuildEverything()
        {
            destructiblePointCount = 0;
            foreach (var point in points)
            {
                bool present = true;
                for (int c = 0; c < 8; c++)
                {
                    int index = AreaUtility.GetIndexFromInternalPosition(point.pointPositionIndex + spotCorners[c], boundsFull);
                    point.pointsWithSurroundingSpots[c] = index >= 0 ? points[index] : null;
                    present &= index >= 0;
                }
                point.spotPresent = present;
                if (colliders[point.spotIndex] != null)
                    colliders[point.spotIndex].enabled = point.pointState == AreaVolumePointState.Full;

                int below = AreaUtility.GetIndexFromInternalPosition(point.pointPositionIndex + Vector3Int.down, boundsFull);
                point.indestructibleIndirect = point.destructible && below >= 0 && points[below].pointState != AreaVolumePointState.Empty && !points[below].destructible;
                if (point.pointState != AreaVolumePointState.Empty && point.destructible && !point.indestructibleIndirect)
                    destructiblePointCount++;
            }
            ApplyShaderPropertiesEverywhere();
        }

        public AreaVolumePoint GetPoint(Vector3 position)
        {
            Vector3 local = (position - transform.position) / Constants.gridSize;
            int index = AreaUtility.GetIndexFromInternalPosition(Vector3Int.RoundToInt(local), boundsFull);
            return index >= 0 ? points[index] : null;
        }

        public float GetPointIntegrity(Vector3 position)
        {
            var point = GetPoint(position);
            return point != null && point.pointState == AreaVolumePointState.Full ? point.integrity : 0f;
        }

        private static bool CanBreak(AreaVolumePoint point)
        {
            return point != null && point.pointState == AreaVolumePointState.Full && point.destructible && !point.indestructibleIndirect;
        }

        /// <summary>
        /// True where nothing at the position can break: no loaded area, no point, or a point that is
        /// not destructible.
        /// </summary>
        public static bool IsPointIndestructible(Vector3 position)
        {
            var areaManager = CombatSceneHelper.ins != null ? CombatSceneHelper.ins.areaManager : null;
            var point = areaManager != null ? areaManager.GetPoint(position) : null;
            return point == null || point.pointState == AreaVolumePointState.Full && (!point.destructible || point.indestructibleIndirect);
        }

        public void ApplyDamageToPosition(Vector3 position, int damage)
        {
            ApplyDamageToPosition(position, (float)damage);
        }

        /// <summary>
        /// With airburstSupport set, damage landing in an empty point goes to the filled point under
        /// it, the one holding the position up.
        /// </summary>
        public void ApplyDamageToPosition(Vector3 position, float damage, bool airburstSupport = true)
        {
            var point = GetPoint(position);
            if (point != null && point.pointState == AreaVolumePointState.Empty && airburstSupport)
                point = GetPoint(position + Vector3.down * Constants.gridSize);
            if (ApplyDamage(point, damage))
                RefreshSpotsAround(point);
        }

        /// <summary>
        /// Damages every breakable point within the radius, the damage falling off from the centre as
        /// (1 - distance / radius) to the exponent; hitCount is how many points took damage.
        /// </summary>
        public void ApplyDamageToRadius(Vector3 origin, float damage, float radius, float exponent, out int hitCount)
        {
            hitCount = 0;
            if (radius <= 0f)
                return;

            float radiusSqr = radius * radius;
            foreach (var point in points)
            {
                if (!CanBreak(point))
                    continue;
                Vector3 position = transform.position + (Vector3)point.pointPositionIndex * Constants.gridSize;
                float distanceSqr = (position - origin).sqrMagnitude;
                if (distanceSqr > radiusSqr)
                    continue;
                float falloff = Mathf.Pow(1f - Mathf.Sqrt(distanceSqr) / radius, exponent);
                if (ApplyDamage(point, damage * falloff))
                    RefreshSpotsAround(point);
                hitCount++;
            }
        }

        /// <summary>
        /// Restores saved damage: each listed point gets its integrity back, and those at zero are
        /// destroyed.
        /// </summary>
        public void ApplyDamageFromList(List<DataBlockAreaIntegrity> list)
        {
            if (list == null)
                return;
            foreach (var entry in list)
            {
                if (entry.i < 0 || entry.i >= points.Count || !CanBreak(points[entry.i]))
                    continue;
                ApplyDamage(points[entry.i], points[entry.i].integrity - entry.v);
            }
            RebuildEverything();
        }

        /// <returns>True when the point was destroyed by this damage.</returns>
        private bool ApplyDamage(AreaVolumePoint point, float damage)
        {
            if (!CanBreak(point) || damage <= 0f)
                return false;
            point.integrity = Mathf.Max(0f, point.integrity - damage);
            if (point.integrity > 0f)
                return false;
            point.pointState = AreaVolumePointState.FullDestroyed;
            point.integrityForDestructionAnimation = 1f;
            colliders[point.spotIndex].enabled = false;
            return true;
        }

        public void ResetVolumeDamage()
        {
            foreach (var point in points)
            {
                if (point.pointState == AreaVolumePointState.FullDestroyed)
                    point.pointState = AreaVolumePointState.Full;
                if (colliders[point.spotIndex] != null)
                    colliders[point.spotIndex].enabled = true;
                point.integrity = 1f;
                point.integrityForDestructionAnimation = 1f;
            }
        }

        /// <summary>
        /// Plays out the destruction of destroyed points over destructionAnimationDuration.
        /// </summary>
        public void UpdateDamageAnimation()
        {
            float step = destructionAnimationDuration > 0f ? Time.deltaTime / destructionAnimationDuration : 1f;
            foreach (var point in points)
            {
                if (point.pointState == AreaVolumePointState.FullDestroyed && point.integrityForDestructionAnimation > 0f)
                    point.integrityForDestructionAnimation = Mathf.Max(0f, point.integrityForDestructionAnimation - step);
            }
        }

        /// <summary>
        /// Called for a point destroyed in play (not for damage restored from a save, whose count is
        /// restored with it): the combat's level destruction count rises by one.
        /// </summary>
        private void RefreshSpotsAround(AreaVolumePoint point)
        {
            var combat = Contexts.sharedInstance.combat;
            if (combat.hasDestructionCount)
                combat.ReplaceDestructionCount(combat.destructionCount.i + 1);
            foreach (var corner in spotCorners)
            {
                int index = AreaUtility.GetIndexFromInternalPosition(point.pointPositionIndex - corner, boundsFull);
                if (index >= 0 && !spotsPending.Contains(index))
                    spotsPending.Add(index);
            }
        }

        /// <summary>
        /// Brings the level instances up to date with the damage of the frame: rebuilds the spots
        /// around every point that changed.
        /// </summary>
        public void UpdateInstancedPositions()
        {
            ApplyShaderPropertiesToIndexes(spotsPending);
            spotsPending.Clear();
        }

        /// <summary>
        /// The tileset of the point at the position, or the fallback tileset when it has none.
        /// </summary>
        public AreaTileset GetExactTileset(Vector3 position)
        {
            var database = AreaTilesetHelper.database;
            var point = GetPoint(position);
            if (database?.tilesets != null && point != null && database.tilesets.TryGetValue(point.tileset, out var tileset))
                return tileset;
            return database?.tilesetFallback;
        }

        public static void OnPropImpactFromProjectile(int colliderID, Vector3 position, Vector3 direction, float swayCoefficient, float swayMagnitude)
        {
            AreaAnimationSystem.AddPropImpact(colliderID, position, direction, swayCoefficient, swayMagnitude);
        }

        public static void OnPropImpactFromUnit(int colliderID, Vector3 position, Vector3 direction, float swayCoefficient, float swayMagnitude)
        {
            AreaAnimationSystem.AddPropImpact(colliderID, position, direction, swayCoefficient, swayMagnitude);
        }

        public void ApplyShaderPropertiesEverywhere()
        {
            foreach (var point in points)
                UpdateSpotConfiguration(point);
        }

        public void ApplyShaderPropertiesToIndexes(List<int> indexes)
        {
            foreach (int index in indexes)
            {
                if (index >= 0 && index < points.Count)
                    UpdateSpotConfiguration(points[index]);
            }
        }

        private static void UpdateSpotConfiguration(AreaVolumePoint point)
        {
            byte configuration = 0;
            for (int c = 0; c < 8; c++)
            {
                var corner = point.pointsWithSurroundingSpots[c];
                if (corner != null && corner.pointState == AreaVolumePointState.Full)
                    configuration |= (byte)(1 << c);
            }
            point.spotConfigurationWithDamage = configuration;
        }

        /// <summary>
        /// Gives the level shaders the size and place of the loaded volume.
        /// </summary>
        public void UpdateShaderGlobals()
        {
            Shader.SetGlobalVector("_AreaBounds", new Vector4(boundsFull.x, boundsFull.y, boundsFull.z, Constants.gridSize));
            Shader.SetGlobalVector("_AreaOrigin", transform.position);
        }
    }
}
