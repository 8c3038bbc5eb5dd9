//This class is generated
using System.Collections.Generic;
using Entitas;

/// <summary>
/// Reacts to Asset being added to game entities and tells every listener held by any entity in the
/// GameAnyAssetListener group, not only the changed entity's own.
/// </summary>
public sealed class GameAnyAssetEventSystem : ReactiveSystem<GameEntity> {

    readonly IGroup<GameEntity> _listeners;
    readonly List<GameEntity> _entityBuffer;
    readonly List<IGameAnyAssetListener> _listenerBuffer;

    public GameAnyAssetEventSystem(Contexts contexts) : base(contexts.game) {
        // The group is re-read for each changed entity, so all current listener holders are
        // reached.
        _listeners = contexts.game.GetGroup(GameMatcher.GameAnyAssetListener);
        _entityBuffer = new List<GameEntity>();
        _listenerBuffer = new List<IGameAnyAssetListener>();
    }

    protected override ICollector<GameEntity> GetTrigger(IContext<GameEntity> context) {
        return context.CreateCollector(GameMatcher.Asset.Added());
    }

    protected override bool Filter(GameEntity entity) {
        // Checked again at execution because Asset may have been removed after collection.
        return entity.hasAsset;
    }

    protected override void Execute(List<GameEntity> entities) {
        foreach (var e in entities) {
            var component = e.asset;
            foreach (var listenerEntity in _listeners.GetEntities(_entityBuffer)) {
                // Copying first lets a callback change a listener list without breaking this loop.
                _listenerBuffer.Clear();
                _listenerBuffer.AddRange(listenerEntity.gameAnyAssetListener.value);
                foreach (var listener in _listenerBuffer) {
                    listener.OnAnyAsset(e, component.s);
                }
            }
        }
    }
}
