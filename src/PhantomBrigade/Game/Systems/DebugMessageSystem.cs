/*
 * Reacts to entities that carry a DebugMessage and marks each one destroyed. It writes all
 * messages from one execution as a single Debug.Log entry, one message per line, in collection
 * order. The StringBuilder is reused and cleared after each log, so text never carries over
 * between executions.
 */
using Entitas;
using System.Text;
using UnityEngine;

namespace PhantomBrigade.Game.Systems
{
    //This system aggregates all the messages produced into one string
    public class DebugMessageSystem : ReactiveSystem<GameEntity>
    {
        StringBuilder stringBuilder;

        public DebugMessageSystem(Contexts contexts) : base(contexts.game)
        {
            stringBuilder = new StringBuilder();
        }

        protected override ICollector<GameEntity> GetTrigger(IContext<GameEntity> context)
        {
            return context.CreateCollector(GameMatcher.DebugMessage);
        }

        protected override bool Filter(GameEntity entity)
        {
            return entity.hasDebugMessage;
        }

        protected override void Execute(System.Collections.Generic.List<GameEntity> entities)
        {
            for (int i = 0; i < entities.Count; ++i)
            {
                // Marked destroyed as it is read, so each message is logged once and its entity is
                // not collected again.
                entities[i].isDestroyed = true;

                stringBuilder.AppendLine(entities[i].debugMessage.message);
            }

            Debug.Log(stringBuilder.ToString());

            stringBuilder.Clear();
        }
    }
}
