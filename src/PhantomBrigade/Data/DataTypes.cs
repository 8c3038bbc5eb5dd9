/*
 * Collects the data layer's small enums, key constants and plain structs. Several enums choose how
 * something is resolved: whose owner or target to use, how to pick and sort actors, where a combat
 * target or location comes from, and how a dictionary entry changes. CombatOutcomeMask is the only
 * flags enum here; every other enum uses plain sequential values.
 */
using System;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public enum AIWeightType
    {
        DataConstant,
        Equipment
    }

    /// <summary>
    /// Unlike ActionTargetProvider, this enum has no None, BaseProvince, ActorUnit or ActorPilot,
    /// so shared names carry different numbers in the two enums; for example, Source is 1 here and
    /// 3 there.
    /// </summary>
    public enum ActionOwnerProvider
    {
        Base,
        Source,
        SourceProvince,
        Target,
        TargetProvince,
        Spawn,
        SpawnProvince,
        ActorSite,
        ActorSiteProvince,
        Player
    }

    public enum ActionTargetProvider
    {
        None,
        Base,
        BaseProvince,
        Source,
        SourceProvince,
        Target,
        TargetProvince,
        Spawn,
        SpawnProvince,
        ActorSite,
        ActorSiteProvince,
        ActorUnit,
        ActorPilot,
        Player
    }

    public enum ActorPick
    {
        Random,
        First,
        Last
    }

    public enum ActorPilotSort
    {
        ID,
        Name,
        Health
    }

    public enum ActorSource
    {
        Self,
        Target
    }

    public enum ActorUnitSort
    {
        ID,
        Name,
        Level
    }

    /// <summary>
    /// Rotation filtering offers only None and SmoothDamp, with no CriticalSpring counterpart, so
    /// only values 0 and 1 line up between the position and rotation enums.
    /// </summary>
    public enum AnimationFilterPositionMode
    {
        None,
        SmoothDamp,
        CriticalSpring
    }

    public enum AnimationFilterRotationMode
    {
        None,
        SmoothDamp
    }

    public static class AssetPoolKeys
    {
        public const string fxEmergencyVent = "fx_emergency_vent";
        public const string fxHitUnitRicochet = "fx_hit_unit_ricochet";
        public const string fxHitUnitBarrier = "fx_hit_unit_barrier";
        public const string fxHitUnitIntegrity = "fx_hit_unit_integrity";
    }

    public enum BaseStatModifier
    {
        Offset,
        Multiply
    }

    public enum CombatLocationSource
    {
        State,
        Location
    }

    public static class CombatModifierKeys
    {
        public const string BlockEscalation = "block_escalation";
        public const string BlockReinforcements = "block_reinforcements";
        public const string CallHomeGuard = "call_home_guard";
    }

    /// <summary>
    /// Values are powers of two so outcomes can be combined. For example, VictoryEarly |
    /// VictoryTotal = 3 accepts either victory; Any accepts every outcome.
    /// </summary>
    [Flags]
    public enum CombatOutcomeMask
    {
        None = 0,
        VictoryEarly = 1,
        VictoryTotal = 2,
        DefeatEarly = 4,
        DefeatTotal = 8,
        /// <summary>
        /// Any equals 1 + 2 + 4 + 8 = 15, and ANDing any outcome with None gives 0.
        /// </summary>
        Any = VictoryEarly | VictoryTotal | DefeatEarly | DefeatTotal
    }

    public enum CombatTargetSource
    {
        None,
        Self,
        SelfRelative,
        Unit,
        UnitRelative,
        UnitBlackboard,
        UnitBlackboardRelative,
        State,
        Location,
        Volume
    }

    public enum CullingMode
    {
        None,
        Frustum
    }

    public struct DataBlockAreaIntegrity
    {
        public int i;
        public float v;
    }

    public struct DataBlockCombatStat
    {
        public string qualifier;
        public float value;
    }

    [Serializable]
    public struct DataBlockUIColorTest
    {
        /// <summary>
        /// ColorUsage(false) hides the alpha channel in the inspector's color picker, but the
        /// stored Color still has an alpha component.
        /// </summary>
        [ColorUsage (false)]
        public Color colorFromHsb;
        public float luminanceFromHsb;

        [ColorUsage (false)]
        public Color colorFromLch;
        public float luminanceFromLch;
    }

    public enum DictionaryEntryChangeFloat
    {
        Remove,
        Add,
        Set,
        Offset
    }

    /// <summary>
    /// The order differs from DictionaryEntryChangeFloat: Remove is 0 there but 1 here, and this
    /// enum has Bool where that one has Add, so values cannot be cast from one enum to the other.
    /// </summary>
    public enum DictionaryEntryChangeInt
    {
        Bool,
        Remove,
        Set,
        Offset
    }

    public enum DictionaryKeyDropdownType
    {
        Expression,
        Socket,
        SocketTag,
        Hardpoint,
        HardpointTag,
        Stat,
        ActionCustomInt,
        ActionCustomFloat,
        ActionCustomVector,
        ActionCustomString,
        PartCustomInt,
        PartCustomFloat,
        PartCustomVector,
        PartCustomString,
        UnitPresetTag,
        UnitGroupTag,
        ScenarioTag,
        AreaTag
    }

    public enum DictionaryValueDropdownType
    {
        Expression,
        Socket,
        Hardpoint,
        PartPreset,
        PartPresetForSocketKey,
        Subsystem,
        SubsystemForHardpointKey
    }
}
