using UnityEngine;

namespace Area
{
    /// <summary>
    /// One point of an area's volume grid: whether it is filled and how much of it is left, and the
    /// spot (the cell whose corners are this point and its seven neighbours above, right and forward)
    /// that it anchors.
    /// </summary>
    public class AreaVolumePoint
    {
        /// <summary> Index of the point in the volume, which is also the index of its spot. </summary>
        public int spotIndex;
        public Vector3Int pointPositionIndex;
        public Vector3 pointPositionLocal;

        /// <summary> ID of the tileset the point is built from, -1 for none. </summary>
        public int tileset = -1;
        public AreaVolumePointState pointState;
        public float integrity = 1f;
        public float integrityForDestructionAnimation = 1f;
        public bool destructible = true;

        /// <summary> Set on points that can't break because what holds them up can't. </summary>
        public bool indestructibleIndirect;

        /// <summary> True when all eight corners of the spot lie inside the volume. </summary>
        public bool spotPresent;

        /// <summary>
        /// One bit for each corner of the spot that is filled and not destroyed; byte.MaxValue when
        /// all eight are, which leaves nothing to show.
        /// </summary>
        public byte spotConfigurationWithDamage;

        public float instanceVisibilityInterior;
        public AreaSimulatedHelper simulatedHelper;

        /// <summary> The points at the eight corners of this point's spot, null outside the volume. </summary>
        public AreaVolumePoint[] pointsWithSurroundingSpots = new AreaVolumePoint[8];
    }
}
