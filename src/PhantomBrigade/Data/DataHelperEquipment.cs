using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Names, descriptions and icons of parts: the part's model is named after its named
    /// subsystem, and its equipment group is the main group of its preset.
    /// </summary>
    public static class DataHelperEquipment
    {
        public static string fallbackGroupName = "—";
        public static string fallbackGroupDesc = string.Empty;
        public static string fallbackGroupIcon = string.Empty;

        public static DataContainerEquipmentGroup GetEquipmentGroup(EquipmentEntity part)
        {
            if (part == null || !part.hasDataLinkPartPreset || part.dataLinkPartPreset.data == null)
                return null;

            string groupKey = part.dataLinkPartPreset.data.groupMainKey;
            if (string.IsNullOrEmpty(groupKey))
                return null;

            return DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(groupKey, false);
        }

        /// <summary>
        /// Name of the part's main group; the given fallback (or the default one) without a group.
        /// </summary>
        public static string GetEquipmentGroupName(EquipmentEntity part, string fallback = null)
        {
            var group = GetEquipmentGroup(part);
            if (group != null && !string.IsNullOrEmpty(group.textName))
                return group.textName;
            return fallback ?? fallbackGroupName;
        }

        public static string GetEquipmentGroupIcon(this EquipmentEntity part)
        {
            var group = GetEquipmentGroup(part);
            if (group != null && !string.IsNullOrEmpty(group.icon))
                return group.icon;
            return fallbackGroupIcon;
        }

        /// <summary>
        /// Name of the part's model: the text name of its primary activation subsystem, else of
        /// the first named subsystem by hardpoint. With fallbackToKey, a part with no named
        /// subsystem is named by its preset key.
        /// </summary>
        public static string GetPartModelName(EquipmentEntity part, bool fallbackToKey = false)
        {
            var subsystem = GetPartModelSubsystem(part);
            string name = subsystem?.dataLinkSubsystem.data.textNameProcessed?.s;
            if (!string.IsNullOrEmpty(name))
                return name;

            if (fallbackToKey && part != null && part.hasDataKeyPartPreset)
                return part.dataKeyPartPreset.s;

            return fallbackGroupName;
        }

        /// <summary>
        /// Name of the model a preset gives at a rating: the preset generates a part at that rating,
        /// the part is named as above, and the part and its subsystems are then destroyed.
        /// </summary>
        public static string GetPartModelName(DataContainerPartPreset preset, int rating, bool fallbackToKey)
        {
            var part = UnitUtilities.CreatePartEntityFromPreset(preset, 1f, 1f, 1, rating);
            if (part == null)
                return fallbackToKey && preset != null ? preset.key : fallbackGroupName;

            string name = GetPartModelName(part, fallbackToKey);
            var subsystems = EquipmentUtility.GetSubsystemsInPart(part);
            if (subsystems != null)
            {
                foreach (var subsystem in subsystems)
                    subsystem.isDestroyed = true;
            }
            part.isDestroyed = true;
            return name;
        }

        public static string GetPartModelDesc(EquipmentEntity part)
        {
            var subsystem = GetPartModelSubsystem(part);
            string desc = subsystem?.dataLinkSubsystem.data.textDescProcessed?.s;
            return !string.IsNullOrEmpty(desc) ? desc : fallbackGroupDesc;
        }

        private static EquipmentEntity GetPartModelSubsystem(EquipmentEntity part)
        {
            if (part == null || !part.isPart)
                return null;

            var subsystems = EquipmentUtility.GetSubsystemsInPart(part);
            if (subsystems == null || subsystems.Count == 0)
                return null;

            if (part.hasPrimaryActivationSubsystem)
            {
                var primary = IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID);
                if (IsNamed(primary))
                    return primary;
            }

            EquipmentEntity result = null;
            string hardpointResult = null;
            foreach (var subsystem in subsystems)
            {
                if (!IsNamed(subsystem))
                    continue;

                string hardpoint = subsystem.hasSubsystemParentPart ? subsystem.subsystemParentPart.hardpoint : string.Empty;
                if (result == null || string.CompareOrdinal(hardpoint, hardpointResult) < 0)
                {
                    result = subsystem;
                    hardpointResult = hardpoint;
                }
            }

            return result;
        }

        private static bool IsNamed(EquipmentEntity subsystem)
        {
            return subsystem != null && subsystem.hasDataLinkSubsystem && subsystem.dataLinkSubsystem.data != null &&
                !string.IsNullOrEmpty(subsystem.dataLinkSubsystem.data.textNameProcessed?.s);
        }
    }
}
