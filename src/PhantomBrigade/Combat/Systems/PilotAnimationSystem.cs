/*
 * Keeps the pilot views for the selected and targeted units in step with those units' animators
 * every frame. In the execute phase, a selected mech's pilot model feeds its idle progress to the
 * mech animator and gets its face override layers weighted, and the view then syncs animation and
 * pilot feed. A selected tank only syncs the pilot feed, and the target view only syncs animation.
 * The late phase syncs each view's position to its unit and repeats the idle progress copy for a
 * selected mech. Views are fetched by the keys "combatSelection" and "combatTarget" on every call,
 * and a missing entity or view returns from the whole method at once.
 */
using Entitas;
using PhantomBrigade.Combat.View;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class PilotAnimationSystem : IExecuteSystem, ILateExecuteSystem
    {
        /// <summary>
        /// The contexts argument is not kept. Both phases read the combat context from
        /// Contexts.sharedInstance.
        /// </summary>
        public PilotAnimationSystem(Contexts contexts)
        {
            
        }

        public void Execute()
        {
            CombatContext c = Contexts.sharedInstance.combat;

            // Selection and target are stored as unit ids on the combat context, so each phase
            // resolves them to entities again.
            if (c.hasUnitSelected)
            {
                CombatEntity unitCombat = IDUtility.GetCombatEntity(c.unitSelected.id);

                if (unitCombat == null)
                    return;

                if (unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view != null)
                {
                    var unitView = unitCombat.mechAnimationView.view;
                    var pilotView = PilotView.Get("combatSelection");

                    if (pilotView == null || unitView == null)
                        return;

                    // Idle progress and face layer weights are written before the view's own
                    // animation and feed sync run.
                    SyncIdleProgress(pilotView, unitView, unitCombat);
                    SyncFaceOverideLayerWeight(pilotView, unitCombat);
                    pilotView.SyncAnimation(unitView);
                    pilotView.SyncPilotFeed(unitView);
                }
                
                // A unit that also has a tank animation view gets only the pilot feed sync, with
                // no idle or face handling.
                if (unitCombat.hasTankAnimationView && unitCombat.tankAnimationView.view != null)
                {
                    var unitView = unitCombat.tankAnimationView.view;
                    var pilotView = PilotView.Get("combatSelection");

                    if (pilotView == null || unitView == null)
                        return;

                    pilotView.SyncPilotFeed(unitView);
                }
            }
            
            if (c.hasUnitTargeted)
            {
                CombatEntity unitCombat = IDUtility.GetCombatEntity(c.unitTargeted.id);

                if (unitCombat == null)
                    return;

                if (unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view != null)
                {
                    var unitView = unitCombat.mechAnimationView.view;
                    var pilotView = PilotView.Get("combatTarget");

                    if (pilotView == null || unitView == null)
                        return;

                    pilotView.SyncAnimation(unitView);
                }
            }
        }

        /// <summary>
        /// Position syncing runs only in this late phase. The idle progress copy for a selected
        /// mech runs here again after the execute phase has already done it.
        /// </summary>
        public void LateExecute()
        {
            CombatContext c = Contexts.sharedInstance.combat;

            if (c.hasUnitSelected)
            {
                CombatEntity unitCombat = IDUtility.GetCombatEntity(c.unitSelected.id);
                PilotView pilotView = PilotView.Get("combatSelection");

                if (pilotView == null || unitCombat == null)
                    return;

                pilotView.SyncPosition(unitCombat);

                if (unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view != null)
                {
                    var unitView = unitCombat.mechAnimationView.view;
                    
                    if (unitView != null)
                    {
                        SyncIdleProgress(pilotView, unitView, unitCombat);
                    }
                }
            }
            
            if (c.hasUnitTargeted)
            {
                CombatEntity unitCombat = IDUtility.GetCombatEntity(c.unitTargeted.id);
                var pilotView = PilotView.Get("combatTarget");

                if (unitCombat == null || pilotView == null)
                    return;

                pilotView.SyncPosition(unitCombat);
            }
        }

        public void SyncIdleProgress(PilotView pilotView, CombatMechAnimationView unitView, CombatEntity unitCombat)
        {
            // The value -2 is written to the unit animator when no pilot model's key matches the
            // pilot's appearance model. When the unit has no linked pilot or appearance, the
            // method returns without writing anything.
            float progress = -2f;
            float transOffset = -2f;

            PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();

            if (unitPersistent == null)
                return;
            
            PersistentEntity pilot = unitPersistent.GetLinkedPilot();

            if (pilot == null || !pilot.hasPilotAppearance)
                return;

            string currentModel = pilot.pilotAppearance.data.model;
            
            // Every entry is checked, so if several models share the key, the last match's values
            // are used.
            foreach (var pilotModel in pilotView.models)
            {
                if (pilotModel.key == currentModel)
                {
                    progress = pilotModel.animator.GetFloat(AnimParamsHashed.pilotIdleStateProgress);
                    transOffset = pilotModel.animator.GetFloat(AnimParamsHashed.idleStateTransOffsetP);
                }
            }

            unitView.animator.SetFloat(AnimParamsHashed.pilotIdleStateProgress, progress);
            unitView.animator.SetFloat(AnimParamsHashed.idleStateTransOffsetP, transOffset);
        }
        
        /// <summary>
        /// Copies the pilot model's female and male influence parameters onto its own face override
        /// layers. Only the model whose key matches the pilot's appearance is changed.
        /// </summary>
        public void SyncFaceOverideLayerWeight(PilotView pilotView, CombatEntity unitCombat)
        {
            PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();

            if (unitPersistent == null)
                return;

            PersistentEntity pilot = unitPersistent.GetLinkedPilot();

            if (pilot == null || !pilot.hasPilotAppearance)
                return;

            string currentModel = pilot.pilotAppearance.data.model;
    
            foreach (var pilotModel in pilotView.models)
            {
                if (pilotModel.key == currentModel)
                {
                    float femaleAnimInfluence = pilotModel.animator.GetFloat(AnimParamsHashed.femaleAnimInfluence);
                    float maleAnimInfluence = pilotModel.animator.GetFloat(AnimParamsHashed.maleAnimInfluence);
                    pilotModel.animator.SetLayerWeight(3, femaleAnimInfluence); // Female Face Override
                    pilotModel.animator.SetLayerWeight(4, maleAnimInfluence); // Male Face Override
                }
            }
        }
    }
}
