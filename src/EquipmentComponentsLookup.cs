/// <summary>
/// Maps each equipment component to a fixed integer index, and keeps two parallel arrays,
/// componentNames and componentTypes, whose entry at that index gives the component's name string
/// and its System.Type. For example, Level is 23, componentNames[23] is "Level" and
/// componentTypes[23] is PhantomBrigade.Game.Level. The indices run without gaps from 0 to 43, so
/// TotalComponents (44) equals the length of both arrays and can size per-component storage.
/// Adding, removing or reordering a component means changing its constant, both arrays and
/// TotalComponents together, or index lookups will return another component's name or type.
/// </summary>
public static class EquipmentComponentsLookup {
    /// <summary>
    /// Index 0. Its name entry is "Destroyed" but its type entry is DestroyedComponent, so the name
    /// strings are not always the type names.
    /// </summary>
    public const int Destroyed = 0;

    public const int Id = 1;

    public const int NameInternal = 2;

    public const int DataKeyEquipmentLivery = 3;

    public const int DataKeyPartPreset = 4;

    public const int DataKeySubsystem = 5;

    public const int DataLinkEquipmentRecoil = 6;

    public const int DataLinkPartPreset = 7;

    public const int DataLinkSubsystem = 8;

    public const int DataLinkSubsystemsInPart = 9;

    public const int AcquisitionInfo = 10;

    public const int Active = 11;

    public const int BarrierLimitUnscaled = 12;

    public const int BarrierNormalized = 13;

    public const int ChargeCount = 14;

    public const int DestructionProgress = 15;

    public const int DestructionTime = 16;

    /// <summary>
    /// Subsystem (37) is followed by four related indices, 38 to 41, and each maps to its own type
    /// in PhantomBrigade.Game.
    /// </summary>
    public const int EffectivenessData = 17;

    public const int Favorite = 18;

    public const int Functional = 19;

    public const int Fused = 20;

    public const int IntegrityNormalized = 21;

    public const int InventoryAddition = 22;

    public const int Level = 23;

    public const int LevelOriginal = 24;

    public const int Part = 25;

    public const int PartBlueprint = 26;

    public const int PartParentInventory = 27;

    public const int PartParentUnit = 28;

    public const int PartStateCache = 29;

    public const int PartUsage = 30;

    public const int PrimaryActivationSubsystem = 31;

    public const int Rating = 32;

    public const int Salvageable = 33;

    public const int SalvageSelection = 34;

    public const int Serial = 35;

    public const int StatCache = 36;

    public const int Subsystem = 37;

    public const int SubsystemParentInventory = 38;

    public const int SubsystemParentPart = 39;

    public const int SubsystemParentUnit = 40;

    public const int SubsystemTargeted = 41;

    public const int TagCache = 42;

    public const int Wrecked = 43;

    /// <summary>
    /// One past the highest index, since Wrecked is 43, and not a component itself. Neither array
    /// has an entry at 44, so using this value to index them throws IndexOutOfRangeException.
    /// </summary>
    public const int TotalComponents = 44;

    /// <summary>
    /// Holds 44 entries ordered by index, so componentNames[i] names the component whose constant
    /// is i. For example, index 13 gives "BarrierNormalized".
    /// </summary>
    public static readonly string[] componentNames = new string[] {
        "Destroyed",
        "Id",
        "NameInternal",
        "DataKeyEquipmentLivery",
        "DataKeyPartPreset",
        "DataKeySubsystem",
        "DataLinkEquipmentRecoil",
        "DataLinkPartPreset",
        "DataLinkSubsystem",
        "DataLinkSubsystemsInPart",
        "AcquisitionInfo",
        "Active",
        "BarrierLimitUnscaled",
        "BarrierNormalized",
        "ChargeCount",
        "DestructionProgress",
        "DestructionTime",
        "EffectivenessData",
        "Favorite",
        "Functional",
        "Fused",
        "IntegrityNormalized",
        "InventoryAddition",
        "Level",
        "LevelOriginal",
        "Part",
        "PartBlueprint",
        "PartParentInventory",
        "PartParentUnit",
        "PartStateCache",
        "PartUsage",
        "PrimaryActivationSubsystem",
        "Rating",
        "Salvageable",
        "SalvageSelection",
        "Serial",
        "StatCache",
        "Subsystem",
        "SubsystemParentInventory",
        "SubsystemParentPart",
        "SubsystemParentUnit",
        "SubsystemTargeted",
        "TagCache",
        "Wrecked"
    };

    /// <summary>
    /// Parallel to componentNames, so the same index gives the component's type. Types come from
    /// the PhantomBrigade.Components, PhantomBrigade.Data and PhantomBrigade.Game namespaces. For
    /// example, index 6 is PhantomBrigade.Data.DataLinkEquipmentRecoil.
    /// </summary>
    public static readonly System.Type[] componentTypes = new System.Type[] {
        typeof(PhantomBrigade.Components.DestroyedComponent),
        typeof(PhantomBrigade.Components.Id),
        typeof(PhantomBrigade.Components.NameInternal),
        typeof(PhantomBrigade.Data.DataKeyEquipmentLivery),
        typeof(PhantomBrigade.Data.DataKeyPartPreset),
        typeof(PhantomBrigade.Data.DataKeySubsystem),
        typeof(PhantomBrigade.Data.DataLinkEquipmentRecoil),
        typeof(PhantomBrigade.Data.DataLinkPartPreset),
        typeof(PhantomBrigade.Data.DataLinkSubsystem),
        typeof(PhantomBrigade.Data.DataLinkSubsystemsInPart),
        typeof(PhantomBrigade.Game.AcquisitionInfo),
        typeof(PhantomBrigade.Game.Active),
        typeof(PhantomBrigade.Game.BarrierLimitUnscaled),
        typeof(PhantomBrigade.Game.BarrierNormalized),
        typeof(PhantomBrigade.Game.ChargeCount),
        typeof(PhantomBrigade.Game.DestructionProgress),
        typeof(PhantomBrigade.Game.DestructionTime),
        typeof(PhantomBrigade.Game.EffectivenessData),
        typeof(PhantomBrigade.Game.Favorite),
        typeof(PhantomBrigade.Game.Functional),
        typeof(PhantomBrigade.Game.Fused),
        typeof(PhantomBrigade.Game.IntegrityNormalized),
        typeof(PhantomBrigade.Game.InventoryAddition),
        typeof(PhantomBrigade.Game.Level),
        typeof(PhantomBrigade.Game.LevelOriginal),
        typeof(PhantomBrigade.Game.Part),
        typeof(PhantomBrigade.Game.PartBlueprint),
        typeof(PhantomBrigade.Game.PartParentInventory),
        typeof(PhantomBrigade.Game.PartParentUnit),
        typeof(PhantomBrigade.Game.PartStateCache),
        typeof(PhantomBrigade.Game.PartUsage),
        typeof(PhantomBrigade.Game.PrimaryActivationSubsystem),
        typeof(PhantomBrigade.Game.Rating),
        typeof(PhantomBrigade.Game.Salvageable),
        typeof(PhantomBrigade.Game.SalvageSelection),
        typeof(PhantomBrigade.Game.Serial),
        typeof(PhantomBrigade.Game.StatCache),
        typeof(PhantomBrigade.Game.Subsystem),
        typeof(PhantomBrigade.Game.SubsystemParentInventory),
        typeof(PhantomBrigade.Game.SubsystemParentPart),
        typeof(PhantomBrigade.Game.SubsystemParentUnit),
        typeof(PhantomBrigade.Game.SubsystemTargeted),
        typeof(PhantomBrigade.Game.TagCache),
        typeof(PhantomBrigade.Game.Wrecked)
    };
}
