/*
 * Turns Unity trigger enter and exit callbacks into overworld entities that carry the overworld
 * entity IDs of both colliding objects and a flag for the event kind. Start resolves this object's
 * own ID, and each callback reads the other object's ID from that object's listener.
 */
using UnityEngine;

using PhantomBrigade.Linking;

namespace PhantomBrigade.Overworld
{
    public class OverworldTriggerListener : MonoBehaviour
    {
        /// <summary>
        /// Stays invalidID when Start finds no linked overworld entity.
        /// </summary>
        public int linkedParentEntityID = IDUtility.invalidID;
        
        /// <summary>
        /// Each kind of event is off by default and must be turned on for this object.
        /// </summary>
        public bool onTriggerEnter = false;
        public bool onTriggerExit = false;
        
        void OnTriggerEnter(Collider other)
        {
            if (onTriggerEnter == false)
                return;
            OverworldEntity localTriggerEvent = Contexts.sharedInstance.overworld.CreateEntity();
            // The other collider must carry an OverworldTriggerListener. Without one, GetComponent
            // returns null and reading its ID throws.
            int id = other.GetComponent<OverworldTriggerListener>().linkedParentEntityID;
            localTriggerEvent.AddTriggerEventOtherEntity(id);
            localTriggerEvent.AddTriggerEventParentEntity(linkedParentEntityID);
            localTriggerEvent.TriggerEnter = true;
        }
        
        void OnTriggerExit(Collider other)
        {
            if (onTriggerExit == false)
                return;
            OverworldEntity localTriggerEvent = Contexts.sharedInstance.overworld.CreateEntity();
            int id = other.GetComponent<OverworldTriggerListener>().linkedParentEntityID;
            localTriggerEvent.AddTriggerEventOtherEntity(id);
            localTriggerEvent.AddTriggerEventParentEntity(linkedParentEntityID);
            localTriggerEvent.TriggerExit = true;
        }
        
        void Start()
        {
            // Searches children and parents for a link to an overworld entity and stores its ID.
            // Triggers that fire before Start runs report invalidID as the parent.
            IOverworldEntityLink linked = transform.GetComponentInChildOrParent<IOverworldEntityLink>();
            OverworldEntity parent = linked?.GetLinkedOverworldEntity();
            if (parent == null)
                return;
            linkedParentEntityID = parent.id.id;
        }
    }
}
