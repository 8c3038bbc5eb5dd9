using System;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Yields the output of the workshop project the action carries, as built with its variants,
    /// to the inventory of the action's owner: each part output (its preset, else one its tags
    /// select) at the project's rating and the workshop's level, each subsystem output (by tags
    /// when it uses them, else its key), each unit output (its preset, at a rating rolled on its
    /// quality table, else the project's) under the owner, and the resource outputs. New parts and
    /// subsystems are marked as inventory additions.
    /// </summary>
    [Serializable]
    public class WorkshopProjectOutput : IOverworldActionFunction
    {
        public void Run(OverworldActionEntity source)
        {
            if (source == null || !source.hasPayloadWorkshopProject)
                return;

            var payload = source.payloadWorkshopProject;
            var project = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(payload.projectKey, false);
            var owner = IDUtility.GetLinkedPersistentEntity(IDUtility.GetOverworldActionOwner(source));
            if (project == null || owner == null)
            {
                Debug.LogWarning($"Workshop action {source.ToLog()}: project {payload.projectKey} or the action's owner not found, nothing is yielded");
                return;
            }

            var processed = new DataBlockWorkshopProjectProcessed();
            WorkshopUtility.ProcessProject(processed, project, payload.variantPrimaryKey, payload.variantSecondaryKey);
            int level = WorkshopUtility.GetWorkshopOutputLevel();

            foreach (var output in processed.outputParts)
            {
                string key = DataMultiLinker<DataContainerPartPreset>.GetEntry(output.key, false) != null ? output.key :
                    DataMultiLinker<DataContainerPartPreset>.data.GetKeysWithTags(output.tags, true, false, true, 0).GetRandomEntry();
                for (int i = 0; key != null && i < output.count; i++)
                    EquipmentUtility.AttachPartToInventory(UnitUtilities.CreatePartEntityFromPreset(key, 1f, 1f, level, processed.rating), owner, true);
            }

            foreach (var output in processed.outputSubsystems)
            {
                string key = output.tagsUsed ? DataMultiLinker<DataContainerSubsystem>.data.GetKeysWithTags(output.tags, true, false, true, 0).GetRandomEntry() :
                    DataMultiLinker<DataContainerSubsystem>.GetEntry(output.key, false) != null ? output.key : null;
                for (int i = 0; key != null && i < output.count; i++)
                    EquipmentUtility.AttachSubsystemToInventory(UnitUtilities.CreateSubsystemEntity(key), owner, true);
            }

            foreach (var output in processed.outputUnits)
            {
                var preset = DataMultiLinker<DataContainerUnitPreset>.GetEntry(output.key, false);
                if (preset == null)
                    continue;
                var qualityTable = DataMultiLinker<DataContainerQualityTable>.GetEntry(output.qualityTable, false);
                var branch = DataMultiLinker<DataContainerOverworldFactionBranch>.GetEntry(output.factionBranch, false);
                int quality = qualityTable != null ? qualityTable.RollRandomQuality() : processed.rating;
                UnitUtilities.CreatePersistentUnit(preset, null, level, owner.nameInternal.s, branch, null, quality, false, null);
            }

            if (project.outputResources != null)
            {
                foreach (var output in project.outputResources)
                {
                    if (output != null && !string.IsNullOrEmpty(output.key))
                        EquipmentUtility.ModifyResourceInInventory(owner, output.key, output.amount);
                }
            }
        }
    }
}
