//This class is generated
using System.Collections.Generic;
using Entitas;

/// <summary>
/// Tells only the changed combat entity's own listeners when Rotation is added; it needs no
/// listener group.
/// </summary>
public sealed class CombatRotationEventSystem : ReactiveSystem<CombatEntity> {

    readonly List<ICombatRotationListener> _listenerBuffer;

    public CombatRotationEventSystem(Contexts contexts) : base(contexts.combat) {
        _listenerBuffer = new List<ICombatRotationListener>();
    }

    protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) {
        return context.CreateCollector(CombatMatcher.Rotation.Added());
    }

    protected override bool Filter(CombatEntity entity) {
        // Needs both components at execution, so an entity with no CombatRotationListener gets no
        // callback.
        return entity.hasRotation && entity.hasCombatRotationListener;
    }

    protected override void Execute(List<CombatEntity> entities) {
        foreach (var e in entities) {
            var component = e.rotation;
            // Copying first lets a callback add or remove listeners without breaking the loop.
            _listenerBuffer.Clear();
            _listenerBuffer.AddRange(e.combatRotationListener.value);
            foreach (var listener in _listenerBuffer) {
                listener.OnRotation(e, component.q);
            }
        }
    }
}
