/*
 * Collects action entities whenever their start time is added or replaced, and passes on only
 * those that have a duration, a targeted entity and the melee-attacker component. The batch
 * reaches Execute after that filter.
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
using QFSW.QC;
using RootMotion.FinalIK;
using PhantomBrigade.Combat;
using PhantomBrigade.Functions.Equipment;
using PhantomBrigade.Overworld;

namespace PhantomBrigade.Combat.Systems
{
    public class MovementOverrideRefreshSystem : ReactiveSystem<ActionEntity>
    {
        readonly ActionContext action;
        readonly CombatContext combat;
        readonly IGroup<ActionEntity> equipmentActions;

        public MovementOverrideRefreshSystem(Contexts context) : base(context.action)
        {
            this.action = context.action;
            this.combat = context.combat;
        }

        protected override bool Filter(ActionEntity entity)
        {
            // All three components must still be present when the batch runs; entities that lost
            // any of them since the trigger are dropped.
            return entity.hasDuration && entity.hasTargetedEntity && entity.hasMovementMeleeAttacker;
        }

        protected override ICollector<ActionEntity> GetTrigger(IContext<ActionEntity> context)
        {
            return context.CreateCollector(ActionMatcher.StartTime);
        }

        protected override void Execute(List<ActionEntity> entities)
        {
        }
    }
}
