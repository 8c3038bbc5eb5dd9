//This class is generated
using System.Collections.Generic;
using Entitas;

/// <summary>
/// Tells only the changed combat entity's own listeners when Position is added; it needs no
/// listener group.
/// </summary>
public sealed class CombatPositionEventSystem : ReactiveSystem<CombatEntity> {

    readonly List<ICombatPositionListener> _listenerBuffer;

    public CombatPositionEventSystem(Contexts contexts) : base(contexts.combat) {
        _listenerBuffer = new List<ICombatPositionListener>();
    }

    protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) {
        return context.CreateCollector(CombatMatcher.Position.Added());
    }

    protected override bool Filter(CombatEntity entity) {
        // Needs both components at execution, so an entity with no CombatPositionListener gets no
        // callback.
        return entity.hasPosition && entity.hasCombatPositionListener;
    }

    protected override void Execute(List<CombatEntity> entities) {
        foreach (var e in entities) {
            var component = e.position;
            // Copying first lets a callback add or remove listeners without breaking the loop.
            _listenerBuffer.Clear();
            _listenerBuffer.AddRange(e.combatPositionListener.value);
            foreach (var listener in _listenerBuffer) {
                listener.OnPosition(e, component.v);
            }
        }
    }
}
