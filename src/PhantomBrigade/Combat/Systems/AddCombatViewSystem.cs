/*
 * Reacts to combat entities gaining an asset path by loading that prefab from Resources,
 * instantiating it under one shared scene root, and attaching whichever view components the prefab
 * carries back onto the entity. Each view found is renamed with the entity ID, plus the linked
 * persistent entity's internal name when there is one, so instances can be told apart in the
 * hierarchy. After the views are attached, every ICombatEntityLink in the instance is linked to
 * the entity. Mech animation views then get a forced pose update right away and again over the
 * next frames through a coroutine. TearDown destroys everything under the shared root.
 */
using UnityEngine;
using Entitas;
using System;
using System.Collections.Generic;
using System.Text;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Linking;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public sealed class AddCombatViewSystem : ReactiveSystem<CombatEntity>, ITearDownSystem
    {
        /// <summary>
        /// Root transform for all instantiated views; it is static so other code can reach it, and
        /// it is reassigned each time the system is constructed.
        /// </summary>
        public static Transform parent;

        public AddCombatViewSystem(Contexts contexts) : base(contexts.combat)
        {
            // Each construction creates a new empty GameObject to act as the root.
            parent = new GameObject("Combat Views").transform;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Fires when the Asset component is added or replaced on an entity.
            return context.CreateCollector(CombatMatcher.Asset);
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Skips entities that already have a combat view, so a replaced asset does not spawn a
            // second instance for them, and skips entities marked destroyed.
            return entity.hasAsset && !entity.hasCombatView && !entity.isDestroyed;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; ++i)
            {
                CombatEntity entity = entities[i];

                // The asset string is used as a Resources path; a missing prefab is logged and the
                // entity is left without views, and nothing retries until the asset changes again.
                GameObject prefab = Resources.Load<GameObject>(entity.asset.s);
                if (prefab == null)
                {
                    Debug.LogWarning("Unable to find asset at " + entity.asset.s + " for entity " + entity.id.id);
                    continue;
                }

                GameObject viewInstance = UnityEngine.Object.Instantiate(prefab, parent);

                // Get linked entity and set up a user-friendly string to pair up with combat unit ID 
                PersistentEntity linkedEntity = entity.GetLinkedPersistentEntity();
                // Example: entity 12 linked to a persistent entity whose internal name is alpha
                // gives "12_alpha"; with no link it stays "12".
                string uniqueString = entity.id.id.ToString();
                if (linkedEntity != null)
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append(entity.id.id);
                    builder.Append("_");
                    builder.Append(linkedEntity.nameInternal.s);
                    uniqueString = builder.ToString();
                }

                viewInstance.name = "Asset_" + uniqueString;

                // Links are gathered, including inactive children, before the projection view is
                // re-parented below, so a link component under that view is still found.
                ICombatEntityLink[] links = viewInstance.GetComponentsInChildren<ICombatEntityLink>(true);

                // Each view type is searched including inactive children, and only the first match
                // of each type is used.
                CombatView cv = viewInstance.GetComponentInChildren<CombatView>(true);
                if (cv != null)
                {
                    entity.AddCombatView(cv);
                    cv.name = "CV_" + uniqueString;
                }

                ProjectedCombatView pcv = viewInstance.GetComponentInChildren<ProjectedCombatView>(true);

                if(pcv != null)
                {
                    entity.AddProjectionView(pcv);
                    pcv.name = "PCV_" + uniqueString;

                    // Moves the projection view out of the instance to sit directly under the
                    // shared root, so it no longer follows the instance's transform, then
                    // activates it in case it is inactive in the prefab.
                    pcv.transform.parent = AddCombatViewSystem.parent.transform;
                    pcv.gameObject.SetActive(true);
                }

                CombatPuppetView puppetView = viewInstance.GetComponentInChildren<CombatPuppetView>(true);

                if (puppetView != null)
                {
                    entity.AddPuppetView(puppetView);
                    puppetView.name = "CPV_" + uniqueString;
                }

                CombatMechAnimationView cmav = viewInstance.GetComponentInChildren<CombatMechAnimationView>(true);
                if (cmav != null)
                {
                    entity.AddMechAnimationView(cmav);
                    cmav.name = "CMAV_" + uniqueString;
                }

                CombatTankAnimationView ctav = viewInstance.GetComponentInChildren<CombatTankAnimationView>(true);
                if (ctav != null)
                {
                    entity.AddTankAnimationView(ctav);
                    
                    ctav.name = "CTAV_" + uniqueString;
                    // Seeds the tank view's last secondary rotation from the entity, or identity
                    // if it has none, and copies it to the flat value so both start from the same
                    // rotation.
                    ctav.rotationSecondaryFullLast = entity.hasSecondaryRotation ? entity.secondaryRotation.q : Quaternion.identity;
                    ctav.rotationSecondaryFlatLast = ctav.rotationSecondaryFullLast;
                }

                // This only warns; the instance stays in the scene even when no known view is
                // found on it.
                if (cv == null && pcv == null && cmav == null && ctav == null && puppetView == null) 
                {
                    Debug.LogWarning("Failed to find valid view on prefab " + prefab.name + " instantiated for entity " + uniqueString);
                }

                // Links run after every view component has been added to the entity, so those
                // components are already present when OnLink is called.
                for (int iLink = 0; iLink < links.Length; iLink++)
                {
                    links[iLink].OnLink(entity);
                }

                if (cmav != null)
                {
                    // Force anim update on mech startup to avoid the blend from T-pose to main animation lasting for several frames
                    cmav.puppet.blendTime = 0f;
                    cmav.framesWithoutBlend = 5;
                    MechAnimationSystem.UpdateAnimationsForUnitForced(entity);

                    // The coroutine gets the ID rather than the entity so it can look the entity
                    // up again on each frame and stop once it is gone.
                    int entityID = entity.id.id;
                    Co.Run(UpdateAnimationsForID(entityID));
                }

                if (entity.hasSavedAnimationState)
                {
                    // The saved state is consumed here so it is applied only once; when there is
                    // no mech animation view, the state hash is simply discarded.
                    SavedAnimationState savedState = entity.savedAnimationState;
                    int stateHash = savedState.stateHash;
                    entity.RemoveSavedAnimationState();

                    // For some reason that we have no time to investigate at the moment 2021-12-10, time doesn't match the correct position here and has to be updated separately - also, there appears to be a random offset so movement/weapon tweaks are necessary
                    if (cmav != null)
                    {
                        Animator animator = cmav.animator;
                        
                        animator.Play(stateHash);
                        
                        // Update(0) evaluates the animator at once so the played state takes
                        // effect this frame without advancing its time.
                        animator.Update(0f);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Coroutine that waits one frame, then forces up to five more animation updates, one at
        /// the end of each frame, and stops early if the ID no longer resolves to a combat entity.
        /// </summary>
        private System.Collections.IEnumerator UpdateAnimationsForID(int unitCombatID)
        {
            // Run several updates on startup to make sure that unit animators are set up correctly

            yield return null; // skip one frame (so that blend time and frames without blend don't clash)

            // One WaitForEndOfFrame instance is reused for every iteration.
            var wait = new WaitForEndOfFrame();
            for (int i = 0; i < 5; i++)
            {
                CombatEntity unitEntity = unitCombatID.GetCombatEntity();
                if (unitEntity == null)
                    yield break;
                    
                MechAnimationSystem.UpdateAnimationsForUnitForced(unitEntity);
                yield return wait; // skip one frame
            }
        }

        public void TearDown()
        {
            // Destroys every view under the shared root, including the re-parented projection
            // views; the root object itself remains.
            NGUITools.DestroyChildren(parent);
        }

    }
}
