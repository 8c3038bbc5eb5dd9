//This class is generated
using System.Collections.Generic;
using Entitas.CodeGeneration.Attributes;

[DontGenerate(false)]
public sealed class GameAnyAssetListenerComponent : Entitas.IComponent {

    /// <summary>
    /// Listener list; an entity holding it joins the group GameAnyAssetEventSystem notifies.
    /// </summary>
    public List<IGameAnyAssetListener> value;
}
