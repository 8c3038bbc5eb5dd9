//This class is generated
using System.Collections.Generic;
using Entitas;

/// <summary>
/// Sends each PaintedPath addition in the AI context? No: reacts to Asset being added to AI
/// entities and tells every listener held by any entity in the AIAnyAssetListener group, not only
/// listeners on the changed entity.
/// </summary>
public sealed class AIAnyAssetEventSystem : ReactiveSystem<AIEntity> {

    readonly IGroup<AIEntity> _listeners;
    readonly List<AIEntity> _entityBuffer;
    readonly List<IAIAnyAssetListener> _listenerBuffer;

    public AIAnyAssetEventSystem(Contexts contexts) : base(contexts.aI) {
        // The listener group's current members are re-read for each changed entity, so listeners
        // registered earlier in the same pass are reached.
        _listeners = contexts.aI.GetGroup(AIMatcher.AIAnyAssetListener);
        _entityBuffer = new List<AIEntity>();
        _listenerBuffer = new List<IAIAnyAssetListener>();
    }

    protected override ICollector<AIEntity> GetTrigger(IContext<AIEntity> context) {
        return context.CreateCollector(AIMatcher.Asset.Added());
    }

    /// <summary>
    /// Checked again at execution because Asset may have been removed after collection; such
    /// entities are skipped.
    /// </summary>
    protected override bool Filter(AIEntity entity) {
        return entity.hasAsset;
    }

    protected override void Execute(List<AIEntity> entities) {
        foreach (var e in entities) {
            var component = e.asset;
            foreach (var listenerEntity in _listeners.GetEntities(_entityBuffer)) {
                // Copying first lets a callback change a listener list without breaking this loop.
                _listenerBuffer.Clear();
                _listenerBuffer.AddRange(listenerEntity.aIAnyAssetListener.value);
                foreach (var listener in _listenerBuffer) {
                    listener.OnAnyAsset(e, component.s);
                }
            }
        }
    }
}
