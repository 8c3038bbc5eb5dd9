using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Functions;
using UnityEngine;
using System.Collections.Generic;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat;

namespace PhantomBrigade.Data
{
    public static class OverlapUtility
    {
        static Collider[] overlapColliders = new Collider[30];
        static CombatView[] overlapViews = new CombatView[30];

        static Dictionary<int, CombatEntity> unitCombatHitsEnv = new Dictionary<int, CombatEntity>();
        static Dictionary<int, CombatEntity> unitCombatHits = new Dictionary<int, CombatEntity>();
        static List<CombatEntity> unitCombatHitsSorted = new List<CombatEntity>();

        public static Vector3 halfExtents = new Vector3(1.5f, 1.5f, 1.5f);
        public static Vector3 overlapOffset = new Vector3(0f, 1.5f, 0f);

        public static void CheckUnitsOnDestroyedPoint(Vector3 pointPosition)
        {
            Vector3 checkPoint = pointPosition + overlapOffset;
            Debug.DrawLine(pointPosition, checkPoint, Color.red, 1f);

            int overlaps = PhysicsService.CheckOverlapBoxNonAlloc<PhantomBrigade.Combat.View.CombatView>(LayerMasks.impactTriggersMask, checkPoint, halfExtents, Quaternion.identity, overlapColliders, overlapViews);
            if (overlaps == 0)
                return;

            unitCombatHitsEnv.Clear();
            for (int i = 0; i < overlaps; i++)
            {
                PhantomBrigade.Combat.View.CombatView view = overlapViews[i];
                if (view == null)
                    continue;
                CombatEntity combat = view.GetLinkedCombatEntity();
                if (combat == null)
                    continue;
                unitCombatHitsEnv[combat.id.id] = combat;
            }

            foreach (KeyValuePair<int, CombatEntity> entry in unitCombatHitsEnv)
            {
                CombatEntity unitCombat = entry.Value;
                if (!unitCombat.isUnitTag || unitCombat.isDestroyed)
                    continue;

                PersistentEntity unit = IDUtility.GetLinkedPersistentEntity(unitCombat);
                if (unit == null)
                    continue;

                DataContainerUnitBlueprint unitData = unit.dataLinkUnitBlueprint.data;
                if (unitData == null)
                    continue;

                if (unitData.classTag == UnitClassKeys.turret)
                {
                    if (!unit.isWrecked)
                    {
                        Debug.Log($"Destroying unit {IDUtility.ToLog(unit)} due to terrain being destroyed");
                        CombatActionEvent.OnDestruction(unitCombat, null, true);
                    }
                }
                else
                {
                    if (!unitCombat.isCrashing)
                    {
                        Debug.Log($"Crashing unit {IDUtility.ToLog(unit)} due to terrain being destroyed");
                        ActionUtility.CrashEntity(unitCombat, Utilities.RandomChoice<string>("left", "right"), Contexts.sharedInstance.combat.simulationTime.f, true, true, true, true, default(Vector3));
                    }
                }
            }
        }

        public static void OnAreaOfEffectFromProjectile(CombatEntity projectile, float radius)
        {
            Vector3 position = projectile.projectileDestructionPosition.v;

            DataBlockSubsystemProjectile_V2 projectileLink = projectile.dataLinkSubsystemProjectile.data;
            DataBlockProjectileSplashDamage projectileSplashData = projectileLink?.splashDamage;

            bool log = DataShortcuts.sim.logCombatAreaOfEffect;

            if (projectileLink != null && projectileSplashData != null)
            {
                float integrity = projectile.hasInflictedDamage ? projectile.inflictedDamage.f : 0f;
                float concussion = projectile.hasInflictedConcussion ? projectile.inflictedConcussion.f : 0f;
                float heat = projectile.hasInflictedHeat ? projectile.inflictedHeat.f : 0f;
                float stagger = projectile.hasInflictedStagger ? projectile.inflictedStagger.f : 0f;
                float exponent = projectileSplashData.exponent;
                string fxHit = projectileSplashData.fxHit;
                EquipmentEntity part = projectile.hasParentPart ? IDUtility.GetEquipmentEntity(projectile.parentPart.equipmentID) : null;
                CombatEntity unitSource = projectile.hasSourceEntity ? IDUtility.GetCombatEntity(projectile.sourceEntity.combatID) : null;
                bool dispersed = projectile.isDamageDispersed;
                int level = projectile.hasLevel ? projectile.level.i : 0;
                float damageDelay = projectileLink.damageDelay != null && projectileLink.damageDelay.f > 0f ? projectileLink.damageDelay.f : 0f;
                
                bool normalized = projectile.isInflictedDamageNormalized;

                string statusBuildupKey = null;
                float statusBuildupAmount = 0f;

                if (projectile.hasInflictedBuildup)
                {
                    statusBuildupKey = projectile.inflictedBuildup.key;
                    statusBuildupAmount = projectile.inflictedBuildup.amount;
                }

                OnAreaOfEffectAgainstUnits(position, radius, exponent, integrity, concussion, heat, stagger, fxHit, part, unitSource, level, damageDelay, dispersed, normalized, statusBuildupKey:statusBuildupKey, statusBuildupAmount:statusBuildupAmount, log:log);
            }

            OnAreaOfEffectAgainstProps(position, radius);
        }

        static List<CombatEntity> projectilesSorted = new List<CombatEntity>();
        public static List<CombatEntity> GetSortedProjectileOverlaps(Vector3 originPosition, Vector3 originDirection, float radius, UnitFactionFilter factionFilter, DataBlockCombatProjectileCheck targetCheck, CombatEntity unitCombatSource = null, bool log = false)
        {
            if (radius < 1f)
                radius = 1f;

            projectilesSorted.Clear();
            if (radius < 1f)
                radius = 1f;

            List<CombatEntity> projectiles = CombatUtilities.GetProjectilesFlying();
            float radiusSqr = radius * radius;

            bool factionMatch = unitCombatSource != null && factionFilter != UnitFactionFilter.Any;
            bool factionToMatch = false;

            if (factionMatch)
            {
                bool factionSource = CombatUIUtility.IsUnitFriendly(unitCombatSource);
                factionToMatch = factionFilter == UnitFactionFilter.Allies ? factionSource : !factionSource;
            }

            for (int i = 0, iCount = projectiles.Count; i < iCount; i += 1)
            {
                CombatEntity projectile = projectiles[i];

                if ((projectile.position.v - originPosition).sqrMagnitude > radiusSqr)
                    continue;

                if (factionMatch && projectile.isOwnerAllied != factionToMatch)
                    continue;

                if (targetCheck != null && !ScenarioUtility.IsProjectileMatchingCheck(projectile, targetCheck, originPosition, originDirection))
                    continue;

                projectilesSorted.Add(projectile);
            }

            int projectilesAccepted = projectilesSorted.Count;

            if (projectilesAccepted <= 1)
                return projectilesSorted;

            projectilesSorted.Sort((x, y) =>
            {
                Vector3 cp1 = UnitUtilities.GetCenterPoint(x);
                Vector3 cp2 = UnitUtilities.GetCenterPoint(y);
                float distanceToX = (cp1 - originPosition).sqrMagnitude;
                float distanceToY = (cp2 - originPosition).sqrMagnitude;
                return distanceToX.CompareTo(distanceToY);
            });

            if (log)
            {
                Debug.Log($"Overlap search for projectiles from {originPosition} for {radius:0.##}m | Eligible projectiles: {projectilesAccepted}/{projectiles.Count} | Sorted:\n{projectilesSorted.ToStringFormatted(fBuilderPost: x => "- " + IDUtility.ToLog(x))}");
            }

            return projectilesSorted;
        }

        public static List<CombatEntity> GetSortedUnitOverlaps(Vector3 position, float radius, DataBlockScenarioSubcheckUnit targetCheck, CombatEntity unitCombatSource = null, UnitFactionFilter targetFaction = UnitFactionFilter.Any, bool log = false)
        {
            if (radius < 1f)
                radius = 1f;

            unitCombatHits.Clear();
            unitCombatHitsSorted.Clear();
            
            int overlaps = PhysicsService.CheckOverlapSphereNonAlloc<PhantomBrigade.Combat.View.CombatView>(LayerMasks.impactTriggersMask, position, radius, overlapColliders, overlapViews);
            if (overlaps == 0)
                return unitCombatHitsSorted;

            bool skipSource = unitCombatSource != null;
            bool factionCheck = skipSource && targetFaction != UnitFactionFilter.Any;
            bool factionToCheck = false;

            if (factionCheck)
            {
                bool factionSource = CombatUIUtility.IsUnitFriendly(unitCombatSource);
                factionToCheck = targetFaction == UnitFactionFilter.Allies ? factionSource : !factionSource;
            }

            for (int i = 0; i < overlaps; i++)
            {
                PhantomBrigade.Combat.View.CombatView view = overlapViews[i];
                if (view == null)
                    continue;

                CombatEntity unitCombatHit = view.GetLinkedCombatEntity();
                if (unitCombatHit == null)
                    continue;

                if (skipSource && unitCombatHit == unitCombatSource)
                    continue;

                if (unitCombatHits.ContainsKey(unitCombatHit.id.id))
                    continue;

                if (ScenarioUtility.IsUnitTagged(unitCombatHit, "flag_untargetable"))
                    continue;

                PersistentEntity unitHit = IDUtility.GetLinkedPersistentEntity(unitCombatHit);
                if (unitHit == null)
                    continue;

                if (factionCheck && (CombatUIUtility.IsUnitFriendly(unitCombatHit) != factionToCheck))
                    continue;

                if (targetCheck != null)
                {
                    if (!ScenarioUtility.IsUnitMatchingCheck(unitHit, unitCombatHit, targetCheck))
                        continue;
                }

                unitCombatHitsSorted.Add(unitCombatHit);
            }

            int unitsAccepted = unitCombatHitsSorted.Count;

            if (unitsAccepted <= 1)
                return unitCombatHitsSorted;

            unitCombatHitsSorted.Sort((x, y) =>
            {
                Vector3 cp1 = UnitUtilities.GetCenterPoint(x);
                Vector3 cp2 = UnitUtilities.GetCenterPoint(y);
                float distanceToX = (cp1 - position).sqrMagnitude;
                float distanceToY = (cp2 - position).sqrMagnitude;
                return distanceToX.CompareTo(distanceToY);
            });

            if (log)
            {
                Debug.Log($"Overlap search for units from {position} for {radius:0.##}m | Overlaps: {overlaps} | Eligible units: {unitsAccepted} | Sorted:\n{unitCombatHitsSorted.ToStringFormatted(fBuilderPost: x => "- " + IDUtility.ToLog(x) + " / " + IDUtility.ToLog(IDUtility.GetLinkedPersistentEntity(x)))}");
            }

            return unitCombatHitsSorted;
        }

        public static List<CombatEntity> GetSortedUnitOverlapsFiltered(Vector3 position, float radius, DataBlockScenarioSubcheckUnitFilter targetFilter, bool log = false)
        {
            if (radius < 1f)
                radius = 1f;

            unitCombatHits.Clear();
            unitCombatHitsSorted.Clear();

            int overlaps = PhysicsService.CheckOverlapSphereNonAlloc<PhantomBrigade.Combat.View.CombatView>(LayerMasks.impactTriggersMask, position, radius, overlapColliders, overlapViews);
            if (overlaps == 0)
                return unitCombatHitsSorted;

            for (int i = 0; i < overlaps; i++)
            {
                PhantomBrigade.Combat.View.CombatView view = overlapViews[i];
                if (view == null)
                    continue;

                CombatEntity unitCombatHit = view.GetLinkedCombatEntity();
                if (unitCombatHit == null)
                    continue;

                if (unitCombatHits.ContainsKey(unitCombatHit.id.id))
                    continue;

                if (ScenarioUtility.IsUnitTagged(unitCombatHit, "flag_untargetable"))
                    continue;

                PersistentEntity unitHit = IDUtility.GetLinkedPersistentEntity(unitCombatHit);
                if (unitHit == null)
                    continue;

                if (targetFilter != null)
                {
                    if (!ScenarioUtility.IsUnitMatchingCheck(unitHit, unitCombatHit, targetFilter))
                        continue;
                }

                unitCombatHitsSorted.Add(unitCombatHit);
            }

            int unitsAccepted = unitCombatHitsSorted.Count;

            if (unitsAccepted == 0)
                return unitCombatHitsSorted;

            unitCombatHitsSorted.Sort((x, y) =>
            {
                Vector3 cp1 = UnitUtilities.GetCenterPoint(x);
                Vector3 cp2 = UnitUtilities.GetCenterPoint(y);
                float distanceToX = (cp1 - position).sqrMagnitude;
                float distanceToY = (cp2 - position).sqrMagnitude;
                return distanceToX.CompareTo(distanceToY);
            });

            if (log)
            {
                Debug.Log($"Overlap search for units from {position} for {radius:0.##}m | Overlaps: {overlaps} | Eligible units: {unitsAccepted} | Sorted:\n{unitCombatHitsSorted.ToStringFormatted(fBuilderPost: x => "- " + IDUtility.ToLog(x) + " / " + IDUtility.ToLog(IDUtility.GetLinkedPersistentEntity(x)))}");
            }

            return unitCombatHitsSorted;
        }

        public static void OnAreaOfEffectAgainstUnits
            (
                Vector3 position, float radius, float exponent,
                float integrity, float concussion, float heat, float stagger,
                string fxOnHit = null, EquipmentEntity sourcePart = null, CombatEntity sourceUnit = null, int damageLevel = 0, float damageDelay = 0f, bool damageDispersed = false, bool damageNormalized = false,
                bool damageUnitSource = true, bool damageUnitAllies = true, bool damageUnitHostiles = true, bool damageUnitComposites = true,
                float crashVelocity = -1f,
                bool log = false, DataBlockScenarioSubcheckUnit targetCheck = null,
                List<ICombatFunctionTargeted> functionsOnHit = null,
                string statusBuildupKey = null, float statusBuildupAmount = 0f)
        {
            bool hasIntegrityDamage = !UtilityMath.RoughlyEqual(integrity, 0f);
            bool hasConcussionDamage = !UtilityMath.RoughlyEqual(concussion, 0f);
            bool hasHeatDamage = !UtilityMath.RoughlyEqual(heat, 0f);
            bool hasStaggerDamage = !UtilityMath.RoughlyEqual(stagger, 0f);
            bool hasStatusBuildup = statusBuildupAmount > 0f && !string.IsNullOrEmpty(statusBuildupKey);

            bool hasDamageToInflict = hasIntegrityDamage || hasConcussionDamage || hasHeatDamage || hasStaggerDamage || hasStatusBuildup;
            bool hasCrash = crashVelocity >= 0f;
            bool hasFunctions = functionsOnHit != null && functionsOnHit.Count > 0;

            if (!hasDamageToInflict && !hasCrash && !hasFunctions)
                return;

            if (radius < 1f)
                radius = 1f;

            unitCombatHits.Clear();
            unitCombatHitsSorted.Clear();

            int overlaps = PhysicsService.CheckOverlapSphereNonAlloc(LayerMasks.impactTriggersMask, position, radius, overlapColliders, overlapViews);
            if (overlaps == 0)
                return;

            for (int i = 0; i < overlaps; i++)
            {
                PhantomBrigade.Combat.View.CombatView view = overlapViews[i];
                if (view == null)
                    continue;

                CombatEntity unitCombatHit = view.GetLinkedCombatEntity();
                if (unitCombatHit == null)
                    continue;
                if (unitCombatHits.ContainsKey(unitCombatHit.id.id))
                    continue;

                bool isComposite = unitCombatHit.hasUnitCompositeLink;
                if (isComposite && !damageUnitComposites)
                    continue;

                if (isComposite && ScenarioUtility.IsUnitTagged(unitCombatHit, "flag_untargetable"))
                    continue;

                PersistentEntity unitHit = IDUtility.GetLinkedPersistentEntity(unitCombatHit);
                if (unitHit == null)
                    continue;

                unitCombatHitsSorted.Add(unitCombatHit);
                unitCombatHits.Add(unitCombatHit.id.id, unitCombatHit);
            }

            int unitsAccepted = unitCombatHitsSorted.Count;

            if (unitsAccepted == 0)
                return;

            if (log)
            {
                Debug.Log($"AOE at {position} for {radius:0.##}m | Overlaps: {overlaps} | Eligible units: {unitsAccepted} | Integrity damage: {integrity}");
            }

            unitCombatHitsSorted.Sort((x, y) =>
            {
                Vector3 cp1 = UnitUtilities.GetCenterPoint(x);
                Vector3 cp2 = UnitUtilities.GetCenterPoint(y);
                float distanceToX = (cp1 - position).sqrMagnitude;
                float distanceToY = (cp2 - position).sqrMagnitude;
                return distanceToX.CompareTo(distanceToY);
            });

            bool sourceTagged = sourceUnit != null;
            PersistentEntity sourceUnitPersistent = sourceTagged ? IDUtility.GetLinkedPersistentEntity(sourceUnit) : null;
            bool sourcePhantom = sourceUnitPersistent != null && sourceUnitPersistent.hasFaction && sourceUnitPersistent.faction.s == "Phantoms";

            bool fx = !string.IsNullOrEmpty(fxOnHit);
            float damageRetention = 1f;
            float damageDecay = Mathf.Clamp01(DataShortcuts.sim.compositeAreaOfEffectDecay);
            for (int i = 0; i < unitsAccepted; i++)
            {
                CombatEntity unitCombatHit = unitCombatHitsSorted[i];
                PersistentEntity unitHit = IDUtility.GetLinkedPersistentEntity(unitCombatHit);

                if (sourceTagged)
                {
                    bool factionMatched = (unitHit.hasFaction && unitHit.faction.s == "Phantoms") == sourcePhantom;
                    bool isSourceUnit = unitCombatHit == sourceUnit;

                    if (!damageUnitSource && (isSourceUnit || (sourceUnit.hasUnitCompositeLink && unitCombatHit.hasUnitCompositeLink && unitCombatHit.unitCompositeLink.compositeInstanceKey == sourceUnit.unitCompositeLink.compositeInstanceKey)))
                        continue;
                    if (factionMatched)
                    {
                        if (!damageUnitAllies)
                            continue;
                    }
                    else
                    {
                        if (!damageUnitHostiles)
                            continue;
                    }
                }

                if (targetCheck != null)
                {
                    if (!ScenarioUtility.IsUnitMatchingCheck(unitHit, unitCombatHit, targetCheck))
                        continue;
                }

                if (log)
                {
                    Debug.Log($"AOE at {position} for {radius:0.##}m | Hitting unit: {IDUtility.ToLog(unitCombatHit)} | Distance: {Vector3.Distance(position, unitCombatHit.position.v):0.##}m");
                }

                Vector3 direction = UtilityVector3.FlattenAndNormalize(position - unitCombatHit.position.v);
                Vector3 unitCenter = UnitUtilities.GetCenterPoint(unitCombatHit);
                bool isComposite = unitCombatHit.hasUnitCompositeLink;

                if (fx)
                    AssetPoolUtility.ActivateInstance(fxOnHit, unitCenter, direction);

                if (hasFunctions)
                {
                    foreach (var function in functionsOnHit)
                    {
                        if (function != null)
                            function.Run(unitHit);
                    }
                }

                if (hasDamageToInflict)
                {
                    CombatEntity eventCombat = CombatUtilities.CreateDamageEvent(DamageEventGroup.Splash, unitCombatHit.id.id);

                    if (sourcePart != null)
                        eventCombat.AddParentPart(sourcePart.id.id);
                    if (sourceUnit != null)
                        eventCombat.AddEventSourceEntity(sourceUnit.id.id);

                    eventCombat.AddFacing(direction);
                    eventCombat.AddPosition(unitCenter);
                    eventCombat.isDamageSplash = true;

                    if (damageDispersed)
                        eventCombat.isDamageDispersed = true;

                    if (damageNormalized)
                        eventCombat.isInflictedDamageNormalized = true;

                    if (damageLevel > 0)
                    {
                        damageLevel = Mathf.Clamp(damageLevel, 1, DataShortcuts.sim.partLevelLimit);
                        eventCombat.AddLevel(damageLevel);
                    }

                    if (damageDelay > 0f)
                    {
                        eventCombat.AddDelay(damageDelay);
                    }

                    float distanceFactor = Vector3.Distance(position, unitCenter) / radius;
                    distanceFactor = Mathf.Pow(distanceFactor, exponent);
                    float multiplier = Mathf.Lerp(1f, 0.5f, distanceFactor);

                    if (hasIntegrityDamage)
                    {
                        float integrity2 = integrity * multiplier;
                        if (isComposite)
                        {
                            integrity2 *= damageRetention;
                            if (log)
                            {
                                Debug.Log($"- Damaging composite unit {IDUtility.ToLog(unitHit)} / {IDUtility.ToLog(unitCombatHit)} | Base x distance x decay: {integrity:0.##} x {multiplier:0.##} x {damageRetention:0.##} = {integrity2}");
                            }

                            damageRetention = Mathf.Clamp01(damageRetention * damageDecay);
                        }

                        eventCombat.AddInflictedDamage(integrity2);
                    }

                    if (hasConcussionDamage)
                    {
                        float concussion2 = concussion * multiplier;

                        eventCombat.AddInflictedConcussion(concussion2);
                    }

                    if (hasHeatDamage)
                    {
                        float heat2 = heat * multiplier;

                        eventCombat.AddInflictedHeat(heat2);
                    }

                    if (hasStaggerDamage)
                    {
                        float stagger2 = stagger * multiplier;

                        eventCombat.AddInflictedStagger(stagger2);
                    }

                    if (hasStatusBuildup)
                    {
                        float statusBuildupAmount2 = statusBuildupAmount * multiplier;
                        eventCombat.AddInflictedBuildup(statusBuildupKey, statusBuildupAmount2);
                    }
                }

                if (hasCrash)
                {
                    bool crashBlock = unitCombatHit.hasCurrentDashAction || unitCombatHit.hasCurrentMeleeAction || unitCombatHit.isCrashing;
                    if (!crashBlock && Mathf.Abs(unitCombatHit.position.v.y - position.y) > 6f)
                        crashBlock = true;

                    if (!crashBlock)
                    {
                        float simTime = Contexts.sharedInstance.combat.simulationTime.f;
                        string hitDirection = CombatUtilities.GetHitDirection(unitCombatHit.rotation.q, direction);

                        ActionUtility.CrashEntity(unitCombatHit, hitDirection, simTime, true, true, false, true, direction);

                        if (unitCombatHit.isCrashing && unitCombatHit.hasMass && crashVelocity > 0f)
                        {
                            Vector3 velocity = UtilityVector3.Flatten(unitCombatHit.velocity.v) - direction * crashVelocity;
                            unitCombatHit.ReplaceVelocity(velocity);

                            if (log)
                            {
                                Debug.Log($"AOE at {position} for {radius:0.##}m | Crashing unit: {IDUtility.ToLog(unitCombatHit)} | Added velocity: {crashVelocity} | Hit direction: {direction} | Modified velocity: {velocity}");
                            }
                        }
                        else if (log)
                        {
                            Debug.Log($"AOE at {position} for {radius:0.##}m | Crashing unit: {IDUtility.ToLog(unitCombatHit)} | No added velocity");
                        }
                    }
                }
            }
        }

        static DataBlockInflictedStatusBuildup statusBuildupReused = new DataBlockInflictedStatusBuildup();

        public static void OnAreaOfEffectAgainstProjectiles(Vector3 position, float radius, List<CombatEntity> projectiles = null, string fxOnHit = null)
        {
            if (radius < 1f)
                radius = 1f;

            if (projectiles == null)
                projectiles = CombatUtilities.GetProjectilesFlying();

            bool fx = !string.IsNullOrEmpty(fxOnHit);
            float radiusSqr = radius * radius;

            for (int i = 0, iCount = projectiles.Count; i < iCount; i += 1)
            {
                CombatEntity projectile = projectiles[i];
                Vector3 targetPosition = projectile.position.v;
                Vector3 direction = targetPosition - position;

                if (direction.sqrMagnitude > radiusSqr)
                    continue;

                ProjectileUtility.TriggerProjectile(projectile, ProjectileTriggerSource.Intercept);

                if (fx)
                    AssetPoolUtility.ActivateInstance(fxOnHit, targetPosition, direction.normalized);
            }
        }

        public static void OnAreaOfEffectAgainstProps(Vector3 position, float radius)
        {
            if (radius < 1f)
                radius = 1f;

            int overlaps = PhysicsService.CheckOverlapSphereNonAlloc(LayerMasks.propMask, position, radius, overlapColliders);

            if (overlaps == 0)
                return;

            for (int i = 0; i < overlaps; i++)
            {
                Collider collider = overlapColliders[i];
                int id = collider.GetInstanceID();

                Vector3 impactPoint = collider.ClosestPoint(position);
                Vector3 impactDirection = UtilityVector3.GetDirectionFlat(position, impactPoint);
                float distance = Vector3.Distance(position, impactPoint) / radius;
                Area.AreaManager.OnPropImpactFromProjectile(id, impactPoint, impactDirection, 1f, distance);
            }
        }
    }
}
