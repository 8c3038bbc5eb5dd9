//This class is generated
using System.Collections.Generic;
using Entitas;

/// <summary>
/// Reacts to the ShowProjections flag being set on input entities and tells every listener held by
/// any AnyShowProjectionsListener entity.
/// </summary>
public sealed class AnyShowProjectionsEventSystem : ReactiveSystem<InputEntity> {

    readonly IGroup<InputEntity> _listeners;
    readonly List<InputEntity> _entityBuffer;
    readonly List<IAnyShowProjectionsListener> _listenerBuffer;

    public AnyShowProjectionsEventSystem(Contexts contexts) : base(contexts.input) {
        _listeners = contexts.input.GetGroup(InputMatcher.AnyShowProjectionsListener);
        _entityBuffer = new List<InputEntity>();
        _listenerBuffer = new List<IAnyShowProjectionsListener>();
    }

    protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context) {
        return context.CreateCollector(InputMatcher.ShowProjections.Added());
    }

    protected override bool Filter(InputEntity entity) {
        // ShowProjections is a flag, so this checks that it is still set at execution; entities
        // that lost it after collection are skipped.
        return entity.ShowProjections;
    }

    protected override void Execute(List<InputEntity> entities) {
        foreach (var e in entities) {
            foreach (var listenerEntity in _listeners.GetEntities(_entityBuffer)) {
                // Copying the list first lets a callback add or remove listeners without breaking
                // this loop.
                _listenerBuffer.Clear();
                _listenerBuffer.AddRange(listenerEntity.anyShowProjectionsListener.value);
                foreach (var listener in _listenerBuffer) {
                    // Only the entity is passed, since the flag carries no data.
                    listener.OnAnyShowProjections(e);
                }
            }
        }
    }
}
