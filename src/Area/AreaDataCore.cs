using System.Collections.Generic;
using UnityEngine;

namespace Area
{
    /// <summary>
    /// The core of an area's level data: the size of its volume grid and which of its points are
    /// filled and the tileset each is built from, in the order of AreaUtility.GetIndexFromInternalPosition, with the integrity and
    /// destructibility of the points that differ from the defaults.
    /// </summary>
    public class AreaDataCore
    {
        public Vector3Int bounds;
        public List<bool> points;
        public List<int> tilesets;
        public List<AreaDataIntegrity> integrities;
    }
}
