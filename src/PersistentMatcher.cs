/// <summary>
/// Hands out Entitas matchers over PersistentEntity: one cached single-component matcher per index
/// in PersistentComponentsLookup, plus factories for composite matchers. Each static property tests
/// its own private backing field. On the first read it builds an AllOf matcher for its one index,
/// attaches the lookup's shared component-name array so the matcher can print names rather than
/// numbers, then stores and returns it. Later reads return that same instance. The backing fields
/// and the lookup are the only shared state, and no code in the class clears a field. The four
/// AllOf and AnyOf methods at the end build a new matcher on each call.
/// </summary>
public sealed class PersistentMatcher
{
    /// <summary>
    /// Lazily filled caches, one per property below. Null means the matcher for that component has
    /// not been built yet. Once set, a field keeps the same instance from then on, since nothing in
    /// the class assigns null back.
    /// </summary>
    private static Entitas.IMatcher<PersistentEntity> _matcherAccessStatus;
    private static Entitas.IMatcher<PersistentEntity> _matcherAsset;
    private static Entitas.IMatcher<PersistentEntity> _matcherBaseProvinceLevel;
    private static Entitas.IMatcher<PersistentEntity> _matcherBatteryLastUsed;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatAdversaryLink;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatAreaKey;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatInProgress;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatIncoming;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatLevelLast;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatLoading;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatOutcomeAINotification;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatOutcomeProcessing;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatParticipant;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatParticipantIndirect;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatRequest;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatResolved;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatScenarioKey;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatScenarioStateCallsDelayed;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatScenarioStateRewardsDelayed;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatSetupData;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatSiteLink;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatStats;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatStatsShared;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatUnitLevel;
    private static Entitas.IMatcher<PersistentEntity> _matcherCombatUnits;
    private static Entitas.IMatcher<PersistentEntity> _matcherContextLinkCombat;
    private static Entitas.IMatcher<PersistentEntity> _matcherContextLinkOverworld;
    private static Entitas.IMatcher<PersistentEntity> _matcherCustomMemory;
    private static Entitas.IMatcher<PersistentEntity> _matcherDataKeyEquipmentLivery;
    private static Entitas.IMatcher<PersistentEntity> _matcherDataKeySave;
    private static Entitas.IMatcher<PersistentEntity> _matcherDataKeyUnitBlueprint;
    private static Entitas.IMatcher<PersistentEntity> _matcherDataKeyUnitClass;
    private static Entitas.IMatcher<PersistentEntity> _matcherDataKeyUnitGroup;
    private static Entitas.IMatcher<PersistentEntity> _matcherDataKeyUnitPreset;
    private static Entitas.IMatcher<PersistentEntity> _matcherDataLinkUnitBlueprint;
    private static Entitas.IMatcher<PersistentEntity> _matcherDataLinkUnitHitTable;
    private static Entitas.IMatcher<PersistentEntity> _matcherDeceased;
    private static Entitas.IMatcher<PersistentEntity> _matcherDestroyed;
    private static Entitas.IMatcher<PersistentEntity> _matcherDisposableOutsideCombat;
    private static Entitas.IMatcher<PersistentEntity> _matcherDisposableOutsideCutscene;
    private static Entitas.IMatcher<PersistentEntity> _matcherEjected;
    private static Entitas.IMatcher<PersistentEntity> _matcherEntityLinkOverworldParent;
    private static Entitas.IMatcher<PersistentEntity> _matcherEntityLinkPersistentParent;
    private static Entitas.IMatcher<PersistentEntity> _matcherEntityLinkPilot;
    private static Entitas.IMatcher<PersistentEntity> _matcherEquipmentInventory;
    private static Entitas.IMatcher<PersistentEntity> _matcherEventMemory;
    private static Entitas.IMatcher<PersistentEntity> _matcherFactionBranch;
    private static Entitas.IMatcher<PersistentEntity> _matcherFaction;
    private static Entitas.IMatcher<PersistentEntity> _matcherFeatureFlagChange;
    private static Entitas.IMatcher<PersistentEntity> _matcherFunctional;
    private static Entitas.IMatcher<PersistentEntity> _matcherHidden;
    private static Entitas.IMatcher<PersistentEntity> _matcherHopeOnDefeat;
    private static Entitas.IMatcher<PersistentEntity> _matcherId;
    private static Entitas.IMatcher<PersistentEntity> _matcherInventoryLiveries;
    private static Entitas.IMatcher<PersistentEntity> _matcherInventoryResources;
    private static Entitas.IMatcher<PersistentEntity> _matcherInventoryWorkshopCharges;
    private static Entitas.IMatcher<PersistentEntity> _matcherKnockedOut;
    private static Entitas.IMatcher<PersistentEntity> _matcherMovementSpeedOverride;
    private static Entitas.IMatcher<PersistentEntity> _matcherNameInternal;
    private static Entitas.IMatcher<PersistentEntity> _matcherOverworldTag;
    private static Entitas.IMatcher<PersistentEntity> _matcherPartStateCache;
    private static Entitas.IMatcher<PersistentEntity> _matcherPersistentAnyAssetListener;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotAppearance;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotAppearanceRender;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotBio;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotConcussionInputs;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotHealth;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotIdentification;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotIssues;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotOrigin;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotPersonality;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotStats;
    private static Entitas.IMatcher<PersistentEntity> _matcherPilotTag;
    private static Entitas.IMatcher<PersistentEntity> _matcherPlayerBase;
    private static Entitas.IMatcher<PersistentEntity> _matcherPlayerCombatReadinessChecked;
    private static Entitas.IMatcher<PersistentEntity> _matcherPlayerCombatReady;
    private static Entitas.IMatcher<PersistentEntity> _matcherPlayerCombatStats;
    private static Entitas.IMatcher<PersistentEntity> _matcherProvinceOfOrigin;
    private static Entitas.IMatcher<PersistentEntity> _matcherProvinceTag;
    private static Entitas.IMatcher<PersistentEntity> _matcherRenown;
    private static Entitas.IMatcher<PersistentEntity> _matcherRepairStatus;
    private static Entitas.IMatcher<PersistentEntity> _matcherSalvageUnitFrame;
    private static Entitas.IMatcher<PersistentEntity> _matcherSquadComposition;
    private static Entitas.IMatcher<PersistentEntity> _matcherStatCacheUnit;
    private static Entitas.IMatcher<PersistentEntity> _matcherStatMultipliers;
    private static Entitas.IMatcher<PersistentEntity> _matcherTagCache;
    private static Entitas.IMatcher<PersistentEntity> _matcherThreatRatingBase;
    private static Entitas.IMatcher<PersistentEntity> _matcherThreatRatingEscalated;
    private static Entitas.IMatcher<PersistentEntity> _matcherTimeStamps;
    private static Entitas.IMatcher<PersistentEntity> _matcherTutorialsActivated;
    private static Entitas.IMatcher<PersistentEntity> _matcherTutorialsAllowed;
    private static Entitas.IMatcher<PersistentEntity> _matcherUnitBarrierRepairCharges;
    private static Entitas.IMatcher<PersistentEntity> _matcherUnitDeployed;
    private static Entitas.IMatcher<PersistentEntity> _matcherUnitDeploymentInfo;
    private static Entitas.IMatcher<PersistentEntity> _matcherUnitDeploymentLocation;
    private static Entitas.IMatcher<PersistentEntity> _matcherUnitIdentification;
    private static Entitas.IMatcher<PersistentEntity> _matcherUnitIssues;
    private static Entitas.IMatcher<PersistentEntity> _matcherUnitRepaired;
    private static Entitas.IMatcher<PersistentEntity> _matcherUnitSalvageExempted;
    private static Entitas.IMatcher<PersistentEntity> _matcherUnitSalvageable;
    private static Entitas.IMatcher<PersistentEntity> _matcherUnitTag;
    private static Entitas.IMatcher<PersistentEntity> _matcherVirtualPilotGroup;
    private static Entitas.IMatcher<PersistentEntity> _matcherWorkshopLevel;
    private static Entitas.IMatcher<PersistentEntity> _matcherWorldGenerated;
    private static Entitas.IMatcher<PersistentEntity> _matcherWorldGenerationRequired;
    private static Entitas.IMatcher<PersistentEntity> _matcherWorldGenerationSeed;
    private static Entitas.IMatcher<PersistentEntity> _matcherWrecked;
    public static Entitas.IMatcher<PersistentEntity> AccessStatus {
        get {
            // The null test is the only sign of "not built yet", so the first read pays for the
            // allocation and later reads are just a field load and a return.
            if (_matcherAccessStatus == null)
            {
                // AllOf with a single index yields a matcher that accepts any entity holding the
                // component at PersistentComponentsLookup.AccessStatus, whatever else it carries.
                // The cast to the concrete Matcher class is needed because componentNames is
                // reached there, not through the returned interface.
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.AccessStatus);
                // The names are set before the matcher is stored in the field, so the cached
                // instance already lists component names in its text form. The field refers to the
                // lookup's array itself, so the array is shared, not copied.
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                // Storing the configured matcher here makes it the instance that every later read
                // returns, which lets callers hold it or compare it by reference.
                _matcherAccessStatus = matcher;
            }

            // Returns the cached matcher; for a lookup value n, its indices are the one-element
            // array {n}.
            return _matcherAccessStatus;
        }
    }

    /// <summary>
    /// The matcher tests presence only: the values stored in the Asset component play no part in
    /// whether an entity matches.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> Asset {
        get {
            if (_matcherAsset == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.Asset);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherAsset = matcher;
            }

            return _matcherAsset;
        }
    }

    /// <summary>
    /// Built from PersistentComponentsLookup.BaseProvinceLevel. A Matcher object holds no entities
    /// itself, so sharing this one instance among callers costs nothing after the first allocation.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> BaseProvinceLevel {
        get {
            if (_matcherBaseProvinceLevel == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.BaseProvinceLevel);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherBaseProvinceLevel = matcher;
            }

            return _matcherBaseProvinceLevel;
        }
    }

    /// <summary>
    /// Combines with others through the factories below. For example,
    /// PersistentMatcher.AllOf(PersistentMatcher.BatteryLastUsed, PersistentMatcher.Id) accepts
    /// only entities that carry both components.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> BatteryLastUsed {
        get {
            if (_matcherBatteryLastUsed == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.BatteryLastUsed);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherBatteryLastUsed = matcher;
            }

            return _matcherBatteryLastUsed;
        }
    }

    /// <summary>
    /// The first read writes _matcherCombatAdversaryLink, and each later read skips the build
    /// block, so the returned object is identical across calls.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatAdversaryLink {
        get {
            if (_matcherCombatAdversaryLink == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatAdversaryLink);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatAdversaryLink = matcher;
            }

            return _matcherCombatAdversaryLink;
        }
    }

    /// <summary>
    /// The index comes from PersistentComponentsLookup.CombatAreaKey. Adding that component to an
    /// entity makes it satisfy this matcher; removing the component makes the entity stop
    /// satisfying it.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatAreaKey {
        get {
            if (_matcherCombatAreaKey == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatAreaKey);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatAreaKey = matcher;
            }

            return _matcherCombatAreaKey;
        }
    }

    /// <summary>
    /// The names come from PersistentComponentsLookup.componentNames, which Entitas reads by
    /// component index, so the matcher can print the name that belongs to its single index.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatInProgress {
        get {
            if (_matcherCombatInProgress == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatInProgress);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatInProgress = matcher;
            }

            return _matcherCombatInProgress;
        }
    }

    /// <summary>
    /// Presence test on the component at PersistentComponentsLookup.CombatIncoming. Excluding this
    /// component instead, as in an AllOf(...).NoneOf(PersistentComponentsLookup.CombatIncoming)
    /// chain, goes through the factory methods below.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatIncoming {
        get {
            if (_matcherCombatIncoming == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatIncoming);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatIncoming = matcher;
            }

            return _matcherCombatIncoming;
        }
    }

    /// <summary>
    /// Like its neighbours, this getter both creates and caches, so reading it changes the backing
    /// field only the first time.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatLevelLast {
        get {
            if (_matcherCombatLevelLast == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatLevelLast);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatLevelLast = matcher;
            }

            return _matcherCombatLevelLast;
        }
    }

    /// <summary>
    /// Returns the IMatcher interface, not the concrete type, so callers see only the matching
    /// contract while the configured componentNames stays on the object behind it.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatLoading {
        get {
            if (_matcherCombatLoading == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatLoading);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatLoading = matcher;
            }

            return _matcherCombatLoading;
        }
    }

    /// <summary>
    /// An entity joins any Entitas group created from this matcher once it holds the
    /// PersistentComponentsLookup.CombatOutcomeAINotification component.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatOutcomeAINotification {
        get {
            if (_matcherCombatOutcomeAINotification == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatOutcomeAINotification);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatOutcomeAINotification = matcher;
            }

            return _matcherCombatOutcomeAINotification;
        }
    }

    /// <summary>
    /// Built once from PersistentComponentsLookup.CombatOutcomeProcessing. After the first build,
    /// code that compares this property with an earlier read of it gets the same reference.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatOutcomeProcessing {
        get {
            if (_matcherCombatOutcomeProcessing == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatOutcomeProcessing);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatOutcomeProcessing = matcher;
            }

            return _matcherCombatOutcomeProcessing;
        }
    }

    /// <summary>
    /// A single-index AllOf and a single-index AnyOf accept the same entities, so using AllOf here
    /// does not narrow the set beyond "holds this component".
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatParticipant {
        get {
            if (_matcherCombatParticipant == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatParticipant);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatParticipant = matcher;
            }

            return _matcherCombatParticipant;
        }
    }

    /// <summary>
    /// Separate from CombatParticipant: each matcher tests only its own index, so an entity holding
    /// only one of the two components matches only that component's matcher.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatParticipantIndirect {
        get {
            if (_matcherCombatParticipantIndirect == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatParticipantIndirect);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatParticipantIndirect = matcher;
            }

            return _matcherCombatParticipantIndirect;
        }
    }

    /// <summary>
    /// Cached in _matcherCombatRequest. Because the field is static, every context of
    /// PersistentEntity reads the same instance rather than one per context.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatRequest {
        get {
            if (_matcherCombatRequest == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatRequest);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatRequest = matcher;
            }

            return _matcherCombatRequest;
        }
    }

    /// <summary>
    /// Example pairing: PersistentMatcher.AnyOf(PersistentMatcher.CombatResolved,
    /// PersistentMatcher.CombatRequest) accepts an entity that holds either component or both.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatResolved {
        get {
            if (_matcherCombatResolved == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatResolved);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatResolved = matcher;
            }

            return _matcherCombatResolved;
        }
    }

    /// <summary>
    /// PersistentComponentsLookup.CombatScenarioKey becomes the matcher's only required index; no
    /// excluded or optional indices are set on these cached matchers.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatScenarioKey {
        get {
            if (_matcherCombatScenarioKey == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatScenarioKey);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatScenarioKey = matcher;
            }

            return _matcherCombatScenarioKey;
        }
    }

    /// <summary>
    /// Follows the same check, build, name, store and return order as the AccessStatus getter; only
    /// the lookup member and the backing field differ.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatScenarioStateCallsDelayed {
        get {
            if (_matcherCombatScenarioStateCallsDelayed == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatScenarioStateCallsDelayed);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatScenarioStateCallsDelayed = matcher;
            }

            return _matcherCombatScenarioStateCallsDelayed;
        }
    }

    /// <summary>
    /// Matches on PersistentComponentsLookup.CombatScenarioStateRewardsDelayed alone, independent
    /// of CombatScenarioStateCallsDelayed, so an entity may satisfy either, both or neither.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatScenarioStateRewardsDelayed {
        get {
            if (_matcherCombatScenarioStateRewardsDelayed == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatScenarioStateRewardsDelayed);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatScenarioStateRewardsDelayed = matcher;
            }

            return _matcherCombatScenarioStateRewardsDelayed;
        }
    }

    /// <summary>
    /// The component's fields do not affect matching: a default-valued component counts the same as
    /// a filled one, as long as it is present.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatSetupData {
        get {
            if (_matcherCombatSetupData == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatSetupData);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatSetupData = matcher;
            }

            return _matcherCombatSetupData;
        }
    }

    /// <summary>
    /// Cannot return null once the build block has run, because the first read assigns the cast
    /// AllOf result before returning and later reads find the field set.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatSiteLink {
        get {
            if (_matcherCombatSiteLink == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatSiteLink);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatSiteLink = matcher;
            }

            return _matcherCombatSiteLink;
        }
    }

    /// <summary>
    /// Built for PersistentComponentsLookup.CombatStats. The matcher's text output shows the
    /// component's name from the shared array rather than its bare index.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatStats {
        get {
            if (_matcherCombatStats == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatStats);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatStats = matcher;
            }

            return _matcherCombatStats;
        }
    }

    /// <summary>
    /// A cache distinct from CombatStats. The two matchers hold different indices, so an entity
    /// carrying both components satisfies each of them separately.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatStatsShared {
        get {
            if (_matcherCombatStatsShared == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatStatsShared);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatStatsShared = matcher;
            }

            return _matcherCombatStatsShared;
        }
    }

    /// <summary>
    /// The first read costs one AllOf call and the names assignment; nothing is recomputed on later
    /// reads.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatUnitLevel {
        get {
            if (_matcherCombatUnitLevel == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatUnitLevel);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatUnitLevel = matcher;
            }

            return _matcherCombatUnitLevel;
        }
    }

    /// <summary>
    /// Can seed a compound query. For example,
    /// PersistentMatcher.AllOf(PersistentMatcher.CombatUnits, PersistentMatcher.CombatSiteLink)
    /// requires both components on one entity.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CombatUnits {
        get {
            if (_matcherCombatUnits == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CombatUnits);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCombatUnits = matcher;
            }

            return _matcherCombatUnits;
        }
    }

    /// <summary>
    /// Keyed to PersistentComponentsLookup.ContextLinkCombat. Matching needs nothing but the
    /// entity's component set, so it is decided without reading component data.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> ContextLinkCombat {
        get {
            if (_matcherContextLinkCombat == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.ContextLinkCombat);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherContextLinkCombat = matcher;
            }

            return _matcherContextLinkCombat;
        }
    }

    /// <summary>
    /// Has its own index and field. PersistentMatcher.AnyOf(PersistentMatcher.ContextLinkCombat,
    /// PersistentMatcher.ContextLinkOverworld) would accept an entity that carries at least one of
    /// the two components.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> ContextLinkOverworld {
        get {
            if (_matcherContextLinkOverworld == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.ContextLinkOverworld);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherContextLinkOverworld = matcher;
            }

            return _matcherContextLinkOverworld;
        }
    }

    /// <summary>
    /// Built lazily, so a run that never reads this property never allocates its matcher.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> CustomMemory {
        get {
            if (_matcherCustomMemory == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.CustomMemory);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherCustomMemory = matcher;
            }

            return _matcherCustomMemory;
        }
    }

    /// <summary>
    /// Each DataKey matcher has its own field and index, so building one leaves the others null
    /// until they are read.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> DataKeyEquipmentLivery {
        get {
            if (_matcherDataKeyEquipmentLivery == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.DataKeyEquipmentLivery);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDataKeyEquipmentLivery = matcher;
            }

            return _matcherDataKeyEquipmentLivery;
        }
    }

    /// <summary>
    /// PersistentComponentsLookup.DataKeySave supplies the index. The cached instance then stays
    /// the same object wherever code stores matchers in collections.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> DataKeySave {
        get {
            if (_matcherDataKeySave == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.DataKeySave);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDataKeySave = matcher;
            }

            return _matcherDataKeySave;
        }
    }

    /// <summary>
    /// Differs from DataLinkUnitBlueprint by its index alone, so the two matchers accept different
    /// entity sets unless an entity holds both components.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> DataKeyUnitBlueprint {
        get {
            if (_matcherDataKeyUnitBlueprint == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.DataKeyUnitBlueprint);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDataKeyUnitBlueprint = matcher;
            }

            return _matcherDataKeyUnitBlueprint;
        }
    }

    /// <summary>
    /// The first access assigns _matcherDataKeyUnitClass. A later access that finds the field set
    /// returns at once, without reading PersistentComponentsLookup again.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> DataKeyUnitClass {
        get {
            if (_matcherDataKeyUnitClass == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.DataKeyUnitClass);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDataKeyUnitClass = matcher;
            }

            return _matcherDataKeyUnitClass;
        }
    }

    /// <summary>
    /// Requires one component by index. Entities with extra components still match, since AllOf
    /// checks only for the listed indices.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> DataKeyUnitGroup {
        get {
            if (_matcherDataKeyUnitGroup == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.DataKeyUnitGroup);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDataKeyUnitGroup = matcher;
            }

            return _matcherDataKeyUnitGroup;
        }
    }

    /// <summary>
    /// Joined with DataKeyUnitClass in PersistentMatcher.AllOf(PersistentMatcher.DataKeyUnitPreset,
    /// PersistentMatcher.DataKeyUnitClass), it accepts an entity only if it carries both
    /// components; carrying one is not enough.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> DataKeyUnitPreset {
        get {
            if (_matcherDataKeyUnitPreset == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.DataKeyUnitPreset);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDataKeyUnitPreset = matcher;
            }

            return _matcherDataKeyUnitPreset;
        }
    }

    /// <summary>
    /// The index is taken from PersistentComponentsLookup.DataLinkUnitBlueprint on the first read,
    /// and the resulting matcher is reused by every later query built from this property.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> DataLinkUnitBlueprint {
        get {
            if (_matcherDataLinkUnitBlueprint == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.DataLinkUnitBlueprint);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDataLinkUnitBlueprint = matcher;
            }

            return _matcherDataLinkUnitBlueprint;
        }
    }

    /// <summary>
    /// The componentNames assignment matters only for readable output. Matching works from the
    /// index, so a matcher without names would accept the same entities.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> DataLinkUnitHitTable {
        get {
            if (_matcherDataLinkUnitHitTable == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.DataLinkUnitHitTable);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDataLinkUnitHitTable = matcher;
            }

            return _matcherDataLinkUnitHitTable;
        }
    }

    /// <summary>
    /// Presence-only test for PersistentComponentsLookup.Deceased. Adding the component again after
    /// it was removed brings the entity back into groups built from this matcher.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> Deceased {
        get {
            if (_matcherDeceased == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.Deceased);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDeceased = matcher;
            }

            return _matcherDeceased;
        }
    }

    /// <summary>
    /// Can serve as an exclusion through NoneOf on a composite. For example,
    /// AllOf(PersistentMatcher.UnitTag).NoneOf(PersistentMatcher.Destroyed) keeps entities that
    /// carry UnitTag but not Destroyed.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> Destroyed {
        get {
            if (_matcherDestroyed == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.Destroyed);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDestroyed = matcher;
            }

            return _matcherDestroyed;
        }
    }

    /// <summary>
    /// A static getter with no parameters, so the same matcher is handed out no matter which system
    /// or context asks.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> DisposableOutsideCombat {
        get {
            if (_matcherDisposableOutsideCombat == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.DisposableOutsideCombat);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDisposableOutsideCombat = matcher;
            }

            return _matcherDisposableOutsideCombat;
        }
    }

    /// <summary>
    /// Has its own index from PersistentComponentsLookup.DisposableOutsideCutscene. An AnyOf with
    /// DisposableOutsideCombat would match entities that carry either of the two components.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> DisposableOutsideCutscene {
        get {
            if (_matcherDisposableOutsideCutscene == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.DisposableOutsideCutscene);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherDisposableOutsideCutscene = matcher;
            }

            return _matcherDisposableOutsideCutscene;
        }
    }

    /// <summary>
    /// Created on demand. Until the first read the field holds null, and no matcher exists for this
    /// component.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> Ejected {
        get {
            if (_matcherEjected == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.Ejected);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherEjected = matcher;
            }

            return _matcherEjected;
        }
    }

    /// <summary>
    /// Shares the component-name array with every other cached matcher here, so they all print
    /// names from one source.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> EntityLinkOverworldParent {
        get {
            if (_matcherEntityLinkOverworldParent == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.EntityLinkOverworldParent);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherEntityLinkOverworldParent = matcher;
            }

            return _matcherEntityLinkOverworldParent;
        }
    }

    /// <summary>
    /// Two reads of this property still yield the same matcher object, however many entity changes
    /// happen between them.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> EntityLinkPersistentParent {
        get {
            if (_matcherEntityLinkPersistentParent == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.EntityLinkPersistentParent);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherEntityLinkPersistentParent = matcher;
            }

            return _matcherEntityLinkPersistentParent;
        }
    }

    /// <summary>
    /// A matcher describes a query, not a result. The entities that satisfy it are found when it is
    /// applied to a context or group, not when this getter runs.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> EntityLinkPilot {
        get {
            if (_matcherEntityLinkPilot == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.EntityLinkPilot);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherEntityLinkPilot = matcher;
            }

            return _matcherEntityLinkPilot;
        }
    }

    /// <summary>
    /// The getter does no entity work; it only builds and caches the matcher, so after the first
    /// read it is cheap even in per-frame code.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> EquipmentInventory {
        get {
            if (_matcherEquipmentInventory == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.EquipmentInventory);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherEquipmentInventory = matcher;
            }

            return _matcherEquipmentInventory;
        }
    }

    /// <summary>
    /// Combination sample: PersistentMatcher.AnyOf(PersistentComponentsLookup.EventMemory,
    /// PersistentComponentsLookup.CustomMemory) takes raw indices and matches entities that hold at
    /// least one of the two components.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> EventMemory {
        get {
            if (_matcherEventMemory == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.EventMemory);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherEventMemory = matcher;
            }

            return _matcherEventMemory;
        }
    }

    /// <summary>
    /// Distinct from the Faction matcher that follows. The getters are independent, so reading one
    /// never fills the other's field.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> FactionBranch {
        get {
            if (_matcherFactionBranch == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.FactionBranch);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherFactionBranch = matcher;
            }

            return _matcherFactionBranch;
        }
    }

    /// <summary>
    /// Worked case: an entity with the components {Faction, Id} is accepted by this matcher, while
    /// one with only {Id} is rejected.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> Faction {
        get {
            if (_matcherFaction == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.Faction);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherFaction = matcher;
            }

            return _matcherFaction;
        }
    }

    /// <summary>
    /// Whether the component carries data or none does not change how this matcher is built or how
    /// it matches.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> FeatureFlagChange {
        get {
            if (_matcherFeatureFlagChange == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.FeatureFlagChange);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherFeatureFlagChange = matcher;
            }

            return _matcherFeatureFlagChange;
        }
    }

    /// <summary>
    /// Returned as IMatcher, so it can be passed wherever Entitas expects a matcher, including the
    /// params IMatcher overloads at the end of this class.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> Functional {
        get {
            if (_matcherFunctional == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.Functional);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherFunctional = matcher;
            }

            return _matcherFunctional;
        }
    }

    /// <summary>
    /// The instance is shared, so any change made to it, such as reassigning componentNames, would
    /// be seen by every caller of this property.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> Hidden {
        get {
            if (_matcherHidden == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.Hidden);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherHidden = matcher;
            }

            return _matcherHidden;
        }
    }

    /// <summary>
    /// The index is read from PersistentComponentsLookup.HopeOnDefeat on the first call. An entity
    /// that holds this component along with any number of others matches.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> HopeOnDefeat {
        get {
            if (_matcherHopeOnDefeat == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.HopeOnDefeat);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherHopeOnDefeat = matcher;
            }

            return _matcherHopeOnDefeat;
        }
    }

    /// <summary>
    /// Accepts any entity that has the Id component. Pairing it, as in AllOf(PersistentMatcher.Id,
    /// PersistentMatcher.PilotTag), narrows the set to entities that carry both.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> Id {
        get {
            if (_matcherId == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.Id);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherId = matcher;
            }

            return _matcherId;
        }
    }

    /// <summary>
    /// Holds no reference to a context, so the same matcher can be used for querying, comparing or
    /// printing without being tied to particular entities.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> InventoryLiveries {
        get {
            if (_matcherInventoryLiveries == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.InventoryLiveries);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherInventoryLiveries = matcher;
            }

            return _matcherInventoryLiveries;
        }
    }

    /// <summary>
    /// Each getter repeats the whole build sequence on its own, so a change to that sequence has to
    /// be made in every getter separately.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> InventoryResources {
        get {
            if (_matcherInventoryResources == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.InventoryResources);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherInventoryResources = matcher;
            }

            return _matcherInventoryResources;
        }
    }

    /// <summary>
    /// With AnyOf(PersistentMatcher.InventoryWorkshopCharges,
    /// PersistentMatcher.InventoryResources), an entity that holds only the resources component
    /// would already match.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> InventoryWorkshopCharges {
        get {
            if (_matcherInventoryWorkshopCharges == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.InventoryWorkshopCharges);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherInventoryWorkshopCharges = matcher;
            }

            return _matcherInventoryWorkshopCharges;
        }
    }

    /// <summary>
    /// After the first read, _matcherKnockedOut stays non-null, so in a single-threaded run the
    /// build block runs at most once.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> KnockedOut {
        get {
            if (_matcherKnockedOut == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.KnockedOut);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherKnockedOut = matcher;
            }

            return _matcherKnockedOut;
        }
    }

    /// <summary>
    /// Checks only for the component at PersistentComponentsLookup.MovementSpeedOverride; an entity
    /// without it fails the test.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> MovementSpeedOverride {
        get {
            if (_matcherMovementSpeedOverride == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.MovementSpeedOverride);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherMovementSpeedOverride = matcher;
            }

            return _matcherMovementSpeedOverride;
        }
    }

    /// <summary>
    /// The names attached here only label this matcher's index in text output. They are not used to
    /// find the component, which is located by index alone.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> NameInternal {
        get {
            if (_matcherNameInternal == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.NameInternal);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherNameInternal = matcher;
            }

            return _matcherNameInternal;
        }
    }

    /// <summary>
    /// Uses the same single-index AllOf form as the rest. Whether the component has fields or none,
    /// matching compares indices only.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> OverworldTag {
        get {
            if (_matcherOverworldTag == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.OverworldTag);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherOverworldTag = matcher;
            }

            return _matcherOverworldTag;
        }
    }

    /// <summary>
    /// Every query that takes this property sees the same object, so creating many groups from it
    /// does not multiply matcher allocations.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PartStateCache {
        get {
            if (_matcherPartStateCache == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PartStateCache);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPartStateCache = matcher;
            }

            return _matcherPartStateCache;
        }
    }

    /// <summary>
    /// An entity matches once the PersistentComponentsLookup.PersistentAnyAssetListener component
    /// is added, whether or not it also holds the component matched by Asset.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PersistentAnyAssetListener {
        get {
            if (_matcherPersistentAnyAssetListener == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PersistentAnyAssetListener);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPersistentAnyAssetListener = matcher;
            }

            return _matcherPersistentAnyAssetListener;
        }
    }

    /// <summary>
    /// Separate from PilotAppearanceRender.
    /// AllOf(PersistentMatcher.PilotAppearance).NoneOf(PersistentMatcher.PilotAppearanceRender)
    /// selects entities that have the first component but not the second.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotAppearance {
        get {
            if (_matcherPilotAppearance == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotAppearance);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotAppearance = matcher;
            }

            return _matcherPilotAppearance;
        }
    }

    /// <summary>
    /// An entity's membership under this matcher changes independently of PilotAppearance, since
    /// each matcher reads only its own component.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotAppearanceRender {
        get {
            if (_matcherPilotAppearanceRender == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotAppearanceRender);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotAppearanceRender = matcher;
            }

            return _matcherPilotAppearanceRender;
        }
    }

    /// <summary>
    /// The cast works because Matcher&lt;PersistentEntity&gt;.AllOf returns a
    /// Matcher&lt;PersistentEntity&gt; behind its interface type; the cast exposes that object's
    /// componentNames field.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotBio {
        get {
            if (_matcherPilotBio == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotBio);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotBio = matcher;
            }

            return _matcherPilotBio;
        }
    }

    /// <summary>
    /// Reading this property before any entity exists still works, because the matcher depends only
    /// on the lookup index and the names.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotConcussionInputs {
        get {
            if (_matcherPilotConcussionInputs == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotConcussionInputs);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotConcussionInputs = matcher;
            }

            return _matcherPilotConcussionInputs;
        }
    }

    /// <summary>
    /// For an entity holding {PilotHealth, PilotStats}, both this matcher and PilotStats accept it.
    /// AllOf over the two would also accept it, but would reject an entity that holds only one of
    /// them.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotHealth {
        get {
            if (_matcherPilotHealth == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotHealth);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotHealth = matcher;
            }

            return _matcherPilotHealth;
        }
    }

    /// <summary>
    /// Wraps the PersistentComponentsLookup.PilotIdentification index as a matcher, so callers can
    /// use it where an IMatcher is required rather than a raw int.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotIdentification {
        get {
            if (_matcherPilotIdentification == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotIdentification);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotIdentification = matcher;
            }

            return _matcherPilotIdentification;
        }
    }

    /// <summary>
    /// The first read builds and later reads reuse. Nothing in the class assigns null back, so once
    /// built the matcher is never rebuilt.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotIssues {
        get {
            if (_matcherPilotIssues == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotIssues);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotIssues = matcher;
            }

            return _matcherPilotIssues;
        }
    }

    /// <summary>
    /// Paired with ProvinceOfOrigin in AnyOf(PersistentMatcher.PilotOrigin,
    /// PersistentMatcher.ProvinceOfOrigin), it lets an entity that has either component be
    /// accepted.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotOrigin {
        get {
            if (_matcherPilotOrigin == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotOrigin);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotOrigin = matcher;
            }

            return _matcherPilotOrigin;
        }
    }

    /// <summary>
    /// Static and parameterless, so its result does not depend on the call site; two systems using
    /// it get the same matcher and the same component test.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotPersonality {
        get {
            if (_matcherPilotPersonality == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotPersonality);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotPersonality = matcher;
            }

            return _matcherPilotPersonality;
        }
    }

    /// <summary>
    /// The class never relies on the numeric value of PersistentComponentsLookup.PilotStats; it
    /// only passes it through to AllOf.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotStats {
        get {
            if (_matcherPilotStats == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotStats);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotStats = matcher;
            }

            return _matcherPilotStats;
        }
    }

    /// <summary>
    /// Can anchor a filter. For example, AllOf(PersistentMatcher.PilotTag,
    /// PersistentMatcher.PilotHealth) selects entities that carry both components.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PilotTag {
        get {
            if (_matcherPilotTag == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PilotTag);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPilotTag = matcher;
            }

            return _matcherPilotTag;
        }
    }

    /// <summary>
    /// Created the first time any caller reads it. The order in which different properties are
    /// first read does not matter, since no getter depends on another.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PlayerBase {
        get {
            if (_matcherPlayerBase == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PlayerBase);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPlayerBase = matcher;
            }

            return _matcherPlayerBase;
        }
    }

    /// <summary>
    /// Distinct from PlayerCombatReady. The two components have separate indices, so an entity may
    /// hold one without matching the other's matcher.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PlayerCombatReadinessChecked {
        get {
            if (_matcherPlayerCombatReadinessChecked == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PlayerCombatReadinessChecked);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPlayerCombatReadinessChecked = matcher;
            }

            return _matcherPlayerCombatReadinessChecked;
        }
    }

    /// <summary>
    /// Matches on the single index PersistentComponentsLookup.PlayerCombatReady. An AllOf that
    /// lists it together with PlayerCombatStats would require both components on the same entity.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PlayerCombatReady {
        get {
            if (_matcherPlayerCombatReady == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PlayerCombatReady);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPlayerCombatReady = matcher;
            }

            return _matcherPlayerCombatReady;
        }
    }

    /// <summary>
    /// Uses the shared componentNames array, so when this matcher is printed in logs or the
    /// debugger it shows the component's name for its index.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> PlayerCombatStats {
        get {
            if (_matcherPlayerCombatStats == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.PlayerCombatStats);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherPlayerCombatStats = matcher;
            }

            return _matcherPlayerCombatStats;
        }
    }

    /// <summary>
    /// Backed by _matcherProvinceOfOrigin. The field is private, so this getter is the only way
    /// code outside the class reaches the cached matcher.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> ProvinceOfOrigin {
        get {
            if (_matcherProvinceOfOrigin == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.ProvinceOfOrigin);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherProvinceOfOrigin = matcher;
            }

            return _matcherProvinceOfOrigin;
        }
    }

    /// <summary>
    /// An entity that holds nothing but this component still matches, because AllOf over one index
    /// needs only that index.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> ProvinceTag {
        get {
            if (_matcherProvinceTag == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.ProvinceTag);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherProvinceTag = matcher;
            }

            return _matcherProvinceTag;
        }
    }

    /// <summary>
    /// Reading Renown has no effect on the fields of the other cached matchers; each getter touches
    /// only its own field.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> Renown {
        get {
            if (_matcherRenown == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.Renown);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherRenown = matcher;
            }

            return _matcherRenown;
        }
    }

    /// <summary>
    /// Distinct from UnitRepaired. AnyOf(PersistentMatcher.RepairStatus,
    /// PersistentMatcher.UnitRepaired) accepts entities that hold at least one of those two
    /// components.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> RepairStatus {
        get {
            if (_matcherRepairStatus == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.RepairStatus);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherRepairStatus = matcher;
            }

            return _matcherRepairStatus;
        }
    }

    /// <summary>
    /// Once an entity loses the PersistentComponentsLookup.SalvageUnitFrame component, it no longer
    /// satisfies this matcher, whatever the other salvage matchers say.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> SalvageUnitFrame {
        get {
            if (_matcherSalvageUnitFrame == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.SalvageUnitFrame);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherSalvageUnitFrame = matcher;
            }

            return _matcherSalvageUnitFrame;
        }
    }

    /// <summary>
    /// The cached instance is handed out as it is. Combining it through the factory methods yields
    /// a new compound matcher and leaves this one as it was.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> SquadComposition {
        get {
            if (_matcherSquadComposition == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.SquadComposition);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherSquadComposition = matcher;
            }

            return _matcherSquadComposition;
        }
    }

    /// <summary>
    /// Later reads return the stored matcher directly, whatever entities have been created or
    /// destroyed since the first read.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> StatCacheUnit {
        get {
            if (_matcherStatCacheUnit == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.StatCacheUnit);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherStatCacheUnit = matcher;
            }

            return _matcherStatCacheUnit;
        }
    }

    /// <summary>
    /// Matches any PersistentEntity whose component set includes the index
    /// PersistentComponentsLookup.StatMultipliers.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> StatMultipliers {
        get {
            if (_matcherStatMultipliers == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.StatMultipliers);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherStatMultipliers = matcher;
            }

            return _matcherStatMultipliers;
        }
    }

    /// <summary>
    /// Keyed to PersistentComponentsLookup.TagCache. Its printed name from the shared array tells
    /// it apart from StatCacheUnit and PartStateCache in text output.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> TagCache {
        get {
            if (_matcherTagCache == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.TagCache);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherTagCache = matcher;
            }

            return _matcherTagCache;
        }
    }

    /// <summary>
    /// Separate from ThreatRatingEscalated. AllOf over both requires both components, while each
    /// single matcher accepts any entity holding its own component.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> ThreatRatingBase {
        get {
            if (_matcherThreatRatingBase == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.ThreatRatingBase);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherThreatRatingBase = matcher;
            }

            return _matcherThreatRatingBase;
        }
    }

    /// <summary>
    /// Because the field is static, the cached matcher outlives any particular set of entities or
    /// contexts.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> ThreatRatingEscalated {
        get {
            if (_matcherThreatRatingEscalated == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.ThreatRatingEscalated);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherThreatRatingEscalated = matcher;
            }

            return _matcherThreatRatingEscalated;
        }
    }

    /// <summary>
    /// An entity gains or loses membership in groups built from this matcher exactly when it gains
    /// or loses the TimeStamps component.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> TimeStamps {
        get {
            if (_matcherTimeStamps == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.TimeStamps);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherTimeStamps = matcher;
            }

            return _matcherTimeStamps;
        }
    }

    /// <summary>
    /// A cache separate from TutorialsAllowed. AnyOf(PersistentMatcher.TutorialsActivated,
    /// PersistentMatcher.TutorialsAllowed) matches entities that have either component.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> TutorialsActivated {
        get {
            if (_matcherTutorialsActivated == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.TutorialsActivated);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherTutorialsActivated = matcher;
            }

            return _matcherTutorialsActivated;
        }
    }

    /// <summary>
    /// The lookup class supplies both the index and the names array, so the two must line up by
    /// index for the printed name to be the right one.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> TutorialsAllowed {
        get {
            if (_matcherTutorialsAllowed == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.TutorialsAllowed);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherTutorialsAllowed = matcher;
            }

            return _matcherTutorialsAllowed;
        }
    }

    /// <summary>
    /// One allocation on the first read and none afterwards, so repeated reads in a loop are just a
    /// field test and a return.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> UnitBarrierRepairCharges {
        get {
            if (_matcherUnitBarrierRepairCharges == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.UnitBarrierRepairCharges);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherUnitBarrierRepairCharges = matcher;
            }

            return _matcherUnitBarrierRepairCharges;
        }
    }

    /// <summary>
    /// AllOf(PersistentMatcher.UnitTag, PersistentMatcher.UnitDeployed) narrows to entities that
    /// carry both components. This property alone accepts any holder of UnitDeployed, with or
    /// without UnitTag.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> UnitDeployed {
        get {
            if (_matcherUnitDeployed == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.UnitDeployed);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherUnitDeployed = matcher;
            }

            return _matcherUnitDeployed;
        }
    }

    /// <summary>
    /// Independent of UnitDeploymentLocation: each matcher tests its own index, so an entity with
    /// one component and not the other satisfies only that component's matcher.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> UnitDeploymentInfo {
        get {
            if (_matcherUnitDeploymentInfo == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.UnitDeploymentInfo);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherUnitDeploymentInfo = matcher;
            }

            return _matcherUnitDeploymentInfo;
        }
    }

    /// <summary>
    /// Requires the PersistentComponentsLookup.UnitDeploymentLocation component; the values held in
    /// it play no role in matching.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> UnitDeploymentLocation {
        get {
            if (_matcherUnitDeploymentLocation == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.UnitDeploymentLocation);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherUnitDeploymentLocation = matcher;
            }

            return _matcherUnitDeploymentLocation;
        }
    }

    /// <summary>
    /// Wraps the index in a reusable matcher, so repeated queries for this component share one
    /// instance instead of building a matcher per call.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> UnitIdentification {
        get {
            if (_matcherUnitIdentification == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.UnitIdentification);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherUnitIdentification = matcher;
            }

            return _matcherUnitIdentification;
        }
    }

    /// <summary>
    /// Has its own index and field, separate from PilotIssues, so an entity with both components
    /// matches each matcher.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> UnitIssues {
        get {
            if (_matcherUnitIssues == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.UnitIssues);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherUnitIssues = matcher;
            }

            return _matcherUnitIssues;
        }
    }

    /// <summary>
    /// The null test guards against rebuilding, so the componentNames assignment for
    /// _matcherUnitRepaired also runs only once.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> UnitRepaired {
        get {
            if (_matcherUnitRepaired == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.UnitRepaired);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherUnitRepaired = matcher;
            }

            return _matcherUnitRepaired;
        }
    }

    /// <summary>
    /// AllOf(PersistentMatcher.UnitSalvageable).NoneOf(PersistentMatcher.UnitSalvageExempted) would
    /// keep entities that hold UnitSalvageable but lack this component.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> UnitSalvageExempted {
        get {
            if (_matcherUnitSalvageExempted == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.UnitSalvageExempted);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherUnitSalvageExempted = matcher;
            }

            return _matcherUnitSalvageExempted;
        }
    }

    /// <summary>
    /// This cached matcher has no NoneOf part, so excluding entities by other components needs a
    /// composite built with the factory methods.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> UnitSalvageable {
        get {
            if (_matcherUnitSalvageable == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.UnitSalvageable);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherUnitSalvageable = matcher;
            }

            return _matcherUnitSalvageable;
        }
    }

    /// <summary>
    /// Can anchor compound queries, for example AllOf(PersistentMatcher.UnitTag,
    /// PersistentMatcher.UnitIdentification), which requires both components.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> UnitTag {
        get {
            if (_matcherUnitTag == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.UnitTag);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherUnitTag = matcher;
            }

            return _matcherUnitTag;
        }
    }

    /// <summary>
    /// Matches entities that hold the VirtualPilotGroup component and checks no other component.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> VirtualPilotGroup {
        get {
            if (_matcherVirtualPilotGroup == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.VirtualPilotGroup);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherVirtualPilotGroup = matcher;
            }

            return _matcherVirtualPilotGroup;
        }
    }

    /// <summary>
    /// Built on demand from PersistentComponentsLookup.WorkshopLevel. An AnyOf with
    /// InventoryWorkshopCharges would accept entities carrying either component.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> WorkshopLevel {
        get {
            if (_matcherWorkshopLevel == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.WorkshopLevel);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherWorkshopLevel = matcher;
            }

            return _matcherWorkshopLevel;
        }
    }

    /// <summary>
    /// Has a separate index from WorldGenerationRequired.
    /// AllOf(PersistentMatcher.WorldGenerationRequired).NoneOf(PersistentMatcher.WorldGenerated)
    /// would select entities that have the first component but not this one.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> WorldGenerated {
        get {
            if (_matcherWorldGenerated == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.WorldGenerated);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherWorldGenerated = matcher;
            }

            return _matcherWorldGenerated;
        }
    }

    /// <summary>
    /// The matcher holds no entity state. Whether any entity currently has this component is
    /// answered by the context or group the matcher is applied to.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> WorldGenerationRequired {
        get {
            if (_matcherWorldGenerationRequired == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.WorldGenerationRequired);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherWorldGenerationRequired = matcher;
            }

            return _matcherWorldGenerationRequired;
        }
    }

    /// <summary>
    /// The first read builds the matcher from PersistentComponentsLookup.WorldGenerationSeed and
    /// stores it for every later read.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> WorldGenerationSeed {
        get {
            if (_matcherWorldGenerationSeed == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.WorldGenerationSeed);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherWorldGenerationSeed = matcher;
            }

            return _matcherWorldGenerationSeed;
        }
    }

    /// <summary>
    /// The presence of the PersistentComponentsLookup.Wrecked component alone decides a match;
    /// Destroyed and Deceased are checked only by their own matchers.
    /// </summary>
    public static Entitas.IMatcher<PersistentEntity> Wrecked {
        get {
            if (_matcherWrecked == null)
            {
                var matcher = (Entitas.Matcher<PersistentEntity>)Entitas.Matcher<PersistentEntity>.AllOf(PersistentComponentsLookup.Wrecked);
                matcher.componentNames = PersistentComponentsLookup.componentNames;
                _matcherWrecked = matcher;
            }

            return _matcherWrecked;
        }
    }

    /// <summary>
    /// Builds a new AllOf matcher from raw component indices on each call, without caching. For
    /// example, AllOf(PersistentComponentsLookup.Id, PersistentComponentsLookup.Faction) accepts an
    /// entity only if it holds both. The result offers AnyOf and NoneOf for further narrowing.
    /// Unlike the properties above, this method does not set componentNames itself.
    /// </summary>
    public static Entitas.IAllOfMatcher<PersistentEntity> AllOf(params int[] indices)
    {
        // Passes the indices straight to Entitas. Listing the same index twice adds no further
        // requirement, since an entity either holds a component or does not.
        return Entitas.Matcher<PersistentEntity>.AllOf(indices);
    }

    /// <summary>
    /// Merges the indices of the given matchers into one new AllOf matcher. For example,
    /// AllOf(PersistentMatcher.PilotTag, PersistentMatcher.PilotStats) requires both components.
    /// </summary>
    public static Entitas.IAllOfMatcher<PersistentEntity> AllOf(params Entitas.IMatcher<PersistentEntity>[] matchers)
    {
        // Returns a fresh object on each call, so code that runs this every frame allocates each
        // time; the cached single-component properties avoid that.
        return Entitas.Matcher<PersistentEntity>.AllOf(matchers);
    }

    /// <summary>
    /// Builds a new AnyOf matcher from raw indices. AnyOf(PersistentComponentsLookup.Deceased,
    /// PersistentComponentsLookup.Wrecked) accepts an entity holding either component or both, and
    /// rejects one holding neither. NoneOf can narrow the result further.
    /// </summary>
    public static Entitas.IAnyOfMatcher<PersistentEntity> AnyOf(params int[] indices)
    {
        // No caching and no componentNames assignment happen here, so each call yields an
        // independent matcher.
        return Entitas.Matcher<PersistentEntity>.AnyOf(indices);
    }

    /// <summary>
    /// Merges the indices of the given matchers into the any-of set. For example,
    /// AnyOf(PersistentMatcher.Hidden, PersistentMatcher.Ejected) accepts entities that carry at
    /// least one of the two components.
    /// </summary>
    public static Entitas.IAnyOfMatcher<PersistentEntity> AnyOf(params Entitas.IMatcher<PersistentEntity>[] matchers)
    {
        // Delegates to Entitas, which reads the indices of the cached matchers passed in to build
        // the new matcher.
        return Entitas.Matcher<PersistentEntity>.AnyOf(matchers);
    }
}
