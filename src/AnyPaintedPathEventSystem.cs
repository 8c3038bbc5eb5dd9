//This class is generated
using System.Collections.Generic;
using Entitas;

/// <summary>
/// Reacts to PaintedPath being added to input entities and tells every listener held by any entity
/// in the AnyPaintedPathListener group.
/// </summary>
public sealed class AnyPaintedPathEventSystem : ReactiveSystem<InputEntity> {

    readonly IGroup<InputEntity> _listeners;
    readonly List<InputEntity> _entityBuffer;
    readonly List<IAnyPaintedPathListener> _listenerBuffer;

    public AnyPaintedPathEventSystem(Contexts contexts) : base(contexts.input) {
        // The group is re-read for each changed entity, so all current listener holders are
        // reached, whatever entity changed.
        _listeners = contexts.input.GetGroup(InputMatcher.AnyPaintedPathListener);
        _entityBuffer = new List<InputEntity>();
        _listenerBuffer = new List<IAnyPaintedPathListener>();
    }

    protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context) {
        return context.CreateCollector(InputMatcher.PaintedPath.Added());
    }

    protected override bool Filter(InputEntity entity) {
        // Checked again at execution because PaintedPath may have been removed after collection;
        // those entities get no callbacks.
        return entity.hasPaintedPath;
    }

    protected override void Execute(List<InputEntity> entities) {
        foreach (var e in entities) {
            var component = e.paintedPath;
            foreach (var listenerEntity in _listeners.GetEntities(_entityBuffer)) {
                // Copying the list first lets a callback add or remove listeners without breaking
                // this loop.
                _listenerBuffer.Clear();
                _listenerBuffer.AddRange(listenerEntity.anyPaintedPathListener.value);
                foreach (var listener in _listenerBuffer) {
                    // Passes all five PaintedPath fields as separate arguments, so a field added
                    // to the component also needs a changed listener signature.
                    listener.OnAnyPaintedPath(e, component.points, component.directions, component.links, component.timeRemapCurve, component.length);
                }
            }
        }
    }
}
