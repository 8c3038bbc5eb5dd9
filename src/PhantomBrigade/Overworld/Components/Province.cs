/*
 * Declares province components for the overworld: which province spawned or holds an entity, spawn
 * slot data and availability, faction application and war-check requests, resupply sites, the
 * current and at-war province, war scores, distances, a simulation-awake flag, level and
 * escalation. EntityIndex on both provinceNameInternal fields lets entities be fetched by province
 * name. Unique members exist once in the Overworld context.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Overworld.Components
{
    [Overworld]
    public sealed class ProvinceSpawnOwner : IComponent
    {
        [EntityIndex]
        public string provinceNameInternal;
    }

    [Overworld]
    public sealed class ProvinceResidentStatic : IComponent
    {
        [EntityIndex]
        public string provinceNameInternal;
    }

    [Overworld]
    public sealed class ProvinceResidentSpawnInfo : IComponent
    {
        public string group;
        public int index;
    }

    [Overworld]
    public sealed class ProvinceSpawnAvailability : IComponent
    {
        /// <summary>
        /// Each group name maps to a set of int indexes, so an index appears at most once within a
        /// group but may recur across groups.
        /// </summary>
        public Dictionary<string, HashSet<int>> indexesPerGroup;
    }

    [Overworld, Unique]
    public sealed class ProvinceOwnershipRefresh : IComponent { }

    [Overworld]
    public sealed class ProvinceFactionApplicationRequest : IComponent
    {
        public string faction;
        public bool complete;
        public bool log;
    }

    [Overworld, Unique]
    public sealed class ProvinceWarCheckRequested : IComponent { }

    [Overworld]
    public sealed class ProvinceAtWarCandidate : IComponent { }

    [Overworld]
    public sealed class ResupplySite : IComponent { }

    [Overworld, Unique]
    public sealed class ResupplySiteActive : IComponent { public int overworldID; }

    /// <summary>
    /// Provinces are referred to here by persistentID, not by the overworldID used by Parent and AI
    /// intel links.
    /// </summary>
    [Overworld]
    public sealed class ProvinceCurrent : IComponent { public int persistentID; }

    [Overworld, Unique]
    public sealed class ProvinceAtWar : IComponent { public int persistentID; }

    /// <summary>
    /// Both scores sit in one Unique component, so a reader gets the player and enemy values from
    /// the same instance.
    /// </summary>
    [Overworld, Unique]
    public sealed class WarScores : IComponent 
    { 
        public float playerWarScore;
        public float enemyWarScore;
    }

    [Overworld, Unique]
    public sealed class ProvinceDistances : IComponent { public Dictionary<string, int> distanceDict; }

    [Overworld]
    public sealed class ProvinceSimulationAwake : IComponent { }

    [Overworld]
    public sealed class ProvinceLevel : IComponent { public int level; }

    [Overworld]
    public sealed class ProvinceEscalation : IComponent { public float escalation; }

    [Overworld]
    public sealed class ProvinceEscalationLevel : IComponent { public int level; }
}
