/*
 * Routes AI commander notification entities to Commander handlers keyed by message. The static
 * constructor scans the executing assembly once for types that carry CommanderAttribute and derive
 * from Commander, creating one instance of each keyed by the attribute's message. A later type
 * with the same message replaces an earlier one. Execute passes each notification's position and
 * its resolved intel source and target to the matching handler. It then marks the notification
 * destroyed whether or not a handler was found.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Content.Code.CombatOverhaul.Production.Features.AI.Overworld.Commanders;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAIFactionCommanderSystem : ReactiveSystem<OverworldEntity>
    {
        private static readonly Dictionary<string, Commander> commanders;

        static OverworldAIFactionCommanderSystem()
        {
            commanders = new Dictionary<string, Commander>();
            
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            foreach (TypeInfo definedType in executingAssembly.DefinedTypes)
            {
                CommanderAttribute attribute = definedType.GetCustomAttribute<CommanderAttribute>();
                if (attribute == null)
                    continue;
                
                if(!typeof(Commander).IsAssignableFrom(definedType))
                    continue;

                // Built with the parameterless constructor; this one shared instance handles every
                // notification carrying that message.
                commanders[attribute.message] = Activator.CreateInstance(definedType) as Commander;
            }
        }

        public OverworldAIFactionCommanderSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.AICommanderNotification);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasAICommanderNotification && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            foreach (OverworldEntity entity in entities)
            {
                // Entities skipped here are not marked destroyed by this loop.
                if (entity.isDestroyed || !entity.isEnabled)
                    continue;

                string message = entity.aICommanderNotification.message;
                if (commanders.TryGetValue(message, out Commander commander))
                {
                    // A missing position falls back to the zero vector, and missing intel
                    // components give null.
                    Vector3 source = entity.hasPosition ? entity.position.v : default;
                    OverworldEntity intelSource = entity.hasAIIntelSource ? IDUtility.GetOverworldEntity(entity.aIIntelSource.overworldID) : null;
                    OverworldEntity intelTarget = entity.hasAIIntelTarget ? IDUtility.GetOverworldEntity(entity.aIIntelTarget.overworldID) : null;
                    commander.RespondTo(source, intelSource, intelTarget);
                }
                else
                {
                    Debug.LogWarning($"Commander has no response to notification {message}");
                }

                entity.isDestroyed = true;
            }
        }
    }
}
