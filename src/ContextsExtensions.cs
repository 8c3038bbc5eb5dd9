//------------------------------------------------------------------------------
// The entity index accessors for the indices that Contexts.InitializeEntityIndices adds: one
// method per index and context, looking the index up by its name.
//------------------------------------------------------------------------------
public static class ContextsExtensions {

    /// <summary>
    /// Each method casts the index registered under that name to its exact entity and key type, so
    /// the index must exist in that context with that key type. EntityIndex lookups return the set
    /// of all entities with the key, empty for an unknown key.
    /// </summary>
    public static System.Collections.Generic.HashSet<ActionEntity> GetEntitiesWithActionOwner(this ActionContext context, int combatID) {
        // The returned set is the index's own live set; copy it before changing the indexed
        // component while iterating.
        return ((Entitas.EntityIndex<ActionEntity, int>)context.GetEntityIndex(Contexts.ActionOwner)).GetEntities(combatID);
    }

    public static System.Collections.Generic.HashSet<PersistentEntity> GetEntitiesWithContextLinkCombat(this PersistentContext context, int id) {
        return ((Entitas.EntityIndex<PersistentEntity, int>)context.GetEntityIndex(Contexts.ContextLinkCombat)).GetEntities(id);
    }

    public static System.Collections.Generic.HashSet<AIEntity> GetEntitiesWithContextLinkCombat(this AIContext context, int id) {
        return ((Entitas.EntityIndex<AIEntity, int>)context.GetEntityIndex(Contexts.ContextLinkCombat)).GetEntities(id);
    }

    /// <summary>
    /// String keys match exactly, case included.
    /// </summary>
    public static System.Collections.Generic.HashSet<OverworldActionEntity> GetEntitiesWithDataKeyOverworldAction(this OverworldActionContext context, string s) {
        return ((Entitas.EntityIndex<OverworldActionEntity, string>)context.GetEntityIndex(Contexts.DataKeyOverworldAction)).GetEntities(s);
    }

    public static System.Collections.Generic.HashSet<OverworldEntity> GetEntitiesWithDataKeyOverworldProvince(this OverworldContext context, string s) {
        return ((Entitas.EntityIndex<OverworldEntity, string>)context.GetEntityIndex(Contexts.DataKeyOverworldProvince)).GetEntities(s);
    }

    public static System.Collections.Generic.HashSet<PersistentEntity> GetEntitiesWithEntityLinkPersistentParent(this PersistentContext context, int persistentID) {
        return ((Entitas.EntityIndex<PersistentEntity, int>)context.GetEntityIndex(Contexts.EntityLinkPersistentParent)).GetEntities(persistentID);
    }

    public static System.Collections.Generic.HashSet<PersistentEntity> GetEntitiesWithFaction(this PersistentContext context, string s) {
        return ((Entitas.EntityIndex<PersistentEntity, string>)context.GetEntityIndex(Contexts.Faction)).GetEntities(s);
    }

    /// <summary>
    /// Primary indices hold one entity per key; an unknown key gives null.
    /// </summary>
    public static GameEntity GetEntityWithId(this GameContext context, int id) {
        return ((Entitas.PrimaryEntityIndex<GameEntity, int>)context.GetEntityIndex(Contexts.Id)).GetEntity(id);
    }

    /// <summary>
    /// Each context keeps its own index under the Id name, so the same id can belong to different
    /// entities in different contexts.
    /// </summary>
    public static InputEntity GetEntityWithId(this InputContext context, int id) {
        return ((Entitas.PrimaryEntityIndex<InputEntity, int>)context.GetEntityIndex(Contexts.Id)).GetEntity(id);
    }

    public static PersistentEntity GetEntityWithId(this PersistentContext context, int id) {
        return ((Entitas.PrimaryEntityIndex<PersistentEntity, int>)context.GetEntityIndex(Contexts.Id)).GetEntity(id);
    }

    public static EquipmentEntity GetEntityWithId(this EquipmentContext context, int id) {
        return ((Entitas.PrimaryEntityIndex<EquipmentEntity, int>)context.GetEntityIndex(Contexts.Id)).GetEntity(id);
    }

    public static OverworldEntity GetEntityWithId(this OverworldContext context, int id) {
        return ((Entitas.PrimaryEntityIndex<OverworldEntity, int>)context.GetEntityIndex(Contexts.Id)).GetEntity(id);
    }

    public static OverworldActionEntity GetEntityWithId(this OverworldActionContext context, int id) {
        return ((Entitas.PrimaryEntityIndex<OverworldActionEntity, int>)context.GetEntityIndex(Contexts.Id)).GetEntity(id);
    }

    public static CombatEntity GetEntityWithId(this CombatContext context, int id) {
        return ((Entitas.PrimaryEntityIndex<CombatEntity, int>)context.GetEntityIndex(Contexts.Id)).GetEntity(id);
    }

    public static ActionEntity GetEntityWithId(this ActionContext context, int id) {
        return ((Entitas.PrimaryEntityIndex<ActionEntity, int>)context.GetEntityIndex(Contexts.Id)).GetEntity(id);
    }

    public static AIEntity GetEntityWithId(this AIContext context, int id) {
        return ((Entitas.PrimaryEntityIndex<AIEntity, int>)context.GetEntityIndex(Contexts.Id)).GetEntity(id);
    }

    /// <summary>
    /// Internal names are unique within a context, as the primary index requires.
    /// </summary>
    public static PersistentEntity GetEntityWithNameInternal(this PersistentContext context, string s) {
        return ((Entitas.PrimaryEntityIndex<PersistentEntity, string>)context.GetEntityIndex(Contexts.NameInternal)).GetEntity(s);
    }

    public static OverworldEntity GetEntityWithNameInternal(this OverworldContext context, string s) {
        return ((Entitas.PrimaryEntityIndex<OverworldEntity, string>)context.GetEntityIndex(Contexts.NameInternal)).GetEntity(s);
    }

    public static EquipmentEntity GetEntityWithNameInternal(this EquipmentContext context, string s) {
        return ((Entitas.PrimaryEntityIndex<EquipmentEntity, string>)context.GetEntityIndex(Contexts.NameInternal)).GetEntity(s);
    }

    public static System.Collections.Generic.HashSet<OverworldActionEntity> GetEntitiesWithOverworldOwner(this OverworldActionContext context, int overworldID) {
        return ((Entitas.EntityIndex<OverworldActionEntity, int>)context.GetEntityIndex(Contexts.OverworldOwner)).GetEntities(overworldID);
    }

    /// <summary>
    /// The parent inventory and parent unit indices are separate, so look up each one that matters.
    /// </summary>
    public static System.Collections.Generic.HashSet<EquipmentEntity> GetEntitiesWithPartParentInventory(this EquipmentContext context, int persistentID) {
        return ((Entitas.EntityIndex<EquipmentEntity, int>)context.GetEntityIndex(Contexts.PartParentInventory)).GetEntities(persistentID);
    }

    public static System.Collections.Generic.HashSet<EquipmentEntity> GetEntitiesWithPartParentUnit(this EquipmentContext context, int persistentID) {
        return ((Entitas.EntityIndex<EquipmentEntity, int>)context.GetEntityIndex(Contexts.PartParentUnit)).GetEntities(persistentID);
    }

    public static System.Collections.Generic.HashSet<OverworldEntity> GetEntitiesWithProvinceResidentStatic(this OverworldContext context, string provinceNameInternal) {
        return ((Entitas.EntityIndex<OverworldEntity, string>)context.GetEntityIndex(Contexts.ProvinceResidentStatic)).GetEntities(provinceNameInternal);
    }

    public static System.Collections.Generic.HashSet<OverworldEntity> GetEntitiesWithProvinceSpawnOwner(this OverworldContext context, string provinceNameInternal) {
        return ((Entitas.EntityIndex<OverworldEntity, string>)context.GetEntityIndex(Contexts.ProvinceSpawnOwner)).GetEntities(provinceNameInternal);
    }

    /// <summary>
    /// Spawn point keys are unique in the combat context; one key gives at most one entity.
    /// </summary>
    public static CombatEntity GetEntityWithSpawnPoint(this CombatContext context, string key) {
        return ((Entitas.PrimaryEntityIndex<CombatEntity, string>)context.GetEntityIndex(Contexts.SpawnPoint)).GetEntity(key);
    }

    public static System.Collections.Generic.HashSet<EquipmentEntity> GetEntitiesWithSubsystemParentInventory(this EquipmentContext context, int persistentID) {
        return ((Entitas.EntityIndex<EquipmentEntity, int>)context.GetEntityIndex(Contexts.SubsystemParentInventory)).GetEntities(persistentID);
    }

    /// <summary>
    /// Keyed by equipment ID, not persistent ID like the other subsystem lookups.
    /// </summary>
    public static System.Collections.Generic.HashSet<EquipmentEntity> GetEntitiesWithSubsystemParentPart(this EquipmentContext context, int equipmentID) {
        return ((Entitas.EntityIndex<EquipmentEntity, int>)context.GetEntityIndex(Contexts.SubsystemParentPart)).GetEntities(equipmentID);
    }

    public static System.Collections.Generic.HashSet<EquipmentEntity> GetEntitiesWithSubsystemParentUnit(this EquipmentContext context, int persistentID) {
        return ((Entitas.EntityIndex<EquipmentEntity, int>)context.GetEntityIndex(Contexts.SubsystemParentUnit)).GetEntities(persistentID);
    }

    /// <summary>
    /// Looks up by combat ID, so pass the composite unit's combat ID.
    /// </summary>
    public static System.Collections.Generic.HashSet<CombatEntity> GetEntitiesWithUnitCompositeChild(this CombatContext context, int combatID) {
        return ((Entitas.EntityIndex<CombatEntity, int>)context.GetEntityIndex(Contexts.UnitCompositeChild)).GetEntities(combatID);
    }
}
