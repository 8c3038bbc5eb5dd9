/*
 * Runs queued callbacks after a delay. Each frame it advances every pending DelayedAction by
 * unscaled time, invokes the stored delegate once the delay is reached, and flags the entity
 * destroyed, which drops it from the group.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using UnityEngine;
using PhantomBrigade.Data;

namespace PhantomBrigade.Game.Systems
{
    public class DelayedActionSystem : IExecuteSystem
    {
        readonly Contexts _context;
        readonly IGroup<GameEntity> _group;

        public DelayedActionSystem(Contexts context)
        {
            _context = context;
            _group = context.game.GetGroup(GameMatcher
                .AllOf(GameMatcher.DelayedAction)
                .NoneOf(GameMatcher.Destroyed));
        }

        public void Execute()
        {
            GameEntity[] actions = _group.GetEntities();
            
            for (int i = 0; i < actions.Length; i++)            
            {
                // Unscaled time keeps delays running while Time.timeScale is 0 or slowed. For
                // example, a 0.5 delay with 0.2 s frames fires on the third frame, at 0.6.
                actions[i].delayedAction.elapsedTime += Time.unscaledDeltaTime;
                
                if (actions[i].delayedAction.delayTime <= actions[i].delayedAction.elapsedTime)
                {
                    if (actions[i].delayedAction.action != null)
                    {
                        actions[i].delayedAction.action.DynamicInvoke();
                        actions[i].isDestroyed = true;
                    }
                }
            }
        }
    }
}
