using System.Collections.Generic;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Data;

/// <summary>
/// Typed accessors for every component a persistent entity can carry. Each accessor uses a fixed
/// component index, and that index must match the context's component lookup order. If the two
/// disagree, a getter casts the wrong component and throws InvalidCastException.
/// </summary>
public sealed class PersistentEntity : Entitas.Entity, IAssetEntity, IContextLinkCombatEntity, IDataKeyEquipmentLiveryEntity, IDestroyedEntity, IFunctionalEntity, IHiddenEntity, IIdEntity, INameInternalEntity, IPartStateCacheEntity, ITagCacheEntity, IUnitTagEntity, IWreckedEntity {
    /// <summary>
    /// Entitas throws when the component is absent, so check hasAccessStatus before reading.
    /// </summary>
    public PhantomBrigade.Game.AccessStatus accessStatus { get { return (PhantomBrigade.Game.AccessStatus)GetComponent(16); } }
    public bool hasAccessStatus { get { return HasComponent(16); } }

    /// <summary>
    /// Entitas AddComponent throws if the entity already has this component. Use
    /// ReplaceAccessStatus when the component may already be present.
    /// </summary>
    public void AddAccessStatus(int newI) {
        var index = 16;
        // CreateComponent reuses a pooled instance when one is available, so every field must be
        // set before the component is added.
        var component = (PhantomBrigade.Game.AccessStatus)CreateComponent(index, typeof(PhantomBrigade.Game.AccessStatus));
        component.i = newI;
        AddComponent(index, component);
    }

    /// <summary>
    /// Entitas ReplaceComponent also adds the component when it is missing, and it raises the
    /// replace event either way.
    /// </summary>
    public void ReplaceAccessStatus(int newI) {
        var index = 16;
        var component = (PhantomBrigade.Game.AccessStatus)CreateComponent(index, typeof(PhantomBrigade.Game.AccessStatus));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Entitas RemoveComponent throws when the component is absent.
    /// </summary>
    public void RemoveAccessStatus() {
        RemoveComponent(16);
    }

    public PhantomBrigade.Components.AssetComponent asset { get { return (PhantomBrigade.Components.AssetComponent)GetComponent(1); } }
    public bool hasAsset { get { return HasComponent(1); } }

    public void AddAsset(string newS) {
        var index = 1;
        var component = (PhantomBrigade.Components.AssetComponent)CreateComponent(index, typeof(PhantomBrigade.Components.AssetComponent));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceAsset(string newS) {
        var index = 1;
        var component = (PhantomBrigade.Components.AssetComponent)CreateComponent(index, typeof(PhantomBrigade.Components.AssetComponent));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveAsset() {
        RemoveComponent(1);
    }

    public PhantomBrigade.Game.BaseProvinceLevel baseProvinceLevel { get { return (PhantomBrigade.Game.BaseProvinceLevel)GetComponent(17); } }
    public bool hasBaseProvinceLevel { get { return HasComponent(17); } }

    public void AddBaseProvinceLevel(int newLevel) {
        var index = 17;
        var component = (PhantomBrigade.Game.BaseProvinceLevel)CreateComponent(index, typeof(PhantomBrigade.Game.BaseProvinceLevel));
        component.level = newLevel;
        AddComponent(index, component);
    }

    public void ReplaceBaseProvinceLevel(int newLevel) {
        var index = 17;
        var component = (PhantomBrigade.Game.BaseProvinceLevel)CreateComponent(index, typeof(PhantomBrigade.Game.BaseProvinceLevel));
        component.level = newLevel;
        ReplaceComponent(index, component);
    }

    public void RemoveBaseProvinceLevel() {
        RemoveComponent(17);
    }

    public PhantomBrigade.Game.BatteryLastUsed batteryLastUsed { get { return (PhantomBrigade.Game.BatteryLastUsed)GetComponent(18); } }
    public bool hasBatteryLastUsed { get { return HasComponent(18); } }

    public void AddBatteryLastUsed(float newTimestamp) {
        var index = 18;
        var component = (PhantomBrigade.Game.BatteryLastUsed)CreateComponent(index, typeof(PhantomBrigade.Game.BatteryLastUsed));
        component.timestamp = newTimestamp;
        AddComponent(index, component);
    }

    public void ReplaceBatteryLastUsed(float newTimestamp) {
        var index = 18;
        var component = (PhantomBrigade.Game.BatteryLastUsed)CreateComponent(index, typeof(PhantomBrigade.Game.BatteryLastUsed));
        component.timestamp = newTimestamp;
        ReplaceComponent(index, component);
    }

    public void RemoveBatteryLastUsed() {
        RemoveComponent(18);
    }

    public PhantomBrigade.Game.CombatAdversaryLink combatAdversaryLink { get { return (PhantomBrigade.Game.CombatAdversaryLink)GetComponent(19); } }
    public bool hasCombatAdversaryLink { get { return HasComponent(19); } }

    public void AddCombatAdversaryLink(int newPersistentID) {
        var index = 19;
        var component = (PhantomBrigade.Game.CombatAdversaryLink)CreateComponent(index, typeof(PhantomBrigade.Game.CombatAdversaryLink));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplaceCombatAdversaryLink(int newPersistentID) {
        var index = 19;
        var component = (PhantomBrigade.Game.CombatAdversaryLink)CreateComponent(index, typeof(PhantomBrigade.Game.CombatAdversaryLink));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatAdversaryLink() {
        RemoveComponent(19);
    }

    public PhantomBrigade.Game.CombatAreaKey combatAreaKey { get { return (PhantomBrigade.Game.CombatAreaKey)GetComponent(20); } }
    public bool hasCombatAreaKey { get { return HasComponent(20); } }

    public void AddCombatAreaKey(string newS) {
        var index = 20;
        var component = (PhantomBrigade.Game.CombatAreaKey)CreateComponent(index, typeof(PhantomBrigade.Game.CombatAreaKey));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceCombatAreaKey(string newS) {
        var index = 20;
        var component = (PhantomBrigade.Game.CombatAreaKey)CreateComponent(index, typeof(PhantomBrigade.Game.CombatAreaKey));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatAreaKey() {
        RemoveComponent(20);
    }

    /// <summary>
    /// This one shared instance stands in for the component whenever the pool is empty. Flag
    /// components carry no data, so many entities can safely hold the same object. Giving this type
    /// fields would break that.
    /// </summary>
    static readonly PhantomBrigade.Game.CombatInProgress combatInProgressComponent = new PhantomBrigade.Game.CombatInProgress();

    public bool isCombatInProgress {
        get { return HasComponent(22); }
        set {
            // Skipping unchanged values matters in both directions. Adding a flag that is already
            // set would throw, and so would removing one that is already absent.
            if (value != isCombatInProgress) {
                var index = 22;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // The pool is tried first, and the shared static instance is used only when
                    // the pool is empty.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatInProgressComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.CombatIncoming combatIncomingComponent = new PhantomBrigade.Game.CombatIncoming();

    public bool isCombatIncoming {
        get { return HasComponent(21); }
        set {
            if (value != isCombatIncoming) {
                var index = 21;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatIncomingComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.CombatLevelLast combatLevelLast { get { return (PhantomBrigade.Game.CombatLevelLast)GetComponent(23); } }
    public bool hasCombatLevelLast { get { return HasComponent(23); } }

    public void AddCombatLevelLast(int newI) {
        var index = 23;
        var component = (PhantomBrigade.Game.CombatLevelLast)CreateComponent(index, typeof(PhantomBrigade.Game.CombatLevelLast));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceCombatLevelLast(int newI) {
        var index = 23;
        var component = (PhantomBrigade.Game.CombatLevelLast)CreateComponent(index, typeof(PhantomBrigade.Game.CombatLevelLast));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatLevelLast() {
        RemoveComponent(23);
    }

    static readonly PhantomBrigade.Game.CombatLoading combatLoadingComponent = new PhantomBrigade.Game.CombatLoading();

    public bool isCombatLoading {
        get { return HasComponent(24); }
        set {
            if (value != isCombatLoading) {
                var index = 24;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatLoadingComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.CombatOutcomeAINotification combatOutcomeAINotification { get { return (PhantomBrigade.Game.CombatOutcomeAINotification)GetComponent(25); } }
    public bool hasCombatOutcomeAINotification { get { return HasComponent(25); } }

    public void AddCombatOutcomeAINotification(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, int newSitePersistentID) {
        var index = 25;
        var component = (PhantomBrigade.Game.CombatOutcomeAINotification)CreateComponent(index, typeof(PhantomBrigade.Game.CombatOutcomeAINotification));
        component.playerOutcome = newPlayerOutcome;
        component.sitePersistentID = newSitePersistentID;
        AddComponent(index, component);
    }

    public void ReplaceCombatOutcomeAINotification(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, int newSitePersistentID) {
        var index = 25;
        var component = (PhantomBrigade.Game.CombatOutcomeAINotification)CreateComponent(index, typeof(PhantomBrigade.Game.CombatOutcomeAINotification));
        component.playerOutcome = newPlayerOutcome;
        component.sitePersistentID = newSitePersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatOutcomeAINotification() {
        RemoveComponent(25);
    }

    public PhantomBrigade.Game.CombatOutcomeProcessing combatOutcomeProcessing { get { return (PhantomBrigade.Game.CombatOutcomeProcessing)GetComponent(26); } }
    public bool hasCombatOutcomeProcessing { get { return HasComponent(26); } }

    public void AddCombatOutcomeProcessing(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, bool newEarly) {
        var index = 26;
        var component = (PhantomBrigade.Game.CombatOutcomeProcessing)CreateComponent(index, typeof(PhantomBrigade.Game.CombatOutcomeProcessing));
        component.playerOutcome = newPlayerOutcome;
        component.early = newEarly;
        AddComponent(index, component);
    }

    public void ReplaceCombatOutcomeProcessing(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, bool newEarly) {
        var index = 26;
        var component = (PhantomBrigade.Game.CombatOutcomeProcessing)CreateComponent(index, typeof(PhantomBrigade.Game.CombatOutcomeProcessing));
        component.playerOutcome = newPlayerOutcome;
        component.early = newEarly;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatOutcomeProcessing() {
        RemoveComponent(26);
    }

    static readonly PhantomBrigade.Game.CombatParticipant combatParticipantComponent = new PhantomBrigade.Game.CombatParticipant();

    public bool isCombatParticipant {
        get { return HasComponent(27); }
        set {
            if (value != isCombatParticipant) {
                var index = 27;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatParticipantComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.CombatParticipantIndirect combatParticipantIndirect { get { return (PhantomBrigade.Game.CombatParticipantIndirect)GetComponent(28); } }
    public bool hasCombatParticipantIndirect { get { return HasComponent(28); } }

    public void AddCombatParticipantIndirect(string newScenarioStateKey, bool newActivated) {
        var index = 28;
        var component = (PhantomBrigade.Game.CombatParticipantIndirect)CreateComponent(index, typeof(PhantomBrigade.Game.CombatParticipantIndirect));
        component.scenarioStateKey = newScenarioStateKey;
        component.activated = newActivated;
        AddComponent(index, component);
    }

    public void ReplaceCombatParticipantIndirect(string newScenarioStateKey, bool newActivated) {
        var index = 28;
        var component = (PhantomBrigade.Game.CombatParticipantIndirect)CreateComponent(index, typeof(PhantomBrigade.Game.CombatParticipantIndirect));
        component.scenarioStateKey = newScenarioStateKey;
        component.activated = newActivated;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatParticipantIndirect() {
        RemoveComponent(28);
    }

    public PhantomBrigade.Game.CombatRequest combatRequest { get { return (PhantomBrigade.Game.CombatRequest)GetComponent(29); } }
    public bool hasCombatRequest { get { return HasComponent(29); } }

    /// <summary>
    /// modifiersActive keeps the caller's set by reference. Later edits to that set change the
    /// stored component without raising any replace event.
    /// </summary>
    public void AddCombatRequest(bool newCreateCombatSite, string newScenarioKey, int newScenarioSeed, string newAreaOverrideKey, int newHostPersistentID, HashSet<string> newModifiersActive, bool newOptional) {
        var index = 29;
        var component = (PhantomBrigade.Game.CombatRequest)CreateComponent(index, typeof(PhantomBrigade.Game.CombatRequest));
        component.createCombatSite = newCreateCombatSite;
        component.scenarioKey = newScenarioKey;
        component.scenarioSeed = newScenarioSeed;
        component.areaOverrideKey = newAreaOverrideKey;
        component.hostPersistentID = newHostPersistentID;
        component.modifiersActive = newModifiersActive;
        component.optional = newOptional;
        AddComponent(index, component);
    }

    public void ReplaceCombatRequest(bool newCreateCombatSite, string newScenarioKey, int newScenarioSeed, string newAreaOverrideKey, int newHostPersistentID, HashSet<string> newModifiersActive, bool newOptional) {
        var index = 29;
        var component = (PhantomBrigade.Game.CombatRequest)CreateComponent(index, typeof(PhantomBrigade.Game.CombatRequest));
        component.createCombatSite = newCreateCombatSite;
        component.scenarioKey = newScenarioKey;
        component.scenarioSeed = newScenarioSeed;
        component.areaOverrideKey = newAreaOverrideKey;
        component.hostPersistentID = newHostPersistentID;
        component.modifiersActive = newModifiersActive;
        component.optional = newOptional;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatRequest() {
        RemoveComponent(29);
    }

    public PhantomBrigade.Game.CombatResolved combatResolved { get { return (PhantomBrigade.Game.CombatResolved)GetComponent(30); } }
    public bool hasCombatResolved { get { return HasComponent(30); } }

    public void AddCombatResolved(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, bool newEarly) {
        var index = 30;
        var component = (PhantomBrigade.Game.CombatResolved)CreateComponent(index, typeof(PhantomBrigade.Game.CombatResolved));
        component.playerOutcome = newPlayerOutcome;
        component.early = newEarly;
        AddComponent(index, component);
    }

    public void ReplaceCombatResolved(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, bool newEarly) {
        var index = 30;
        var component = (PhantomBrigade.Game.CombatResolved)CreateComponent(index, typeof(PhantomBrigade.Game.CombatResolved));
        component.playerOutcome = newPlayerOutcome;
        component.early = newEarly;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatResolved() {
        RemoveComponent(30);
    }

    public PhantomBrigade.Game.CombatScenarioKey combatScenarioKey { get { return (PhantomBrigade.Game.CombatScenarioKey)GetComponent(31); } }
    public bool hasCombatScenarioKey { get { return HasComponent(31); } }

    public void AddCombatScenarioKey(string newS, int newSeed) {
        var index = 31;
        var component = (PhantomBrigade.Game.CombatScenarioKey)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioKey));
        component.s = newS;
        component.seed = newSeed;
        AddComponent(index, component);
    }

    public void ReplaceCombatScenarioKey(string newS, int newSeed) {
        var index = 31;
        var component = (PhantomBrigade.Game.CombatScenarioKey)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioKey));
        component.s = newS;
        component.seed = newSeed;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatScenarioKey() {
        RemoveComponent(31);
    }

    public PhantomBrigade.Game.CombatScenarioStateCallsDelayed combatScenarioStateCallsDelayed { get { return (PhantomBrigade.Game.CombatScenarioStateCallsDelayed)GetComponent(32); } }
    public bool hasCombatScenarioStateCallsDelayed { get { return HasComponent(32); } }

    /// <summary>
    /// The list is stored by reference, not copied. Call Replace after editing its contents so that
    /// listeners see the change.
    /// </summary>
    public void AddCombatScenarioStateCallsDelayed(List<PhantomBrigade.Data.ScenarioStateCallDescription> newS) {
        var index = 32;
        var component = (PhantomBrigade.Game.CombatScenarioStateCallsDelayed)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioStateCallsDelayed));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceCombatScenarioStateCallsDelayed(List<PhantomBrigade.Data.ScenarioStateCallDescription> newS) {
        var index = 32;
        var component = (PhantomBrigade.Game.CombatScenarioStateCallsDelayed)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioStateCallsDelayed));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatScenarioStateCallsDelayed() {
        RemoveComponent(32);
    }

    public PhantomBrigade.Game.CombatScenarioStateRewardsDelayed combatScenarioStateRewardsDelayed { get { return (PhantomBrigade.Game.CombatScenarioStateRewardsDelayed)GetComponent(33); } }
    public bool hasCombatScenarioStateRewardsDelayed { get { return HasComponent(33); } }

    /// <summary>
    /// The dictionary is stored by reference, just like the other collection-valued components on
    /// this entity.
    /// </summary>
    public void AddCombatScenarioStateRewardsDelayed(Dictionary<string, int> newS) {
        var index = 33;
        var component = (PhantomBrigade.Game.CombatScenarioStateRewardsDelayed)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioStateRewardsDelayed));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceCombatScenarioStateRewardsDelayed(Dictionary<string, int> newS) {
        var index = 33;
        var component = (PhantomBrigade.Game.CombatScenarioStateRewardsDelayed)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioStateRewardsDelayed));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatScenarioStateRewardsDelayed() {
        RemoveComponent(33);
    }

    public PhantomBrigade.Game.CombatSetupData combatSetupData { get { return (PhantomBrigade.Game.CombatSetupData)GetComponent(34); } }
    public bool hasCombatSetupData { get { return HasComponent(34); } }

    /// <summary>
    /// All three nested sorted dictionaries are stored by reference. Rebuild them, or call Replace
    /// after changing them, so that groups watching this component are notified.
    /// </summary>
    public void AddCombatSetupData(string newSpawnKeyPlayer, SortedDictionary<string, SortedDictionary<int, PhantomBrigade.Game.CombatSetupStepSlot>> newSpawnsAndGroupsPerStep, SortedDictionary<string, SortedDictionary<int, SortedDictionary<int, PhantomBrigade.Game.CombatSetupStepSlot>>> newSpawnsAndGroupsPerState, SortedDictionary<string, int> newSpawnPointsUsed, bool newOptional) {
        var index = 34;
        var component = (PhantomBrigade.Game.CombatSetupData)CreateComponent(index, typeof(PhantomBrigade.Game.CombatSetupData));
        component.spawnKeyPlayer = newSpawnKeyPlayer;
        component.spawnsAndGroupsPerStep = newSpawnsAndGroupsPerStep;
        component.spawnsAndGroupsPerState = newSpawnsAndGroupsPerState;
        component.spawnPointsUsed = newSpawnPointsUsed;
        component.optional = newOptional;
        AddComponent(index, component);
    }

    public void ReplaceCombatSetupData(string newSpawnKeyPlayer, SortedDictionary<string, SortedDictionary<int, PhantomBrigade.Game.CombatSetupStepSlot>> newSpawnsAndGroupsPerStep, SortedDictionary<string, SortedDictionary<int, SortedDictionary<int, PhantomBrigade.Game.CombatSetupStepSlot>>> newSpawnsAndGroupsPerState, SortedDictionary<string, int> newSpawnPointsUsed, bool newOptional) {
        var index = 34;
        var component = (PhantomBrigade.Game.CombatSetupData)CreateComponent(index, typeof(PhantomBrigade.Game.CombatSetupData));
        component.spawnKeyPlayer = newSpawnKeyPlayer;
        component.spawnsAndGroupsPerStep = newSpawnsAndGroupsPerStep;
        component.spawnsAndGroupsPerState = newSpawnsAndGroupsPerState;
        component.spawnPointsUsed = newSpawnPointsUsed;
        component.optional = newOptional;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatSetupData() {
        RemoveComponent(34);
    }

    public PhantomBrigade.Game.CombatSiteLink combatSiteLink { get { return (PhantomBrigade.Game.CombatSiteLink)GetComponent(35); } }
    public bool hasCombatSiteLink { get { return HasComponent(35); } }

    public void AddCombatSiteLink(int newPersistentID) {
        var index = 35;
        var component = (PhantomBrigade.Game.CombatSiteLink)CreateComponent(index, typeof(PhantomBrigade.Game.CombatSiteLink));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplaceCombatSiteLink(int newPersistentID) {
        var index = 35;
        var component = (PhantomBrigade.Game.CombatSiteLink)CreateComponent(index, typeof(PhantomBrigade.Game.CombatSiteLink));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatSiteLink() {
        RemoveComponent(35);
    }

    public PhantomBrigade.Game.CombatStats combatStats { get { return (PhantomBrigade.Game.CombatStats)GetComponent(36); } }
    public bool hasCombatStats { get { return HasComponent(36); } }

    public void AddCombatStats(Dictionary<string, float> newStats) {
        var index = 36;
        var component = (PhantomBrigade.Game.CombatStats)CreateComponent(index, typeof(PhantomBrigade.Game.CombatStats));
        component.stats = newStats;
        AddComponent(index, component);
    }

    public void ReplaceCombatStats(Dictionary<string, float> newStats) {
        var index = 36;
        var component = (PhantomBrigade.Game.CombatStats)CreateComponent(index, typeof(PhantomBrigade.Game.CombatStats));
        component.stats = newStats;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatStats() {
        RemoveComponent(36);
    }

    public PhantomBrigade.Game.CombatStatsShared combatStatsShared { get { return (PhantomBrigade.Game.CombatStatsShared)GetComponent(37); } }
    public bool hasCombatStatsShared { get { return HasComponent(37); } }

    public void AddCombatStatsShared(Dictionary<string, float> newStats) {
        var index = 37;
        var component = (PhantomBrigade.Game.CombatStatsShared)CreateComponent(index, typeof(PhantomBrigade.Game.CombatStatsShared));
        component.stats = newStats;
        AddComponent(index, component);
    }

    public void ReplaceCombatStatsShared(Dictionary<string, float> newStats) {
        var index = 37;
        var component = (PhantomBrigade.Game.CombatStatsShared)CreateComponent(index, typeof(PhantomBrigade.Game.CombatStatsShared));
        component.stats = newStats;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatStatsShared() {
        RemoveComponent(37);
    }

    public PhantomBrigade.Game.CombatUnitLevel combatUnitLevel { get { return (PhantomBrigade.Game.CombatUnitLevel)GetComponent(38); } }
    public bool hasCombatUnitLevel { get { return HasComponent(38); } }

    public void AddCombatUnitLevel(int newI) {
        var index = 38;
        var component = (PhantomBrigade.Game.CombatUnitLevel)CreateComponent(index, typeof(PhantomBrigade.Game.CombatUnitLevel));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceCombatUnitLevel(int newI) {
        var index = 38;
        var component = (PhantomBrigade.Game.CombatUnitLevel)CreateComponent(index, typeof(PhantomBrigade.Game.CombatUnitLevel));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatUnitLevel() {
        RemoveComponent(38);
    }

    static readonly PhantomBrigade.Game.CombatUnits combatUnitsComponent = new PhantomBrigade.Game.CombatUnits();

    /// <summary>
    /// This is a flag property despite its "has" prefix. The component carries no data and is
    /// toggled exactly like the "is" flags.
    /// </summary>
    public bool hasCombatUnits {
        get { return HasComponent(39); }
        set {
            if (value != hasCombatUnits) {
                var index = 39;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatUnitsComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Components.ContextLinkCombat contextLinkCombat { get { return (PhantomBrigade.Components.ContextLinkCombat)GetComponent(2); } }
    public bool hasContextLinkCombat { get { return HasComponent(2); } }

    public void AddContextLinkCombat(int newId) {
        var index = 2;
        var component = (PhantomBrigade.Components.ContextLinkCombat)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkCombat));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceContextLinkCombat(int newId) {
        var index = 2;
        var component = (PhantomBrigade.Components.ContextLinkCombat)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkCombat));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveContextLinkCombat() {
        RemoveComponent(2);
    }

    public PhantomBrigade.Components.ContextLinkOverworld contextLinkOverworld { get { return (PhantomBrigade.Components.ContextLinkOverworld)GetComponent(3); } }
    public bool hasContextLinkOverworld { get { return HasComponent(3); } }

    public void AddContextLinkOverworld(int newId) {
        var index = 3;
        var component = (PhantomBrigade.Components.ContextLinkOverworld)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkOverworld));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceContextLinkOverworld(int newId) {
        var index = 3;
        var component = (PhantomBrigade.Components.ContextLinkOverworld)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkOverworld));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveContextLinkOverworld() {
        RemoveComponent(3);
    }

    public PhantomBrigade.Game.CustomMemory customMemory { get { return (PhantomBrigade.Game.CustomMemory)GetComponent(40); } }
    public bool hasCustomMemory { get { return HasComponent(40); } }

    public void AddCustomMemory(SortedDictionary<string, PhantomBrigade.Data.CustomMemoryValue> newS) {
        var index = 40;
        var component = (PhantomBrigade.Game.CustomMemory)CreateComponent(index, typeof(PhantomBrigade.Game.CustomMemory));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceCustomMemory(SortedDictionary<string, PhantomBrigade.Data.CustomMemoryValue> newS) {
        var index = 40;
        var component = (PhantomBrigade.Game.CustomMemory)CreateComponent(index, typeof(PhantomBrigade.Game.CustomMemory));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveCustomMemory() {
        RemoveComponent(40);
    }

    public PhantomBrigade.Data.DataKeyEquipmentLivery dataKeyEquipmentLivery { get { return (PhantomBrigade.Data.DataKeyEquipmentLivery)GetComponent(8); } }
    public bool hasDataKeyEquipmentLivery { get { return HasComponent(8); } }

    public void AddDataKeyEquipmentLivery(string newS) {
        var index = 8;
        var component = (PhantomBrigade.Data.DataKeyEquipmentLivery)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyEquipmentLivery));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyEquipmentLivery(string newS) {
        var index = 8;
        var component = (PhantomBrigade.Data.DataKeyEquipmentLivery)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyEquipmentLivery));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyEquipmentLivery() {
        RemoveComponent(8);
    }

    public PhantomBrigade.Data.DataKeySave dataKeySave { get { return (PhantomBrigade.Data.DataKeySave)GetComponent(9); } }
    public bool hasDataKeySave { get { return HasComponent(9); } }

    public void AddDataKeySave(string newS) {
        var index = 9;
        var component = (PhantomBrigade.Data.DataKeySave)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeySave));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeySave(string newS) {
        var index = 9;
        var component = (PhantomBrigade.Data.DataKeySave)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeySave));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeySave() {
        RemoveComponent(9);
    }

    public PhantomBrigade.Data.DataKeyUnitBlueprint dataKeyUnitBlueprint { get { return (PhantomBrigade.Data.DataKeyUnitBlueprint)GetComponent(10); } }
    public bool hasDataKeyUnitBlueprint { get { return HasComponent(10); } }

    public void AddDataKeyUnitBlueprint(string newS) {
        var index = 10;
        var component = (PhantomBrigade.Data.DataKeyUnitBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitBlueprint));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyUnitBlueprint(string newS) {
        var index = 10;
        var component = (PhantomBrigade.Data.DataKeyUnitBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitBlueprint));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyUnitBlueprint() {
        RemoveComponent(10);
    }

    public PhantomBrigade.Data.DataKeyUnitClass dataKeyUnitClass { get { return (PhantomBrigade.Data.DataKeyUnitClass)GetComponent(11); } }
    public bool hasDataKeyUnitClass { get { return HasComponent(11); } }

    public void AddDataKeyUnitClass(string newS) {
        var index = 11;
        var component = (PhantomBrigade.Data.DataKeyUnitClass)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitClass));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyUnitClass(string newS) {
        var index = 11;
        var component = (PhantomBrigade.Data.DataKeyUnitClass)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitClass));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyUnitClass() {
        RemoveComponent(11);
    }

    public PhantomBrigade.Data.DataKeyUnitGroup dataKeyUnitGroup { get { return (PhantomBrigade.Data.DataKeyUnitGroup)GetComponent(12); } }
    public bool hasDataKeyUnitGroup { get { return HasComponent(12); } }

    public void AddDataKeyUnitGroup(string newS) {
        var index = 12;
        var component = (PhantomBrigade.Data.DataKeyUnitGroup)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitGroup));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyUnitGroup(string newS) {
        var index = 12;
        var component = (PhantomBrigade.Data.DataKeyUnitGroup)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitGroup));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyUnitGroup() {
        RemoveComponent(12);
    }

    public PhantomBrigade.Data.DataKeyUnitPreset dataKeyUnitPreset { get { return (PhantomBrigade.Data.DataKeyUnitPreset)GetComponent(13); } }
    public bool hasDataKeyUnitPreset { get { return HasComponent(13); } }

    public void AddDataKeyUnitPreset(string newS) {
        var index = 13;
        var component = (PhantomBrigade.Data.DataKeyUnitPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitPreset));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyUnitPreset(string newS) {
        var index = 13;
        var component = (PhantomBrigade.Data.DataKeyUnitPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitPreset));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyUnitPreset() {
        RemoveComponent(13);
    }

    public PhantomBrigade.Data.DataLinkUnitBlueprint dataLinkUnitBlueprint { get { return (PhantomBrigade.Data.DataLinkUnitBlueprint)GetComponent(14); } }
    public bool hasDataLinkUnitBlueprint { get { return HasComponent(14); } }

    public void AddDataLinkUnitBlueprint(PhantomBrigade.Data.DataContainerUnitBlueprint newData) {
        var index = 14;
        var component = (PhantomBrigade.Data.DataLinkUnitBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkUnitBlueprint));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkUnitBlueprint(PhantomBrigade.Data.DataContainerUnitBlueprint newData) {
        var index = 14;
        var component = (PhantomBrigade.Data.DataLinkUnitBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkUnitBlueprint));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkUnitBlueprint() {
        RemoveComponent(14);
    }

    public PhantomBrigade.Data.DataLinkUnitHitTable dataLinkUnitHitTable { get { return (PhantomBrigade.Data.DataLinkUnitHitTable)GetComponent(15); } }
    public bool hasDataLinkUnitHitTable { get { return HasComponent(15); } }

    public void AddDataLinkUnitHitTable(PhantomBrigade.Data.DataContainerUnitHitTable newData) {
        var index = 15;
        var component = (PhantomBrigade.Data.DataLinkUnitHitTable)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkUnitHitTable));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkUnitHitTable(PhantomBrigade.Data.DataContainerUnitHitTable newData) {
        var index = 15;
        var component = (PhantomBrigade.Data.DataLinkUnitHitTable)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkUnitHitTable));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkUnitHitTable() {
        RemoveComponent(15);
    }

    static readonly PhantomBrigade.Game.Deceased deceasedComponent = new PhantomBrigade.Game.Deceased();

    public bool isDeceased {
        get { return HasComponent(41); }
        set {
            if (value != isDeceased) {
                var index = 41;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : deceasedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Components.DestroyedComponent destroyedComponent = new PhantomBrigade.Components.DestroyedComponent();

    public bool isDestroyed {
        get { return HasComponent(4); }
        set {
            if (value != isDestroyed) {
                var index = 4;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : destroyedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.DisposableOutsideCombat disposableOutsideCombatComponent = new PhantomBrigade.Game.DisposableOutsideCombat();

    public bool isDisposableOutsideCombat {
        get { return HasComponent(42); }
        set {
            if (value != isDisposableOutsideCombat) {
                var index = 42;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : disposableOutsideCombatComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.DisposableOutsideCutscene disposableOutsideCutsceneComponent = new PhantomBrigade.Game.DisposableOutsideCutscene();

    public bool isDisposableOutsideCutscene {
        get { return HasComponent(43); }
        set {
            if (value != isDisposableOutsideCutscene) {
                var index = 43;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : disposableOutsideCutsceneComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.Ejected ejectedComponent = new PhantomBrigade.Game.Ejected();

    public bool isEjected {
        get { return HasComponent(44); }
        set {
            if (value != isEjected) {
                var index = 44;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : ejectedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.EntityLinkOverworldParent entityLinkOverworldParent { get { return (PhantomBrigade.Game.EntityLinkOverworldParent)GetComponent(45); } }
    public bool hasEntityLinkOverworldParent { get { return HasComponent(45); } }

    public void AddEntityLinkOverworldParent(int newOverworldID) {
        var index = 45;
        var component = (PhantomBrigade.Game.EntityLinkOverworldParent)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkOverworldParent));
        component.overworldID = newOverworldID;
        AddComponent(index, component);
    }

    public void ReplaceEntityLinkOverworldParent(int newOverworldID) {
        var index = 45;
        var component = (PhantomBrigade.Game.EntityLinkOverworldParent)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkOverworldParent));
        component.overworldID = newOverworldID;
        ReplaceComponent(index, component);
    }

    public void RemoveEntityLinkOverworldParent() {
        RemoveComponent(45);
    }

    public PhantomBrigade.Game.EntityLinkPersistentParent entityLinkPersistentParent { get { return (PhantomBrigade.Game.EntityLinkPersistentParent)GetComponent(46); } }
    public bool hasEntityLinkPersistentParent { get { return HasComponent(46); } }

    public void AddEntityLinkPersistentParent(int newPersistentID) {
        var index = 46;
        var component = (PhantomBrigade.Game.EntityLinkPersistentParent)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkPersistentParent));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplaceEntityLinkPersistentParent(int newPersistentID) {
        var index = 46;
        var component = (PhantomBrigade.Game.EntityLinkPersistentParent)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkPersistentParent));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveEntityLinkPersistentParent() {
        RemoveComponent(46);
    }

    public PhantomBrigade.Game.EntityLinkPilot entityLinkPilot { get { return (PhantomBrigade.Game.EntityLinkPilot)GetComponent(47); } }
    public bool hasEntityLinkPilot { get { return HasComponent(47); } }

    public void AddEntityLinkPilot(int newPersistentID) {
        var index = 47;
        var component = (PhantomBrigade.Game.EntityLinkPilot)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkPilot));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplaceEntityLinkPilot(int newPersistentID) {
        var index = 47;
        var component = (PhantomBrigade.Game.EntityLinkPilot)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkPilot));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveEntityLinkPilot() {
        RemoveComponent(47);
    }

    static readonly PhantomBrigade.Game.EquipmentInventory equipmentInventoryComponent = new PhantomBrigade.Game.EquipmentInventory();

    public bool isEquipmentInventory {
        get { return HasComponent(48); }
        set {
            if (value != isEquipmentInventory) {
                var index = 48;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : equipmentInventoryComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.EventMemory eventMemory { get { return (PhantomBrigade.Game.EventMemory)GetComponent(49); } }
    public bool hasEventMemory { get { return HasComponent(49); } }

    public void AddEventMemory(SortedDictionary<string, float> newS) {
        var index = 49;
        var component = (PhantomBrigade.Game.EventMemory)CreateComponent(index, typeof(PhantomBrigade.Game.EventMemory));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceEventMemory(SortedDictionary<string, float> newS) {
        var index = 49;
        var component = (PhantomBrigade.Game.EventMemory)CreateComponent(index, typeof(PhantomBrigade.Game.EventMemory));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveEventMemory() {
        RemoveComponent(49);
    }

    public PhantomBrigade.Game.Faction faction { get { return (PhantomBrigade.Game.Faction)GetComponent(50); } }
    public bool hasFaction { get { return HasComponent(50); } }

    public void AddFaction(string newS) {
        var index = 50;
        var component = (PhantomBrigade.Game.Faction)CreateComponent(index, typeof(PhantomBrigade.Game.Faction));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceFaction(string newS) {
        var index = 50;
        var component = (PhantomBrigade.Game.Faction)CreateComponent(index, typeof(PhantomBrigade.Game.Faction));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveFaction() {
        RemoveComponent(50);
    }

    public PhantomBrigade.Game.FactionBranch factionBranch { get { return (PhantomBrigade.Game.FactionBranch)GetComponent(51); } }
    public bool hasFactionBranch { get { return HasComponent(51); } }

    public void AddFactionBranch(string newS) {
        var index = 51;
        var component = (PhantomBrigade.Game.FactionBranch)CreateComponent(index, typeof(PhantomBrigade.Game.FactionBranch));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceFactionBranch(string newS) {
        var index = 51;
        var component = (PhantomBrigade.Game.FactionBranch)CreateComponent(index, typeof(PhantomBrigade.Game.FactionBranch));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveFactionBranch() {
        RemoveComponent(51);
    }

    static readonly PhantomBrigade.Game.FeatureFlagChange featureFlagChangeComponent = new PhantomBrigade.Game.FeatureFlagChange();

    public bool isFeatureFlagChange {
        get { return HasComponent(52); }
        set {
            if (value != isFeatureFlagChange) {
                var index = 52;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : featureFlagChangeComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.Functional functionalComponent = new PhantomBrigade.Game.Functional();

    public bool isFunctional {
        get { return HasComponent(53); }
        set {
            if (value != isFunctional) {
                var index = 53;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : functionalComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Components.HiddenComponent hiddenComponent = new PhantomBrigade.Components.HiddenComponent();

    public bool isHidden {
        get { return HasComponent(5); }
        set {
            if (value != isHidden) {
                var index = 5;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : hiddenComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.HopeOnDefeat hopeOnDefeat { get { return (PhantomBrigade.Game.HopeOnDefeat)GetComponent(54); } }
    public bool hasHopeOnDefeat { get { return HasComponent(54); } }

    public void AddHopeOnDefeat(int newI) {
        var index = 54;
        var component = (PhantomBrigade.Game.HopeOnDefeat)CreateComponent(index, typeof(PhantomBrigade.Game.HopeOnDefeat));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceHopeOnDefeat(int newI) {
        var index = 54;
        var component = (PhantomBrigade.Game.HopeOnDefeat)CreateComponent(index, typeof(PhantomBrigade.Game.HopeOnDefeat));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveHopeOnDefeat() {
        RemoveComponent(54);
    }

    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(6); } }
    public bool hasId { get { return HasComponent(6); } }

    public void AddId(int newId) {
        var index = 6;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceId(int newId) {
        var index = 6;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveId() {
        RemoveComponent(6);
    }

    public PhantomBrigade.Game.InventoryLiveries inventoryLiveries { get { return (PhantomBrigade.Game.InventoryLiveries)GetComponent(55); } }
    public bool hasInventoryLiveries { get { return HasComponent(55); } }

    public void AddInventoryLiveries(HashSet<string> newS) {
        var index = 55;
        var component = (PhantomBrigade.Game.InventoryLiveries)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryLiveries));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceInventoryLiveries(HashSet<string> newS) {
        var index = 55;
        var component = (PhantomBrigade.Game.InventoryLiveries)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryLiveries));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveInventoryLiveries() {
        RemoveComponent(55);
    }

    public PhantomBrigade.Game.InventoryResources inventoryResources { get { return (PhantomBrigade.Game.InventoryResources)GetComponent(56); } }
    public bool hasInventoryResources { get { return HasComponent(56); } }

    public void AddInventoryResources(SortedDictionary<string, float> newS) {
        var index = 56;
        var component = (PhantomBrigade.Game.InventoryResources)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryResources));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceInventoryResources(SortedDictionary<string, float> newS) {
        var index = 56;
        var component = (PhantomBrigade.Game.InventoryResources)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryResources));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveInventoryResources() {
        RemoveComponent(56);
    }

    public PhantomBrigade.Game.InventoryWorkshopCharges inventoryWorkshopCharges { get { return (PhantomBrigade.Game.InventoryWorkshopCharges)GetComponent(57); } }
    public bool hasInventoryWorkshopCharges { get { return HasComponent(57); } }

    public void AddInventoryWorkshopCharges(SortedDictionary<string, int> newS) {
        var index = 57;
        var component = (PhantomBrigade.Game.InventoryWorkshopCharges)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryWorkshopCharges));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceInventoryWorkshopCharges(SortedDictionary<string, int> newS) {
        var index = 57;
        var component = (PhantomBrigade.Game.InventoryWorkshopCharges)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryWorkshopCharges));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveInventoryWorkshopCharges() {
        RemoveComponent(57);
    }

    static readonly PhantomBrigade.Game.KnockedOut knockedOutComponent = new PhantomBrigade.Game.KnockedOut();

    public bool isKnockedOut {
        get { return HasComponent(58); }
        set {
            if (value != isKnockedOut) {
                var index = 58;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : knockedOutComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.MovementSpeedOverride movementSpeedOverride { get { return (PhantomBrigade.Game.MovementSpeedOverride)GetComponent(59); } }
    public bool hasMovementSpeedOverride { get { return HasComponent(59); } }

    public void AddMovementSpeedOverride(float newF) {
        var index = 59;
        var component = (PhantomBrigade.Game.MovementSpeedOverride)CreateComponent(index, typeof(PhantomBrigade.Game.MovementSpeedOverride));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceMovementSpeedOverride(float newF) {
        var index = 59;
        var component = (PhantomBrigade.Game.MovementSpeedOverride)CreateComponent(index, typeof(PhantomBrigade.Game.MovementSpeedOverride));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveMovementSpeedOverride() {
        RemoveComponent(59);
    }

    public PhantomBrigade.Components.NameInternal nameInternal { get { return (PhantomBrigade.Components.NameInternal)GetComponent(7); } }
    public bool hasNameInternal { get { return HasComponent(7); } }

    public void AddNameInternal(string newS) {
        var index = 7;
        var component = (PhantomBrigade.Components.NameInternal)CreateComponent(index, typeof(PhantomBrigade.Components.NameInternal));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceNameInternal(string newS) {
        var index = 7;
        var component = (PhantomBrigade.Components.NameInternal)CreateComponent(index, typeof(PhantomBrigade.Components.NameInternal));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveNameInternal() {
        RemoveComponent(7);
    }

    static readonly PhantomBrigade.Game.OverworldTag overworldTagComponent = new PhantomBrigade.Game.OverworldTag();

    public bool isOverworldTag {
        get { return HasComponent(60); }
        set {
            if (value != isOverworldTag) {
                var index = 60;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : overworldTagComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.PartStateCache partStateCache { get { return (PhantomBrigade.Game.PartStateCache)GetComponent(61); } }
    public bool hasPartStateCache { get { return HasComponent(61); } }

    public void AddPartStateCache(Dictionary<string, float> newStatePerSocket) {
        var index = 61;
        var component = (PhantomBrigade.Game.PartStateCache)CreateComponent(index, typeof(PhantomBrigade.Game.PartStateCache));
        component.statePerSocket = newStatePerSocket;
        AddComponent(index, component);
    }

    public void ReplacePartStateCache(Dictionary<string, float> newStatePerSocket) {
        var index = 61;
        var component = (PhantomBrigade.Game.PartStateCache)CreateComponent(index, typeof(PhantomBrigade.Game.PartStateCache));
        component.statePerSocket = newStatePerSocket;
        ReplaceComponent(index, component);
    }

    public void RemovePartStateCache() {
        RemoveComponent(61);
    }

    public PersistentAnyAssetListenerComponent persistentAnyAssetListener { get { return (PersistentAnyAssetListenerComponent)GetComponent(0); } }
    public bool hasPersistentAnyAssetListener { get { return HasComponent(0); } }

    /// <summary>
    /// The listener list is stored as given. The single-listener overloads below mutate this same
    /// list.
    /// </summary>
    public void AddPersistentAnyAssetListener(List<IPersistentAnyAssetListener> newValue) {
        var index = 0;
        var component = (PersistentAnyAssetListenerComponent)CreateComponent(index, typeof(PersistentAnyAssetListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplacePersistentAnyAssetListener(List<IPersistentAnyAssetListener> newValue) {
        var index = 0;
        var component = (PersistentAnyAssetListenerComponent)CreateComponent(index, typeof(PersistentAnyAssetListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemovePersistentAnyAssetListener() {
        RemoveComponent(0);
    }

    /// <summary>
    /// When no listener component exists yet, this starts a new list. Otherwise it appends to the
    /// existing list in place. The Replace call afterwards is what raises the change event. The
    /// same listener added twice ends up in the list twice.
    /// </summary>
    public void AddPersistentAnyAssetListener(IPersistentAnyAssetListener value) {
        var list = hasPersistentAnyAssetListener ? persistentAnyAssetListener.value : new List<IPersistentAnyAssetListener>();
        list.Add(value);
        ReplacePersistentAnyAssetListener(list);
    }

    /// <summary>
    /// Reads the component without checking it first, so the listener component must already exist.
    /// Entitas throws otherwise.
    /// </summary>
    public void RemovePersistentAnyAssetListener(IPersistentAnyAssetListener value, bool removeComponentWhenEmpty = true) {
        var list = persistentAnyAssetListener.value;
        // List.Remove deletes only the first match, and does nothing when the listener is absent.
        list.Remove(value);
        // An empty list removes the whole component by default. With removeComponentWhenEmpty set
        // to false, the component stays with an empty list.
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemovePersistentAnyAssetListener();
        } else {
            ReplacePersistentAnyAssetListener(list);
        }
    }

    public PhantomBrigade.Game.PilotAppearance pilotAppearance { get { return (PhantomBrigade.Game.PilotAppearance)GetComponent(62); } }
    public bool hasPilotAppearance { get { return HasComponent(62); } }

    public void AddPilotAppearance(PhantomBrigade.Data.DataBlockPilotAppearance newData) {
        var index = 62;
        var component = (PhantomBrigade.Game.PilotAppearance)CreateComponent(index, typeof(PhantomBrigade.Game.PilotAppearance));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplacePilotAppearance(PhantomBrigade.Data.DataBlockPilotAppearance newData) {
        var index = 62;
        var component = (PhantomBrigade.Game.PilotAppearance)CreateComponent(index, typeof(PhantomBrigade.Game.PilotAppearance));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemovePilotAppearance() {
        RemoveComponent(62);
    }

    public PhantomBrigade.Game.PilotAppearanceRender pilotAppearanceRender { get { return (PhantomBrigade.Game.PilotAppearanceRender)GetComponent(63); } }
    public bool hasPilotAppearanceRender { get { return HasComponent(63); } }

    /// <summary>
    /// Only the texture reference is stored. Removing or replacing this component does not destroy
    /// the old texture.
    /// </summary>
    public void AddPilotAppearanceRender(UnityEngine.Texture2D newTex) {
        var index = 63;
        var component = (PhantomBrigade.Game.PilotAppearanceRender)CreateComponent(index, typeof(PhantomBrigade.Game.PilotAppearanceRender));
        component.tex = newTex;
        AddComponent(index, component);
    }

    public void ReplacePilotAppearanceRender(UnityEngine.Texture2D newTex) {
        var index = 63;
        var component = (PhantomBrigade.Game.PilotAppearanceRender)CreateComponent(index, typeof(PhantomBrigade.Game.PilotAppearanceRender));
        component.tex = newTex;
        ReplaceComponent(index, component);
    }

    public void RemovePilotAppearanceRender() {
        RemoveComponent(63);
    }

    public PhantomBrigade.Game.PilotBio pilotBio { get { return (PhantomBrigade.Game.PilotBio)GetComponent(64); } }
    public bool hasPilotBio { get { return HasComponent(64); } }

    public void AddPilotBio(string newS) {
        var index = 64;
        var component = (PhantomBrigade.Game.PilotBio)CreateComponent(index, typeof(PhantomBrigade.Game.PilotBio));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplacePilotBio(string newS) {
        var index = 64;
        var component = (PhantomBrigade.Game.PilotBio)CreateComponent(index, typeof(PhantomBrigade.Game.PilotBio));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemovePilotBio() {
        RemoveComponent(64);
    }

    public PhantomBrigade.Game.PilotConcussionInputs pilotConcussionInputs { get { return (PhantomBrigade.Game.PilotConcussionInputs)GetComponent(65); } }
    public bool hasPilotConcussionInputs { get { return HasComponent(65); } }

    public void AddPilotConcussionInputs(float newHealthOrigin, float newConcussionThreshold) {
        var index = 65;
        var component = (PhantomBrigade.Game.PilotConcussionInputs)CreateComponent(index, typeof(PhantomBrigade.Game.PilotConcussionInputs));
        component.healthOrigin = newHealthOrigin;
        component.concussionThreshold = newConcussionThreshold;
        AddComponent(index, component);
    }

    public void ReplacePilotConcussionInputs(float newHealthOrigin, float newConcussionThreshold) {
        var index = 65;
        var component = (PhantomBrigade.Game.PilotConcussionInputs)CreateComponent(index, typeof(PhantomBrigade.Game.PilotConcussionInputs));
        component.healthOrigin = newHealthOrigin;
        component.concussionThreshold = newConcussionThreshold;
        ReplaceComponent(index, component);
    }

    public void RemovePilotConcussionInputs() {
        RemoveComponent(65);
    }

    public PhantomBrigade.Game.PilotHealth pilotHealth { get { return (PhantomBrigade.Game.PilotHealth)GetComponent(66); } }
    public bool hasPilotHealth { get { return HasComponent(66); } }

    public void AddPilotHealth(float newF) {
        var index = 66;
        var component = (PhantomBrigade.Game.PilotHealth)CreateComponent(index, typeof(PhantomBrigade.Game.PilotHealth));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplacePilotHealth(float newF) {
        var index = 66;
        var component = (PhantomBrigade.Game.PilotHealth)CreateComponent(index, typeof(PhantomBrigade.Game.PilotHealth));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemovePilotHealth() {
        RemoveComponent(66);
    }

    public PhantomBrigade.Game.PilotIdentification pilotIdentification { get { return (PhantomBrigade.Game.PilotIdentification)GetComponent(67); } }
    public bool hasPilotIdentification { get { return HasComponent(67); } }

    public void AddPilotIdentification(int newCallsignIndex, string newCallsignOverride, int newNameIndexPrimary, int newNameIndexSecondary, string newNameOverride) {
        var index = 67;
        var component = (PhantomBrigade.Game.PilotIdentification)CreateComponent(index, typeof(PhantomBrigade.Game.PilotIdentification));
        component.callsignIndex = newCallsignIndex;
        component.callsignOverride = newCallsignOverride;
        component.nameIndexPrimary = newNameIndexPrimary;
        component.nameIndexSecondary = newNameIndexSecondary;
        component.nameOverride = newNameOverride;
        AddComponent(index, component);
    }

    public void ReplacePilotIdentification(int newCallsignIndex, string newCallsignOverride, int newNameIndexPrimary, int newNameIndexSecondary, string newNameOverride) {
        var index = 67;
        var component = (PhantomBrigade.Game.PilotIdentification)CreateComponent(index, typeof(PhantomBrigade.Game.PilotIdentification));
        component.callsignIndex = newCallsignIndex;
        component.callsignOverride = newCallsignOverride;
        component.nameIndexPrimary = newNameIndexPrimary;
        component.nameIndexSecondary = newNameIndexSecondary;
        component.nameOverride = newNameOverride;
        ReplaceComponent(index, component);
    }

    public void RemovePilotIdentification() {
        RemoveComponent(67);
    }

    public PhantomBrigade.Game.PilotIssues pilotIssues { get { return (PhantomBrigade.Game.PilotIssues)GetComponent(68); } }
    public bool hasPilotIssues { get { return HasComponent(68); } }

    public void AddPilotIssues(int newSeverity, HashSet<string> newKeys) {
        var index = 68;
        var component = (PhantomBrigade.Game.PilotIssues)CreateComponent(index, typeof(PhantomBrigade.Game.PilotIssues));
        component.severity = newSeverity;
        component.keys = newKeys;
        AddComponent(index, component);
    }

    public void ReplacePilotIssues(int newSeverity, HashSet<string> newKeys) {
        var index = 68;
        var component = (PhantomBrigade.Game.PilotIssues)CreateComponent(index, typeof(PhantomBrigade.Game.PilotIssues));
        component.severity = newSeverity;
        component.keys = newKeys;
        ReplaceComponent(index, component);
    }

    public void RemovePilotIssues() {
        RemoveComponent(68);
    }

    public PhantomBrigade.Game.PilotOrigin pilotOrigin { get { return (PhantomBrigade.Game.PilotOrigin)GetComponent(69); } }
    public bool hasPilotOrigin { get { return HasComponent(69); } }

    public void AddPilotOrigin(string newHomeSettlement, string newHomeProvince) {
        var index = 69;
        var component = (PhantomBrigade.Game.PilotOrigin)CreateComponent(index, typeof(PhantomBrigade.Game.PilotOrigin));
        component.homeSettlement = newHomeSettlement;
        component.homeProvince = newHomeProvince;
        AddComponent(index, component);
    }

    public void ReplacePilotOrigin(string newHomeSettlement, string newHomeProvince) {
        var index = 69;
        var component = (PhantomBrigade.Game.PilotOrigin)CreateComponent(index, typeof(PhantomBrigade.Game.PilotOrigin));
        component.homeSettlement = newHomeSettlement;
        component.homeProvince = newHomeProvince;
        ReplaceComponent(index, component);
    }

    public void RemovePilotOrigin() {
        RemoveComponent(69);
    }

    public PhantomBrigade.Game.PilotPersonality pilotPersonality { get { return (PhantomBrigade.Game.PilotPersonality)GetComponent(70); } }
    public bool hasPilotPersonality { get { return HasComponent(70); } }

    public void AddPilotPersonality(string newKey) {
        var index = 70;
        var component = (PhantomBrigade.Game.PilotPersonality)CreateComponent(index, typeof(PhantomBrigade.Game.PilotPersonality));
        component.key = newKey;
        AddComponent(index, component);
    }

    public void ReplacePilotPersonality(string newKey) {
        var index = 70;
        var component = (PhantomBrigade.Game.PilotPersonality)CreateComponent(index, typeof(PhantomBrigade.Game.PilotPersonality));
        component.key = newKey;
        ReplaceComponent(index, component);
    }

    public void RemovePilotPersonality() {
        RemoveComponent(70);
    }

    public PhantomBrigade.Game.PilotStats pilotStats { get { return (PhantomBrigade.Game.PilotStats)GetComponent(71); } }
    public bool hasPilotStats { get { return HasComponent(71); } }

    public void AddPilotStats(float newHealthLimit, float newConcussionOffset) {
        var index = 71;
        var component = (PhantomBrigade.Game.PilotStats)CreateComponent(index, typeof(PhantomBrigade.Game.PilotStats));
        component.healthLimit = newHealthLimit;
        component.concussionOffset = newConcussionOffset;
        AddComponent(index, component);
    }

    public void ReplacePilotStats(float newHealthLimit, float newConcussionOffset) {
        var index = 71;
        var component = (PhantomBrigade.Game.PilotStats)CreateComponent(index, typeof(PhantomBrigade.Game.PilotStats));
        component.healthLimit = newHealthLimit;
        component.concussionOffset = newConcussionOffset;
        ReplaceComponent(index, component);
    }

    public void RemovePilotStats() {
        RemoveComponent(71);
    }

    static readonly PhantomBrigade.Game.PilotTag pilotTagComponent = new PhantomBrigade.Game.PilotTag();

    public bool isPilotTag {
        get { return HasComponent(72); }
        set {
            if (value != isPilotTag) {
                var index = 72;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : pilotTagComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.PlayerBase playerBaseComponent = new PhantomBrigade.Game.PlayerBase();

    public bool isPlayerBase {
        get { return HasComponent(73); }
        set {
            if (value != isPlayerBase) {
                var index = 73;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : playerBaseComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.PlayerCombatReadinessChecked playerCombatReadinessCheckedComponent = new PhantomBrigade.Game.PlayerCombatReadinessChecked();

    public bool isPlayerCombatReadinessChecked {
        get { return HasComponent(74); }
        set {
            if (value != isPlayerCombatReadinessChecked) {
                var index = 74;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : playerCombatReadinessCheckedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.PlayerCombatReady playerCombatReadyComponent = new PhantomBrigade.Game.PlayerCombatReady();

    public bool isPlayerCombatReady {
        get { return HasComponent(75); }
        set {
            if (value != isPlayerCombatReady) {
                var index = 75;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : playerCombatReadyComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.PlayerCombatStats playerCombatStats { get { return (PhantomBrigade.Game.PlayerCombatStats)GetComponent(76); } }
    public bool hasPlayerCombatStats { get { return HasComponent(76); } }

    public void AddPlayerCombatStats(float newUnitThreat, float newUnitTopLevel, int newUnitCountReady, int newPilotCountReady) {
        var index = 76;
        var component = (PhantomBrigade.Game.PlayerCombatStats)CreateComponent(index, typeof(PhantomBrigade.Game.PlayerCombatStats));
        component.unitThreat = newUnitThreat;
        component.unitTopLevel = newUnitTopLevel;
        component.unitCountReady = newUnitCountReady;
        component.pilotCountReady = newPilotCountReady;
        AddComponent(index, component);
    }

    public void ReplacePlayerCombatStats(float newUnitThreat, float newUnitTopLevel, int newUnitCountReady, int newPilotCountReady) {
        var index = 76;
        var component = (PhantomBrigade.Game.PlayerCombatStats)CreateComponent(index, typeof(PhantomBrigade.Game.PlayerCombatStats));
        component.unitThreat = newUnitThreat;
        component.unitTopLevel = newUnitTopLevel;
        component.unitCountReady = newUnitCountReady;
        component.pilotCountReady = newPilotCountReady;
        ReplaceComponent(index, component);
    }

    public void RemovePlayerCombatStats() {
        RemoveComponent(76);
    }

    public PhantomBrigade.Game.ProvinceOfOrigin provinceOfOrigin { get { return (PhantomBrigade.Game.ProvinceOfOrigin)GetComponent(77); } }
    public bool hasProvinceOfOrigin { get { return HasComponent(77); } }

    public void AddProvinceOfOrigin(string newS) {
        var index = 77;
        var component = (PhantomBrigade.Game.ProvinceOfOrigin)CreateComponent(index, typeof(PhantomBrigade.Game.ProvinceOfOrigin));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceProvinceOfOrigin(string newS) {
        var index = 77;
        var component = (PhantomBrigade.Game.ProvinceOfOrigin)CreateComponent(index, typeof(PhantomBrigade.Game.ProvinceOfOrigin));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceOfOrigin() {
        RemoveComponent(77);
    }

    static readonly PhantomBrigade.Game.ProvinceTag provinceTagComponent = new PhantomBrigade.Game.ProvinceTag();

    public bool isProvinceTag {
        get { return HasComponent(78); }
        set {
            if (value != isProvinceTag) {
                var index = 78;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : provinceTagComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.Renown renown { get { return (PhantomBrigade.Game.Renown)GetComponent(79); } }
    public bool hasRenown { get { return HasComponent(79); } }

    public void AddRenown(int newI) {
        var index = 79;
        var component = (PhantomBrigade.Game.Renown)CreateComponent(index, typeof(PhantomBrigade.Game.Renown));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceRenown(int newI) {
        var index = 79;
        var component = (PhantomBrigade.Game.Renown)CreateComponent(index, typeof(PhantomBrigade.Game.Renown));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveRenown() {
        RemoveComponent(79);
    }

    public PhantomBrigade.Game.RepairStatus repairStatus { get { return (PhantomBrigade.Game.RepairStatus)GetComponent(80); } }
    public bool hasRepairStatus { get { return HasComponent(80); } }

    public void AddRepairStatus(bool newPaused, float newEhpNormalized) {
        var index = 80;
        var component = (PhantomBrigade.Game.RepairStatus)CreateComponent(index, typeof(PhantomBrigade.Game.RepairStatus));
        component.paused = newPaused;
        component.ehpNormalized = newEhpNormalized;
        AddComponent(index, component);
    }

    public void ReplaceRepairStatus(bool newPaused, float newEhpNormalized) {
        var index = 80;
        var component = (PhantomBrigade.Game.RepairStatus)CreateComponent(index, typeof(PhantomBrigade.Game.RepairStatus));
        component.paused = newPaused;
        component.ehpNormalized = newEhpNormalized;
        ReplaceComponent(index, component);
    }

    public void RemoveRepairStatus() {
        RemoveComponent(80);
    }

    static readonly PhantomBrigade.Game.SalvageUnitFrame salvageUnitFrameComponent = new PhantomBrigade.Game.SalvageUnitFrame();

    public bool isSalvageUnitFrame {
        get { return HasComponent(81); }
        set {
            if (value != isSalvageUnitFrame) {
                var index = 81;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : salvageUnitFrameComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.SquadComposition squadComposition { get { return (PhantomBrigade.Game.SquadComposition)GetComponent(82); } }
    public bool hasSquadComposition { get { return HasComponent(82); } }

    public void AddSquadComposition(List<PhantomBrigade.Game.SquadSlot> newSlots) {
        var index = 82;
        var component = (PhantomBrigade.Game.SquadComposition)CreateComponent(index, typeof(PhantomBrigade.Game.SquadComposition));
        component.slots = newSlots;
        AddComponent(index, component);
    }

    public void ReplaceSquadComposition(List<PhantomBrigade.Game.SquadSlot> newSlots) {
        var index = 82;
        var component = (PhantomBrigade.Game.SquadComposition)CreateComponent(index, typeof(PhantomBrigade.Game.SquadComposition));
        component.slots = newSlots;
        ReplaceComponent(index, component);
    }

    public void RemoveSquadComposition() {
        RemoveComponent(82);
    }

    public PhantomBrigade.Game.StatCacheUnit statCacheUnit { get { return (PhantomBrigade.Game.StatCacheUnit)GetComponent(83); } }
    public bool hasStatCacheUnit { get { return HasComponent(83); } }

    public void AddStatCacheUnit(Dictionary<string, float> newTotalsBaseline, Dictionary<string, float> newTotals) {
        var index = 83;
        var component = (PhantomBrigade.Game.StatCacheUnit)CreateComponent(index, typeof(PhantomBrigade.Game.StatCacheUnit));
        component.totalsBaseline = newTotalsBaseline;
        component.totals = newTotals;
        AddComponent(index, component);
    }

    public void ReplaceStatCacheUnit(Dictionary<string, float> newTotalsBaseline, Dictionary<string, float> newTotals) {
        var index = 83;
        var component = (PhantomBrigade.Game.StatCacheUnit)CreateComponent(index, typeof(PhantomBrigade.Game.StatCacheUnit));
        component.totalsBaseline = newTotalsBaseline;
        component.totals = newTotals;
        ReplaceComponent(index, component);
    }

    public void RemoveStatCacheUnit() {
        RemoveComponent(83);
    }

    public PhantomBrigade.Game.StatMultipliers statMultipliers { get { return (PhantomBrigade.Game.StatMultipliers)GetComponent(84); } }
    public bool hasStatMultipliers { get { return HasComponent(84); } }

    public void AddStatMultipliers(Dictionary<string, float> newMultipliers) {
        var index = 84;
        var component = (PhantomBrigade.Game.StatMultipliers)CreateComponent(index, typeof(PhantomBrigade.Game.StatMultipliers));
        component.multipliers = newMultipliers;
        AddComponent(index, component);
    }

    public void ReplaceStatMultipliers(Dictionary<string, float> newMultipliers) {
        var index = 84;
        var component = (PhantomBrigade.Game.StatMultipliers)CreateComponent(index, typeof(PhantomBrigade.Game.StatMultipliers));
        component.multipliers = newMultipliers;
        ReplaceComponent(index, component);
    }

    public void RemoveStatMultipliers() {
        RemoveComponent(84);
    }

    public PhantomBrigade.Game.TagCache tagCache { get { return (PhantomBrigade.Game.TagCache)GetComponent(85); } }
    public bool hasTagCache { get { return HasComponent(85); } }

    public void AddTagCache(HashSet<string> newTags) {
        var index = 85;
        var component = (PhantomBrigade.Game.TagCache)CreateComponent(index, typeof(PhantomBrigade.Game.TagCache));
        component.tags = newTags;
        AddComponent(index, component);
    }

    public void ReplaceTagCache(HashSet<string> newTags) {
        var index = 85;
        var component = (PhantomBrigade.Game.TagCache)CreateComponent(index, typeof(PhantomBrigade.Game.TagCache));
        component.tags = newTags;
        ReplaceComponent(index, component);
    }

    public void RemoveTagCache() {
        RemoveComponent(85);
    }

    public PhantomBrigade.Game.ThreatRatingBase threatRatingBase { get { return (PhantomBrigade.Game.ThreatRatingBase)GetComponent(86); } }
    public bool hasThreatRatingBase { get { return HasComponent(86); } }

    /// <summary>
    /// The parameter is an int even though the field is named f, so fractional ratings cannot be
    /// passed here.
    /// </summary>
    public void AddThreatRatingBase(int newF) {
        var index = 86;
        var component = (PhantomBrigade.Game.ThreatRatingBase)CreateComponent(index, typeof(PhantomBrigade.Game.ThreatRatingBase));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceThreatRatingBase(int newF) {
        var index = 86;
        var component = (PhantomBrigade.Game.ThreatRatingBase)CreateComponent(index, typeof(PhantomBrigade.Game.ThreatRatingBase));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveThreatRatingBase() {
        RemoveComponent(86);
    }

    public PhantomBrigade.Game.ThreatRatingEscalated threatRatingEscalated { get { return (PhantomBrigade.Game.ThreatRatingEscalated)GetComponent(87); } }
    public bool hasThreatRatingEscalated { get { return HasComponent(87); } }

    /// <summary>
    /// Like the base rating above, this takes an int value for the field f.
    /// </summary>
    public void AddThreatRatingEscalated(int newF) {
        var index = 87;
        var component = (PhantomBrigade.Game.ThreatRatingEscalated)CreateComponent(index, typeof(PhantomBrigade.Game.ThreatRatingEscalated));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceThreatRatingEscalated(int newF) {
        var index = 87;
        var component = (PhantomBrigade.Game.ThreatRatingEscalated)CreateComponent(index, typeof(PhantomBrigade.Game.ThreatRatingEscalated));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveThreatRatingEscalated() {
        RemoveComponent(87);
    }

    public PhantomBrigade.Game.TimeStamps timeStamps { get { return (PhantomBrigade.Game.TimeStamps)GetComponent(88); } }
    public bool hasTimeStamps { get { return HasComponent(88); } }

    public void AddTimeStamps(Dictionary<string, PhantomBrigade.Game.TimeStamp> newS) {
        var index = 88;
        var component = (PhantomBrigade.Game.TimeStamps)CreateComponent(index, typeof(PhantomBrigade.Game.TimeStamps));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceTimeStamps(Dictionary<string, PhantomBrigade.Game.TimeStamp> newS) {
        var index = 88;
        var component = (PhantomBrigade.Game.TimeStamps)CreateComponent(index, typeof(PhantomBrigade.Game.TimeStamps));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveTimeStamps() {
        RemoveComponent(88);
    }

    public PhantomBrigade.Game.TutorialsActivated tutorialsActivated { get { return (PhantomBrigade.Game.TutorialsActivated)GetComponent(89); } }
    public bool hasTutorialsActivated { get { return HasComponent(89); } }

    public void AddTutorialsActivated(HashSet<string> newTypes) {
        var index = 89;
        var component = (PhantomBrigade.Game.TutorialsActivated)CreateComponent(index, typeof(PhantomBrigade.Game.TutorialsActivated));
        component.types = newTypes;
        AddComponent(index, component);
    }

    public void ReplaceTutorialsActivated(HashSet<string> newTypes) {
        var index = 89;
        var component = (PhantomBrigade.Game.TutorialsActivated)CreateComponent(index, typeof(PhantomBrigade.Game.TutorialsActivated));
        component.types = newTypes;
        ReplaceComponent(index, component);
    }

    public void RemoveTutorialsActivated() {
        RemoveComponent(89);
    }

    static readonly PhantomBrigade.Game.TutorialsAllowed tutorialsAllowedComponent = new PhantomBrigade.Game.TutorialsAllowed();

    /// <summary>
    /// This flag is named "are" rather than "is", but it behaves like every other flag toggle.
    /// </summary>
    public bool areTutorialsAllowed {
        get { return HasComponent(90); }
        set {
            if (value != areTutorialsAllowed) {
                var index = 90;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : tutorialsAllowedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.UnitBarrierRepairCharges unitBarrierRepairCharges { get { return (PhantomBrigade.Game.UnitBarrierRepairCharges)GetComponent(91); } }
    public bool hasUnitBarrierRepairCharges { get { return HasComponent(91); } }

    public void AddUnitBarrierRepairCharges(float newAmount, float newMax, float newCostMultiplier) {
        var index = 91;
        var component = (PhantomBrigade.Game.UnitBarrierRepairCharges)CreateComponent(index, typeof(PhantomBrigade.Game.UnitBarrierRepairCharges));
        component.amount = newAmount;
        component.max = newMax;
        component.costMultiplier = newCostMultiplier;
        AddComponent(index, component);
    }

    public void ReplaceUnitBarrierRepairCharges(float newAmount, float newMax, float newCostMultiplier) {
        var index = 91;
        var component = (PhantomBrigade.Game.UnitBarrierRepairCharges)CreateComponent(index, typeof(PhantomBrigade.Game.UnitBarrierRepairCharges));
        component.amount = newAmount;
        component.max = newMax;
        component.costMultiplier = newCostMultiplier;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitBarrierRepairCharges() {
        RemoveComponent(91);
    }

    static readonly PhantomBrigade.Game.UnitDeployed unitDeployedComponent = new PhantomBrigade.Game.UnitDeployed();

    public bool isUnitDeployed {
        get { return HasComponent(92); }
        set {
            if (value != isUnitDeployed) {
                var index = 92;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : unitDeployedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.UnitDeploymentInfo unitDeploymentInfo { get { return (PhantomBrigade.Game.UnitDeploymentInfo)GetComponent(93); } }
    public bool hasUnitDeploymentInfo { get { return HasComponent(93); } }

    public void AddUnitDeploymentInfo(bool newIsPlayerControllable, bool newIsAIControllable, bool newIsVisible) {
        var index = 93;
        var component = (PhantomBrigade.Game.UnitDeploymentInfo)CreateComponent(index, typeof(PhantomBrigade.Game.UnitDeploymentInfo));
        component.isPlayerControllable = newIsPlayerControllable;
        component.isAIControllable = newIsAIControllable;
        component.isVisible = newIsVisible;
        AddComponent(index, component);
    }

    public void ReplaceUnitDeploymentInfo(bool newIsPlayerControllable, bool newIsAIControllable, bool newIsVisible) {
        var index = 93;
        var component = (PhantomBrigade.Game.UnitDeploymentInfo)CreateComponent(index, typeof(PhantomBrigade.Game.UnitDeploymentInfo));
        component.isPlayerControllable = newIsPlayerControllable;
        component.isAIControllable = newIsAIControllable;
        component.isVisible = newIsVisible;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitDeploymentInfo() {
        RemoveComponent(93);
    }

    public PhantomBrigade.Game.UnitDeploymentLocation unitDeploymentLocation { get { return (PhantomBrigade.Game.UnitDeploymentLocation)GetComponent(94); } }
    public bool hasUnitDeploymentLocation { get { return HasComponent(94); } }

    /// <summary>
    /// Vector3 is a struct, so the position and rotation values are copied into the component.
    /// </summary>
    public void AddUnitDeploymentLocation(UnityEngine.Vector3 newPosition, UnityEngine.Vector3 newRotation) {
        var index = 94;
        var component = (PhantomBrigade.Game.UnitDeploymentLocation)CreateComponent(index, typeof(PhantomBrigade.Game.UnitDeploymentLocation));
        component.position = newPosition;
        component.rotation = newRotation;
        AddComponent(index, component);
    }

    public void ReplaceUnitDeploymentLocation(UnityEngine.Vector3 newPosition, UnityEngine.Vector3 newRotation) {
        var index = 94;
        var component = (PhantomBrigade.Game.UnitDeploymentLocation)CreateComponent(index, typeof(PhantomBrigade.Game.UnitDeploymentLocation));
        component.position = newPosition;
        component.rotation = newRotation;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitDeploymentLocation() {
        RemoveComponent(94);
    }

    public PhantomBrigade.Game.UnitIdentification unitIdentification { get { return (PhantomBrigade.Game.UnitIdentification)GetComponent(95); } }
    public bool hasUnitIdentification { get { return HasComponent(95); } }

    public void AddUnitIdentification(int newNameSerial, int newNameIndex, string newNameOverride, string newRole) {
        var index = 95;
        var component = (PhantomBrigade.Game.UnitIdentification)CreateComponent(index, typeof(PhantomBrigade.Game.UnitIdentification));
        component.nameSerial = newNameSerial;
        component.nameIndex = newNameIndex;
        component.nameOverride = newNameOverride;
        component.role = newRole;
        AddComponent(index, component);
    }

    public void ReplaceUnitIdentification(int newNameSerial, int newNameIndex, string newNameOverride, string newRole) {
        var index = 95;
        var component = (PhantomBrigade.Game.UnitIdentification)CreateComponent(index, typeof(PhantomBrigade.Game.UnitIdentification));
        component.nameSerial = newNameSerial;
        component.nameIndex = newNameIndex;
        component.nameOverride = newNameOverride;
        component.role = newRole;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitIdentification() {
        RemoveComponent(95);
    }

    public PhantomBrigade.Game.UnitIssues unitIssues { get { return (PhantomBrigade.Game.UnitIssues)GetComponent(96); } }
    public bool hasUnitIssues { get { return HasComponent(96); } }

    public void AddUnitIssues(int newSeverity, HashSet<string> newKeys) {
        var index = 96;
        var component = (PhantomBrigade.Game.UnitIssues)CreateComponent(index, typeof(PhantomBrigade.Game.UnitIssues));
        component.severity = newSeverity;
        component.keys = newKeys;
        AddComponent(index, component);
    }

    public void ReplaceUnitIssues(int newSeverity, HashSet<string> newKeys) {
        var index = 96;
        var component = (PhantomBrigade.Game.UnitIssues)CreateComponent(index, typeof(PhantomBrigade.Game.UnitIssues));
        component.severity = newSeverity;
        component.keys = newKeys;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitIssues() {
        RemoveComponent(96);
    }

    public PhantomBrigade.Game.UnitRepaired unitRepaired { get { return (PhantomBrigade.Game.UnitRepaired)GetComponent(97); } }
    public bool hasUnitRepaired { get { return HasComponent(97); } }

    public void AddUnitRepaired(int newActionID) {
        var index = 97;
        var component = (PhantomBrigade.Game.UnitRepaired)CreateComponent(index, typeof(PhantomBrigade.Game.UnitRepaired));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    public void ReplaceUnitRepaired(int newActionID) {
        var index = 97;
        var component = (PhantomBrigade.Game.UnitRepaired)CreateComponent(index, typeof(PhantomBrigade.Game.UnitRepaired));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitRepaired() {
        RemoveComponent(97);
    }

    static readonly PhantomBrigade.Game.UnitSalvageable unitSalvageableComponent = new PhantomBrigade.Game.UnitSalvageable();

    public bool isUnitSalvageable {
        get { return HasComponent(98); }
        set {
            if (value != isUnitSalvageable) {
                var index = 98;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : unitSalvageableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.UnitSalvageExempted unitSalvageExemptedComponent = new PhantomBrigade.Game.UnitSalvageExempted();

    public bool isUnitSalvageExempted {
        get { return HasComponent(99); }
        set {
            if (value != isUnitSalvageExempted) {
                var index = 99;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : unitSalvageExemptedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.UnitTag unitTagComponent = new PhantomBrigade.Game.UnitTag();

    public bool isUnitTag {
        get { return HasComponent(100); }
        set {
            if (value != isUnitTag) {
                var index = 100;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : unitTagComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.VirtualPilotGroup virtualPilotGroup { get { return (PhantomBrigade.Game.VirtualPilotGroup)GetComponent(101); } }
    public bool hasVirtualPilotGroup { get { return HasComponent(101); } }

    public void AddVirtualPilotGroup(List<PhantomBrigade.Data.DataBlockVirtualPilots> newDescriptions) {
        var index = 101;
        var component = (PhantomBrigade.Game.VirtualPilotGroup)CreateComponent(index, typeof(PhantomBrigade.Game.VirtualPilotGroup));
        component.descriptions = newDescriptions;
        AddComponent(index, component);
    }

    public void ReplaceVirtualPilotGroup(List<PhantomBrigade.Data.DataBlockVirtualPilots> newDescriptions) {
        var index = 101;
        var component = (PhantomBrigade.Game.VirtualPilotGroup)CreateComponent(index, typeof(PhantomBrigade.Game.VirtualPilotGroup));
        component.descriptions = newDescriptions;
        ReplaceComponent(index, component);
    }

    public void RemoveVirtualPilotGroup() {
        RemoveComponent(101);
    }

    public PhantomBrigade.Game.WorkshopLevel workshopLevel { get { return (PhantomBrigade.Game.WorkshopLevel)GetComponent(102); } }
    public bool hasWorkshopLevel { get { return HasComponent(102); } }

    public void AddWorkshopLevel(int newLevel) {
        var index = 102;
        var component = (PhantomBrigade.Game.WorkshopLevel)CreateComponent(index, typeof(PhantomBrigade.Game.WorkshopLevel));
        component.level = newLevel;
        AddComponent(index, component);
    }

    public void ReplaceWorkshopLevel(int newLevel) {
        var index = 102;
        var component = (PhantomBrigade.Game.WorkshopLevel)CreateComponent(index, typeof(PhantomBrigade.Game.WorkshopLevel));
        component.level = newLevel;
        ReplaceComponent(index, component);
    }

    public void RemoveWorkshopLevel() {
        RemoveComponent(102);
    }

    static readonly PhantomBrigade.Game.WorldGenerated worldGeneratedComponent = new PhantomBrigade.Game.WorldGenerated();

    public bool isWorldGenerated {
        get { return HasComponent(103); }
        set {
            if (value != isWorldGenerated) {
                var index = 103;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : worldGeneratedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    static readonly PhantomBrigade.Game.WorldGenerationRequired worldGenerationRequiredComponent = new PhantomBrigade.Game.WorldGenerationRequired();

    public bool isWorldGenerationRequired {
        get { return HasComponent(104); }
        set {
            if (value != isWorldGenerationRequired) {
                var index = 104;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : worldGenerationRequiredComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Game.WorldGenerationSeed worldGenerationSeed { get { return (PhantomBrigade.Game.WorldGenerationSeed)GetComponent(105); } }
    public bool hasWorldGenerationSeed { get { return HasComponent(105); } }

    public void AddWorldGenerationSeed(int newI) {
        var index = 105;
        var component = (PhantomBrigade.Game.WorldGenerationSeed)CreateComponent(index, typeof(PhantomBrigade.Game.WorldGenerationSeed));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceWorldGenerationSeed(int newI) {
        var index = 105;
        var component = (PhantomBrigade.Game.WorldGenerationSeed)CreateComponent(index, typeof(PhantomBrigade.Game.WorldGenerationSeed));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveWorldGenerationSeed() {
        RemoveComponent(105);
    }

    static readonly PhantomBrigade.Game.Wrecked wreckedComponent = new PhantomBrigade.Game.Wrecked();

    public bool isWrecked {
        get { return HasComponent(106); }
        set {
            if (value != isWrecked) {
                var index = 106;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : wreckedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
}
