/// <summary>
/// Gives each Persistent-context component a fixed integer index. componentNames and componentTypes
/// hold that component's name and type at the same position, and TotalComponents sizes the context,
/// in the same way that UIContext passes its own lookup to the Entitas Context constructor. The
/// three sets must agree index for index. Each namespace group is listed in alphabetical order,
/// ignoring case, so inserting a new name mid-list shifts every later index in all three places.
/// </summary>
public static class PersistentComponentsLookup {

    /// <summary>
    /// Index 0 is the only entry whose type is listed in componentTypes without a namespace
    /// qualifier.
    /// </summary>
    public const int PersistentAnyAssetListener = 0;
    /// <summary>
    /// Indices 1 to 7 map to types in the Components namespace. Asset, Destroyed and Hidden drop
    /// the type's Component suffix in their names here.
    /// </summary>
    public const int Asset = 1;
    public const int ContextLinkCombat = 2;
    public const int ContextLinkOverworld = 3;
    /// <summary>
    /// Each constant doubles as a position in both arrays. For example, componentNames[4] is
    /// "Destroyed" and componentTypes[4] is DestroyedComponent.
    /// </summary>
    public const int Destroyed = 4;
    public const int Hidden = 5;
    public const int Id = 6;
    public const int NameInternal = 7;
    /// <summary>
    /// Indices 8 to 15 map to types in the Data namespace.
    /// </summary>
    public const int DataKeyEquipmentLivery = 8;
    public const int DataKeySave = 9;
    public const int DataKeyUnitBlueprint = 10;
    public const int DataKeyUnitClass = 11;
    public const int DataKeyUnitGroup = 12;
    public const int DataKeyUnitPreset = 13;
    public const int DataLinkUnitBlueprint = 14;
    public const int DataLinkUnitHitTable = 15;
    /// <summary>
    /// Indices 16 to 106 map to types in the Game namespace. They are sorted the same way, so
    /// CombatIncoming (21) comes before CombatInProgress (22).
    /// </summary>
    public const int AccessStatus = 16;
    public const int BaseProvinceLevel = 17;
    public const int BatteryLastUsed = 18;
    public const int CombatAdversaryLink = 19;
    public const int CombatAreaKey = 20;
    public const int CombatIncoming = 21;
    public const int CombatInProgress = 22;
    public const int CombatLevelLast = 23;
    public const int CombatLoading = 24;
    public const int CombatOutcomeAINotification = 25;
    public const int CombatOutcomeProcessing = 26;
    public const int CombatParticipant = 27;
    public const int CombatParticipantIndirect = 28;
    public const int CombatRequest = 29;
    public const int CombatResolved = 30;
    public const int CombatScenarioKey = 31;
    public const int CombatScenarioStateCallsDelayed = 32;
    public const int CombatScenarioStateRewardsDelayed = 33;
    public const int CombatSetupData = 34;
    public const int CombatSiteLink = 35;
    public const int CombatStats = 36;
    public const int CombatStatsShared = 37;
    public const int CombatUnitLevel = 38;
    public const int CombatUnits = 39;
    public const int CustomMemory = 40;
    public const int Deceased = 41;
    public const int DisposableOutsideCombat = 42;
    public const int DisposableOutsideCutscene = 43;
    public const int Ejected = 44;
    public const int EntityLinkOverworldParent = 45;
    public const int EntityLinkPersistentParent = 46;
    public const int EntityLinkPilot = 47;
    public const int EquipmentInventory = 48;
    public const int EventMemory = 49;
    public const int Faction = 50;
    public const int FactionBranch = 51;
    public const int FeatureFlagChange = 52;
    public const int Functional = 53;
    public const int HopeOnDefeat = 54;
    public const int InventoryLiveries = 55;
    public const int InventoryResources = 56;
    public const int InventoryWorkshopCharges = 57;
    public const int KnockedOut = 58;
    public const int MovementSpeedOverride = 59;
    public const int OverworldTag = 60;
    public const int PartStateCache = 61;
    public const int PilotAppearance = 62;
    public const int PilotAppearanceRender = 63;
    public const int PilotBio = 64;
    public const int PilotConcussionInputs = 65;
    public const int PilotHealth = 66;
    public const int PilotIdentification = 67;
    public const int PilotIssues = 68;
    public const int PilotOrigin = 69;
    public const int PilotPersonality = 70;
    public const int PilotStats = 71;
    public const int PilotTag = 72;
    public const int PlayerBase = 73;
    public const int PlayerCombatReadinessChecked = 74;
    public const int PlayerCombatReady = 75;
    public const int PlayerCombatStats = 76;
    public const int ProvinceOfOrigin = 77;
    public const int ProvinceTag = 78;
    public const int Renown = 79;
    public const int RepairStatus = 80;
    public const int SalvageUnitFrame = 81;
    public const int SquadComposition = 82;
    public const int StatCacheUnit = 83;
    public const int StatMultipliers = 84;
    public const int TagCache = 85;
    public const int ThreatRatingBase = 86;
    public const int ThreatRatingEscalated = 87;
    public const int TimeStamps = 88;
    public const int TutorialsActivated = 89;
    public const int TutorialsAllowed = 90;
    public const int UnitBarrierRepairCharges = 91;
    public const int UnitDeployed = 92;
    public const int UnitDeploymentInfo = 93;
    public const int UnitDeploymentLocation = 94;
    public const int UnitIdentification = 95;
    public const int UnitIssues = 96;
    public const int UnitRepaired = 97;
    public const int UnitSalvageable = 98;
    public const int UnitSalvageExempted = 99;
    public const int UnitTag = 100;
    public const int VirtualPilotGroup = 101;
    public const int WorkshopLevel = 102;
    public const int WorldGenerated = 103;
    public const int WorldGenerationRequired = 104;
    public const int WorldGenerationSeed = 105;
    /// <summary>
    /// Wrecked holds the last index. Adding a component after it needs a constant of 107,
    /// TotalComponents raised to 108, and a matching name and type appended to both arrays.
    /// </summary>
    public const int Wrecked = 106;

    /// <summary>
    /// This equals the highest index, 106, plus one, and it is the entry count that each array
    /// below must have.
    /// </summary>
    public const int TotalComponents = 107;

    /// <summary>
    /// Entry i is the name for constant i and matches that constant's identifier exactly.
    /// </summary>
    public static readonly string[] componentNames = {
        "PersistentAnyAssetListener",
        "Asset",
        "ContextLinkCombat",
        "ContextLinkOverworld",
        "Destroyed",
        "Hidden",
        "Id",
        "NameInternal",
        "DataKeyEquipmentLivery",
        "DataKeySave",
        "DataKeyUnitBlueprint",
        "DataKeyUnitClass",
        "DataKeyUnitGroup",
        "DataKeyUnitPreset",
        "DataLinkUnitBlueprint",
        "DataLinkUnitHitTable",
        "AccessStatus",
        "BaseProvinceLevel",
        "BatteryLastUsed",
        "CombatAdversaryLink",
        "CombatAreaKey",
        "CombatIncoming",
        "CombatInProgress",
        "CombatLevelLast",
        "CombatLoading",
        "CombatOutcomeAINotification",
        "CombatOutcomeProcessing",
        "CombatParticipant",
        "CombatParticipantIndirect",
        "CombatRequest",
        "CombatResolved",
        "CombatScenarioKey",
        "CombatScenarioStateCallsDelayed",
        "CombatScenarioStateRewardsDelayed",
        "CombatSetupData",
        "CombatSiteLink",
        "CombatStats",
        "CombatStatsShared",
        "CombatUnitLevel",
        "CombatUnits",
        "CustomMemory",
        "Deceased",
        "DisposableOutsideCombat",
        "DisposableOutsideCutscene",
        "Ejected",
        "EntityLinkOverworldParent",
        "EntityLinkPersistentParent",
        "EntityLinkPilot",
        "EquipmentInventory",
        "EventMemory",
        "Faction",
        "FactionBranch",
        "FeatureFlagChange",
        "Functional",
        "HopeOnDefeat",
        "InventoryLiveries",
        "InventoryResources",
        "InventoryWorkshopCharges",
        "KnockedOut",
        "MovementSpeedOverride",
        "OverworldTag",
        "PartStateCache",
        "PilotAppearance",
        "PilotAppearanceRender",
        "PilotBio",
        "PilotConcussionInputs",
        "PilotHealth",
        "PilotIdentification",
        "PilotIssues",
        "PilotOrigin",
        "PilotPersonality",
        "PilotStats",
        "PilotTag",
        "PlayerBase",
        "PlayerCombatReadinessChecked",
        "PlayerCombatReady",
        "PlayerCombatStats",
        "ProvinceOfOrigin",
        "ProvinceTag",
        "Renown",
        "RepairStatus",
        "SalvageUnitFrame",
        "SquadComposition",
        "StatCacheUnit",
        "StatMultipliers",
        "TagCache",
        "ThreatRatingBase",
        "ThreatRatingEscalated",
        "TimeStamps",
        "TutorialsActivated",
        "TutorialsAllowed",
        "UnitBarrierRepairCharges",
        "UnitDeployed",
        "UnitDeploymentInfo",
        "UnitDeploymentLocation",
        "UnitIdentification",
        "UnitIssues",
        "UnitRepaired",
        "UnitSalvageable",
        "UnitSalvageExempted",
        "UnitTag",
        "VirtualPilotGroup",
        "WorkshopLevel",
        "WorldGenerated",
        "WorldGenerationRequired",
        "WorldGenerationSeed",
        "Wrecked"
    };

    /// <summary>
    /// Entry i is the component type for constant i. Listing it out of step with componentNames
    /// would pair a name with the wrong type.
    /// </summary>
    public static readonly System.Type[] componentTypes = {
        typeof(PersistentAnyAssetListenerComponent),
        typeof(PhantomBrigade.Components.AssetComponent),
        typeof(PhantomBrigade.Components.ContextLinkCombat),
        typeof(PhantomBrigade.Components.ContextLinkOverworld),
        typeof(PhantomBrigade.Components.DestroyedComponent),
        typeof(PhantomBrigade.Components.HiddenComponent),
        typeof(PhantomBrigade.Components.Id),
        typeof(PhantomBrigade.Components.NameInternal),
        typeof(PhantomBrigade.Data.DataKeyEquipmentLivery),
        typeof(PhantomBrigade.Data.DataKeySave),
        typeof(PhantomBrigade.Data.DataKeyUnitBlueprint),
        typeof(PhantomBrigade.Data.DataKeyUnitClass),
        typeof(PhantomBrigade.Data.DataKeyUnitGroup),
        typeof(PhantomBrigade.Data.DataKeyUnitPreset),
        typeof(PhantomBrigade.Data.DataLinkUnitBlueprint),
        typeof(PhantomBrigade.Data.DataLinkUnitHitTable),
        typeof(PhantomBrigade.Game.AccessStatus),
        typeof(PhantomBrigade.Game.BaseProvinceLevel),
        typeof(PhantomBrigade.Game.BatteryLastUsed),
        typeof(PhantomBrigade.Game.CombatAdversaryLink),
        typeof(PhantomBrigade.Game.CombatAreaKey),
        typeof(PhantomBrigade.Game.CombatIncoming),
        typeof(PhantomBrigade.Game.CombatInProgress),
        typeof(PhantomBrigade.Game.CombatLevelLast),
        typeof(PhantomBrigade.Game.CombatLoading),
        typeof(PhantomBrigade.Game.CombatOutcomeAINotification),
        typeof(PhantomBrigade.Game.CombatOutcomeProcessing),
        typeof(PhantomBrigade.Game.CombatParticipant),
        typeof(PhantomBrigade.Game.CombatParticipantIndirect),
        typeof(PhantomBrigade.Game.CombatRequest),
        typeof(PhantomBrigade.Game.CombatResolved),
        typeof(PhantomBrigade.Game.CombatScenarioKey),
        typeof(PhantomBrigade.Game.CombatScenarioStateCallsDelayed),
        typeof(PhantomBrigade.Game.CombatScenarioStateRewardsDelayed),
        typeof(PhantomBrigade.Game.CombatSetupData),
        typeof(PhantomBrigade.Game.CombatSiteLink),
        typeof(PhantomBrigade.Game.CombatStats),
        typeof(PhantomBrigade.Game.CombatStatsShared),
        typeof(PhantomBrigade.Game.CombatUnitLevel),
        typeof(PhantomBrigade.Game.CombatUnits),
        typeof(PhantomBrigade.Game.CustomMemory),
        typeof(PhantomBrigade.Game.Deceased),
        typeof(PhantomBrigade.Game.DisposableOutsideCombat),
        typeof(PhantomBrigade.Game.DisposableOutsideCutscene),
        typeof(PhantomBrigade.Game.Ejected),
        typeof(PhantomBrigade.Game.EntityLinkOverworldParent),
        typeof(PhantomBrigade.Game.EntityLinkPersistentParent),
        typeof(PhantomBrigade.Game.EntityLinkPilot),
        typeof(PhantomBrigade.Game.EquipmentInventory),
        typeof(PhantomBrigade.Game.EventMemory),
        typeof(PhantomBrigade.Game.Faction),
        typeof(PhantomBrigade.Game.FactionBranch),
        typeof(PhantomBrigade.Game.FeatureFlagChange),
        typeof(PhantomBrigade.Game.Functional),
        typeof(PhantomBrigade.Game.HopeOnDefeat),
        typeof(PhantomBrigade.Game.InventoryLiveries),
        typeof(PhantomBrigade.Game.InventoryResources),
        typeof(PhantomBrigade.Game.InventoryWorkshopCharges),
        typeof(PhantomBrigade.Game.KnockedOut),
        typeof(PhantomBrigade.Game.MovementSpeedOverride),
        typeof(PhantomBrigade.Game.OverworldTag),
        typeof(PhantomBrigade.Game.PartStateCache),
        typeof(PhantomBrigade.Game.PilotAppearance),
        typeof(PhantomBrigade.Game.PilotAppearanceRender),
        typeof(PhantomBrigade.Game.PilotBio),
        typeof(PhantomBrigade.Game.PilotConcussionInputs),
        typeof(PhantomBrigade.Game.PilotHealth),
        typeof(PhantomBrigade.Game.PilotIdentification),
        typeof(PhantomBrigade.Game.PilotIssues),
        typeof(PhantomBrigade.Game.PilotOrigin),
        typeof(PhantomBrigade.Game.PilotPersonality),
        typeof(PhantomBrigade.Game.PilotStats),
        typeof(PhantomBrigade.Game.PilotTag),
        typeof(PhantomBrigade.Game.PlayerBase),
        typeof(PhantomBrigade.Game.PlayerCombatReadinessChecked),
        typeof(PhantomBrigade.Game.PlayerCombatReady),
        typeof(PhantomBrigade.Game.PlayerCombatStats),
        typeof(PhantomBrigade.Game.ProvinceOfOrigin),
        typeof(PhantomBrigade.Game.ProvinceTag),
        typeof(PhantomBrigade.Game.Renown),
        typeof(PhantomBrigade.Game.RepairStatus),
        typeof(PhantomBrigade.Game.SalvageUnitFrame),
        typeof(PhantomBrigade.Game.SquadComposition),
        typeof(PhantomBrigade.Game.StatCacheUnit),
        typeof(PhantomBrigade.Game.StatMultipliers),
        typeof(PhantomBrigade.Game.TagCache),
        typeof(PhantomBrigade.Game.ThreatRatingBase),
        typeof(PhantomBrigade.Game.ThreatRatingEscalated),
        typeof(PhantomBrigade.Game.TimeStamps),
        typeof(PhantomBrigade.Game.TutorialsActivated),
        typeof(PhantomBrigade.Game.TutorialsAllowed),
        typeof(PhantomBrigade.Game.UnitBarrierRepairCharges),
        typeof(PhantomBrigade.Game.UnitDeployed),
        typeof(PhantomBrigade.Game.UnitDeploymentInfo),
        typeof(PhantomBrigade.Game.UnitDeploymentLocation),
        typeof(PhantomBrigade.Game.UnitIdentification),
        typeof(PhantomBrigade.Game.UnitIssues),
        typeof(PhantomBrigade.Game.UnitRepaired),
        typeof(PhantomBrigade.Game.UnitSalvageable),
        typeof(PhantomBrigade.Game.UnitSalvageExempted),
        typeof(PhantomBrigade.Game.UnitTag),
        typeof(PhantomBrigade.Game.VirtualPilotGroup),
        typeof(PhantomBrigade.Game.WorkshopLevel),
        typeof(PhantomBrigade.Game.WorldGenerated),
        typeof(PhantomBrigade.Game.WorldGenerationRequired),
        typeof(PhantomBrigade.Game.WorldGenerationSeed),
        typeof(PhantomBrigade.Game.Wrecked)
    };
}
