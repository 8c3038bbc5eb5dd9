/*
 * Drives the destruction animation of parts on units. On each forward simulation tick, every part
 * with a recorded destruction time gets a progress value that ramps from 0 to 1 over half a second
 * after that time, eased, and stored on the part. When the stored value changes, the owning unit's
 * view is told the new progress for that part's socket.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade;
using PhantomBrigade.AI;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Functions.Equipment;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using QFSW.QC;

namespace PhantomBrigade.Combat.Systems
{
    public class EquipmentDestructionAnimationSystem : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;
        readonly IGroup<EquipmentEntity> partGroup;

        public EquipmentDestructionAnimationSystem(Contexts context) : base(context.combat)
        {
            combat = context.combat;
            partGroup =
                context.equipment.GetGroup(EquipmentMatcher.AllOf(EquipmentMatcher.Part, EquipmentMatcher.PartParentUnit, EquipmentMatcher.DestructionTime)
                .NoneOf(EquipmentMatcher.Destroyed));
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        static List<EquipmentEntity> partBuffer = new List<EquipmentEntity>();

        protected override void Execute(List<CombatEntity> entities)
        {
            // This does not require the simulation flag, only a loaded game and a positive time
            // step.
            if (!IDUtility.IsGameLoaded())
                return;

            float simulationTime = combat.simulationTime.f;
            float simulationTimeDelta = combat.simulationDeltaTime.f;

            if (simulationTimeDelta <= 0f)
                return;

            float transitionDuration = 0.5f;

            var parts = partGroup.GetEntities(partBuffer);
            for (int i = 0; i < parts.Count; i++)
            {
                var part = parts[i];
                float timeDestroy = part.destructionTime.f;
                // Linear progress before easing: 0.25 after destruction gives 0.5, times before
                // destruction clamp to 0, and anything past 0.5 clamps to 1.
                float transitionTime = Mathf.Clamp01((simulationTime - timeDestroy) / transitionDuration);
                transitionTime = UtilityMath.EaseOutSine(transitionTime, 0f, 1f);

                // A part with no progress yet compares against -1, so the first pass always
                // writes. After that, changes under 0.001 are ignored, so finished animations stop
                // notifying the view.
                if (!UtilityMath.RoughlyEqual(part.hasDestructionProgress ? part.destructionProgress.f : -1f, transitionTime, 0.001f))
                {
                    part.ReplaceDestructionProgress(transitionTime);
                    string socketName = part.partParentUnit.socket;
                    // The unit is reached through the part's persistent parent; parts whose unit
                    // has no combat view only store their progress.
                    CombatEntity unitEntity = IDUtility.GetLinkedCombatEntity(IDUtility.GetPersistentEntity(part.partParentUnit.persistentID));
                    if (unitEntity != null && unitEntity.hasCombatView)
                        unitEntity.combatView.view.visualManager.OnSocketDestructionChange(socketName, transitionTime);
                }
            }
        }
    }
}
