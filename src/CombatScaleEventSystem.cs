//This class is generated
using System.Collections.Generic;
using Entitas;

/// <summary>
/// Tells only the changed combat entity's own listeners when Scale is added; it needs no listener
/// group.
/// </summary>
public sealed class CombatScaleEventSystem : ReactiveSystem<CombatEntity> {

    readonly List<ICombatScaleListener> _listenerBuffer;

    public CombatScaleEventSystem(Contexts contexts) : base(contexts.combat) {
        _listenerBuffer = new List<ICombatScaleListener>();
    }

    protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) {
        return context.CreateCollector(CombatMatcher.Scale.Added());
    }

    protected override bool Filter(CombatEntity entity) {
        // Needs both components at execution, so an entity with no CombatScaleListener gets no
        // callback.
        return entity.hasScale && entity.hasCombatScaleListener;
    }

    protected override void Execute(List<CombatEntity> entities) {
        foreach (var e in entities) {
            var component = e.scale;
            // Copying first lets a callback change the list without breaking the loop.
            _listenerBuffer.Clear();
            _listenerBuffer.AddRange(e.combatScaleListener.value);
            foreach (var listener in _listenerBuffer) {
                listener.OnScale(e, component.v);
            }
        }
    }
}
