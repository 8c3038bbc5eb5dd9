/*
 * Declares serializable area records for block light offset and intensity and for per-point
 * integrity and destructibility, plus an override policy enum. Two interfaces are also declared:
 * one applies integer damage at a world position, and one saves area content to a path or applies
 * it to the scene.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using System;
using PhantomBrigade.Data;

namespace Area
{
    [Serializable]
    public struct AreaBlockLight
    {
        public float offset;
        public float intensity;
    }

    [Serializable]
    public struct AreaDataIntegrity
    {
        public int index;
        public float integrity;
        public bool destructible;
    }

    public enum OverridePolicy
    {
        OverrideAgnostic,
        OverrideProhibited,
        OverrideRequired
    }

    public interface IAreaAccess
    {
        void ApplyDamageToPosition(Vector3 position, int damage);
    }

    public interface ILevelDataChannel
    {
        bool TrySaving(DataBlockAreaContent container, string path);
        bool TryApplyingToScene(DataBlockAreaContent container);
    }
}
