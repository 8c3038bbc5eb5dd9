/*
 * Reacts when a combat unit gains the composite link refresh flag. It clears the flag and, if the
 * unit's persistent entity and composite blueprint both resolve, evaluates that blueprint's
 * conditional links and then its assigned events for the units of the same composite instance. A
 * conditional link belongs to one unit key in the blueprint layout and lists other unit keys that
 * must all pass a check. When they do, a per-link activation counter kept in the root's
 * UnitCompositeRoot state goes up and the link's functions run. EvaluateConditionalLinks is public
 * and static, and the turn system also calls it, so both paths read and write the same activation
 * counters.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUnitDirectorConditionalLinkSystem : ReactiveSystem<CombatEntity>
    {
        #region Variables
        private readonly CombatContext combat;
        private readonly PersistentContext persistent;

        private static List<CombatEntity> unitsBuffer = new List<CombatEntity>();

        private static List<DataBlockScenarioUnitChangeAction> actionBuffer =
            new List<DataBlockScenarioUnitChangeAction>();

        /// <summary>
        /// Passed to UnitUtilities.GetUnitsInComposite by EvaluateConditionalLinks; being static,
        /// it is shared by every instance and every call.
        /// </summary>
        private static SortedDictionary<string, CombatEntity> unitEntitiesBuffer =
            new SortedDictionary<string, CombatEntity>();

        /// <summary>
        /// Static group of non-destroyed units that have the unit tag, a composite link and a
        /// composite root; each constructor call rebuilds it.
        /// </summary>
        private static IGroup<CombatEntity> unitsDirected;
        #endregion

        #region Setup
        public CombatUnitDirectorConditionalLinkSystem(Contexts contexts)
            : base(contexts.combat)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;

            unitsDirected = combat.GetGroup(
                CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.UnitCompositeLink, CombatMatcher.UnitCompositeRoot)
                .NoneOf(CombatMatcher.Destroyed));
        }

        /// <summary>
        /// Collects an entity whenever the UnitCompositeLinkRefresh flag is added to it, so a
        /// refresh is requested by setting that flag.
        /// </summary>
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.UnitCompositeLinkRefresh.Added());
        }

        /// <summary>
        /// The flag is checked again here because it may have been cleared between collection and
        /// execution.
        /// </summary>
        protected override bool Filter(CombatEntity entity)
        {
            // Only entities still flagged, not destroyed, and still holding their composite link
            // and root are processed.
            return entity.isUnitCompositeLinkRefresh && !entity.isDestroyed && entity.hasUnitCompositeLink && entity.hasUnitCompositeRoot;
        }
        #endregion

        #region Execution
        protected override void Execute(List<CombatEntity> entities)
        {
            foreach (CombatEntity entityCombatSelf in entities)
            {
                // The flag is cleared before any lookup, even when the persistent entity or
                // blueprint is missing, so setting it again later adds the flag anew and
                // re-triggers the collector.
                entityCombatSelf.isUnitCompositeLinkRefresh = false;
                PersistentEntity unitPersistentSelf = entityCombatSelf.GetLinkedPersistentEntity();
                if (unitPersistentSelf != null)
                {
                    // The blueprint is looked up by the key stored on the unit's composite link; a
                    // null result skips both evaluations for this entity.
                    DataContainerUnitComposite bp = DataMultiLinker<DataContainerUnitComposite>.GetEntry(entityCombatSelf.unitCompositeLink.blueprintKey, false);
                    if (bp != null)
                    {
                        UnitCompositeRoot state = entityCombatSelf.unitCompositeRoot;
                        CombatUnitDirectorConditionalLinkSystem.EvaluateConditionalLinks(unitPersistentSelf, entityCombatSelf, state, bp);
                        CombatUnitDirectorConditionalLinkSystem.EvaluateAssignedEvents(unitPersistentSelf, entityCombatSelf, bp);
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when the blueprint has no assignable events. Otherwise it walks the units
        /// of the composite instance, skips those with no entry in the processed layout, and reads
        /// the count of destruction events assignable to each remaining unit. Unlike
        /// EvaluateConditionalLinks, it passes null instead of the shared buffer when gathering the
        /// composite's units.
        /// </summary>
        public static void EvaluateAssignedEvents(PersistentEntity unitPersistentSelf, CombatEntity unitCombatSelf, DataContainerUnitComposite bp)
        {
            SortedDictionary<string, CombatEntity> unitsCombatLinked = UnitUtilities.GetUnitsInComposite(unitCombatSelf.unitCompositeLink.compositeInstanceKey, null);
            SortedDictionary<string, DataBlockUnitComposite> unitCompositeBlueprints = bp.layoutProcessed.units;

            if (bp.eventsProcessed?.eventsAssignable == null)
                return;

            foreach (KeyValuePair<string, CombatEntity> kvp in unitsCombatLinked)
            {
                string unitKey = kvp.Key;
                CombatEntity unitCombat = kvp.Value;

                if (unitCompositeBlueprints.TryGetValue(unitKey, out var unitBlueprint))
                {
                    if (unitBlueprint.assignableEventsDestruction != null)
                    {
                        int eventCount = unitBlueprint.assignableEventsDestruction.Count;
                    }
                }
            }
        }

        /// <summary>
        /// For each composite unit whose layout entry has conditional links, each link is tried in
        /// index order. A link fires only when it is under its trigger limit and every unit it
        /// lists exists, has a persistent entity and passes its check. When it fires, the counter
        /// increments and three sets of functions run: untargeted ones, ones targeted at the owning
        /// unit, and ones targeted at each listed unit. Example: with triggerLimit 2 the link can
        /// fire on two evaluations (counter 0 to 1, then 1 to 2), and after that it is skipped; a
        /// limit of 0 or less never blocks it.
        /// </summary>
        public static void EvaluateConditionalLinks(PersistentEntity unitPersistentSelf, CombatEntity unitCombatSelf, UnitCompositeRoot state, DataContainerUnitComposite bp)
        {
            SortedDictionary<string, CombatEntity> unitsCombatLinked = UnitUtilities.GetUnitsInComposite(unitCombatSelf.unitCompositeLink.compositeInstanceKey, unitEntitiesBuffer);
            SortedDictionary<string, DataBlockUnitComposite> unitCompositeBlueprints = bp.layoutProcessed.units;
            // This flag only gates the failed-check warning; warnings for missing units are logged
            // regardless.
            bool log = DataShortcuts.sim.logCompositeLinks;
            
            // Iterate over units within the composite and see if anything qualifies
            foreach (KeyValuePair<string, CombatEntity> kvp in unitsCombatLinked)
            {
                string unitKey = kvp.Key;
                CombatEntity unitCombat = kvp.Value;

                // Units present in the composite instance but absent from the blueprint layout are
                // skipped.
                if (unitCompositeBlueprints.TryGetValue(unitKey, out var unitBlueprint))
                {
                    if (unitBlueprint.linksConditional != null && unitBlueprint.linksConditional.Count > 0)
                    {
                        PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();
                        // The owning unit's position and primary target direction are handed to
                        // every check below as the reference point and heading.
                        Vector3 unitPosition = unitCombat.position.v;
                        Vector3 unitDirection = unitCombat.directionTargetPrimary.v;
                        // Activation counts are stored per unit key, one slot per link index of
                        // that unit.
                        int[] activations = state.conditionalLinkActivations.TryGetValue(unitKey, out var activationsCurrent) ? activationsCurrent : null;

                        for (int i = 0, count = unitBlueprint.linksConditional.Count; i < count; i++)
                        {
                            DataBlockUnitLinkConditional link = unitBlueprint.linksConditional[i];
                            if (link == null || link.check == null || link.unitKeys == null || link.unitKeys.Count <= 0)
                                continue;

                            // A missing array, or one too short for index i, is replaced by a
                            // zeroed array sized to the current link count, which also zeroes
                            // earlier counts. Example: a stored length of 2 with 3 links is
                            // replaced at i = 2 by int[3], losing the counts for links 0 and 1.
                            if (activations == null || !UtilityMath.IsValidIndex(i, activations))
                            {
                                Debug.LogWarning($"Encountered wrong activation array length at unit {unitKey}, correcting to new length {count}");
                                activations = new int[count];
                                state.conditionalLinkActivations[unitKey] = activations;
                            }

                            int activationCount = activations[i];
                            int activationLimit = link.triggerLimit;

                            // triggerLimit 3 with activationCount 3 skips the link; triggerLimit 0
                            // never skips.
                            if (activationLimit > 0 && activationCount >= activationLimit)
                                continue;

                            // All listed units must pass; the first missing unit, missing
                            // persistent entity or failed check stops the loop and blocks the
                            // link.
                            bool checkPassed = true;

                            foreach (string unitLinkKey in link.unitKeys)
                            {
                                if (!unitsCombatLinked.TryGetValue(unitLinkKey, out var unitOtherCombat))
                                {
                                    Debug.LogWarning($"Skipping conditional link {i} at unit {unitKey}, linked unit {unitLinkKey} could not be found");
                                    checkPassed = false;
                                    break;
                                }

                                PersistentEntity unitOtherPersistent = unitOtherCombat.GetLinkedPersistentEntity();
                                if (unitOtherPersistent == null)
                                {
                                    Debug.LogWarning($"Skipping conditional link {i} at unit {unitKey}, linked unit {unitLinkKey} could not be found");
                                    checkPassed = false;
                                    break;
                                }

                                if (!ScenarioUtility.IsUnitMatchingCheck(unitOtherPersistent, unitOtherCombat, link.check, true, true, false, null, null, unitPosition, unitDirection))
                                {
                                    if (log)
                                    {
                                        Debug.LogWarning($"Skipping conditional link {i} at unit {unitKey}, linked unit {unitLinkKey} did not pass the check");
                                    }

                                    checkPassed = false;
                                    break;
                                }
                            }

                            if (checkPassed)
                            {
                                // The count rises before any function runs, so it records passed
                                // checks rather than how the functions turned out.
                                activations[i] += 1;

                                if (link.functions != null)
                                {
                                    foreach (ICombatFunction func in link.functions)
                                    {
                                        func.Run();
                                    }
                                }

                                if (link.functionsTargetedSelf != null)
                                {
                                    foreach (ICombatFunctionTargeted func in link.functionsTargetedSelf)
                                    {
                                        // Self-targeted functions receive the persistent entity of
                                        // the unit that owns the link, not that of the composite
                                        // root being evaluated.
                                        func.Run(unitPersistent);
                                    }
                                }

                                if (link.functionsTargetedPerLink != null)
                                {
                                    foreach (string key in link.unitKeys)
                                    {
                                        // Every key was already found in unitsCombatLinked by the
                                        // check loop above, so this indexer lookup succeeds.
                                        var unitOtherCombat = unitsCombatLinked[key];
                                        PersistentEntity unitOtherPersistent = IDUtility.GetLinkedPersistentEntity(unitOtherCombat);

                                        foreach (ICombatFunctionTargeted func in link.functionsTargetedPerLink)
                                        {
                                            func.Run(unitOtherPersistent);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
