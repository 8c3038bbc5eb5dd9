//This class is generated
using System.Collections.Generic;
using Entitas;

/// <summary>
/// Reacts to Asset being added to combat entities and tells every listener held by any entity in
/// the CombatAnyAssetListener group, not only the changed entity's own.
/// </summary>
public sealed class CombatAnyAssetEventSystem : ReactiveSystem<CombatEntity> {

    readonly IGroup<CombatEntity> _listeners;
    readonly List<CombatEntity> _entityBuffer;
    readonly List<ICombatAnyAssetListener> _listenerBuffer;

    public CombatAnyAssetEventSystem(Contexts contexts) : base(contexts.combat) {
        // The group is re-read for each changed entity, so listener holders added earlier in this
        // pass are included.
        _listeners = contexts.combat.GetGroup(CombatMatcher.CombatAnyAssetListener);
        _entityBuffer = new List<CombatEntity>();
        _listenerBuffer = new List<ICombatAnyAssetListener>();
    }

    protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) {
        return context.CreateCollector(CombatMatcher.Asset.Added());
    }

    protected override bool Filter(CombatEntity entity) {
        // Checked again at execution because Asset may have been removed after collection.
        return entity.hasAsset;
    }

    protected override void Execute(List<CombatEntity> entities) {
        foreach (var e in entities) {
            var component = e.asset;
            foreach (var listenerEntity in _listeners.GetEntities(_entityBuffer)) {
                // Copying first lets a callback change a listener list without breaking this loop.
                _listenerBuffer.Clear();
                _listenerBuffer.AddRange(listenerEntity.combatAnyAssetListener.value);
                foreach (var listener in _listenerBuffer) {
                    listener.OnAnyAsset(e, component.s);
                }
            }
        }
    }
}
