/*
 * Reacts to persistent unit entities gaining the wrecked flag and plays out their destruction in
 * three stages. First it scatters debris projectiles from the unit's visible core. Then it runs
 * the blueprint's destruction functions, and finally it fires any assignable death events recorded
 * on the linked combat entity. The collector picks up wrecked additions, and Filter drops any
 * entity already destroyed or no longer wrecked when the system runs. Fragments are ordinary
 * combat projectile entities built from a subsystem's processed projectile data, so they carry
 * collision, damage and impact like other projectiles.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUnitDestructionEffectSystem : ReactiveSystem<PersistentEntity>
    {
        // .. INITIALIZATION ..................................................................................................

        readonly GameContext game;

        /// <summary>
        /// Context in which every debris fragment entity is created.
        /// </summary>
        readonly CombatContext combat;

        readonly PersistentContext persistent;

        /// <summary>
        /// The base system is bound to the persistent context, so the collector built in GetTrigger
        /// watches persistent entities rather than combat ones.
        /// </summary>
        public CombatUnitDestructionEffectSystem(Contexts contexts) : base(contexts.persistent)
        {
            game = contexts.game;

            combat = contexts.combat;
        }

        // .. EXECUTION .......................................................................................................

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            // Triggers when the Wrecked flag is added, not while it stays set, so a unit is
            // collected once per wreck.
            return context.CreateCollector(PersistentMatcher.Wrecked.Added());
        }

        protected override bool Filter(PersistentEntity entity)
        {
            // Re-checked at execution time, because a collected entity can change state before the
            // system runs; one that was destroyed in the meantime is dropped.
            return entity.isWrecked && !entity.isDestroyed;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                PersistentEntity eventEntity = entities[i];
                if (eventEntity.isDestroyed)
                    continue;
                
                // Only units with a blueprint link go on; other wrecked persistent entities are
                // ignored.
                if (!eventEntity.hasDataLinkUnitBlueprint || !eventEntity.isUnitTag)
                    continue;
                
                CombatEntity combatEntity = IDUtility.GetLinkedCombatEntity(eventEntity);
                // Hidden units and units with no view get no debris, since debris needs a visible
                // core position to spawn from.
                if (combatEntity == null || combatEntity.isDestroyed)
                    continue;

                // The view counts as absent when the combat entity has no view component or is
                // hidden. That disables fragments for the unit but not the destruction functions
                // or death events further down.
                var combatView = !combatEntity.hasCombatView || combatEntity.isHidden ? null : combatEntity.combatView.view;
                bool viewValid = combatView != null && combatView.gameObject != null;
                
                DataContainerUnitBlueprint dataBP = eventEntity.hasDataLinkUnitBlueprint ? eventEntity.dataLinkUnitBlueprint.data : null;
                if (dataBP != null)
                {
                    DataBlockUnitDestructionFragments destructionFragmentData = dataBP.destructionFragments;
                    // All of these must hold for debris to spawn. A count of 0, a lifetime of 0 or
                    // an empty key each skip fragments while still letting the destruction
                    // functions and death events run.
                    if (viewValid && destructionFragmentData != null && destructionFragmentData.count > 0 && destructionFragmentData.lifetime > 0f && !string.IsNullOrEmpty(destructionFragmentData.key))
                    {
                        // The fragment key names a subsystem entry, whose processed projectile
                        // block supplies the flight, collision and visual data that each fragment
                        // carries.
                        DataContainerSubsystem fragmentContainerData = DataMultiLinker<DataContainerSubsystem>.GetEntry(destructionFragmentData.key);
                        if (fragmentContainerData != null && fragmentContainerData.projectileProcessed != null)
                        {
                            // Get should-be settings from data or environment

                            bool unitFriendly = CombatUIUtility.IsUnitFriendly(eventEntity);
                            DataBlockSubsystemProjectile_V2 projectileDataBlock = fragmentContainerData.projectileProcessed;

                            bool assetValid = false;
                            string assetKey = null;
                            DataBlockColorInterpolated colorsOverride = null;

                            // Projectile visual
                            if (projectileDataBlock.visual != null && projectileDataBlock.visual.body != null)
                            {
                                var dataBlockProjectileBody = projectileDataBlock.visual.body;
                                // Hostile units use the enemy body asset when one is set. Friendly
                                // units, or hostile ones with an empty enemy key, fall back to the
                                // default key; the color override is chosen the same way.
                                assetKey = unitFriendly || string.IsNullOrEmpty(dataBlockProjectileBody.keyEnemy) ? 
                                    dataBlockProjectileBody.key : dataBlockProjectileBody.keyEnemy;
                                assetValid = !string.IsNullOrEmpty(assetKey);
                                
                                // Projectile colors
                                colorsOverride = unitFriendly || dataBlockProjectileBody.colorOverrideEnemy == null ? 
                                    dataBlockProjectileBody.colorOverride : dataBlockProjectileBody.colorOverrideEnemy;
                            }
                            
                            // Without a usable asset key no fragments spawn at all, though the
                            // later stages still run.
                            if (assetValid)
                            {
                                Vector3 originPos = combatView.visualManager.GetCorePosition();
                                // Every fragment shares this collision box: 0.5 by 0.5 by 2,
                                // offset by -1.1 on z.
                                Vector3 collisionSize = new Vector3(0.5f, 0.5f, 2.0f);
                                Vector3 collisionCenter = new Vector3(0f, 0f, -1.1f);
                                
                                // Caps debris at 30 per unit, so a count of 50 spawns 30
                                // fragments.
                                int count = Mathf.Clamp(destructionFragmentData.count, 0, 30);
                                float lifetime = destructionFragmentData.lifetime;
                                float damage = destructionFragmentData.damage;
                                float impact = destructionFragmentData.impact;
                                float speed = destructionFragmentData.speed;
                                float gravity = destructionFragmentData.gravity;
                                float scatterVertical = destructionFragmentData.scatterVertical;

                                for (int s = 0; s < count; s++)
                                {
                                    // Determine the movement vector direction
                                    Vector3 dir = UnityEngine.Random.onUnitSphere;

                                    // Mirrors downward directions into the upper hemisphere, so
                                    // fragments start out level or rising.
                                    if (dir.y < 0f)
                                    {
                                        dir.y = -dir.y;
                                    }

                                    // scatterVertical scales the upward part before renormalizing.
                                    // With 0.5, (0.6, 0.8, 0) becomes (0.6, 0.4, 0) and normalizes
                                    // to about (0.83, 0.55, 0), flattening the spray; values above
                                    // 1 steepen it.
                                    dir.y = dir.y * scatterVertical;
                                    dir = dir.normalized;

                                    // Create everything
                                    CombatEntity projectileEntity = combat.CreateEntity();
                                    projectileEntity.AddBoxCollision(collisionSize, collisionCenter);
                                    projectileEntity.AddProjectileCollision(LayerMasks.projectileMask, 0.5f);
                                    projectileEntity.AddDataLinkSubsystemProjectile(projectileDataBlock);
                                    projectileEntity.AddInflictedDamage(damage);
                                    projectileEntity.AddInflictedImpact(impact);
                                    projectileEntity.isInflictedDamageNormalized = true;

                                    // Replace things right away with an additional randomized position offset per fragment
                                    Vector3 point = originPos;
                                    // Each fragment starts 0 to 1 unit out from the core along its
                                    // own direction instead of exactly at the core.
                                    point += dir * UnityEngine.Random.Range(0f, 1f);
                                    projectileEntity.ReplacePosition(point);
                                    projectileEntity.ReplaceRotation(Quaternion.LookRotation(dir));
                                    projectileEntity.ReplaceScale(UnityEngine.Vector3.one);
                                    projectileEntity.ReplaceFacing(dir);
                                    // Lifetime gets a ±10% jitter, so a lifetime of 2 yields
                                    // between 1.8 and 2.2.
                                    projectileEntity.ReplaceTimeToLive(lifetime * UnityEngine.Random.Range(0.9f, 1.1f));
                                    projectileEntity.ReplaceFlightInfo(0f, 0f, originPos, originPos);
                                    // Records the wrecked unit's combat id as the fragment's
                                    // source.
                                    projectileEntity.ReplaceSourceEntity(combatEntity.id.id);

                                    // Speed and gravity each get their own ±20% jitter: a speed of
                                    // 10 yields 8 to 12, and gravity is applied as a constant
                                    // downward force.
                                    projectileEntity.ReplaceMovementSpeedCurrent(speed * UnityEngine.Random.Range(0.8f, 1.2f));
                                    projectileEntity.ReplaceSimpleForce(Vector3.down * gravity * UnityEngine.Random.Range(0.8f, 1.2f));
                                    projectileEntity.SimpleMovement = true;
                                    projectileEntity.SimpleFaceMotion = true;

                                    // Attach instance is done later than other components due to collider size reading to interface size bounds and get projectile anchor in general
                                    AssetPoolUtility.AttachInstance(assetKey, projectileEntity, true);

                                    // Update color overrides if any were passed
                                    AssetLinker assetLinker = projectileEntity.hasAssetLink ? projectileEntity.assetLink.instance : null;
                                    // colorsOverride may be null when the body defines no
                                    // override; it is passed through as is.
                                    if (assetLinker != null)
                                    {
                                        assetLinker.UpdateColors(null, colorsOverride);
                                    }
                                }
                            }
                        }
                    }
                    
                    // Execute functions if any were defined
                    var functions = dataBP.destructionFunctions;
                    // Blueprint destruction functions run with the persistent unit whether or not
                    // any fragments spawned.
                    if (functions != null && functions.Count > 0)
                    {
                        foreach (var function in functions)
                        {
                            function.Run(eventEntity);
                        }
                    }
                
                    // Collect functions on the other one
                    if (combatEntity.hasUnitCompositeLink && combatEntity.hasUnitCompositeEventsAssignedDeath)
                    {
                        // Assigned death event keys live on the combat entity, while their
                        // definitions come from the composite blueprint named by its link; both
                        // must resolve before anything runs.
                        HashSet<string> sourceUnitEventKeys = combatEntity.unitCompositeEventsAssignedDeath.s;
                        DataContainerUnitComposite sourceCompositeData = DataMultiLinker<DataContainerUnitComposite>.GetEntry(combatEntity.unitCompositeLink.blueprintKey);
                        
                        if (sourceUnitEventKeys != null && sourceCompositeData != null)
                        {
                            var sourceCompositeEvents = sourceCompositeData.eventsProcessed;
                            var sourceEventsAssignable = sourceCompositeEvents?.eventsAssignable;

                            if (sourceEventsAssignable != null)
                            {
                                foreach (var eventKey in sourceUnitEventKeys)
                                {
                                    // Keys that are empty or missing from the composite's
                                    // assignable table are skipped without a log.
                                    if (string.IsNullOrEmpty(eventKey) || !sourceEventsAssignable.TryGetValue(eventKey, out var eventData))
                                        continue;
                                    
                                    Debug.Log($"Triggering assignable event {eventKey} on death of unit {combatEntity.id.id}");
                                    
                                    if (eventData.functions != null)
                                    {
                                        foreach (var function in eventData.functions)
                                        {
                                            // Untargeted functions run with no argument, and null
                                            // entries are skipped.
                                            function?.Run();
                                        }
                                    }
                                    
                                    if (eventData.functionsTargeted != null)
                                    {
                                        foreach (var function in eventData.functionsTargeted)
                                        {
                                            // Targeted functions receive the wrecked persistent
                                            // unit, not the combat entity.
                                            function?.Run(eventEntity);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
