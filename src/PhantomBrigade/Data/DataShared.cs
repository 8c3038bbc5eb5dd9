/*
 * Shared enums, key sets and interfaces used across data definitions: target sort orders, input
 * action kinds, check modes and severities, relationships, text export modes and duration sources.
 * Also holds contracts for custom data lookup, tagging, generated instances, area volume and
 * location selection, multi-linker editing and guidance evaluated over time.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public enum TargetSortMode
    {
        None,
        Distance,
        DistanceInv,
        Dot,
        DotInv,
        Random
    }

    public enum InputActionType
    {
        ButtonPositive,
        /// <summary>
        /// Another name for ButtonPositive: a plain button drives the action's positive pole.
        /// </summary>
        Button = ButtonPositive,
        /// <summary>
        /// Auto-numbering continues from the alias Button, which equals 0, so ButtonNegative is 1
        /// and Axis is 2.
        /// </summary>
        ButtonNegative,
        Axis,
    }

    public enum EntityCheckMethod
    {
        RequireAll,
        RequireOne
    }

    public enum EntityCheckSeverity
    {
        /// <summary>
        /// Values are explicit and rise with severity, so numeric comparison orders checks from
        /// Hint at 0 to Critical at 2.
        /// </summary>
        Critical = 2,
        Warning = 1,
        Hint = 0,

        /// <summary>
        /// Another name for Hint, the lowest level, as the check views name it.
        /// </summary>
        Info = Hint,
    }

    public enum IntCheckMode
    {
        /// <summary>
        /// Bool is value 0, the default for an unset field; the comparisons follow, with NonEqual
        /// last at 6.
        /// </summary>
        Bool,
        Less,
        LessEqual,
        Equal,
        GreaterEqual,
        Greater,
        NonEqual
    }

    public enum FloatCheckMode
    {
        /// <summary>
        /// Unlike the int modes, float checks offer only strict less and greater plus rough
        /// equality and inequality, with no exact or inclusive option.
        /// </summary>
        Less,
        RoughlyEqual,
        Greater,
        RoughlyNonEqual
    }

    public enum Relationships
    {
        unknown,
        neutral,
        friendly,
        hostile
    }

    public enum TrackType
    {
        Primary,
        Secondary,
        Double,
    }

    public enum UIColorType
    {
        Main,
        Hover,
        Press,
        Lock,
    }

    public static class UnitCompositeEventTypes
    {
        public const string legLiftoff = "leg_liftoff";
        public const string legContact = "leg_contact";
    }

    public static class PartEventsAction
    {
        public const string OnActionStart = "on_action_start";
        public const string OnActionEnd = "on_action_end";
    }

    /// <summary>
    /// Lookup interface over keyed custom data split into flags, ints, floats and strings, each
    /// with its own key enumeration.
    /// </summary>
    public interface ICustomDataProvider
    {
        string GetKey();

        bool IsFlagPresent(string key);
        /// <summary>
        /// The fallback parameters default to 0, 0 and null, so callers that omit them pass those
        /// values.
        /// </summary>
        bool TryGetInt(string key, out int result, int fallback = 0);
        bool TryGetFloat(string key, out float result, float fallback = 0);
        bool TryGetString(string key, out string result, string fallback = null);

        IEnumerable<string> GetFlagKeys();
        IEnumerable<string> GetIntKeys();
        IEnumerable<string> GetFloatKeys();
        IEnumerable<string> GetStringKeys();
    }

    public interface IDataContainerTagged
    {
        HashSet<string> GetTags(bool processed);
        bool IsHidden();
    }

    public interface IDataContainerKeyReplacementWarning
    {
        void KeyReplacementWarning();
    }

    public interface IDataContainerGenerationCustom
    {
        DataContainer GetGeneratedInstance();
    }

    public static class TextKeysUIUnitInfo
    {
        public const string pilotMissingCallsign = "pilotMissingCallsign";
        public const string pilotMissingName = "pilotMissingName";
    }

    public interface IDataBlockAreaVolumeProvider
    {
        /// <summary>
        /// Both area providers receive the occupied keys and a sorted key-to-key map, and report
        /// one chosen key through the out parameter together with a success flag.
        /// </summary>
        bool TryGetVolumeData(HashSet<string> keysOccupied, SortedDictionary<string, string> stateVolumes, out string volumeKey);
    }

    public interface IDataBlockAreaLocationProvider
    {
        bool TryGetLocationData(string stateKeyResolved, HashSet<string> keysOccupied, SortedDictionary<string, string> stateLocations, out string locationKey);
    }

    public interface IDataMultiLinker
    {
        bool IsUsingDirectories();
        bool IsDisplayIsolated();
        DataContainer GetDisplayIsolatedOverride();
        GameObject GetObject();
        void SelectObject();
        string GetFilter();
        void SetFilter(bool filterUsed, string filter, bool filterExact);
        void SaveDataLocal();
        void LoadDataLocal();
        void CreateEntry(string key);
    }

    public enum TextSectorExportMode
    {
        None,
        LinePerKeySimple,
        LinePerKeySplit,
        Collection
    }

    /// <summary>
    /// Shares its first three members and their values with TextSectorExportMode; only value 3
    /// differs, LinePerGroup here and Collection there.
    /// </summary>
    public enum TextSectorExportModeOld
    {
        None,
        LinePerKeySimple,
        LinePerKeySplit,
        LinePerGroup
    }

    /// <summary>
    /// Members are numbered from 0, so Default is 4; a zeroed field holds Variable, not Default.
    /// </summary>
    public enum DurationType
    {
        Variable,
        Data,
        Equipment,
        UnitStat,

        /// <summary>
        /// A fixed duration of one second.
        /// </summary>
        Default
    }

    public enum ModFolderType
    {
        User,
        Application,
        Workshop
    }

    public interface IDataBlockGuidanceInput
    {
        float Evaluate(float timeNormalized);
    }
}
