//This class is generated
using System.Collections.Generic;
using Entitas;

/// <summary>
/// Tells only the changed combat entity's own listeners when Facing is added; it needs no listener
/// group.
/// </summary>
public sealed class CombatFacingEventSystem : ReactiveSystem<CombatEntity> {

    readonly List<ICombatFacingListener> _listenerBuffer;

    public CombatFacingEventSystem(Contexts contexts) : base(contexts.combat) {
        _listenerBuffer = new List<ICombatFacingListener>();
    }

    protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) {
        return context.CreateCollector(CombatMatcher.Facing.Added());
    }

    protected override bool Filter(CombatEntity entity) {
        // Needs both components at execution, so an entity with no CombatFacingListener gets no
        // callback.
        return entity.hasFacing && entity.hasCombatFacingListener;
    }

    protected override void Execute(List<CombatEntity> entities) {
        foreach (var e in entities) {
            var component = e.facing;
            // Copying first lets a callback remove itself without breaking the loop.
            _listenerBuffer.Clear();
            _listenerBuffer.AddRange(e.combatFacingListener.value);
            foreach (var listener in _listenerBuffer) {
                listener.OnFacing(e, component.v);
            }
        }
    }
}
