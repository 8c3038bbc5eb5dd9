/// <summary>
/// Holds one instance of each of the ten game contexts and builds entity indices over them, so
/// entities can be looked up by component values instead of scanned. The constructor creates every
/// context first, then uses reflection to run each public method marked PostConstructor;
/// InitializeEntityIndices is that kind of method, and it relies on the contexts already existing.
/// The string constants name the indices, and callers use the same names to look indices up. A
/// lazily created shared instance gives global access, and Reset forwards to every context.
/// </summary>
public class Contexts : Entitas.IContexts {
    /// <summary>
    /// Backing field for sharedInstance; it stays null until the first read or an explicit
    /// assignment.
    /// </summary>
    private static Contexts _sharedInstance;

    /// <summary>
    /// Index names passed to AddEntityIndex. One name can be registered in several contexts because
    /// each context keeps its own indices: Id is used in nine contexts, ContextLinkPersistent in
    /// three and NameInternal in three.
    /// </summary>
    public const string ActionOwner = "ActionOwner";

    public const string ContextLinkCombat = "ContextLinkCombat";

    public const string ContextLinkOverworld = "ContextLinkOverworld";

    public const string ContextLinkPersistent = "ContextLinkPersistent";

    public const string DataKeyAction = "DataKeyAction";

    public const string DataKeyOverworldAction = "DataKeyOverworldAction";

    public const string DataKeyOverworldProvince = "DataKeyOverworldProvince";

    public const string DataKeyPartPreset = "DataKeyPartPreset";

    public const string DataKeySubsystem = "DataKeySubsystem";

    public const string DataKeyUnitBlueprint = "DataKeyUnitBlueprint";

    public const string DataKeyUnitClass = "DataKeyUnitClass";

    public const string EntityLinkOverworldParent = "EntityLinkOverworldParent";

    public const string EntityLinkPersistentParent = "EntityLinkPersistentParent";

    public const string Faction = "Faction";

    public const string Id = "Id";

    public const string NameInternal = "NameInternal";

    public const string OverworldOwner = "OverworldOwner";

    public const string Parent = "Parent";

    public const string ParentAction = "ParentAction";

    public const string PartParentInventory = "PartParentInventory";

    public const string PartParentUnit = "PartParentUnit";

    public const string PersistentTarget = "PersistentTarget";

    public const string ProvinceResidentStatic = "ProvinceResidentStatic";

    public const string ProvinceSpawnOwner = "ProvinceSpawnOwner";

    public const string SpawnPoint = "SpawnPoint";

    public const string SubsystemParentInventory = "SubsystemParentInventory";

    public const string SubsystemParentPart = "SubsystemParentPart";

    public const string SubsystemParentUnit = "SubsystemParentUnit";

    public const string UnitCompositeChild = "UnitCompositeChild";

    public const string UnitCompositeDamageSender = "UnitCompositeDamageSender";

    public const string UnitCompositeLink = "UnitCompositeLink";

    /// <summary>
    /// The first read constructs a full Contexts, including all indices. There is no locking, so
    /// two threads reading it at the same moment could each build one. Assigning null makes the
    /// next read build a fresh instance, and assigning a value replaces the instance that later
    /// callers see.
    /// </summary>
    public static Contexts sharedInstance {
        get {
            if (_sharedInstance == null) {
                _sharedInstance = new Contexts();
            }

            return _sharedInstance;
        }
        set { _sharedInstance = value; }
    }

    /// <summary>
    /// The context properties have public setters. Replacing one here does not move the indices
    /// registered on the old context, and allContexts picks up the new value on its next read.
    /// </summary>
    public ActionContext action { get; set; }
    public AIContext aI { get; set; }
    public CombatContext combat { get; set; }
    public EquipmentContext equipment { get; set; }
    public GameContext game { get; set; }
    public InputContext input { get; set; }
    public OverworldContext overworld { get; set; }
    public OverworldActionContext overworldAction { get; set; }
    public PersistentContext persistent { get; set; }
    public UIContext uI { get; set; }

    /// <summary>
    /// A new array is built on each read in this fixed order, so writing to it does not affect the
    /// properties. It includes uI, which gets no index in InitializeEntityIndices.
    /// </summary>
    public Entitas.IContext[] allContexts { get { return new Entitas.IContext[] { action, aI, combat, equipment, game, input, overworld, overworldAction, persistent, uI }; } }

    /// <summary>
    /// Every context must exist before the post-constructor loop runs, because
    /// InitializeEntityIndices calls GetGroup and AddEntityIndex on them and would hit null
    /// references otherwise.
    /// </summary>
    public Contexts() {
        action = new ActionContext();
        aI = new AIContext();
        combat = new CombatContext();
        equipment = new EquipmentContext();
        game = new GameContext();
        input = new InputContext();
        overworld = new OverworldContext();
        overworldAction = new OverworldActionContext();
        persistent = new PersistentContext();
        uI = new UIContext();

        // GetMethods returns public methods only and in no guaranteed order, so a marked method
        // must be public and parameterless (it is invoked with null arguments), and no marked
        // method should depend on another having run first.
        var postConstructors = System.Linq.Enumerable.Where(
            GetType().GetMethods(),
            method => System.Attribute.IsDefined(method, typeof(Entitas.CodeGeneration.Attributes.PostConstructorAttribute))
        );

        foreach (var postConstructor in postConstructors) {
            postConstructor.Invoke(this, null);
        }
    }

    /// <summary>
    /// This works through allContexts, so it reaches whichever context objects the properties hold
    /// at the time of the call. It does not call InitializeEntityIndices again.
    /// </summary>
    public void Reset() {
        var contexts = allContexts;
        for (int i = 0; i < contexts.Length; i++) {
            contexts[i].Reset();
        }
    }

    /// <summary>
    /// Each registration pairs an index name, a group of the entities that have one component, and
    /// a lambda that casts that component and reads its key; the entity argument e is not used. An
    /// EntityIndex maps a key to a set of entities. A PrimaryEntityIndex maps a key to a single
    /// entity and rejects a second entity with the same key.
    /// </summary>
    [Entitas.CodeGeneration.Attributes.PostConstructor]
    public void InitializeEntityIndices() {
        // Action entities are grouped by the combatID held in their ActionOwner component, so all
        // actions with one owner id come back together.
        action.AddEntityIndex(new Entitas.EntityIndex<ActionEntity, int>(
                ActionOwner,
                action.GetGroup(ActionMatcher.ActionOwner),
                (e, c) => ((PhantomBrigade.Action.Components.ActionOwner)c).combatID));
        // ContextLinkCombat is registered twice, once in persistent and once in aI. Each
        // registration uses that context's own group, so a lookup in one context never returns
        // entities from the other.
        persistent.AddEntityIndex(new Entitas.EntityIndex<PersistentEntity, int>(
                ContextLinkCombat,
                persistent.GetGroup(PersistentMatcher.ContextLinkCombat),
                (e, c) => ((PhantomBrigade.Components.ContextLinkCombat)c).id));
        aI.AddEntityIndex(new Entitas.EntityIndex<AIEntity, int>(
                ContextLinkCombat,
                aI.GetGroup(AIMatcher.ContextLinkCombat),
                (e, c) => ((PhantomBrigade.Components.ContextLinkCombat)c).id));
        // The same pattern, keyed by ContextLinkOverworld.id in the persistent context only.
        persistent.AddEntityIndex(new Entitas.EntityIndex<PersistentEntity, int>(
                ContextLinkOverworld,
                persistent.GetGroup(PersistentMatcher.ContextLinkOverworld),
                (e, c) => ((PhantomBrigade.Components.ContextLinkOverworld)c).id));
        // ContextLinkPersistent.id is indexed in combat, overworld and aI. These are non-primary,
        // so several entities in one context may share a persistent id.
        combat.AddEntityIndex(new Entitas.EntityIndex<CombatEntity, int>(
                ContextLinkPersistent,
                combat.GetGroup(CombatMatcher.ContextLinkPersistent),
                (e, c) => ((PhantomBrigade.Components.ContextLinkPersistent)c).id));
        overworld.AddEntityIndex(new Entitas.EntityIndex<OverworldEntity, int>(
                ContextLinkPersistent,
                overworld.GetGroup(OverworldMatcher.ContextLinkPersistent),
                (e, c) => ((PhantomBrigade.Components.ContextLinkPersistent)c).id));
        aI.AddEntityIndex(new Entitas.EntityIndex<AIEntity, int>(
                ContextLinkPersistent,
                aI.GetGroup(AIMatcher.ContextLinkPersistent),
                (e, c) => ((PhantomBrigade.Components.ContextLinkPersistent)c).id));
        // The indices from here to DataKeyUnitClass use the string field s as the key. Entities
        // that carry the same data key, for example two equipment entities with the same part
        // preset key, fall into one set.
        action.AddEntityIndex(new Entitas.EntityIndex<ActionEntity, string>(
                DataKeyAction,
                action.GetGroup(ActionMatcher.DataKeyAction),
                (e, c) => ((PhantomBrigade.Data.DataKeyAction)c).s));
        overworldAction.AddEntityIndex(new Entitas.EntityIndex<OverworldActionEntity, string>(
                DataKeyOverworldAction,
                overworldAction.GetGroup(OverworldActionMatcher.DataKeyOverworldAction),
                (e, c) => ((PhantomBrigade.Data.DataKeyOverworldAction)c).s));
        overworld.AddEntityIndex(new Entitas.EntityIndex<OverworldEntity, string>(
                DataKeyOverworldProvince,
                overworld.GetGroup(OverworldMatcher.DataKeyOverworldProvince),
                (e, c) => ((PhantomBrigade.Data.DataKeyOverworldProvince)c).s));
        equipment.AddEntityIndex(new Entitas.EntityIndex<EquipmentEntity, string>(
                DataKeyPartPreset,
                equipment.GetGroup(EquipmentMatcher.DataKeyPartPreset),
                (e, c) => ((PhantomBrigade.Data.DataKeyPartPreset)c).s));
        equipment.AddEntityIndex(new Entitas.EntityIndex<EquipmentEntity, string>(
                DataKeySubsystem,
                equipment.GetGroup(EquipmentMatcher.DataKeySubsystem),
                (e, c) => ((PhantomBrigade.Data.DataKeySubsystem)c).s));
        persistent.AddEntityIndex(new Entitas.EntityIndex<PersistentEntity, string>(
                DataKeyUnitBlueprint,
                persistent.GetGroup(PersistentMatcher.DataKeyUnitBlueprint),
                (e, c) => ((PhantomBrigade.Data.DataKeyUnitBlueprint)c).s));
        persistent.AddEntityIndex(new Entitas.EntityIndex<PersistentEntity, string>(
                DataKeyUnitClass,
                persistent.GetGroup(PersistentMatcher.DataKeyUnitClass),
                (e, c) => ((PhantomBrigade.Data.DataKeyUnitClass)c).s));
        // Persistent entities are indexed by their parent's overworldID here and by persistentID
        // in the next registration, which lets a parent's children be found by the parent's id.
        persistent.AddEntityIndex(new Entitas.EntityIndex<PersistentEntity, int>(
                EntityLinkOverworldParent,
                persistent.GetGroup(PersistentMatcher.EntityLinkOverworldParent),
                (e, c) => ((PhantomBrigade.Game.EntityLinkOverworldParent)c).overworldID));
        persistent.AddEntityIndex(new Entitas.EntityIndex<PersistentEntity, int>(
                EntityLinkPersistentParent,
                persistent.GetGroup(PersistentMatcher.EntityLinkPersistentParent),
                (e, c) => ((PhantomBrigade.Game.EntityLinkPersistentParent)c).persistentID));
        // Faction is a non-primary index on the string s, so every persistent entity in one
        // faction shares a bucket.
        persistent.AddEntityIndex(new Entitas.EntityIndex<PersistentEntity, string>(
                Faction,
                persistent.GetGroup(PersistentMatcher.Faction),
                (e, c) => ((PhantomBrigade.Game.Faction)c).s));
        // These PrimaryEntityIndex registrations key each of nine contexts by Id.id. Within one
        // context only one entity may hold a given id. The same id number in two different
        // contexts does not conflict, because the indices are separate.
        game.AddEntityIndex(new Entitas.PrimaryEntityIndex<GameEntity, int>(
                Id,
                game.GetGroup(GameMatcher.Id),
                (e, c) => ((PhantomBrigade.Components.Id)c).id));
        input.AddEntityIndex(new Entitas.PrimaryEntityIndex<InputEntity, int>(
                Id,
                input.GetGroup(InputMatcher.Id),
                (e, c) => ((PhantomBrigade.Components.Id)c).id));
        persistent.AddEntityIndex(new Entitas.PrimaryEntityIndex<PersistentEntity, int>(
                Id,
                persistent.GetGroup(PersistentMatcher.Id),
                (e, c) => ((PhantomBrigade.Components.Id)c).id));
        equipment.AddEntityIndex(new Entitas.PrimaryEntityIndex<EquipmentEntity, int>(
                Id,
                equipment.GetGroup(EquipmentMatcher.Id),
                (e, c) => ((PhantomBrigade.Components.Id)c).id));
        overworld.AddEntityIndex(new Entitas.PrimaryEntityIndex<OverworldEntity, int>(
                Id,
                overworld.GetGroup(OverworldMatcher.Id),
                (e, c) => ((PhantomBrigade.Components.Id)c).id));
        overworldAction.AddEntityIndex(new Entitas.PrimaryEntityIndex<OverworldActionEntity, int>(
                Id,
                overworldAction.GetGroup(OverworldActionMatcher.Id),
                (e, c) => ((PhantomBrigade.Components.Id)c).id));
        combat.AddEntityIndex(new Entitas.PrimaryEntityIndex<CombatEntity, int>(
                Id,
                combat.GetGroup(CombatMatcher.Id),
                (e, c) => ((PhantomBrigade.Components.Id)c).id));
        action.AddEntityIndex(new Entitas.PrimaryEntityIndex<ActionEntity, int>(
                Id,
                action.GetGroup(ActionMatcher.Id),
                (e, c) => ((PhantomBrigade.Components.Id)c).id));
        aI.AddEntityIndex(new Entitas.PrimaryEntityIndex<AIEntity, int>(
                Id,
                aI.GetGroup(AIMatcher.Id),
                (e, c) => ((PhantomBrigade.Components.Id)c).id));
        // NameInternal is a primary index keyed by the string s in persistent, overworld and
        // equipment. Each internal name must be unique within its context, but the same name may
        // appear in all three.
        persistent.AddEntityIndex(new Entitas.PrimaryEntityIndex<PersistentEntity, string>(
                NameInternal,
                persistent.GetGroup(PersistentMatcher.NameInternal),
                (e, c) => ((PhantomBrigade.Components.NameInternal)c).s));
        overworld.AddEntityIndex(new Entitas.PrimaryEntityIndex<OverworldEntity, string>(
                NameInternal,
                overworld.GetGroup(OverworldMatcher.NameInternal),
                (e, c) => ((PhantomBrigade.Components.NameInternal)c).s));
        equipment.AddEntityIndex(new Entitas.PrimaryEntityIndex<EquipmentEntity, string>(
                NameInternal,
                equipment.GetGroup(EquipmentMatcher.NameInternal),
                (e, c) => ((PhantomBrigade.Components.NameInternal)c).s));
        // Overworld actions are indexed by the overworld owner's id and, two registrations later,
        // by their persistent target's id. These are non-primary, so one owner or target can have
        // many actions.
        overworldAction.AddEntityIndex(new Entitas.EntityIndex<OverworldActionEntity, int>(
                OverworldOwner,
                overworldAction.GetGroup(OverworldActionMatcher.OverworldOwner),
                (e, c) => ((PhantomBrigade.Overworld.Components.OverworldOwner)c).overworldID));
        // Overworld entities are bucketed under their parent's overworldID, so all children of one
        // parent are returned together.
        overworld.AddEntityIndex(new Entitas.EntityIndex<OverworldEntity, int>(
                Parent,
                overworld.GetGroup(OverworldMatcher.Parent),
                (e, c) => ((PhantomBrigade.Overworld.Components.Parent)c).overworldID));
        // Combat entities are indexed by the actionID in ParentAction, grouping everything spawned
        // under one action.
        combat.AddEntityIndex(new Entitas.EntityIndex<CombatEntity, int>(
                ParentAction,
                combat.GetGroup(CombatMatcher.ParentAction),
                (e, c) => ((PhantomBrigade.Combat.Components.ParentAction)c).actionID));
        // Parts are non-primary by parent id. For example, two parts whose
        // PartParentUnit.persistentID is 5 both come back for key 5, while a part in inventory is
        // found through the PartParentInventory index instead.
        equipment.AddEntityIndex(new Entitas.EntityIndex<EquipmentEntity, int>(
                PartParentInventory,
                equipment.GetGroup(EquipmentMatcher.PartParentInventory),
                (e, c) => ((PhantomBrigade.Game.PartParentInventory)c).persistentID));
        equipment.AddEntityIndex(new Entitas.EntityIndex<EquipmentEntity, int>(
                PartParentUnit,
                equipment.GetGroup(EquipmentMatcher.PartParentUnit),
                (e, c) => ((PhantomBrigade.Game.PartParentUnit)c).persistentID));
        overworldAction.AddEntityIndex(new Entitas.EntityIndex<OverworldActionEntity, int>(
                PersistentTarget,
                overworldAction.GetGroup(OverworldActionMatcher.PersistentTarget),
                (e, c) => ((PhantomBrigade.Overworld.Components.PersistentTarget)c).persistentID));
        // Province membership and spawn ownership are keyed by the province's internal name
        // string, not by a numeric id.
        overworld.AddEntityIndex(new Entitas.EntityIndex<OverworldEntity, string>(
                ProvinceResidentStatic,
                overworld.GetGroup(OverworldMatcher.ProvinceResidentStatic),
                (e, c) => ((PhantomBrigade.Overworld.Components.ProvinceResidentStatic)c).provinceNameInternal));
        overworld.AddEntityIndex(new Entitas.EntityIndex<OverworldEntity, string>(
                ProvinceSpawnOwner,
                overworld.GetGroup(OverworldMatcher.ProvinceSpawnOwner),
                (e, c) => ((PhantomBrigade.Overworld.Components.ProvinceSpawnOwner)c).provinceNameInternal));
        // SpawnPoint is primary on key, so only one combat entity may exist per spawn point key.
        combat.AddEntityIndex(new Entitas.PrimaryEntityIndex<CombatEntity, string>(
                SpawnPoint,
                combat.GetGroup(CombatMatcher.SpawnPoint),
                (e, c) => ((PhantomBrigade.Combat.Components.SpawnPoint)c).key));
        // Subsystems can be looked up by inventory, by parent part or by parent unit. The part
        // link is keyed by equipmentID, while the other two links use persistentID.
        equipment.AddEntityIndex(new Entitas.EntityIndex<EquipmentEntity, int>(
                SubsystemParentInventory,
                equipment.GetGroup(EquipmentMatcher.SubsystemParentInventory),
                (e, c) => ((PhantomBrigade.Game.SubsystemParentInventory)c).persistentID));
        equipment.AddEntityIndex(new Entitas.EntityIndex<EquipmentEntity, int>(
                SubsystemParentPart,
                equipment.GetGroup(EquipmentMatcher.SubsystemParentPart),
                (e, c) => ((PhantomBrigade.Game.SubsystemParentPart)c).equipmentID));
        equipment.AddEntityIndex(new Entitas.EntityIndex<EquipmentEntity, int>(
                SubsystemParentUnit,
                equipment.GetGroup(EquipmentMatcher.SubsystemParentUnit),
                (e, c) => ((PhantomBrigade.Game.SubsystemParentUnit)c).persistentID));
        // Composite unit children are grouped by the combatID stored in UnitCompositeChild.
        combat.AddEntityIndex(new Entitas.EntityIndex<CombatEntity, int>(
                UnitCompositeChild,
                combat.GetGroup(CombatMatcher.UnitCompositeChild),
                (e, c) => ((PhantomBrigade.Combat.Components.UnitCompositeChild)c).combatID));
        // Damage senders are keyed by combatIDReceiver, so a lookup finds every sender aimed at
        // one receiving entity.
        combat.AddEntityIndex(new Entitas.EntityIndex<CombatEntity, int>(
                UnitCompositeDamageSender,
                combat.GetGroup(CombatMatcher.UnitCompositeDamageSender),
                (e, c) => ((PhantomBrigade.Combat.Components.UnitCompositeDamageSender)c).combatIDReceiver));
        // UnitCompositeLink is a non-primary index keyed by the compositeInstanceKey string, so
        // all combat entities sharing one composite instance key are returned as one set.
        combat.AddEntityIndex(new Entitas.EntityIndex<CombatEntity, string>(
                UnitCompositeLink,
                combat.GetGroup(CombatMatcher.UnitCompositeLink),
                (e, c) => ((PhantomBrigade.Combat.Components.UnitCompositeLink)c).compositeInstanceKey));
    }
}
