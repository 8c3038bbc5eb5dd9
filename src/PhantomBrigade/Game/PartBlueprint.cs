/*
 * Equipment-context component holding two string sets, sockets and hardpoints; each set ignores
 * duplicate entries.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class PartBlueprint : IComponent
    {
        public HashSet<string> sockets;
        public HashSet<string> hardpoints;
    }
}
