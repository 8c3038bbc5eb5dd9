/*
 * SquadSlot holds two internal name strings and has no context attribute; SquadComposition, unique
 * in the Persistent context, keeps an ordered list of those slots.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    public sealed class SquadSlot : IComponent
    {
        public string unitNameInternal;
        public string pilotNameInternal;
    }

    [Persistent]
    [Unique]
    public sealed class SquadComposition : IComponent
    {
        public List<SquadSlot> slots;
    }
}
