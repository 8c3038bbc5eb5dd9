/// <summary>
/// Supplies ready-made Entitas matchers for the Equipment context. Each static property builds a
/// single-component AllOf matcher from its index in EquipmentComponentsLookup on first read, caches
/// it in a private static field and returns that same instance afterwards. Every cached getter runs
/// the same steps in the same order: test its field for null, build the matcher, cast it to the
/// concrete Matcher type so componentNames can be set, store it, then return the field. The AllOf
/// and AnyOf helpers at the end forward to Entitas.Matcher&lt;EquipmentEntity&gt; for compound
/// queries, building a fresh matcher on every call with no caching and no componentNames.
/// </summary>
public sealed class EquipmentMatcher {

    /// <summary>
    /// Backing caches for the properties below, one per component. Each starts null and is filled
    /// only by its own getter on first read. Nothing in this class resets them, so after that first
    /// read the same instance is returned on every later access.
    /// </summary>
    private static Entitas.IMatcher<EquipmentEntity> _matcherAcquisitionInfo;
    private static Entitas.IMatcher<EquipmentEntity> _matcherActive;
    private static Entitas.IMatcher<EquipmentEntity> _matcherBarrierLimitUnscaled;
    private static Entitas.IMatcher<EquipmentEntity> _matcherBarrierNormalized;
    private static Entitas.IMatcher<EquipmentEntity> _matcherChargeCount;
    private static Entitas.IMatcher<EquipmentEntity> _matcherDataKeyEquipmentLivery;
    private static Entitas.IMatcher<EquipmentEntity> _matcherDataKeyPartPreset;
    private static Entitas.IMatcher<EquipmentEntity> _matcherDataKeySubsystem;
    private static Entitas.IMatcher<EquipmentEntity> _matcherDataLinkEquipmentRecoil;
    private static Entitas.IMatcher<EquipmentEntity> _matcherDataLinkPartPreset;
    private static Entitas.IMatcher<EquipmentEntity> _matcherDataLinkSubsystem;
    private static Entitas.IMatcher<EquipmentEntity> _matcherDataLinkSubsystemsInPart;
    private static Entitas.IMatcher<EquipmentEntity> _matcherDestroyed;
    private static Entitas.IMatcher<EquipmentEntity> _matcherDestructionProgress;
    private static Entitas.IMatcher<EquipmentEntity> _matcherDestructionTime;
    private static Entitas.IMatcher<EquipmentEntity> _matcherEffectivenessData;
    private static Entitas.IMatcher<EquipmentEntity> _matcherFavorite;
    private static Entitas.IMatcher<EquipmentEntity> _matcherFunctional;
    private static Entitas.IMatcher<EquipmentEntity> _matcherFused;
    private static Entitas.IMatcher<EquipmentEntity> _matcherId;
    private static Entitas.IMatcher<EquipmentEntity> _matcherIntegrityNormalized;
    private static Entitas.IMatcher<EquipmentEntity> _matcherInventoryAddition;
    private static Entitas.IMatcher<EquipmentEntity> _matcherLevel;
    private static Entitas.IMatcher<EquipmentEntity> _matcherLevelOriginal;
    private static Entitas.IMatcher<EquipmentEntity> _matcherNameInternal;
    private static Entitas.IMatcher<EquipmentEntity> _matcherPartBlueprint;
    private static Entitas.IMatcher<EquipmentEntity> _matcherPart;
    private static Entitas.IMatcher<EquipmentEntity> _matcherPartParentInventory;
    private static Entitas.IMatcher<EquipmentEntity> _matcherPartParentUnit;
    private static Entitas.IMatcher<EquipmentEntity> _matcherPartStateCache;
    private static Entitas.IMatcher<EquipmentEntity> _matcherPartUsage;
    private static Entitas.IMatcher<EquipmentEntity> _matcherPrimaryActivationSubsystem;
    private static Entitas.IMatcher<EquipmentEntity> _matcherRating;
    private static Entitas.IMatcher<EquipmentEntity> _matcherSalvageSelection;
    private static Entitas.IMatcher<EquipmentEntity> _matcherSalvageable;
    private static Entitas.IMatcher<EquipmentEntity> _matcherSerial;
    private static Entitas.IMatcher<EquipmentEntity> _matcherStatCache;
    private static Entitas.IMatcher<EquipmentEntity> _matcherSubsystem;
    private static Entitas.IMatcher<EquipmentEntity> _matcherSubsystemParentInventory;
    private static Entitas.IMatcher<EquipmentEntity> _matcherSubsystemParentPart;
    private static Entitas.IMatcher<EquipmentEntity> _matcherSubsystemParentUnit;
    private static Entitas.IMatcher<EquipmentEntity> _matcherSubsystemTargeted;
    private static Entitas.IMatcher<EquipmentEntity> _matcherTagCache;
    private static Entitas.IMatcher<EquipmentEntity> _matcherWrecked;

    /// <summary>
    /// Matches entities that have the AcquisitionInfo component, whatever other components they
    /// also hold.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> AcquisitionInfo {
        get {
            // Null only before the first read; this check keeps every later read from allocating a
            // new matcher.
            if (_matcherAcquisitionInfo == null) {
                // AllOf returns the IAllOfMatcher interface, and the cast to the concrete
                // Matcher<EquipmentEntity> is what makes componentNames reachable. With a single
                // index, AllOf and AnyOf would select exactly the same entities.
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.AcquisitionInfo);
                // The names let the matcher describe itself by component name instead of by raw
                // index when it is turned into a string, for example in logs or debug views.
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                // Stored only after componentNames is assigned, so the field never holds a matcher
                // that is missing its names.
                _matcherAcquisitionInfo = matcher;
            }

            return _matcherAcquisitionInfo;
        }
    }

    /// <summary>
    /// Single-index matcher for Active. An entity that gains Active enters any group built from
    /// this matcher, and it leaves that group when Active is removed.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Active {
        get {
            if (_matcherActive == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Active);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherActive = matcher;
            }

            return _matcherActive;
        }
    }

    /// <summary>
    /// The match depends only on whether BarrierLimitUnscaled is present. The component's value
    /// plays no part, so an entity whose limit is zero still matches.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> BarrierLimitUnscaled {
        get {
            if (_matcherBarrierLimitUnscaled == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.BarrierLimitUnscaled);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherBarrierLimitUnscaled = matcher;
            }

            return _matcherBarrierLimitUnscaled;
        }
    }

    /// <summary>
    /// The first read of BarrierNormalized pays the one allocation, and every read from the second
    /// onward returns the cached instance.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> BarrierNormalized {
        get {
            if (_matcherBarrierNormalized == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.BarrierNormalized);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherBarrierNormalized = matcher;
            }

            return _matcherBarrierNormalized;
        }
    }

    /// <summary>
    /// Presence-only match on ChargeCount, whatever value the component carries. To require
    /// ChargeCount together with another component, pass both properties to the AllOf helper
    /// instead of editing this getter.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> ChargeCount {
        get {
            if (_matcherChargeCount == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.ChargeCount);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherChargeCount = matcher;
            }

            return _matcherChargeCount;
        }
    }

    /// <summary>
    /// Cached matcher for DataKeyEquipmentLivery. Combine it with other properties through the
    /// AllOf or AnyOf helpers at the end of this class to query several components at once.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> DataKeyEquipmentLivery {
        get {
            if (_matcherDataKeyEquipmentLivery == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.DataKeyEquipmentLivery);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherDataKeyEquipmentLivery = matcher;
            }

            return _matcherDataKeyEquipmentLivery;
        }
    }

    /// <summary>
    /// The index comes from EquipmentComponentsLookup, so this matcher selects whatever component
    /// the lookup assigns to DataKeyPartPreset.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> DataKeyPartPreset {
        get {
            if (_matcherDataKeyPartPreset == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.DataKeyPartPreset);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherDataKeyPartPreset = matcher;
            }

            return _matcherDataKeyPartPreset;
        }
    }

    /// <summary>
    /// The null check is the only guard in this getter, and nothing outside this property writes
    /// _matcherDataKeySubsystem.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> DataKeySubsystem {
        get {
            if (_matcherDataKeySubsystem == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.DataKeySubsystem);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherDataKeySubsystem = matcher;
            }

            return _matcherDataKeySubsystem;
        }
    }

    /// <summary>
    /// An entity that lacks DataLinkEquipmentRecoil is excluded, even if it holds every other
    /// equipment component.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> DataLinkEquipmentRecoil {
        get {
            if (_matcherDataLinkEquipmentRecoil == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.DataLinkEquipmentRecoil);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherDataLinkEquipmentRecoil = matcher;
            }

            return _matcherDataLinkEquipmentRecoil;
        }
    }

    /// <summary>
    /// Built from one index, so a group created from this matcher tracks exactly those entities
    /// that have DataLinkPartPreset at any given moment.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> DataLinkPartPreset {
        get {
            if (_matcherDataLinkPartPreset == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.DataLinkPartPreset);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherDataLinkPartPreset = matcher;
            }

            return _matcherDataLinkPartPreset;
        }
    }

    /// <summary>
    /// Cached single-component matcher for DataLinkSubsystem. Repeated reads hand back one instance
    /// instead of allocating a new one each time.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> DataLinkSubsystem {
        get {
            if (_matcherDataLinkSubsystem == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.DataLinkSubsystem);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherDataLinkSubsystem = matcher;
            }

            return _matcherDataLinkSubsystem;
        }
    }

    /// <summary>
    /// Matches on the presence of DataLinkSubsystemsInPart alone. Other components on the entity
    /// neither add to the match nor prevent it.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> DataLinkSubsystemsInPart {
        get {
            if (_matcherDataLinkSubsystemsInPart == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.DataLinkSubsystemsInPart);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherDataLinkSubsystemsInPart = matcher;
            }

            return _matcherDataLinkSubsystemsInPart;
        }
    }

    /// <summary>
    /// Cached matcher for Destroyed. Passing it with Part to the AllOf helper narrows the result to
    /// entities that hold both components.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Destroyed {
        get {
            if (_matcherDestroyed == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Destroyed);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherDestroyed = matcher;
            }

            return _matcherDestroyed;
        }
    }

    /// <summary>
    /// Same lazy pattern as the getters above; an entity with DestructionProgress matches whatever
    /// its value, including zero.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> DestructionProgress {
        get {
            if (_matcherDestructionProgress == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.DestructionProgress);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherDestructionProgress = matcher;
            }

            return _matcherDestructionProgress;
        }
    }

    /// <summary>
    /// Single-index matcher for DestructionTime. Both the index and the names array are read from
    /// EquipmentComponentsLookup on the first read only.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> DestructionTime {
        get {
            if (_matcherDestructionTime == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.DestructionTime);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherDestructionTime = matcher;
            }

            return _matcherDestructionTime;
        }
    }

    /// <summary>
    /// Matches entities that have EffectivenessData. As with every getter here, the componentNames
    /// on the cached matcher are set once and never replaced by this class.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> EffectivenessData {
        get {
            if (_matcherEffectivenessData == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.EffectivenessData);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherEffectivenessData = matcher;
            }

            return _matcherEffectivenessData;
        }
    }

    /// <summary>
    /// Matcher for Favorite. Giving it to AnyOf together with Salvageable selects entities that
    /// hold either component or both.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Favorite {
        get {
            if (_matcherFavorite == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Favorite);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherFavorite = matcher;
            }

            return _matcherFavorite;
        }
    }

    /// <summary>
    /// Cached matcher for Functional; it is assigned to its field before being returned, so the
    /// second read skips the construction block.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Functional {
        get {
            if (_matcherFunctional == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Functional);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherFunctional = matcher;
            }

            return _matcherFunctional;
        }
    }

    /// <summary>
    /// Single-component matcher for Fused. For entities that have Fused and lack some other
    /// component, use the returned matcher from the AllOf helper and chain NoneOf on it.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Fused {
        get {
            if (_matcherFused == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Fused);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherFused = matcher;
            }

            return _matcherFused;
        }
    }

    /// <summary>
    /// Matches every entity carrying the Id component. Nothing here checks whether two entities
    /// hold equal Id values.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Id {
        get {
            if (_matcherId == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Id);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherId = matcher;
            }

            return _matcherId;
        }
    }

    /// <summary>
    /// Presence test on IntegrityNormalized only. The stored number, whether at the bottom or the
    /// top of its range, does not affect the match.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> IntegrityNormalized {
        get {
            if (_matcherIntegrityNormalized == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.IntegrityNormalized);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherIntegrityNormalized = matcher;
            }

            return _matcherIntegrityNormalized;
        }
    }

    /// <summary>
    /// Cached matcher for InventoryAddition; a group built from it reacts as this component is
    /// added to or removed from entities.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> InventoryAddition {
        get {
            if (_matcherInventoryAddition == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.InventoryAddition);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherInventoryAddition = matcher;
            }

            return _matcherInventoryAddition;
        }
    }

    /// <summary>
    /// Matcher for Level. An entity holding both Level and LevelOriginal matches this one and the
    /// next one independently.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Level {
        get {
            if (_matcherLevel == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Level);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherLevel = matcher;
            }

            return _matcherLevel;
        }
    }

    /// <summary>
    /// Single-index matcher for LevelOriginal. Pair it with Level through the AllOf helper to
    /// select only entities that hold both.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> LevelOriginal {
        get {
            if (_matcherLevelOriginal == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.LevelOriginal);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherLevelOriginal = matcher;
            }

            return _matcherLevelOriginal;
        }
    }

    /// <summary>
    /// Cached matcher for NameInternal; an entity matches whatever string the component holds.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> NameInternal {
        get {
            if (_matcherNameInternal == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.NameInternal);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherNameInternal = matcher;
            }

            return _matcherNameInternal;
        }
    }

    /// <summary>
    /// Matches entities with PartBlueprint. This component is separate from Part, so each has its
    /// own matcher and its own cache field.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> PartBlueprint {
        get {
            if (_matcherPartBlueprint == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.PartBlueprint);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherPartBlueprint = matcher;
            }

            return _matcherPartBlueprint;
        }
    }

    /// <summary>
    /// Matcher for the Part component itself. AllOf(Part, Wrecked) through the helper keeps only
    /// entities that have both components.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Part {
        get {
            if (_matcherPart == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Part);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherPart = matcher;
            }

            return _matcherPart;
        }
    }

    /// <summary>
    /// Matches entities that hold PartParentInventory. An entity that also holds PartParentUnit
    /// matches this one and that one alike.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> PartParentInventory {
        get {
            if (_matcherPartParentInventory == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.PartParentInventory);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherPartParentInventory = matcher;
            }

            return _matcherPartParentInventory;
        }
    }

    /// <summary>
    /// Cached matcher for PartParentUnit. Combine it with PartParentInventory through AnyOf to
    /// catch either one.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> PartParentUnit {
        get {
            if (_matcherPartParentUnit == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.PartParentUnit);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherPartParentUnit = matcher;
            }

            return _matcherPartParentUnit;
        }
    }

    /// <summary>
    /// Presence-only matcher for PartStateCache, created once and then reused.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> PartStateCache {
        get {
            if (_matcherPartStateCache == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.PartStateCache);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherPartStateCache = matcher;
            }

            return _matcherPartStateCache;
        }
    }

    /// <summary>
    /// Matcher for PartUsage. Like every property here, it puts no condition on the component's
    /// contents.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> PartUsage {
        get {
            if (_matcherPartUsage == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.PartUsage);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherPartUsage = matcher;
            }

            return _matcherPartUsage;
        }
    }

    /// <summary>
    /// Matches entities carrying PrimaryActivationSubsystem. Its index is separate from
    /// Subsystem's, so the two matchers select independently.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> PrimaryActivationSubsystem {
        get {
            if (_matcherPrimaryActivationSubsystem == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.PrimaryActivationSubsystem);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherPrimaryActivationSubsystem = matcher;
            }

            return _matcherPrimaryActivationSubsystem;
        }
    }

    /// <summary>
    /// Cached matcher for Rating; the value carried by the component is never compared.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Rating {
        get {
            if (_matcherRating == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Rating);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherRating = matcher;
            }

            return _matcherRating;
        }
    }

    /// <summary>
    /// Single-index matcher for SalvageSelection. Use AllOf with Salvageable to require both
    /// components on the same entity.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> SalvageSelection {
        get {
            if (_matcherSalvageSelection == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.SalvageSelection);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherSalvageSelection = matcher;
            }

            return _matcherSalvageSelection;
        }
    }

    /// <summary>
    /// Matches entities with Salvageable, built once from the lookup index and then returned
    /// unchanged.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Salvageable {
        get {
            if (_matcherSalvageable == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Salvageable);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherSalvageable = matcher;
            }

            return _matcherSalvageable;
        }
    }

    /// <summary>
    /// Matcher for Serial. Two entities with the same serial value both match, since only presence
    /// is checked.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Serial {
        get {
            if (_matcherSerial == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Serial);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherSerial = matcher;
            }

            return _matcherSerial;
        }
    }

    /// <summary>
    /// Cached matcher for StatCache. Its first read also attaches componentNames for readable
    /// output.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> StatCache {
        get {
            if (_matcherStatCache == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.StatCache);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherStatCache = matcher;
            }

            return _matcherStatCache;
        }
    }

    /// <summary>
    /// Matches entities holding the Subsystem component, whatever parent components they carry
    /// alongside it.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Subsystem {
        get {
            if (_matcherSubsystem == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Subsystem);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherSubsystem = matcher;
            }

            return _matcherSubsystem;
        }
    }

    /// <summary>
    /// Matcher for SubsystemParentInventory; it is one of the three SubsystemParent matchers, and
    /// each has its own index.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> SubsystemParentInventory {
        get {
            if (_matcherSubsystemParentInventory == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.SubsystemParentInventory);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherSubsystemParentInventory = matcher;
            }

            return _matcherSubsystemParentInventory;
        }
    }

    /// <summary>
    /// Single-index matcher for SubsystemParentPart. Use AnyOf with the other SubsystemParent
    /// matchers to select entities that have any of them.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> SubsystemParentPart {
        get {
            if (_matcherSubsystemParentPart == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.SubsystemParentPart);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherSubsystemParentPart = matcher;
            }

            return _matcherSubsystemParentPart;
        }
    }

    /// <summary>
    /// Cached matcher for SubsystemParentUnit. It is built the same way as its two siblings above
    /// and does not depend on them.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> SubsystemParentUnit {
        get {
            if (_matcherSubsystemParentUnit == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.SubsystemParentUnit);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherSubsystemParentUnit = matcher;
            }

            return _matcherSubsystemParentUnit;
        }
    }

    /// <summary>
    /// Matches entities with SubsystemTargeted; a group built from it shrinks as soon as the
    /// component is removed.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> SubsystemTargeted {
        get {
            if (_matcherSubsystemTargeted == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.SubsystemTargeted);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherSubsystemTargeted = matcher;
            }

            return _matcherSubsystemTargeted;
        }
    }

    /// <summary>
    /// Matcher for TagCache. Only presence is tested, so a cache holding no entries still matches.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> TagCache {
        get {
            if (_matcherTagCache == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.TagCache);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherTagCache = matcher;
            }

            return _matcherTagCache;
        }
    }

    /// <summary>
    /// Matcher for Wrecked, the last of the cached single-component properties. New components need
    /// a new field and getter following the same steps.
    /// </summary>
    public static Entitas.IMatcher<EquipmentEntity> Wrecked {
        get {
            if (_matcherWrecked == null) {
                var matcher = (Entitas.Matcher<EquipmentEntity>)Entitas.Matcher<EquipmentEntity>.AllOf(EquipmentComponentsLookup.Wrecked);
                matcher.componentNames = EquipmentComponentsLookup.componentNames;
                _matcherWrecked = matcher;
            }

            return _matcherWrecked;
        }
    }

    /// <summary>
    /// Builds a new all-of matcher from raw component indices on every call, with no caching and no
    /// componentNames. For example, AllOf(EquipmentComponentsLookup.Part,
    /// EquipmentComponentsLookup.Wrecked) matches only entities that hold both.
    /// </summary>
    public static Entitas.IAllOfMatcher<EquipmentEntity> AllOf(params int[] indices) {
        return Entitas.Matcher<EquipmentEntity>.AllOf(indices);
    }

    /// <summary>
    /// Combines the indices of the given matchers into one all-of matcher, so
    /// AllOf(EquipmentMatcher.Part, EquipmentMatcher.Favorite) requires both components. The result
    /// can be narrowed further with AnyOf or NoneOf.
    /// </summary>
    public static Entitas.IAllOfMatcher<EquipmentEntity> AllOf(params Entitas.IMatcher<EquipmentEntity>[] matchers) {
        return Entitas.Matcher<EquipmentEntity>.AllOf(matchers);
    }

    /// <summary>
    /// Matches entities holding at least one of the given components. Passing the Salvageable and
    /// Wrecked indices selects entities that have either one or both.
    /// </summary>
    public static Entitas.IAnyOfMatcher<EquipmentEntity> AnyOf(params int[] indices) {
        return Entitas.Matcher<EquipmentEntity>.AnyOf(indices);
    }

    /// <summary>
    /// Merges the indices of the given matchers into a fresh any-of matcher on every call. The
    /// returned IAnyOfMatcher can still take a NoneOf clause to exclude components.
    /// </summary>
    public static Entitas.IAnyOfMatcher<EquipmentEntity> AnyOf(params Entitas.IMatcher<EquipmentEntity>[] matchers) {
        return Entitas.Matcher<EquipmentEntity>.AnyOf(matchers);
    }
}
