/*
 * Ties a RootMotion PuppetMaster ragdoll to a combat entity, which it stores only as an ID. OnLink
 * copies the entity's position and rotation, caches the child rigidbodies and fills in any puppet
 * references left unassigned. AddVelocity and RefreshPuppet rely on those caches and return early
 * while they are null. Visibility toggles the whole GameObject, while OnDestroyLink removes only
 * this component.
 */
using UnityEngine;
using Entitas;

using RootMotion.Dynamics;

namespace PhantomBrigade.Combat.View
{
    public class CombatPuppetView : MonoBehaviour, PhantomBrigade.Linking.IOnDestroyLink, PhantomBrigade.Linking.ICombatEntityLink, PhantomBrigade.Linking.IVisibilityLink
    {
        /// <summary>
        /// Only the ID is kept, so GetLinkedCombatEntity looks the entity up again on every call.
        /// </summary>
        int linkedCombatID = IDUtility.invalidID;
        
        Rigidbody[] puppetBodies;

        public GameObject puppetRoot;
        public PuppetMaster puppetMaster;
        public BehaviourPuppet puppetBehaviour;

        public void OnDestroyLink()
        {
            // Destroy(this) removes this component alone; the ragdoll GameObject and its children
            // stay in the scene.
            Destroy(this);
        }

        public CombatEntity GetLinkedCombatEntity()
        {
            return IDUtility.GetCombatEntity(linkedCombatID);
        }

        public void AddVelocity(Vector3 velocity)
        {
            if (puppetBodies == null)
                return;

            for (int i = 0; i < puppetBodies.Length; i++)
            {
                // VelocityChange ignores mass, so every body gets the same velocity delta: a light
                // limb and a heavy torso both gain exactly velocity.
                puppetBodies[i].AddForce(velocity, ForceMode.VelocityChange);
            }
        }

        public void RefreshPuppet()
        {
            if (puppetBehaviour == null)
                return;

            // Reactivates the behaviour first, then forces it back into the Puppet state.
            puppetBehaviour.OnReactivate();
            puppetBehaviour.SetState(BehaviourPuppet.State.Puppet);
        }

        public void OnLink(CombatEntity unitCombat)
        {
            if (unitCombat == null)
            {
                Debug.LogWarning($"Failed to link to {nameof(CombatPuppetView)} {gameObject.name}, can only link to a valid combat entity!");
                return;
            }

            // Link to entity
            linkedCombatID = unitCombat.id.id;

            // Track initial transform values
            transform.position = unitCombat.position.v;
            transform.rotation = unitCombat.rotation.q;

            // Store body references
            puppetBodies = GetComponentsInChildren<Rigidbody>();

            // References assigned in the inspector are kept; the lookup only fills a missing one.
            if (puppetMaster == null)
                puppetMaster = GetComponentInChildren<PuppetMaster>();
            
            if (puppetBehaviour == null)
                puppetBehaviour = GetComponentInChildren<BehaviourPuppet>();
        }
        
        public void OnVisibility(bool visible)
        {
            gameObject.SetActive(visible);
        }
    }
}
