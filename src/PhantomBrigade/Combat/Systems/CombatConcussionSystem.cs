/*
 * Each time an entity's simulation time changes, this advances the animation timer of every
 * concussed, non-destroyed entity that has one by the simulation delta time. When a timer reaches
 * the authored concussion animation length, the timer is removed, which takes the entity out of
 * the group. If the unit has a mech animation view, it is then dropped into a crash: aiming flags
 * are cleared, get-up is blocked when the unit can't act, and the puppet master is switched to an
 * active, dead ragdoll.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using RootMotion.Dynamics;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatConcussionSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext _combat;
        private readonly IGroup<CombatEntity> concussedEntitiesGroup;

        public CombatConcussionSystem(Contexts contexts) : base(contexts.combat)
        {
            _combat = contexts.combat;
            // An AnyOf with a single component works as a requirement, so the group holds only
            // concussed entities with an animation timer; removing the timer later drops an entity
            // out of it.
            concussedEntitiesGroup = contexts.combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.Concussed).AnyOf(CombatMatcher.AnimationTimer).NoneOf(CombatMatcher.Destroyed));
        }
        
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) {
            // The collected entities are not used by Execute; a simulation time change only acts
            // as a tick signal for the whole concussed group.
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity) {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // GetEntities returns an array snapshot, so removing the timer inside the loop changes
            // the group without disturbing the iteration.
            var concussedEntities = concussedEntitiesGroup.GetEntities();
            var deltaTime = _combat.simulationDeltaTime.f;

            for (int i = 0; i < concussedEntities.Length; i++)
            {
                var entity = concussedEntities[i];
                if (entity.isConcussed && entity.hasAnimationTimer)
                {
                    var animationTimePassed = entity.animationTimer.f;
                    animationTimePassed += deltaTime;

                    var concussionAnimationLength = DataShortcuts.anim.authoredConcussionAnimationLength;

                    // The advanced time is written back before the length check. For example, with
                    // a 1.5 s animation, a timer at 1.4 s and a 0.2 s delta, the timer becomes 1.6
                    // s and the crash starts on this tick.
                    entity.ReplaceAnimationTimer(animationTimePassed);

                    if (animationTimePassed >= concussionAnimationLength)
                    {
                        entity.RemoveAnimationTimer();
                   
                        if (entity.hasMechAnimationView)
                        {
                            CombatMechAnimationView crashAnimationView = entity.mechAnimationView.view;
                            CombatPuppetView crashPuppet = entity.puppetView.view;
                            PersistentEntity unitPersistent = entity.GetLinkedPersistentEntity();
                            
                            if (crashAnimationView != null)
                            {
                                // Marks the puppet behaviour as starting a crash before the
                                // ragdoll is killed below.
                                crashPuppet.puppetBehaviour.crashState = BehaviourPuppet.CrashState.onCrashStart;

                                crashAnimationView.SetBool(AnimParamsHashed.isAimingL, false, ref crashAnimationView.isAimingLLast);
                                crashAnimationView.SetBool(AnimParamsHashed.isAimingR, false, ref crashAnimationView.isAimingRLast);
                                
                                var pilot = unitPersistent.GetLinkedPilot();
                                
                                // A unit with no linked pilot, or one that is non-functional or
                                // wrecked, is set unresponsive so its puppet stays down instead of
                                // getting up.
                                if (pilot == null || !unitPersistent.isFunctional || unitPersistent.isWrecked)
                                    crashPuppet.puppetBehaviour.getUpState = BehaviourPuppet.GetUpState.Unresponsive;

                                if (crashAnimationView.puppet != null)
                                {
                                    // The kill is skipped if the puppet is already dead. Internal
                                    // collisions and angular limits are enabled before the state
                                    // changes to Dead, so the dying ragdoll uses them.
                                    if (crashAnimationView.puppet.state != PuppetMaster.State.Dead)
                                    {
                                        crashAnimationView.puppet.stateSettings.enableInternalCollisionsOnKill = true;
                                        crashAnimationView.puppet.stateSettings.enableAngularLimitsOnKill = true;
                                        crashAnimationView.puppet.mode = PuppetMaster.Mode.Active;
                                        crashAnimationView.puppet.state = PuppetMaster.State.Dead;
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
