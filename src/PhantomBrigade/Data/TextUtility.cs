using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Names of units, pilots and overworld entities. Entities store indexes into text
    /// collections of the text library (found by collection tag) plus an optional override text,
    /// so names follow the current localization; the override, when set, wins.
    /// </summary>
    public static class TextUtility
    {
        public const string tagPilotNamesGiven = "pilot_names_given";
        public const string tagPilotNamesFamily = "pilot_names_family";
        public const string tagPilotCallsigns = "pilot_names_callsigns";
        public const string tagPilotBios = "pilot_bios";
        public const string tagUnitNames = "unit_names";

        /// <summary>
        /// Unit serial numbers are drawn from 1 up to this value.
        /// </summary>
        public const int unitSerialMax = 99;

        /// <summary>
        /// The unit's override name, else its name and serial, e.g. "Heron-07".
        /// </summary>
        public static string GetUnitIdentificationText(PersistentEntity unit)
        {
            if (unit == null || !unit.hasUnitIdentification)
                return string.Empty;

            var identification = unit.unitIdentification;
            if (!string.IsNullOrEmpty(identification.nameOverride))
                return identification.nameOverride;
            return GetUnitIdentificationText(identification.nameSerial, identification.nameIndex);
        }

        public static string GetUnitIdentificationText(int nameSerial, int nameIndex)
        {
            string name = GetEntry(tagUnitNames, nameIndex);
            if (nameSerial < 0)
                return name;
            return name + "-" + nameSerial.ToString("00");
        }

        /// <summary>
        /// A random serial and a random index into the unit names; the index is -1 when the
        /// library has no unit names.
        /// </summary>
        public static void GetRandomUnitIdentification(out int nameSerial, out int nameIndex)
        {
            nameSerial = Random.Range(1, unitSerialMax + 1);
            nameIndex = GetRandomIndex(tagUnitNames);
        }

        /// <summary>
        /// Gives the unit a new random name, dropping any override and keeping its role.
        /// </summary>
        public static void AssignRandomUnitIdentification(PersistentEntity unit)
        {
            if (unit == null)
                return;

            GetRandomUnitIdentification(out int nameSerial, out int nameIndex);
            string role = unit.hasUnitIdentification ? unit.unitIdentification.role : null;
            unit.ReplaceUnitIdentification(nameSerial, nameIndex, null, role);
        }

        /// <summary>
        /// The pilot's full name and callsign, each from its override when set, else from the
        /// stored indexes.
        /// </summary>
        public static void GetPilotIdentificationText(PersistentEntity pilot, out string name, out string callsign)
        {
            name = string.Empty;
            callsign = string.Empty;
            if (pilot == null || !pilot.hasPilotIdentification)
                return;

            var identification = pilot.pilotIdentification;
            name = !string.IsNullOrEmpty(identification.nameOverride) ?
                identification.nameOverride :
                GetPilotNameTextFromIndexes(identification.nameIndexPrimary, identification.nameIndexSecondary);
            callsign = !string.IsNullOrEmpty(identification.callsignOverride) ?
                identification.callsignOverride :
                GetPilotCallsignTextFromIndex(identification.callsignIndex);
        }

        /// <summary>
        /// The pilot's callsign: its override when set, else the stored index's text.
        /// </summary>
        public static string GetPilotCallsignText(this PersistentEntity pilot)
        {
            GetPilotIdentificationText(pilot, out _, out string callsign);
            return callsign;
        }

        /// <summary>
        /// Given and family name joined with a space.
        /// </summary>
        public static string GetPilotNameTextFromIndexes(int indexPrimary, int indexSecondary)
        {
            string given = GetEntry(tagPilotNamesGiven, indexPrimary);
            string family = GetEntry(tagPilotNamesFamily, indexSecondary);
            if (string.IsNullOrEmpty(given))
                return family;
            if (string.IsNullOrEmpty(family))
                return given;
            return given + " " + family;
        }

        public static string GetPilotCallsignTextFromIndex(int index)
        {
            return GetEntry(tagPilotCallsigns, index);
        }

        public static string GetPilotBuiltinBioFromIndex(int index)
        {
            return GetEntry(tagPilotBios, index);
        }

        /// <summary>
        /// Random indexes into the given names, the family names and the callsigns; -1 for a
        /// collection the library lacks.
        /// </summary>
        public static void GetRandomPilotIdentificationIndexes(out int indexPrimary, out int indexSecondary, out int indexCallsign)
        {
            indexPrimary = GetRandomIndex(tagPilotNamesGiven);
            indexSecondary = GetRandomIndex(tagPilotNamesFamily);
            indexCallsign = GetRandomIndex(tagPilotCallsigns);
        }

        /// <summary>
        /// A random index into the names of an identifier group (the tag of its text collection);
        /// -1 when the group has no names.
        /// </summary>
        public static int GetRandomOverworldEntityIdentificationFromGroup(string group)
        {
            return GetRandomIndex(group);
        }

        /// <summary>
        /// The entity's own name (its name from the blueprint's identifier group with its serial,
        /// e.g. "Alder 3", or the blueprint name when the group has no names) and the name of its
        /// kind from the blueprint.
        /// </summary>
        public static void GetOverworldEntityIdentificationText(OverworldEntity entity, out string textName, out string textType)
        {
            textName = string.Empty;
            textType = string.Empty;
            if (entity == null)
                return;

            DataContainerOverworldEntityBlueprint blueprint = entity.hasDataLinkOverworldEntityBlueprint ? entity.dataLinkOverworldEntityBlueprint.data : null;
            textType = blueprint?.textNameProcessed?.s ?? string.Empty;

            int nameIndex = entity.hasObjectIdentification ? entity.objectIdentification.nameIndex : -1;
            int nameSerial = entity.hasObjectIdentification ? entity.objectIdentification.nameSerial : -1;

            string name = GetEntry(blueprint?.textIdentifierGroupProcessed, nameIndex);
            if (string.IsNullOrEmpty(name))
                name = textType;
            textName = nameSerial >= 0 ? (name + " " + nameSerial).Trim() : name;
        }

        private static string GetEntry(string tag, int index)
        {
            List<string> collection = DataManagerText.GetTextCollectionByTag(tag);
            return UtilityMath.IsValidIndex(index, collection) ? collection[index] : string.Empty;
        }

        private static int GetRandomIndex(string tag)
        {
            List<string> collection = DataManagerText.GetTextCollectionByTag(tag);
            return collection != null && collection.Count > 0 ? Random.Range(0, collection.Count) : -1;
        }
    }
}
