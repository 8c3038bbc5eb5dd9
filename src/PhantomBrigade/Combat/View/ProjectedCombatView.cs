/*
 * View for a unit's projected pose, linked to a combat entity by ID and moved through the
 * projected position and rotation links instead of the live ones. Visibility also depends on the
 * input context's ShowProjections flag and drives the colliders. OnLink expects the visual manager
 * to be in projection mode. It applies faction and unit data, then trims colliders before pushing
 * visibility and transform.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;

namespace PhantomBrigade.Combat.View
{
    public class ProjectedCombatView : MonoBehaviour, PhantomBrigade.Linking.IOnDestroyLink, PhantomBrigade.Linking.IProjectedPositionLink, PhantomBrigade.Linking.IProjectedRotationLink, PhantomBrigade.Linking.IVisibilityLink, PhantomBrigade.Linking.ICombatEntityLink
    {
        public int unitCombatID = IDUtility.invalidID;
        public IUnitVisualManager visualManager;
        public List<Collider> colliders;
        public Animator animator;
        private bool visibleLast;

        public bool meleeVisuals;
        public float meleeLightIntensity = 1f;
        public float meleeShapeIntensity = 1f;
        public float meleeGlowIntensity = 1f;

        public GameObject meleeHolder;

        public Transform meleeTransformRoot;
        public Transform meleeTransformDirectional;
        public MeshRenderer meleeRendererShape;
        public MeshRenderer meleeRendererGlow;
        public UL_FastLight meleeLight;

        private Vector3 meleeStrikePosition;
        private Vector3 meleeStrikeDirection;
        private float meleeStrikeIntensity;
        private float meleeStrikeIntensityLast;

        private Vector3 meleeStrikePositionTarget;
        private Vector3 meleeStrikeDirectionTarget;
        private float meleeStrikeIntensityTarget;

        /// <summary>
        /// Property IDs are resolved once for the type and shared by every instance.
        /// </summary>
        private static int propertyID_Visibility = Shader.PropertyToID("_Visibility");
        private static int propertyID_Opacity = Shader.PropertyToID("_Opacity");
        private static MaterialPropertyBlock meleeMPB;

        public void OnDestroyLink()
        {
            Destroy(gameObject);
        }

        public void OnProjectedPosition(Vector3 newPosition)
        {
            transform.position = newPosition;
        }

        public void OnProjectedRotation(Quaternion newRotation)
        {
            transform.rotation = newRotation;
        }

        public void OnVisibility(bool visible)
        {
            // Hiding projections overrides the entity: a unit that is not hidden still gets its
            // visuals and colliders turned off when ShowProjections is off.
            if (!Contexts.sharedInstance.input.ShowProjections)
                visible = false;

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

                    c.enabled = visible;
                }
            }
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
            // The reverse of CombatView: here a manager not in projection mode triggers the
            // warning, and linking continues.
            if (visualManager != null && !visualManager.IsInProjectionMode())
            {
                Debug.LogWarning($"Warning - projection mode disabled on visual manager of {nameof(ProjectedCombatView)} ({gameObject.name})", visualManager as Component);
            }
            else if (visualManager == null)
            {
                Debug.LogWarning($"Failed to find visual manager for {nameof(ProjectedCombatView)} ({gameObject.name})", gameObject);
                return;
            }

            // Initialize
            visualManager.SetFaction(unitPersistent.faction.s);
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
            visualManager.SetPainted(false);
            visualManager.SetSelected(false);

            // Collect colliders
            FillColliderList();

            // Destroy when unused + skip root collider if the link is not setup up for compositing
            //  Since collider is attached to the same object that combatview link pairs up to, destroying
            //      outright leads to improper link destruction
            bool destroyUnusedCollidersExceptRoot = unitCombat.hasUnitCompositeLink ? false : true;
            DestroyUnusedColliders(destroyUnusedCollidersExceptRoot);

            // Update visibility
            OnVisibility(!unitCombat.isHidden);

            // Update transforms
            OnProjectedPosition(unitCombat.hasPosition ? unitCombat.position.v : transform.position);
            OnProjectedRotation(unitCombat.hasRotation ? unitCombat.rotation.q : transform.rotation);
        }

        public void FillColliderList()
        {
            colliders = new List<Collider>(gameObject.GetComponentsInChildren<Collider>(true));
        }

        private void DestroyUnusedColliders(bool skipRoot)
        {
            Transform transformComponent = transform;
            // Destroyed colliders stay in the list, but Unity's overloaded equality makes them
            // compare equal to null, so the null checks here and in OnVisibility skip them.
            for (int i = colliders.Count - 1; i >= 0; i--)
            {
                Collider c = colliders[i];

                if (c == null)
                    continue;
                
                if (skipRoot && ReferenceEquals(c.transform, transformComponent))
                    continue;
                
                // Only colliders on transforms without children are removed; a collider on a
                // transform with child objects is kept. DestroyImmediate removes it at once,
                // before OnVisibility runs in OnLink.
                if (c.transform.childCount == 0)
                    DestroyImmediate(c);
            }
        }
    }
}
