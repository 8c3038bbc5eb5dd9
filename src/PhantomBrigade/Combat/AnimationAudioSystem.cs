/*
 * Turns animation state changes into audio events. The collector gathers entities that gain an
 * AnimationStateUpdate and are not flagged Destroyed. Execute routes each entity by its parent
 * link to a combat, overworld or generic handler. Each handler looks up the audio settings for
 * that state by name and fires the enter or exit event on the animator's transform. The combat
 * path also sends a "weight" parameter derived from unit mass. Every collected entity is flagged
 * destroyed once handled, so each state update is used only once.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat
{
    public class AnimationAudioSystem : ReactiveSystem<GameEntity>
    {
        public AnimationAudioSystem(Contexts contexts) : base(contexts.game)
        {
        }

        /// <summary>
        /// Reacts only to entities that carry an AnimationStateUpdate and are not yet flagged
        /// Destroyed.
        /// </summary>
        protected override ICollector<GameEntity> GetTrigger(IContext<GameEntity> context)
        {
            return context.CreateCollector(
                GameMatcher.AllOf(GameMatcher.AnimationStateUpdate)
                .NoneOf(GameMatcher.Destroyed)
            );
        }

        /// <summary>
        /// Rechecks at execution time, since an entity can lose the component or be destroyed after
        /// it was collected.
        /// </summary>
        protected override bool Filter(GameEntity entity)
        {
            return !entity.isDestroyed && entity.hasAnimationStateUpdate;
        }

        private void OnCombatAnimationStateChanged(Animator animator, GameEntity sourceEntity, CombatEntity combatEntity)
        {
            // The settings lookup comes first, so states with no configured audio return before
            // any weight update is sent.
            var animationEventData = GetAnimationEventData(sourceEntity);
            if (animationEventData == null)
                return;
            if (combatEntity == null || animator == null)
                return;

            // onEntry picks the direction; each direction has its own enable flag, so a state can
            // sound on entry, on exit, both or neither.
            bool onEntry = sourceEntity.animationStateUpdate.onEntry;

            if (combatEntity.hasMass)
            {
                // InverseLerp clamps to 0..1, e.g. with min 20, max 80 and mass 50 the value is
                // 0.5, and mass 100 gives 1.
                float weightAdjustment = Mathf.InverseLerp(DataShortcuts.audio.mechMassMin, DataShortcuts.audio.mechMassMax, combatEntity.mass.f);
                // The weight parameter is sent before the enter or exit event, on the same
                // transform.
                AudioUtility.CreateLinkedAudioSyncUpdate("weight", weightAdjustment, animator.transform);
            }

            if (onEntry && animationEventData.fireEventOnEntry)
                AudioUtility.CreateLinkedAudioEvent(animationEventData.onEnterEventName, animator.transform);
            if (!onEntry && animationEventData.fireEventOnExit)
                AudioUtility.CreateLinkedAudioEvent(animationEventData.onExitEventName, animator.transform);
        }

        /// <summary>
        /// Returns null when the settings container, its dictionary or the entry for this state is
        /// missing, and callers treat null as "no audio".
        /// </summary>
        private DataBlockAnimationStateAudioEvent GetAnimationEventData(GameEntity sourceEntity)
        {
            if (DataLinker<DataContainerAnimationAudioSettings>.data == null || 
                DataLinker<DataContainerAnimationAudioSettings>.data.animationAudioEvents == null)
                return null;

            // The dictionary key is the string form of the animation state, so the data keys must
            // match those names exactly.
            string animationState = sourceEntity.animationStateUpdate.animationState.ToString();
            if (!DataLinker<DataContainerAnimationAudioSettings>.data.animationAudioEvents.ContainsKey(animationState))
                return null;

            return DataLinker<DataContainerAnimationAudioSettings>.data.animationAudioEvents[animationState];
        }

        private void OnOverworldAnimationStateChanged(Animator animator, GameEntity sourceEntity)
        {
            var animationEventData = GetAnimationEventData(sourceEntity);
            if (animationEventData == null)
                return;
            if (animator == null)
                return;

            bool onEntry = sourceEntity.animationStateUpdate.onEntry;
            if (onEntry && animationEventData.fireEventOnEntry)
                AudioUtility.CreateLinkedAudioEvent(animationEventData.onEnterEventName, animator.transform);
            if (!onEntry && animationEventData.fireEventOnExit)
                AudioUtility.CreateLinkedAudioEvent(animationEventData.onExitEventName, animator.transform);
        }

        private void OnGenericAnimationStateChanged(Animator animator, GameEntity sourceEntity)
        {
            var animationEventData = GetAnimationEventData(sourceEntity);
            if (animationEventData == null)
                return;
            if (animator == null)
                return;

            bool onEntry = sourceEntity.animationStateUpdate.onEntry;
            if (onEntry && animationEventData.fireEventOnEntry)
                AudioUtility.CreateLinkedAudioEvent(animationEventData.onEnterEventName, animator.transform);
            if (!onEntry && animationEventData.fireEventOnExit)
                AudioUtility.CreateLinkedAudioEvent(animationEventData.onExitEventName, animator.transform);
        }

        protected override void Execute(List<GameEntity> entities)
        {
            foreach (var e in entities)
            {
                // Entities without an animator link produce no audio but still reach the destroy
                // flag below.
                if (e.hasAnimatorLink)
                {
                    if (e.hasParentLinkCombatEntity)
                    {
                        // The combat entity is resolved from the stored ID and may be null, which
                        // the combat handler checks.
                        var combatEntity = e.parentLinkCombatEntity.combatID.GetCombatEntity();
                        OnCombatAnimationStateChanged(e.animatorLink.a, e, combatEntity);
                    }
                    else
                    {
                        if (e.hasParentLinkOverworldEntity)
                            OnOverworldAnimationStateChanged(e.animatorLink.a, e);
                        else
                            OnGenericAnimationStateChanged(e.animatorLink.a, e);
                    }
                }

                // Marks the update entity for removal whether or not audio fired, so the same
                // update never triggers twice.
                e.isDestroyed = true;
            }
        }
    }
}
