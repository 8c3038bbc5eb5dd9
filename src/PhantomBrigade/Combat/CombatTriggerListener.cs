/*
 * Turns Unity trigger callbacks on this object's collider into new combat entities that carry an
 * event key, both colliders and the ID of this listener's own data entity. Start creates that data
 * entity, which tracks the transform and optionally links to a parent combat entity found in the
 * hierarchy. When parent linking is on, contacts with another listener bound to the same parent
 * entity are ignored. A static cache maps collider instance IDs to listeners across all instances.
 * OnDestroy flags the data entity as destroyed.
 */
using Cinemachine;
using PhantomBrigade.Linking;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Combat
{
    public class CombatTriggerListener : MonoBehaviour
    {
        /// <summary>
        /// Sentinel for "not linked"; both entity IDs stay at this value until Start or
        /// LinkToParent assign real ones.
        /// </summary>
        private const int defaultID = IDUtility.invalidID;
        
        public bool linkToParent = true;
        [HideInInspector] private int linkedParentEntityID = defaultID;
        [HideInInspector] private int linkedDataEntityID = defaultID;
        /// <summary>
        /// Shared by every listener and keyed by collider instance ID; it also stores null for
        /// colliders that have no listener, so each collider's component lookup happens once until
        /// ResetListenerLookup clears the whole cache.
        /// </summary>
        private static Dictionary<int, CombatTriggerListener> listenersByColliderID = new Dictionary<int, CombatTriggerListener>(100);
        
        public bool triggerOnEnter = false;
        public string enterEventName = default;
        public CinemachineImpulseSource onEnterImpulseSource = default;
        public bool triggerOnExit = false;
        public string exitEventName = default;
        public bool triggerOnStay = false;
        public string stayEventName = default;

        private Collider linkedCollider;
        private Rigidbody linkedRigidbody;

        public static void ResetListenerLookup()
        {
            listenersByColliderID.Clear();
        }
        
        /// <summary>
        /// Called on the other listener with our parent ID; true only when both use parent linking
        /// and share the same valid parent, so an unlinked parent never counts as a match.
        /// </summary>
        private bool ParentSelfCollisionCheck(int id)
        {
            if (linkToParent && id != defaultID && linkedParentEntityID == id)
                return true;
            else
                return false;
        }

        public CombatEntity GetParentEntity()
        {
            if (!linkToParent)
                return null;

            return IDUtility.GetCombatEntity(linkedParentEntityID);
        }

        /// <summary>
        /// Checks the cache first and falls back to TryGetComponent, caching whatever it finds,
        /// including null.
        /// </summary>
        private CombatTriggerListener GetListener(Collider other)
        {
            CombatTriggerListener listener;
            
            var key = other.GetInstanceID();
            bool found = listenersByColliderID.ContainsKey(key);

            if (found)
                return listenersByColliderID[key];

            other.TryGetComponent(out listener);
            listenersByColliderID.Add(key, listener);
            
            return listener;
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (!triggerOnEnter)
                return;

            if (linkToParent)
            {
                var l = GetListener(other);
                // For example, with both listeners under parent entity 12, the other listener's
                // check against 12 is true and the contact is skipped.
                bool isSelfCollisionWithParent = l != null && l.ParentSelfCollisionCheck(linkedParentEntityID);

                if (isSelfCollisionWithParent)
                    return;
            }

            var e = CreateTriggerEvent(other, enterEventName);
            e.TriggerEnter = true;
            
            if (onEnterImpulseSource != null)
                onEnterImpulseSource.GenerateImpulse();
        }
        
        private void OnTriggerStay(Collider other)
        {
            if (!triggerOnStay)
                return;

            if (linkToParent)
            {
                var l = GetListener(other);
                bool isSelfCollisionWithParent = l != null && l.ParentSelfCollisionCheck(linkedParentEntityID);

                if (isSelfCollisionWithParent)
                    return;
            }

            var e = CreateTriggerEvent(other, stayEventName);
            e.TriggerEnter = true;
        }

        private void OnTriggerExit(Collider other)
        {
            if (!triggerOnExit)
                return;

            if (linkToParent)
            {
                var l = GetListener(other);
                bool isSelfCollisionWithParent = l != null && l.ParentSelfCollisionCheck(linkedParentEntityID);

                if (isSelfCollisionWithParent)
                    return;
            }

            var e = CreateTriggerEvent(other, exitEventName);
            e.TriggerEnter = true;
        }

        /// <summary>
        /// The returned entity already has its source, colliders and key; callers only add the
        /// phase flag.
        /// </summary>
        private CombatEntity CreateTriggerEvent(Collider other, string eventName)
        {
            var e = Contexts.sharedInstance.combat.CreateEntity();
            e.AddEventSourceEntity(linkedDataEntityID);
            e.AddTriggerOther(other);
            e.AddTriggerSource(linkedCollider);
            e.AddTriggerEventKey(eventName);
            
            return e;
        }

        /// <summary>
        /// If the new entity has no id, setup stops here, leaving the data ID invalid so OnDestroy
        /// does nothing and linkedCollider stays null.
        /// </summary>
        private void Start()
        {
            var dataEntity = Contexts.sharedInstance.combat.CreateEntity();
            if (dataEntity == null || !dataEntity.hasId)
                return;

            linkedDataEntityID = dataEntity.id.id;
            dataEntity.AddTrackedTransform(transform);
            dataEntity.TrackedPosition = true;

            linkedCollider = GetComponent<Collider>();
            linkedRigidbody = GetComponent<Rigidbody>();

            if (linkToParent)
            {
                LinkToParent();
                // Runs even when no parent was found, in which case it stores the invalid ID.
                dataEntity.ReplaceParentEntityLink(linkedParentEntityID);
            }
        }

        /// <summary>
        /// Looks for an ICombatEntityLink on this object's hierarchy; with none, or no linked
        /// entity, the parent ID keeps its previous value.
        /// </summary>
        private void LinkToParent()
        {
            var c = transform.GetComponentInChildOrParent<ICombatEntityLink>()?.GetLinkedCombatEntity();
            if (c == null)
                return;

            linkedParentEntityID = c.id.id;
        }

        /// <summary>
        /// Entities are only flagged here rather than removed, and a missing entity is tolerated.
        /// </summary>
        private void OnDestroy()
        {
            if (linkedDataEntityID == defaultID)
                return;

            var e = Contexts.sharedInstance.combat.GetEntityWithId(linkedDataEntityID);
            if (e != null)
                e.isDestroyed = true;
        }
    }
}
