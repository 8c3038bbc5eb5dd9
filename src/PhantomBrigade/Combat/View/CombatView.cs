/*
 * Main scene view of a combat unit, linked to its combat entity by ID and driven through link
 * interfaces for scale, position, rotation, visibility, painting and destruction. OnLink checks
 * that both the combat and persistent entities exist, then finds the visual manager, applies
 * faction and unit data, and gathers colliders. It then pushes visibility, transform and light
 * state in that order. Visibility drives the colliders and the rain audio; visibleLast and
 * rainUsedLast let the rain start and stop events fire only when the state changes. Lights are
 * gated by simulation settings, time of day, precipitation and whether the unit is active.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;

using Random = System.Random;

namespace PhantomBrigade.Combat.View
{
    /// <summary>
    /// SelectionBase makes scene-view clicks on child meshes select this object.
    /// </summary>
    [SelectionBase]
    public class CombatView : MonoBehaviour, PhantomBrigade.Linking.IScaleLink, PhantomBrigade.Linking.IPositionLink, PhantomBrigade.Linking.IRotationLink, PhantomBrigade.Linking.IVisibilityLink, PhantomBrigade.Linking.IPaintingLink, PhantomBrigade.Linking.IOnDestroyLink, PhantomBrigade.Linking.ICombatEntityLink
    {
        public int unitCombatID = IDUtility.invalidID;

        public IUnitVisualManager visualManager;
        public BoxCollider colliderImpact;
        public List<Collider> colliders;

        /// <summary>
        /// visibleLast feeds RefreshRainAudio; rainUsedLast records whether the rain loop was last
        /// started, so OnDestroyLink knows to send its stop event.
        /// </summary>
        private bool visibleLast;
        private bool rainUsedLast;

        public void OnScale(Vector3 newScale)
        {
            transform.localScale = newScale;
        }

        public void OnPosition(Vector3 newPosition)
        {
            transform.position = newPosition;
        }

        public void OnRotation(Quaternion newRotation)
        {
            transform.rotation = newRotation;
        }

        public void OnReactionPing()
        {
            // Reaction pings happen only when the combatReactionLights setting is on and both a
            // visual manager and a light manager exist.
            if (!PhantomBrigade.Data.DataShortcuts.sim.combatReactionLights)
                return;

            if (visualManager == null)
                return;

            UnitLightManager lm = visualManager.GetLightManager();
            if (lm == null)
                return;

            lm.OnReactionPing();
        }

        public void OnLightActive(bool active)
        {
            if (!PhantomBrigade.Data.DataShortcuts.sim.combatNightLights)
                return;
            
            if (visualManager == null)
                return;

            UnitLightManager lm = visualManager.GetLightManager();
            if (lm == null)
                return;

            lm.OnLightActive(active);
        }

        public void OnDestroyLink()
        {
            // Sends the stop event only when the rain loop was last started, before the GameObject
            // is destroyed.
            if (rainUsedLast)
                AudioUtility.CreateLinkedAudioEvent("ambience_rain_metal_stop", transform);

            Destroy(gameObject);
        }

        public void OnVisibility(bool visible)
        {
            // Stored before RefreshRainAudio runs at the end of this method, which reads it.
            visibleLast = visible;

            if (visualManager != null)
                visualManager.SetVisible(visible);

            if (colliders != null)
            {
                for (int i = 0, iLimit = colliders.Count; i < iLimit; i++)
                {
                    Collider c = colliders[i];
                    
                    if (c == null)
                        continue;

                    // Every collider follows visibility here, ragdoll colliders included.
                    c.enabled = visible;
                }
            }
            
            RefreshRainAudio();
        }

        public void OnHitCollidersEnabled(bool enabled)
        {
            if (colliders != null)
            {
                for (int i = 0, iLimit = colliders.Count; i < iLimit; i++)
                {
                    Collider c = colliders[i];   
                    
                    if (c == null)
                        continue;

                    // Only modify disabled state for ragdoll colliders
                    GameObject colliderObject = c.gameObject;
                    // Only colliders on the puppet ragdoll layer are changed; all others keep the
                    // state OnVisibility gave them.
                    if (colliderObject.layer != LayerMasks.puppetRagdollLayerID)
                        continue;

                    c.enabled = enabled;
                }
            }
        }
        
        public void RefreshRainAudio()
        {
            WeatherManager w = WeatherManager.instance;
            
            // Rain audio needs the unit visible, a weather manager, temperature above 0 and
            // precipitation intensity above 0.2; at temperature -3 with intensity 0.8 no rain
            // audio plays.
            bool rainUsed =
                visibleLast && 
                w != null && 
                w.temperature > 0f && 
                w.precIntensity > 0.2f;
            
            // Events are sent only when the computed state differs from the last one, so repeated
            // calls in the same conditions send nothing.
            if (rainUsedLast != rainUsed)
            {
                rainUsedLast = rainUsed;

                if (rainUsed)
                    AudioUtility.CreateLinkedAudioEvent("ambience_rain_metal", transform);
                else
                    AudioUtility.CreateLinkedAudioEvent("ambience_rain_metal_stop", transform);
            }
        }

        public void OnPainted(bool painted)
        {
            if (visualManager != null)
                visualManager.SetPainted(painted);
        }

        public CombatEntity GetLinkedCombatEntity()
        {
            return IDUtility.GetCombatEntity(unitCombatID);
        }

        public void OnLink(CombatEntity unitCombat)
        {
            if (unitCombat == null)
            {
                Debug.Log($"Failed to link to CombatView {gameObject.name}: null combat unit reference");
                return;
            }

            // Both null checks come before unitCombatID is set, so a failed link keeps any earlier
            // ID.
            PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();
            if (unitPersistent == null)
            {
                Debug.Log($"Failed to link to CombatView {gameObject.name}: null persistent unit entity");
                return;
            }

            // Link to entity
            unitCombatID = unitCombat.id.id;

            // Fetch visual manager
            visualManager = gameObject.GetComponentInChildren<IUnitVisualManager>(true);
            // Projection mode only triggers a warning and linking goes on. A missing manager
            // returns after unitCombatID is already set, so colliders, visibility, transforms and
            // lights are not applied.
            if (visualManager != null && visualManager.IsInProjectionMode())
            {
                Debug.LogWarning($"Warning - projection mode found on visual manager of {nameof(CombatView)} ({gameObject.name})", visualManager as Component);
            }
            else if (visualManager == null)
            {
                Debug.LogWarning($"Failed to find visual manager for {nameof(CombatView)} ({gameObject.name})", gameObject);
                return;
            }

            // Initialize
            visualManager.SetFaction(unitPersistent.faction.s);
            // Both concrete casts are tried, and whichever type matches receives the persistent
            // unit.
            UnitVisualManager v1 = visualManager as UnitVisualManager;
            if (v1 != null)
            {
                v1.ApplyUnit(unitPersistent);
            }
            UnitVisualManagerSimple v2 = visualManager as UnitVisualManagerSimple;
            if (v2 != null)
            {
                v2.ApplyUnit(unitPersistent);
            }
            // A newly linked unit starts unpainted and unselected.
            visualManager.SetPainted(false);
            visualManager.SetSelected(false);

            // Collect colliders
            FillColliderList();

            // Update visibility
            OnVisibility(!unitCombat.isHidden);

            // Update transforms
            OnPosition(unitCombat.hasPosition ? unitCombat.position.v : transform.position);
            OnRotation(unitCombat.hasRotation ? unitCombat.rotation.q : transform.rotation);

            // Switch lights based on time of day and weather
            UpdateLightVisibility();

            UnitLightManager lightManager = visualManager.GetLightManager();
            if (lightManager != null)
            {
                // The light manager is told whether the unit is friendly, as decided by
                // CombatUIUtility.
                bool ally = CombatUIUtility.IsUnitFriendly(unitPersistent);
                lightManager.OnFaction(ally);
            }
        }

        public void UpdateLightVisibility()
        {
            // Determine the hour based on the most accurately available source
            var hour = TOD_Sky.Instance != null ? TOD_Sky.Instance.Cycle.Hour : 12f;
            // Day runs from 5 to 19 inclusive; hour 19.5 counts as night.
            var day = hour >= 5f && hour <= 19f ? true : false;
            
            var intensity = WeatherManager.instance != null ? WeatherManager.instance.precIntensity : 0f;
            // Lights are wanted at night or when precipitation is above 0.5; at hour 14 with
            // intensity 0.6 they are wanted.
            var overcast = day == false || intensity > 0.5f;
            
            // If unit is supposed to be active, turn the lights on
            if (overcast)
            {
                // The activity check is made only when lights are wanted; an inactive unit forces
                // them off.
                CombatEntity combat = IDUtility.GetCombatEntity(unitCombatID);
                if (!ScenarioUtility.IsUnitActive(combat.GetLinkedPersistentEntity(), combat:combat))
                {
                    overcast = false;
                }
            }
            
            // OnLightActive still applies the combatNightLights setting and the manager checks.
            OnLightActive(overcast);
        }

        public void FillColliderList()
        {
            // Rebuilds the list on each call; passing true includes colliders on inactive
            // children.
            colliders = new List<Collider>(gameObject.GetComponentsInChildren<Collider>(true));
        }
    }
}
