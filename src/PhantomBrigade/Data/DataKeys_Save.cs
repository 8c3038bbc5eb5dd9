/*
 * Constants for saving and loading: the expected format and world generation numbers, internal
 * save names for the tutorial and quick starts, and the keys written into save metadata.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public static class SaveConstants
    {
        /// <summary>
        /// These are const fields, so their numbers are copied into every assembly compiled against
        /// them, and a change only reaches code rebuilt afterwards.
        /// </summary>
        public const int formatExpected = 3;

        public const int worldGenerationVersion = 6;

        public const string saveKeyNGTutorial = "save_internal_newgame";
        public const string saveKeyNGQuick = "save_internal_quickstart";
    }

    public static class SaveMetadataKeys
    {
        public const string state = "state";
        public const string timeInGame = "timeInGame";
        public const string provinceCurrent = "provinceCurrent";
        public const string provincesControlled = "provincesControlled";
        public const string level = "level";
        public const string units = "units";
        public const string pilots = "pilots";
        public const string parts = "parts";
        public const string subsystems = "subsystems";
        public const string supplies = "supplies";
        public const string lastExperimentalBuild = "lastExperimentalBuild";
        public const string buildType = "buildType";
    }
}
