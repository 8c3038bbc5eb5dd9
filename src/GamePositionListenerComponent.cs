/*
 * Entitas component whose single field holds a list of IGamePositionListener instances.
 */
using System.Collections.Generic;
using Entitas;
using Entitas.CodeGeneration.Attributes;

[DontGenerateAttribute(false)]
public sealed class GamePositionListenerComponent : IComponent
{
    public List<IGamePositionListener> value;
}
