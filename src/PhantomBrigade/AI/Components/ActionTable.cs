/*
 * Per-entity component mapping each AI action type to one string.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.AI.Components
{
    [AI]
    public sealed class ActionTable : IComponent
    {
        public Dictionary<AIActionType, string> table;
    }
}
