/*
 * Declares the navigation vocabulary for areas. It covers the kinds of link between nodes, the
 * state of a volume point, and serializable vertical offset overrides keyed either by pivot index
 * or by a tileset's config, group and subtype bytes. It also covers a restriction that lists
 * tileset subtypes. IAreaNavNode exposes a node's point index, node index, position and link list
 * through paired getters and setters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Area
{
    public enum AreaNavLinkType
    {
        Horizontal,
        JumpUp,
        JumpDown,
        JumpOverDrop,
        JumpOverClimb,
        Diagonal
    }

    public enum AreaVolumePointState
    {
        Empty,
        FullDestroyed,
        Full,
    }

    [System.Serializable]
    public struct AreaDataNavOverride 
    {
        public int pivotIndex;
        public float offsetY;
    }

    [System.Serializable]
    public struct AreaTilesetNavOverride
    {
        public byte config;
        public byte group;
        public byte subtype;
        public float offsetY;
    }

    [System.Serializable]
    public struct AreaTilesetNavRestriction
    {
        public List<byte> subtypes;
    }

    public interface IAreaNavNode
    {
        int GetPointIndex();
        int GetNodeIndex();
        Vector3 GetPosition();
        List<AreaNavLink> GetLinks();
        void SetPointIndex(int pointIndex);
        void SetNodeIndex(int nodeIndex);
        void SetPosition(Vector3 position);
        void SetLinks(List<AreaNavLink> links);
    }
}
