/*
 * Each time simulation time changes, decays every live mech's stored hit vector toward zero and
 * feeds the result into its animator and its physical hit reaction. The set of entities is a group
 * fixed at construction: those with a mech animation view and a hit vector that are not destroyed.
 * The trigger only decides when a pass runs. The mech vector decays at the view's own rate and is
 * written back, while a pilot vector decays from the same starting vector at a shared rate and is
 * not stored. When the view has a damage collider, a signed upper-body force chosen by which hit
 * collider was struck scales the mech vector; otherwise the vector goes to the animator unscaled.
 */
using UnityEngine;
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatImpactAnimationSystem : ReactiveSystem<CombatEntity>
    {
        /// <summary>
        /// Entities currently reacting to hits; each pass copies them into entityBuffer so no new
        /// list is allocated.
        /// </summary>
        Entitas.IGroup<CombatEntity> animatingEntities;
        private CombatContext combat;
        private List<CombatEntity> entityBuffer = new List<CombatEntity>();

        public CombatImpactAnimationSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            animatingEntities = combat.GetGroup(CombatMatcher.AllOf(
                CombatMatcher.MechAnimationView,
                CombatMatcher.HitAnimationVector
            ).NoneOf(CombatMatcher.Destroyed));
        }


        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Any change to SimulationTime triggers a pass; which entity changed does not matter,
            // so Filter accepts all of them.
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            List<CombatEntity> entitiesInProgress = animatingEntities.GetEntities(entityBuffer);
            float dt = combat.simulationDeltaTime.f;

            for (int i = 0; i < entitiesInProgress.Count; i++)
            {
                CombatEntity entity = entitiesInProgress[i];
                CombatMechAnimationView av = entity.mechAnimationView.view;
                
                if (av == null)
                {
                    // Null ref bug on load/destruction/etc
                    continue;
                }

                Vector3 hitVectorFinal = entity.hitAnimationVector.v;
                // Lerp to zero with t = dt * decay keeps a fraction (1 - t) of the vector each
                // pass; for example dt 0.02 and decay 5 give t 0.1, so a vector of length 10
                // becomes 9. Lerp clamps t, so a t of 1 or more clears the vector at once.
                Vector3 hitVectorInterpolatedMech = Vector3.Lerp(
                    hitVectorFinal, 
                    Vector3.zero, 
                    dt * av.damageTypeHitDecay
                );

                // The pilot vector starts from the same undecayed vector rather than from a stored
                // value of its own, so it differs from the mech vector only by this pass's decay
                // rate.
                Vector3 hitVectorInterpolatedPilot = Vector3.Lerp(
                    hitVectorFinal, 
                    Vector3.zero, 
                    dt * DataShortcuts.anim.damageHitDecayPilot
                );

                // Stores the decayed mech vector so the next pass keeps decaying from it.
                entity.ReplaceHitAnimationVector(hitVectorInterpolatedMech);

                Collider hitCollider = av.damageCollider;

                if (hitCollider != null)
                {
                    // Signed multiplier picked by which hit collider was struck; it is 0 when the
                    // collider is not among the first eleven hit colliders or the view has no hit
                    // reaction.
                    float torsoHitMultiplier = GetHitMagnitudeFromHitCollider(hitCollider, av);
                    float hitForceUpperBody = DataShortcuts.anim.hitReactUpperBodyMagMultiplier * torsoHitMultiplier; 

                    // Smooths the upper-body force from last pass's value toward the new target
                    // using TimeCustom.unscaledDeltaTime rather than the simulation dt, with the
                    // view holding the SmoothDamp velocity between passes.
                    hitForceUpperBody = Mathf.SmoothDamp(av.hitForceUpperBodyLast, hitForceUpperBody,
                        ref av.hitForceUpperBodyVelocity, DataShortcuts.anim.hitReactAnimationDuration,
                        DataShortcuts.anim.hitReactAnimationSpeedLimit, TimeCustom.unscaledDeltaTime);

                    // Used only for the physical hit reaction impulse and the debug log.
                    float hitForce = hitVectorInterpolatedMech.magnitude * DataShortcuts.anim.hitReactMagMultiplier;

                    av.hitForceUpperBodyLast = hitForceUpperBody;
                    
                    // The damped SetFloat eases the animator's hit magnitude toward the target
                    // over paramDampenValue seconds, stepping by dt.
                    av.animator.SetFloat(AnimParamsHashed.hitMagnitude, hitVectorInterpolatedMech.magnitude,
                        DataShortcuts.anim.paramDampenValue, dt);
                    
                    // The upper-body force is signed, so colliders with negative multipliers flip
                    // the X and Y hit directions the animator receives.
                    av.animator.SetFloat(AnimParamsHashed.hitVectorY, hitVectorInterpolatedMech.y * hitForceUpperBody);
                    av.animator.SetFloat(AnimParamsHashed.hitVectorX, hitVectorInterpolatedMech.x * hitForceUpperBody);
                    av.animator.SetFloat(AnimParamsHashed.hitVectorYPilot, hitVectorInterpolatedPilot.y);
                    av.animator.SetFloat(AnimParamsHashed.hitVectorXPilot, hitVectorInterpolatedPilot.x);

                    if (av.debugHitReact && !hitVectorInterpolatedMech.magnitude.RoughlyEqual(0f))
                    {
                        Debug.Log("\nCollider: " + av.damageCollider);
                        Debug.Log("\ninterpolatedVector.magnitude: " + hitVectorInterpolatedMech.magnitude);
                        Debug.Log("\nanim hitReactUpperBodyMagMultiplier: " + DataShortcuts.anim.hitReactUpperBodyMagMultiplier);
                        Debug.Log("\ntorsoHitMultiplier: " + torsoHitMultiplier);
                        Debug.Log("\nhitForceUpperBody: " + hitForceUpperBody);
                        Debug.Log("\nhitForce: " + hitForce);
                    }

                    // The impulse is applied only while the decayed vector is not roughly zero, so
                    // a settled mech gets no further pushes.
                    if (av.hitReaction != null && !hitVectorInterpolatedMech.magnitude.RoughlyEqual(0f))
                    {
                        av.hitReaction.Hit(av.damageCollider, av.hitDirection * hitForce, av.hitPosition);
                    }

                    // newHitDamage acts as a one-shot flag: it is passed to the animator and then
                    // cleared, so the hit bool is true for one pass per new hit.
                    av.animator.SetBool(AnimParamsHashed.mechHit, av.newHitDamage);
                    av.newHitDamage = false;
                }
                else
                {
                    // Without a damage collider the vector goes to the animator unscaled, and no
                    // physical hit reaction, pilot vector or mechHit flag is set.
                    if (av.debugHitReact && !hitVectorInterpolatedMech.magnitude.RoughlyEqual(0f))
                    {
                        Debug.Log("\n||||||||||||||| Fallback hit react |||||||||||");
                        Debug.Log("\nCollider: " + av.damageCollider);
                        Debug.Log("\ninterpolatedVector.magnitude: " + hitVectorInterpolatedMech.magnitude);
                        Debug.Log("\nanim hitReactUpperBodyMagMultiplier: " + DataShortcuts.anim.hitReactUpperBodyMagMultiplier);
                    }
                    
                    av.animator.SetFloat(AnimParamsHashed.hitMagnitude, hitVectorInterpolatedMech.magnitude,
                        DataShortcuts.anim.paramDampenValue, dt);

                    av.animator.SetFloat(AnimParamsHashed.hitVectorY, hitVectorInterpolatedMech.y);
                    av.animator.SetFloat(AnimParamsHashed.hitVectorX, hitVectorInterpolatedMech.x);
                }

                // Concussion parameters are updated only while a linked pilot exists and is not
                // knocked out.
                PersistentEntity linkedPilot = entity.GetLinkedPersistentEntity().GetLinkedPilot();
                
                if (linkedPilot != null && !linkedPilot.isKnockedOut)
                {
                    av.animator.SetFloat(AnimParamsHashed.concussedHitVectorX, hitVectorInterpolatedMech.x);
                    av.animator.SetFloat(AnimParamsHashed.concussedHitVectorY, hitVectorInterpolatedMech.y);
                }
            }
        }

        /// <summary>
        /// Maps the view's damage collider to a signed weight by its index in the hit reaction's
        /// collider array, checking indices 0 to 10 in order so the first match wins; for example,
        /// index 2 returns 1 and index 1 returns -1.
        /// </summary>
        float GetHitMagnitudeFromHitCollider(Collider hitCollider, CombatMechAnimationView av)
        {
            float torsoHitMultiplier = 0f;
            if (av.hitReaction != null)
            {
                if (hitCollider == av.hitReaction.hitColliders[0])
                {
                    torsoHitMultiplier = 0.75f;
                }
                else if (hitCollider == av.hitReaction.hitColliders[1])
                {
                    torsoHitMultiplier = -1f;
                }
                else if (hitCollider == av.hitReaction.hitColliders[2])
                {
                    torsoHitMultiplier = 1f;
                }
                else if (hitCollider == av.hitReaction.hitColliders[3])
                {
                    torsoHitMultiplier = -0.75f;
                }
                else if (hitCollider == av.hitReaction.hitColliders[4])
                {
                    torsoHitMultiplier = -0.25f;
                }
                else if (hitCollider == av.hitReaction.hitColliders[5])
                {
                    torsoHitMultiplier = -0.75f;
                }
                else if (hitCollider == av.hitReaction.hitColliders[6])
                {
                    torsoHitMultiplier = -0.25f;
                }
                else if (hitCollider == av.hitReaction.hitColliders[7])
                {
                    torsoHitMultiplier = 0.75f;
                }
                else if (hitCollider == av.hitReaction.hitColliders[8])
                {
                    torsoHitMultiplier = 0.25f;
                }
                else if (hitCollider == av.hitReaction.hitColliders[9])
                {
                    torsoHitMultiplier = 0.75f;
                }
                else if (hitCollider == av.hitReaction.hitColliders[10])
                {
                    torsoHitMultiplier = 0.25f;
                }
            }
            else if (av.debugHitReact)
            {
                Debug.Log("\nMissing Hit React!");
            }

            return torsoHitMultiplier;
        }
    }

}
