/*
 * Holds identification and navigation indexes, a list of UnitDirectorNodeState records, and a map
 * from string keys to int arrays; the node states can be serialized.
 */
using System.Collections.Generic;
using PhantomBrigade.Combat.Systems;
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    /// <summary>
    /// The System.Serializable attribute lets Unity and other serializers include
    /// UnitDirectorNodeState instances as nested data.
    /// </summary>
    [System.Serializable]
    public class UnitDirectorNodeState
    {
        public bool started;
        public bool evaluated;
        public int startTurn;
    }

    [Combat]
    public sealed class UnitCompositeRoot : IComponent
    {
        public int identificationIndex;
        public int directorNavigationOptionIndex;
        public int directorNavigationPointIndex;
        public List<UnitDirectorNodeState> directorNodeStates;
        public Dictionary<string, int[]> conditionalLinkActivations;
    }
}
