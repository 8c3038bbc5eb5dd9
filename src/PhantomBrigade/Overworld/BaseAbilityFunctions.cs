/*
 * Static hooks for the player base's overworld abilities. They are grouped per ability as an
 * unlock check, an availability check and an activation handler that returns whether it acted. The
 * checks read the player base's overworld and persistent entities, its event memory, installed
 * base parts and inventory counts, and most return false when the base entity they need is
 * missing. Handlers act on the world directly: stopping and pausing, creating action or drone
 * entities, switching movement mode, or installing a timed part. After spending an item, the drone
 * and rain sensor handlers set both base-ability refresh flags on the overworld context so
 * unlocked and available states are evaluated again.
 */
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld
{
    public static class BaseAbilityFunctions
    {
        public static bool IsStopAvailable()
        {
            OverworldEntity contextOverworldPlayerBase = IDUtility.playerBaseOverworld;
            if (contextOverworldPlayerBase == null)
                return false;

            // Stop is offered only while the base has a path component to cancel.
            return contextOverworldPlayerBase.hasPath;
        }

        public static bool OnStop()
        {
            OverworldEntity contextOverworldPlayerBase = IDUtility.playerBaseOverworld;
            if (contextOverworldPlayerBase == null)
                return false;

            OverworldUtility.StopMovement(contextOverworldPlayerBase);
            // Besides clearing the path, a time scale of 0 stops the overworld simulation clock,
            // so stopping also pauses until something raises the scale again.
            Contexts.sharedInstance.overworld.ReplaceSimulationTimeScale(0f);
            return true;
        }

        public static bool IsCloakUnlocked()
        {
            PersistentEntity contextPersistentPlayerBase = IDUtility.playerBasePersistent;
            if (contextPersistentPlayerBase == null)
                return false;

            SortedDictionary<string, float> eventMemory = (contextPersistentPlayerBase.hasEventMemory) ? (contextPersistentPlayerBase.eventMemory.s) : (null);
            float eventMemoryCloakUnlocked;
            // Unlocked only when the memory value exists and is at least 1: a missing event
            // memory, a missing key or a value such as 0.5 all keep cloak locked.
            if (eventMemory == null || !eventMemory.TryGetValue("world_tag_action_unlocks_cloak", out eventMemoryCloakUnlocked) || eventMemoryCloakUnlocked < 1f)
            { return false; }

            return true;
        }

        public static bool IsCloakAvailable()
        {
            OverworldEntity contextOverworldPlayerBase = IDUtility.playerBaseOverworld;
            if (contextOverworldPlayerBase == null || contextOverworldPlayerBase.isCloaked)
                return false;

            string actionKey = "cloak";
            var entities = Contexts.sharedInstance.overworldAction.GetEntitiesWithDataKeyOverworldAction(actionKey);
            // Any existing cloak action entity blocks a second one, and the isCloaked check above
            // covers the state after it takes effect, so cloaking cannot stack.
            return entities.Count == 0;
        }

        public static bool OnCloak()
        {
            // Creating the cloak action is delegated entirely; a null result is the only failure
            // this handler can report.
            OverworldActionEntity existingEntity = OverworldActionUtility.InstantiateOverworldActionForBase("cloak");
            if (existingEntity == null)
            {
                Debug.LogWarning("Failed to initiate cloaking action - could not create action entity");
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool IsRetreatUnlocked()
        {
            var persistent = IDUtility.GetPersistentEntity("mountainbase");
            // Retreat unlocks through ownership of the mountainbase persistent entity: it must
            // exist, have a faction component and belong to Phantoms.
            return persistent != null && persistent.hasFaction && persistent.faction.s == "Phantoms";
        }

        public static bool IsRetreatAvailable()
        {
            var contextOverworld = Contexts.sharedInstance.overworld;
            // A running lock countdown means a retreat is already under way; StartRetreat rejects
            // the same state, so the ability is hidden whenever the call would be refused.
            if (contextOverworld.hasSimulationLockCountdown)
                return false;

            OverworldEntity contextOverworldPlayerBase = IDUtility.playerBaseOverworld;
            if (contextOverworldPlayerBase == null)
                return false;

            string provinceKey = DataHelperProvince.GetProvinceKeyAtEntity(contextOverworldPlayerBase);
            var provinceEntity = IDUtility.GetPersistentEntity(provinceKey);
            // Retreat is refused inside a Phantoms-held province and where the base's province has
            // no persistent entity, so it is offered only from provinces held by another faction.
            if (provinceEntity == null || provinceEntity.faction.s == "Phantoms")
                return false;

            return true;
        }

        public static bool OnRetreat()
        {
            // Start overworld-level countdown
            OverworldIndirectFunctions.StartRetreat();

            return true;
        }

        public static bool IsFastMovementUnlocked()
        {
            // Movement modes are always unlocked - no part needed
            return true;
        }

        public static bool IsStealthMovementUnlocked()
        {
            // Movement modes are always unlocked - no part needed
            return true;
        }

        public static bool IsFastMovementAvailable()
        {
            // Fast and stealth modes need both their base part and the mode check to pass, while
            // normal mode below needs only the mode check.
            bool hasPart = BasePartUtility.IsPartInstalled("mm_overdrive");
            bool movementModeAvailable = OverworldMovementModeUtil.IsMovementModeAvailable("fast");
            return hasPart && movementModeAvailable;
        }

        public static bool IsNormalMovementAvailable()
        {
            return OverworldMovementModeUtil.IsMovementModeAvailable("normal");
        }

        public static bool IsStealthMovementAvailable()
        {
            bool hasPart = BasePartUtility.IsPartInstalled("mm_stealth");
            bool movementModeAvailable = OverworldMovementModeUtil.IsMovementModeAvailable("stealth");
            return hasPart && movementModeAvailable;
        }

        public static bool OnNormalMovement()
        {
            AudioUtility.CreateAudioEvent("ui_map_movement_mode_normal");
            OverworldMovementModeUtil.SwitchMovementMode("normal");
            return true;
        }

        public static bool OnStealthMovement()
        {
            AudioUtility.CreateAudioEvent("ui_map_movement_mode_stealth");
            OverworldMovementModeUtil.SwitchMovementMode("stealth");
            return true;
        }

        public static bool OnFastMovement()
        {
            AudioUtility.CreateAudioEvent("ui_map_movement_mode_overdrive");
            OverworldMovementModeUtil.SwitchMovementMode("fast");
            return true;
        }

        public static bool IsDroneDecoyUnlocked()
        {
            bool partInstalled = BasePartUtility.IsPartInstalled("ability_drone_decoy");
            int countInInventory = EquipmentUtility.GetResourceInInventoryRounded(IDUtility.playerBasePersistent, "item_drone_decoy");
            // Unlocked with the part installed or any decoy item held, e.g. part absent with 2
            // items still unlocks it.
            return partInstalled || countInInventory > 0;
        }

        public static bool IsDroneDecoyAvailable()
        {
            bool partInstalled = BasePartUtility.IsPartInstalled("ability_drone_decoy");
            int countInInventory = EquipmentUtility.GetResourceInInventoryRounded(IDUtility.playerBasePersistent, "item_drone_decoy");

            // Availability rests on holding at least one decoy item, since each launch consumes
            // one.
            return countInInventory > 0;
        }

        public static bool OnDroneDecoy()
        {
            Debug.Log("Attempting to launch the decoy drone");

            OverworldContext contextOverworld = Contexts.sharedInstance.overworld;
            // The launch point is the painted ability target on the overworld context, so a target
            // must be painted before this handler runs.
            if (!contextOverworld.hasPaintedAbilityTarget)
            {
                Debug.LogWarning("Can't launch the drone, overworld has no painted ability target");
                return false;
            }

            OverworldEntity entityPlayer = IDUtility.playerBaseOverworld;
            PersistentEntity persistentPlayer = IDUtility.playerBasePersistent;
            if (entityPlayer == null || persistentPlayer == null)
                return false;

            EquipmentUtility.ModifyResourceInInventory(persistentPlayer, "item_drone_decoy", -1);

            Vector3 souce = entityPlayer.position.v;
            Vector3 target = contextOverworld.paintedAbilityTarget.v;
            // The direction is flattened before LookRotation so the drone faces its target
            // horizontally whatever the height difference.
            Quaternion rotation = Quaternion.LookRotation(UtilityVector3.FlattenAndNormalize(target - souce));

            CIViewOverworldPopups.AddPopup("target_locked", true, null, target);

            DataContainerOverworldEntityBlueprint blueprint = DataMultiLinker<DataContainerOverworldEntityBlueprint>.GetEntry("drone_decoy", true);
            if (blueprint == null)
                return false;

            OverworldEntity entityDrone = OverworldUtility.InstantiateFromBlueprint(blueprint, souce, rotation, -1);
            // The drone starts at the base and is sent along a path to the painted point; its
            // expiration timer starts at the current simulation time with length 12, so it expires
            // 12 simulation-time units after launch.
            entityDrone.ReplacePathfindingRequest(souce, target, -1);
            float simulationTime = contextOverworld.simulationTime.f;
            entityDrone.ReplaceExpirationTimer(simulationTime, 12f);

            contextOverworld.isBaseAbilitiesUnlockedRefresh = true;
            contextOverworld.isBaseAbilitiesAvailableRefresh = true;

            return true;
        }

        public static bool IsRainSensorUnlocked()
        {
            bool partInstalled = BasePartUtility.IsPartInstalled("ability_sensor_rain");
            int countInInventory = EquipmentUtility.GetResourceInInventoryRounded(IDUtility.playerBasePersistent, "item_rain_sensor");
            return partInstalled || countInInventory > 0;
        }

        public static bool IsRainSensorAvailable()
        {
            // Make sure the ability is not in progress already
            bool moduleActive = IDUtility.playerBaseOverworld.hasAbilityRainSensorTime;
            int countInInventory = EquipmentUtility.GetResourceInInventoryRounded(IDUtility.playerBasePersistent, "item_rain_sensor");
            // Available only when no sensor run is active and at least one item remains; the
            // active state is the presence of the ability time component that OnRainSensor sets.
            return !moduleActive && countInInventory > 0;
        }


        public static bool OnRainSensor()
        {
            Debug.Log($"Attempting to trigger rain sensor ability");

            PersistentEntity persistentPlayer = IDUtility.playerBasePersistent;
            if (persistentPlayer == null)
                return false;

            EquipmentUtility.ModifyResourceInInventory(persistentPlayer, "item_rain_sensor", -1);

            OverworldEntity overworldPlayerBase = IDUtility.playerBaseOverworld;
            if (overworldPlayerBase.hasAbilityRainSensorTime)
            {
                Debug.Log($"Can't activate ability, ability is currently in progress");
                return false;
            }

            DataContainerBasePart part = DataMultiLinker<DataContainerBasePart>.GetEntry("sensor_rain_temporary", false);
            if (part == null)
            {
                Debug.Log($"Can't activate ability, part blueprint is not found");
                return false;
            }
            // The sensor effect comes from installing the temporary part; the ability time
            // component set next marks the run as active, which keeps IsRainSensorAvailable false
            // while it exists.
            BasePartUtility.TryInstallPart(part, true, true);

            // Set ability time range so that the processing system can pick it up
            OverworldContext overworldContext = Contexts.sharedInstance.overworld;
            float overworldSimulationTime = overworldContext.simulationTime.f;
            // The run starts at the current simulation time and lasts the duration taken from the
            // overworld settings.
            overworldPlayerBase.ReplaceAbilityRainSensorTime(overworldSimulationTime, DataShortcuts.overworld.abilityRainSensorDuration);

            overworldContext.isBaseAbilitiesUnlockedRefresh = true;
            overworldContext.isBaseAbilitiesAvailableRefresh = true;

            DataHelperLoading.UpdateTimeStamp("ability_rain_sensor_start");

            return true;
        }
    }
}
