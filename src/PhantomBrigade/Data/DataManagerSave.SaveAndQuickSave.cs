/*
 * Converts overworld and equipment entities into saved data blocks and restores AI state from
 * them, and it also provides quick save and quick load console commands and the zip packing of a
 * save folder. DoSave stores the name in the shared static saveName, then calls SaveFromECS and
 * then SaveData. CreateSavedPart nests one CreateSavedSubsystem block per hardpoint, and the two
 * inventory helpers wrap these converters. SaveAIData and SaveAIStateMachine store the FSM name,
 * the state name and pending messages as delays relative to simulation time, and LoadAIData turns
 * these back into components, timed messages and a fallback FSM chosen from the role.
 * NewFormatSave builds the archive in the Temporary location, copies it into the save folder and
 * then deletes the filtered live files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using PhantomBrigade;
using PhantomBrigade.Functions;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;
using Sirenix.OdinInspector;
using Entitas;
using Unity.SharpZipLib.Zip;

namespace PhantomBrigade.Data
{
    public partial class DataManagerSave : MonoBehaviour
    {
        #region Saving
        /// <summary>
        /// Chooses which directory GetSavePath and GetSaveFolderPath resolve to. In this file,
        /// Temporary serves as scratch space for building and extracting the save archive.
        /// </summary>
        public enum SaveLocation
        {
            Normal, Internal, Reporter, Temporary
        }

        /// <summary>
        /// The order is fixed: the name goes into the shared static field, then ECS state is
        /// gathered with the autosave text key and index, then it is written to saveLocation. The
        /// null key and the index of -1 are passed through unchanged.
        /// </summary>
        public static void DoSave(string p_saveName, SaveLocation saveLocation = SaveLocation.Normal, string autosaveTextKey = null, int autosaveIndex = -1)
        {
            saveName = p_saveName;
            SaveFromECS(autosaveTextKey, autosaveIndex);
            SaveData(saveLocation);
        }

        /// <summary>
        /// Returns null for a null or non-part entity, and the inventory helper skips such results.
        /// A missing optional component is stored as -1, null or 0 rather than failing. Subsystems
        /// are keyed by their parent hardpoint, so Dictionary.Add throws if two subsystems report
        /// the same hardpoint.
        /// </summary>
        private static DataBlockSavedPart CreateSavedPart(EquipmentEntity part)
        {
            if (part == null || !part.isPart)
            {
                Debug.LogWarning("Failed to create saved part due to receiving null or non-part entity");
                return null;
            }

            // A NaN is logged and replaced by 1, which is full integrity, so it never reaches the
            // file. The barrier below gets the same treatment.
            float integrityNormalized = part.integrityNormalized.f;
            if (float.IsNaN(integrityNormalized))
            {
                Debug.LogError("Part " + IDUtility.ToLog(part) + " has NaN integrity, ignoring that value in save");
                integrityNormalized = 1f;
            }

            float barrierNormalized = part.barrierNormalized.f;
            if (float.IsNaN(barrierNormalized))
            {
                Debug.LogError("Part " + IDUtility.ToLog(part) + " has NaN barrier, ignoring that value in save");
                barrierNormalized = 1f;
            }

            DataBlockSavedPart partData = new DataBlockSavedPart();
            partData.version = EquipmentUtility.generationVersionExpected;
            partData.serial = part.hasSerial ? part.serial.i : -1;
            partData.rating = part.hasRating ? part.rating.i : -1;
            partData.level = part.hasLevel ? part.level.i : -1;
            // Falls back to the level just resolved: a part at level 3 with no levelOriginal
            // stores 3 for both. A part with neither component stores -1 for both.
            partData.levelOriginal = part.hasLevelOriginal ? part.levelOriginal.i : partData.level;
            partData.favorite = part.isFavorite;
            partData.preset = part.hasDataKeyPartPreset ? part.dataKeyPartPreset.s : null;
            partData.integrity = integrityNormalized;
            partData.barrier = barrierNormalized;
            // partBlueprint is read without a has-check, so every part entity saved here must
            // carry a blueprint.
            partData.sockets = part.partBlueprint.sockets;
            partData.hardpoints = part.partBlueprint.hardpoints;
            partData.livery = part.hasDataKeyEquipmentLivery ? part.dataKeyEquipmentLivery.s : null;
            partData.salvageable = part.isSalvageable;
            partData.inventoryAdded = part.isInventoryAddition;
            partData.charges = part.hasChargeCount ? part.chargeCount.i : 0;
            var subsystems = EquipmentUtility.GetSubsystemsInPart(part);
            // Presized to the subsystem count, since each subsystem adds exactly one entry.
            partData.systems = new Dictionary<string, DataBlockSavedSubsystem>(subsystems.Count);

            foreach (var subsystem in subsystems)
            {
                string hardpoint = subsystem.subsystemParentPart.hardpoint;
                var subsystemData = CreateSavedSubsystem(subsystem);
                partData.systems.Add(hardpoint, subsystemData);
            }

            return partData;
        }

        /// <summary>
        /// Optional serial and livery fall back to -1 and null. dataKeySubsystem is read
        /// unconditionally, so every subsystem entity needs that key.
        /// </summary>
        private static DataBlockSavedSubsystem CreateSavedSubsystem(EquipmentEntity subsystem)
        {
            if (subsystem == null || !subsystem.isSubsystem)
            {
                Debug.LogWarning("Failed to create saved subsystem due to receiving null or non-subsystem entity");
                return null;
            }

            DataBlockSavedSubsystem ssData = new DataBlockSavedSubsystem();
            ssData.serial = subsystem.hasSerial ? subsystem.serial.i : -1;
            ssData.blueprint = subsystem.dataKeySubsystem.s;
            ssData.livery = subsystem.hasDataKeyEquipmentLivery ? subsystem.dataKeyEquipmentLivery.s : null;
            ssData.destroyed = subsystem.isWrecked;
            ssData.fused = subsystem.isFused;
            ssData.salvageable = subsystem.isSalvageable;
            ssData.inventoryAdded = subsystem.isInventoryAddition;
            ssData.favorite = subsystem.isFavorite;

            return ssData;
        }

        /// <summary>
        /// Returns null when the entity has no pilot group. Otherwise it returns one block per
        /// description, in the group's order.
        /// </summary>
        private static List<DataBlockVirtualPilots> CreatedSavedVirtualPilots(PersistentEntity entityPersistent)
        {
            if (!entityPersistent.hasVirtualPilotGroup)
                return null;

            var groupDescriptions = new List<DataBlockVirtualPilots>();

            foreach (var virtualPilot in entityPersistent.virtualPilotGroup.descriptions)
            {
                var virtualPilotData = new DataBlockVirtualPilots(virtualPilot);
                groupDescriptions.Add(virtualPilotData);
            }

            return groupDescriptions;
        }

        /// <summary>
        /// Returns null both for a non-inventory entity and for an empty inventory. An empty list
        /// results only when every part fails conversion.
        /// </summary>
        private static List<DataBlockSavedPart> CreatedSavedPartInventory(PersistentEntity entityPersistent)
        {
            if (!entityPersistent.isEquipmentInventory)
                return null;

            var parts = EquipmentUtility.GetPartsInInventory(entityPersistent);

            if (parts.Count == 0)
                return null;

            var partsData = new List<DataBlockSavedPart>();

            foreach (var part in parts)
            {
                var partData = CreateSavedPart(part);
                if (partData != null)
                {
                    partsData.Add(partData);
                }
            }

            return partsData;
        }

        /// <summary>
        /// Follows the same null rules as the part inventory: null when there is no inventory or no
        /// subsystems, and an empty list only when every conversion fails.
        /// </summary>
        private static List<DataBlockSavedSubsystem> CreatedSavedSubsystemInventory(PersistentEntity entityPersistent)
        {
            if (!entityPersistent.isEquipmentInventory)
                return null;

            var subsystems = EquipmentUtility.GetSubsystemsInInventory(entityPersistent);

            if (subsystems.Count == 0)
                return null;

            var subsystemsData = new List<DataBlockSavedSubsystem>();

            foreach (var subsystem in subsystems)
            {
                var subsystemData = CreateSavedSubsystem(subsystem);
                if (subsystemData != null)
                {
                    subsystemsData.Add(subsystemData);
                }
            }

            return subsystemsData;
        }

        /// <summary>
        /// Clears nothing directly. It only replaces the pop-request component with the "mainmenu"
        /// target, and whatever handles that request does the rest.
        /// </summary>
        public static void ClearECS()
        {
            Contexts.sharedInstance.game.ReplaceGameControllerStatePopRequest("mainmenu");
        }

        #endregion

        #region Loading
        /// <summary>
        /// Restores components only where saved data exists. The FSM is restored only if its name
        /// resolves and its state name maps to a valid ID. Otherwise the patrol or convoy role
        /// supplies a fallback FSM. When resetFriendlyState is set, entities linked to a "Phantoms"
        /// persistent entity have their state cleared to InvalidID.
        /// </summary>
        private static void LoadAIData(DataContainerSavedOverworldEntity sourceData, OverworldEntity targetEntity, bool resetFriendlyState)
        {
            var aiData = sourceData.aiData;

            if (aiData.dataBlackboardFloat != null)
            {
                // Both maps are copied into new dictionaries, so the component does not share the
                // saved block's collections. Only the float map is null-checked.
                targetEntity.ReplaceAgentDataBlackboard(new Dictionary<string, float>(aiData.dataBlackboardFloat), new Dictionary<string, Vector3>(aiData.dataBlackboardVector));
            }

            if (!string.IsNullOrEmpty(aiData.currentOrder))
            {
                targetEntity.ReplaceCurrentAIOrder(aiData.currentOrder);
            }

            if (!string.IsNullOrEmpty(aiData.previousOrder))
            {
                targetEntity.ReplacePreviousAIOrder(aiData.previousOrder);
            }

            // Stays empty for response and assault, so those roles have no fallback FSM later. For
            // them, a missing FSM only produces the warning below.
            string roleDefault = "";
            if (!string.IsNullOrEmpty(aiData.role))
            {
                // An unrecognised role string sets no squad flag and leaves roleDefault empty.
                switch (aiData.role)
                {
                    case "patrol":
                    {
                        targetEntity.isPatrolSquad = true;
                        roleDefault = "patrol";
                        break;
                    }

                    case "response":
                    {
                        targetEntity.isResponseSquad = true;
                        break;
                    }

                    case "convoy":
                    {
                        targetEntity.isConvoySquad = true;
                        roleDefault = "convoy";
                        break;
                    }

                    case "assault":
                    {
                        targetEntity.isAssaultSquad = true;
                        break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(aiData.fsmName))
            {
                var fsmRef = DataHelperOverworldFSM.GetFSM(aiData.fsmName);
                if (fsmRef != null)
                {
                    // The saved state is a name, so saves do not depend on numeric state IDs. An
                    // unknown name yields an invalid ID, and then no FSM is set here.
                    var stateRef = fsmRef.StateNameToId(aiData.fsmState);
                    if (FastFSM.IsValidID(stateRef))
                    {
                        targetEntity.ReplaceAgentStateMachine(fsmRef, stateRef, 0);
                        if (aiData.fsmMessages != null)
                        {
                            var fsmMessages = aiData.fsmMessages;
                            int fsmMessageCount = fsmMessages.Count;

                            for (int i = 0; i < fsmMessageCount; i++)
                            {
                                var eventInfo = fsmMessages[i];
                                if (eventInfo.timer <= 0f)
                                {
                                    // Messages with no timer or with a timer that's passed are queued immediately
                                    OverworldFSMUtil.QueueMessage(targetEntity, eventInfo.msg, eventInfo.stateSpecific);
                                }
                                else
                                {
                                    // The saved timer is the remaining delay, so a message saved
                                    // 2.5 seconds before it was due is scheduled 2.5 seconds from
                                    // now.
                                    OverworldFSMUtil.TimedMessage(targetEntity, eventInfo.msg, eventInfo.timer);
                                }
                            }
                        }
                    }
                }
            }

            // Runs both when no FSM was saved and when the saved FSM or state could not be
            // resolved.
            if (!targetEntity.hasAgentStateMachine)
            {
                if (string.IsNullOrEmpty(roleDefault))
                {
                    Debug.LogWarning("LoadAIData: attempted to use role as fallback for missing FSM, but failed. Role: " + aiData.role + " | Entity: " + IDUtility.ToLog(targetEntity));
                }
                else
                {
                    var fsmRef = DataHelperOverworldFSM.GetFSM(roleDefault);
                    // The role name doubles as the FSM name. InvalidID means no saved state is
                    // selected.
                    targetEntity.ReplaceAgentStateMachine(fsmRef, FastFSM.InvalidID, 0);
                }
            }

            if (resetFriendlyState && targetEntity.hasAgentStateMachine)
            {
                var persistentEntityLinked = IDUtility.GetLinkedPersistentEntity(targetEntity);
                if (persistentEntityLinked != null && persistentEntityLinked.hasFaction)
                {
                    // Keeps the same FSM but drops the restored state, so the saved state of
                    // player-faction squads is not reused.
                    if (persistentEntityLinked.faction.s == "Phantoms")
                    {
                        var fsm = targetEntity.agentStateMachine.stateMachine;
                        targetEntity.ReplaceAgentStateMachine(fsm, FastFSM.InvalidID, 0);
                    }
                }
            }
        }

        /// <summary>
        /// The DataBlockAI is created and attached before anything else, so every saved entity has
        /// one, even with no AI components. Role flags are checked in a fixed priority order, and
        /// only the first match is stored.
        /// </summary>
        private static void SaveAIData(OverworldEntity sourceEntity, DataContainerSavedOverworldEntity targetData)
        {
            DataBlockAI aiData = new DataBlockAI();
            targetData.aiData = aiData;

            SaveAIStateMachine(sourceEntity, aiData);

            if (sourceEntity.hasCurrentAIOrder)
            {
                aiData.currentOrder = sourceEntity.currentAIOrder.behaviorKey;
            }

            if (sourceEntity.hasPreviousAIOrder)
            {
                aiData.previousOrder = sourceEntity.previousAIOrder.behaviorKey;
            }

            if (sourceEntity.hasAgentDataBlackboard)
            {
                // Sort the blackboard dictionaries before serializing
                aiData.dataBlackboardFloat = new SortedDictionary<string, float>(sourceEntity.agentDataBlackboard.floatData);
                // Both maps are copied only when the component exists. Otherwise both stay unset,
                // which matches the null check LoadAIData makes on the float map.
                aiData.dataBlackboardVector = new SortedDictionary<string, Vector3>(sourceEntity.agentDataBlackboard.vectorData);
            }

            if (sourceEntity.hasAgentEntityBlackboard)
            {
                // Replace entity IDs with entity names for saving and referenced in-text
                SortedDictionary<string, string> entityBlackboardNames = new SortedDictionary<string, string>();
                foreach (var kvp in sourceEntity.agentEntityBlackboard.entityData)
                {
                    // This can even include persistent entities because of how they can be spawned and linked
                    var linkedEntity = IDUtility.GetOverworldEntity(kvp.Value);
                    // Entries whose entity is missing, destroyed or unnamed are dropped without a
                    // log, so the saved map can be smaller than the live one.
                    if (linkedEntity != null && !linkedEntity.isDestroyed && linkedEntity.hasNameInternal)
                    {
                        entityBlackboardNames.Add(kvp.Key, linkedEntity.nameInternal.s);
                    }
                }
                aiData.entityBlackboardNames = entityBlackboardNames;
            }

            // Priority is convoy, then response, then patrol, then assault. An entity flagged both
            // convoy and patrol is saved as "convoy" and loads with only isConvoySquad set.
            if (sourceEntity.isConvoySquad)
            {
                aiData.role = "convoy";
            }
            else if (sourceEntity.isResponseSquad)
            {
                aiData.role = "response";
            }
            else if (sourceEntity.isPatrolSquad)
            {
                aiData.role = "patrol";
            }
            else if (sourceEntity.isAssaultSquad)
            {
                aiData.role = "assault";
            }
        }

        /// <summary>
        /// Without a state machine, the FSM fields stay unset and no messages are stored. Messages
        /// are stored only when the overworld context has a message component. Timed messages are
        /// appended before pending ones.
        /// </summary>
        private static void SaveAIStateMachine(OverworldEntity sourceEntity, DataBlockAI ai)
        {
            if (!sourceEntity.hasAgentStateMachine)
                return;

            var stateMachineC = sourceEntity.agentStateMachine;
            if (stateMachineC.stateMachine == null)
                return;

            ai.fsmName = stateMachineC.stateMachine.Name;
            // The current state ID is stored as its name, which LoadAIData maps back through
            // StateNameToId.
            ai.fsmState = stateMachineC.stateMachine.StateIdToName(stateMachineC.currentStateId);

            var overworld = Contexts.sharedInstance.overworld;
            if (!overworld.hasStateMachineMessages)
                return;

            // Created before filtering, so this list can stay empty when no message belongs to
            // this entity.
            ai.fsmMessages = new List<DataBlockFSMMessage>();

            foreach (var msgInfo in overworld.stateMachineMessages.messagesTimed)
            {
                SaveAIStateMachineMessage(overworld, sourceEntity, stateMachineC, msgInfo, ai);
            }

            foreach (var msgInfo in overworld.stateMachineMessages.messagesToAdd)
            {
                SaveAIStateMachineMessage(overworld, sourceEntity, stateMachineC, msgInfo, ai);
            }
        }

        /// <summary>
        /// Messages are kept in a context-wide list, so each one is checked against this entity's
        /// ID and the current state generation. Messages that fail this check are not saved.
        /// </summary>
        private static void SaveAIStateMachineMessage(OverworldContext overworld, OverworldEntity sourceEntity, AgentStateMachine stateMachineC, StateMachineMessages.MessageInfo msgInfo, DataBlockAI ai)
        {
            bool valid = msgInfo.CheckIsMessageValid(sourceEntity.id.id, stateMachineC.stateGenId);
            if (!valid)
                return;

            var eventInfo = new DataBlockFSMMessage();
            // Stores the delay relative to now. A timestamp of 105 at simulation time 100 saves 5,
            // and a timestamp of 98 saves -2, which LoadAIData queues immediately.
            eventInfo.timer = msgInfo.timestamp - overworld.simulationTime.f;
            eventInfo.msg = msgInfo.msg;
            eventInfo.stateSpecific = msgInfo.IsStateSpecific;
            ai.fsmMessages.Add(eventInfo);
        }

        /// <summary>
        /// Writes the link in both directions by entity ID, so both entities must already have an
        /// id component.
        /// </summary>
        private static void LinkEntities(OverworldEntity overworldEntity, PersistentEntity persistentEntity)
        {
            overworldEntity.ReplaceContextLinkPersistent(persistentEntity.id.id);
            persistentEntity.ReplaceContextLinkOverworld(overworldEntity.id.id);
        }

        /// <summary>
        /// Restores position and rotation, with rotation rebuilt from the saved Euler angles.
        /// Facing is not restored but always set to Vector3.forward, and the unchecked-position and
        /// rotate-to-facing flags are raised.
        /// </summary>
        private static void SetOverworldTransform(OverworldEntity overworldEntity, DataBlockTransform transformData)
        {
            overworldEntity.ReplacePosition(transformData.position);
            overworldEntity.ReplaceRotation(Quaternion.Euler(transformData.rotation));
            overworldEntity.ReplaceFacing(Vector3.forward);
            overworldEntity.isPositionUnchecked = true;
            overworldEntity.isRotateToFacing = true;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Console command that saves under the fixed name "autosave_quicksave" in the Normal
        /// location, with a quick-save display key and the default index of -1. When CanSave(true)
        /// fails, it only logs a warning.
        /// </summary>
        [QFSW.QC.Command]
        public static void QuickSave()
        {
            if (CanSave(true))
            {
                DoSave("autosave_quicksave", DataManagerSave.SaveLocation.Normal, "save_name_quicksave");
            }
            else
            {
                Debug.LogWarning("Could not Quick Save");
            }
        }
        
        /// <summary>
        /// Console command that loads the same fixed save name. Its completion callback waits 10
        /// frames before asking the loading background view to exit.
        /// </summary>
        [QFSW.QC.Command]
        public static void QuickLoad()
        {
            DataHelperLoading.TryLoading("autosave_quicksave", DataManagerSave.SaveLocation.Normal, () =>
            {
                Co.DelayFrames(10, () =>
                {
                    CIViewBackgroundLoading.ins.TryExit();
                });
            });
        }

        ///<summary> Contents of the save folder are moved to a temporary save and packed into a zip. All files in PhantomBrigade/Configs/Saves are then deleted in the target save. </summary>
        private static void NewFormatSave(string savePath)
        {

            try
            {
                // Records in the shared containZip field whether an archive already existed at
                // this path, then deletes it before a new one is built.
                containZip = File.Exists(savePath + zipFolderName);
                if (containZip)
                    File.Delete(savePath + zipFolderName);
                //Zip all data to the new format
                string temporarySavePath = GetSavePath(SaveLocation.Temporary);
                // The Exists check that follows still guards the packing step in case the
                // directory was not created.
                if(!Directory.Exists(temporarySavePath))
                    Directory.CreateDirectory(temporarySavePath);

                if (Directory.Exists(temporarySavePath))
                {
                    //Create empty directories
                    Zip.CreateEmptyDirectories = true;
                    // The archive is built in the temporary folder, outside savePath, which is the
                    // folder being packed.
                    string zipPath = temporarySavePath + zipFolderName;
                    Zip.CreateZip(zipPath, savePath, true, "-metadata.yaml");
                    if (File.Exists(zipPath))
                    {
                        // Copies over any existing file of the same name. After the copy, the
                        // whole temporary save folder is removed recursively.
                        File.Copy(zipPath, savePath + "/" + zipFolderName, true);
                        Directory.Delete(GetSaveFolderPath(SaveLocation.Temporary), true);
                    }
                    else
                        Debug.LogError("Unable to create temp save zip");

                }
                else
                    Debug.LogError("Unable to create temp save directory");
			}
			catch (Exception e)
			{
                // Exceptions are logged and not rethrown; the live save files are kept, since no
                // archive holds them.
                Debug.LogException(e);
                return;
			}

            //Delete all files in the live save directory
            DirectoryInfo targetDirectory = new DirectoryInfo(savePath);
            DirectoryInfo[] childDirectoryList = targetDirectory.GetDirectories();
            FileInfo[] childFiles = targetDirectory.GetFiles();
            UtilitiesYAML.DeleteData(childDirectoryList, childFiles, fileFilters, false);
        }

        /// <summary>
        /// Extracts the archive stored in savePath into the Temporary location and returns that
        /// location, so callers read the unpacked files from there. CreateDirectory does nothing if
        /// the folder already exists.
        /// </summary>
        private static string GetTemporaryExtractedDataPath(string savePath)
        {
            string zipPath = savePath + "/" + zipFolderName;
            string tempPath = GetSavePath(SaveLocation.Temporary);
            Directory.CreateDirectory(tempPath);
            Zip.ExtractZip(zipPath, tempPath, "");
            return tempPath;
        }

        #endregion
    }
}
