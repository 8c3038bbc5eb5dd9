/*
 * Lets data pick an observer-versus-target contact check or contact action by a string key.
 * TryCheck and TryTrigger look the key up in their own dictionaries. A null, empty or unregistered
 * key returns true, so an unset call never blocks or fails contact handling. Every registered
 * function first runs IsSharedCheckPassed and returns false if it fails. The drone check accepts
 * only free-moving targets linked to the "Invaders" faction, and the two triggers either blow up
 * the observer or stun the target.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public static class OverworldContactCalls
    {
        /// <summary>
        /// Keys in this table are the only values TryCheck will dispatch on; any other key is
        /// treated as passed.
        /// </summary>
        public static Dictionary<string, Func<OverworldEntity, OverworldEntity, bool>> callsChecks = new Dictionary<string, Func<OverworldEntity, OverworldEntity, bool>>
        {
            { "CheckDroneContact", CheckDroneContact },
        };
        
        public static Dictionary<string, Func<OverworldEntity, OverworldEntity, bool>> callsTriggers = new Dictionary<string, Func<OverworldEntity, OverworldEntity, bool>>
        {
            { "TriggerSelfDestruct", TriggerSelfDestruct },
            { "TriggerTargetStun", TriggerTargetStun },
        };

        /// <summary>
        /// Example: callKey "CheckDroneContact" returns CheckDroneContact's verdict, while callKey
        /// "" or "Unknown" returns true without touching either entity.
        /// </summary>
        public static bool TryCheck(OverworldEntity observer, OverworldEntity target, string callKey)
        {
            if (String.IsNullOrEmpty(callKey) || !callsChecks.ContainsKey(callKey))
                return true;
            
            return callsChecks[callKey].Invoke(observer, target);
        }

        /// <summary>
        /// Uses the same lookup rule as TryCheck, but against callsTriggers; an unregistered key
        /// reports true even though no action ran.
        /// </summary>
        public static bool TryTrigger(OverworldEntity observer, OverworldEntity target, string callKey)
        {
            if (String.IsNullOrEmpty(callKey) || !callsTriggers.ContainsKey(callKey))
                return true;
            
            return callsTriggers[callKey].Invoke(observer, target);
        }

        /// <summary>
        /// Rejects a missing or destroyed observer, an observer without the observer flag, a
        /// missing or destroyed target, and an entity paired with itself.
        /// </summary>
        private static bool IsSharedCheckPassed(OverworldEntity observer, OverworldEntity target)
        {
            if (observer == null || observer.isDestroyed || !observer.isObserver)
                return false;
            
            if (target == null || target.isDestroyed)
                return false;

            if (observer == target)
                return false;

            return true;
        }

        private static bool CheckDroneContact(OverworldEntity observer, OverworldEntity target)
        {
            if (!IsSharedCheckPassed(observer, target))
                return false;
                
            // The target must be movable, not deployed and not already in recovery cooldown.
            if (!target.isMovable || target.isDeployed || target.hasRecoveryCooldown)
                return false;
            
            PersistentEntity persistentTarget = target.GetLinkedPersistentEntity();
            // The faction is matched by exact string, and a target with no linked persistent
            // entity or no faction fails.
            if (persistentTarget == null || !persistentTarget.hasFaction || persistentTarget.faction.s != "Invaders")
                return false;

            return true;
        }

        private static bool TriggerSelfDestruct(OverworldEntity observer, OverworldEntity target)
        {
            if (!IsSharedCheckPassed(observer, target))
                return false;
                
            Debug.Log($"Destroying non-player observer entity {observer.ToLog()} due to it contact with entity {target.ToLog()}");
            // The explosion effect is placed at the observer's position before the entity is
            // flagged destroyed.
            AssetPoolUtility.ActivateInstance("fx_overworld_explosion", observer.position.v);
            var persistentObserver = observer.GetLinkedPersistentEntity();
            // The overworld entity and its linked persistent entity are both flagged, so the
            // observer is destroyed on both sides.
            observer.isDestroyed = true;
            persistentObserver.isDestroyed = true;

            return true;
        }

        private static bool TriggerTargetStun(OverworldEntity observer, OverworldEntity target)
        {
            if (!IsSharedCheckPassed(observer, target))
                return false;
                
            // The target is marked known and recognized before its name is fetched for the log
            // line.
            target.isPlayerKnown = true;
            target.isPlayerRecognized = true;
            var targetName = OverworldUIIntelService.GetEntityName(target);
            CIViewOverworldLog.AddMessage($"{targetName}: {Txt.Get("ui_overworld", "log_ability_drone_stun")}");
            // Movement is stopped first, then recovery is forced.
            target.StopMovement();
            target.ForceRecovery();

            return true;
        }

    }
}
