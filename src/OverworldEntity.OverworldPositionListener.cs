//This class is generated
using System.Collections.Generic;
using Entitas.CodeGeneration.Attributes;

[DontGenerate(false)]
public sealed class OverworldPositionListenerComponent : Entitas.IComponent {

    /// <summary>
    /// Listener list for this entity, used by the overworld position event system.
    /// </summary>
    public List<IOverworldPositionListener> value;
}
