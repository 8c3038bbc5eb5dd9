//This class is generated
using System.Collections.Generic;
using Entitas;

/// <summary>
/// Reacts to the ShowProjections flag being cleared on input entities and tells every listener held
/// by any AnyShowProjectionsRemovedListener entity.
/// </summary>
public sealed class AnyShowProjectionsRemovedEventSystem : ReactiveSystem<InputEntity> {

    readonly IGroup<InputEntity> _listeners;
    readonly List<InputEntity> _entityBuffer;
    readonly List<IAnyShowProjectionsRemovedListener> _listenerBuffer;

    public AnyShowProjectionsRemovedEventSystem(Contexts contexts) : base(contexts.input) {
        _listeners = contexts.input.GetGroup(InputMatcher.AnyShowProjectionsRemovedListener);
        _entityBuffer = new List<InputEntity>();
        _listenerBuffer = new List<IAnyShowProjectionsRemovedListener>();
    }

    protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context) {
        // Collects on removal, the reverse of AnyShowProjectionsEventSystem, which collects on
        // addition.
        return context.CreateCollector(InputMatcher.ShowProjections.Removed());
    }

    protected override bool Filter(InputEntity entity) {
        // Entities whose flag was set again before execution are dropped, so a clear followed by a
        // set in one frame sends no removal event.
        return !entity.ShowProjections;
    }

    protected override void Execute(List<InputEntity> entities) {
        foreach (var e in entities) {
            foreach (var listenerEntity in _listeners.GetEntities(_entityBuffer)) {
                // Copying the list first lets a callback change listener lists without breaking
                // this loop.
                _listenerBuffer.Clear();
                _listenerBuffer.AddRange(listenerEntity.anyShowProjectionsRemovedListener.value);
                foreach (var listener in _listenerBuffer) {
                    listener.OnAnyShowProjectionsRemoved(e);
                }
            }
        }
    }
}
