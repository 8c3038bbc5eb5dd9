/// <summary>
/// Stores the overworld's Entitas entities and gives each unique component or flag of this context
/// a set of accessors that treat it as one global value carried by a single dedicated entity. Every
/// accessor finds that entity by asking GetGroup for the component's matcher and then calling
/// GetSingleEntity, which returns null when nothing matches and throws when more than one entity
/// matches. That is why each component must only ever live on one entity. Value components get an
/// entity getter, a component getter, a has test, a Set that creates a new holder and refuses a
/// second one, a Replace that updates or creates, and a Remove that destroys the holder. Flag
/// components get an entity getter and an is property whose setter creates or destroys the holder
/// only when the requested state differs from the current one. The class keeps no fields of its
/// own, so every call queries the group again.
/// </summary>
public sealed class OverworldContext : Entitas.Context<OverworldEntity>
{
    /// <summary>
    /// Passes 186 as the number of component slots each entity of this context gets, and 0 as the
    /// first creation index. The ContextInfo names and types come from OverworldComponentsLookup;
    /// those arrays must line up with the slots so that each component index resolves to the right
    /// name and type. Each entity gets a SafeAERC reference counter built around it. The last
    /// delegate is the factory the context calls when it needs a fresh OverworldEntity rather than
    /// a reused one.
    /// </summary>
    public OverworldContext()
        : base(
            186,
            0,
            new Entitas.ContextInfo(
                "Overworld",
                OverworldComponentsLookup.componentNames,
                OverworldComponentsLookup.componentTypes
            ),
            (entity) => new Entitas.SafeAERC(entity),
            () => new OverworldEntity()
        )
    {
    }

    /// <summary>
    /// Returns the one entity that carries AbilityRainSensorTime, or null when none does. If the
    /// component were added directly to a second entity, GetSingleEntity would throw here, and so
    /// would every accessor below that goes through this getter.
    /// </summary>
    public OverworldEntity abilityRainSensorTimeEntity
    {
        get { return GetGroup(OverworldMatcher.AbilityRainSensorTime).GetSingleEntity(); }
    }
    
    /// <summary>
    /// Reads the component through the holder entity without a null check. With no holder, the
    /// getter above yields null and this read fails, so test hasAbilityRainSensorTime first.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AbilityRainSensorTime abilityRainSensorTime 
    { 
        get 
        { 
            return this.abilityRainSensorTimeEntity.abilityRainSensorTime;
        } 
    }
    
    /// <summary>
    /// True exactly when the single-entity lookup finds a holder. SetAbilityRainSensorTime uses
    /// this as its guard, and callers should check it before reading the component or calling
    /// RemoveAbilityRainSensorTime.
    /// </summary>
    public bool hasAbilityRainSensorTime
    { 
        get { return abilityRainSensorTimeEntity != null; }
    }

    /// <summary>
    /// Always creates a brand-new entity for the component rather than attaching it to an existing
    /// one. It returns that entity so the caller can put further components on the same holder.
    /// Both floats go straight to AddAbilityRainSensorTime with no range check.
    /// </summary>
    public OverworldEntity SetAbilityRainSensorTime(float newStartTime, float newDuration)
    {
        // Refusing a second holder is what keeps GetSingleEntity from ever seeing two matches. The
        // exception's second argument is a hint that points the caller at the has check or at
        // ReplaceAbilityRainSensorTime.
        if (hasAbilityRainSensorTime)
        {
            throw new Entitas.EntitasException(
                "Could not set AbilityRainSensorTime!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.AbilityRainSensorTime!",
                "You should check if the context already has a " + nameof(abilityRainSensorTimeEntity) +
                " before setting it or use context." + nameof(ReplaceAbilityRainSensorTime) + "()."
            );
        }

        var entity_ = CreateEntity();
        // Adding the component is what moves the new entity into the matcher's group.
        // hasAbilityRainSensorTime turns true only after this line, not right after CreateEntity.
        entity_.AddAbilityRainSensorTime(newStartTime, newDuration);
        return entity_;
    }

    /// <summary>
    /// Works as an upsert. With no holder, it falls back to SetAbilityRainSensorTime, which creates
    /// one. With a holder, it replaces the component on that same entity, keeping the entity and
    /// any other components it carries. Example: calling it with (3, 10) and then (5, 10) leaves
    /// one entity whose component holds 5 and 10.
    /// </summary>
    public void ReplaceAbilityRainSensorTime(float newStartTime, float newDuration)
    {
        var entity_ = abilityRainSensorTimeEntity;
        if (entity_ == null)
        {
            // Set's own has check cannot fire here, because the lookup just found no holder.
            entity_ = SetAbilityRainSensorTime(newStartTime, newDuration);
        }
        else
        {
            entity_.ReplaceAbilityRainSensorTime(newStartTime, newDuration);
        }
    }

    /// <summary>
    /// Destroys the whole holder entity, not just the component, so anything else added to the
    /// entity returned by SetAbilityRainSensorTime goes with it. A holder must exist: with none,
    /// the getter returns null and Destroy is called on it.
    /// </summary>
    public void RemoveAbilityRainSensorTime()
    {
        abilityRainSensorTimeEntity.Destroy();
    }

    /// <summary>
    /// Null when no entity has ActiveMovementMode; GetSingleEntity throws instead if two entities
    /// do.
    /// </summary>
    public OverworldEntity activeMovementModeEntity
    {
        get { return GetGroup(OverworldMatcher.ActiveMovementMode).GetSingleEntity(); }
    }
    
    /// <summary>
    /// Precondition: hasActiveMovementMode must be true, because this reads through the holder
    /// entity without checking it for null.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ActiveMovementMode activeMovementMode 
    { 
        get 
        { 
            return this.activeMovementModeEntity.activeMovementMode;
        } 
    }
    
    public bool hasActiveMovementMode
    { 
        get { return activeMovementModeEntity != null; }
    }

    /// <summary>
    /// Takes one string key and passes it unchanged to AddActiveMovementMode on a freshly created
    /// entity. It throws if a holder already exists, so setup code that may run twice should call
    /// ReplaceActiveMovementMode instead.
    /// </summary>
    public OverworldEntity SetActiveMovementMode(string newKey)
    {
        if (hasActiveMovementMode)
        {
            throw new Entitas.EntitasException(
                "Could not set ActiveMovementMode!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.ActiveMovementMode!",
                "You should check if the context already has a " + nameof(activeMovementModeEntity) +
                " before setting it or use context." + nameof(ReplaceActiveMovementMode) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddActiveMovementMode(newKey);
        return entity_;
    }

    /// <summary>
    /// Example: with no holder, ReplaceActiveMovementMode("a") creates one holding "a". A later
    /// ReplaceActiveMovementMode("b") rewrites the component on that same entity instead of making
    /// a second one.
    /// </summary>
    public void ReplaceActiveMovementMode(string newKey)
    {
        var entity_ = activeMovementModeEntity;
        if (entity_ == null)
        {
            entity_ = SetActiveMovementMode(newKey);
        }
        else
        {
            entity_.ReplaceActiveMovementMode(newKey);
        }
    }

    /// <summary>
    /// Requires a holder. Destroying it makes hasActiveMovementMode false and drops the entity from
    /// every group it belonged to.
    /// </summary>
    public void RemoveActiveMovementMode()
    {
        activeMovementModeEntity.Destroy();
    }

    /// <summary>
    /// Looks up the lone entity matched by AlliedScoreDecayTimer on every read; no reference is
    /// kept between calls.
    /// </summary>
    public OverworldEntity alliedScoreDecayTimerEntity
    {
        get { return GetGroup(OverworldMatcher.AlliedScoreDecayTimer).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.AlliedScoreDecayTimer alliedScoreDecayTimer 
    { 
        get 
        { 
            return this.alliedScoreDecayTimerEntity.alliedScoreDecayTimer;
        } 
    }
    
    /// <summary>
    /// A null test on the lookup result, so each call costs one group query, like the other
    /// accessors.
    /// </summary>
    public bool hasAlliedScoreDecayTimer
    { 
        get { return alliedScoreDecayTimerEntity != null; }
    }

    /// <summary>
    /// newTimerLeft reaches AddAlliedScoreDecayTimer unchanged. Nothing here rejects zero or
    /// negative values, so they are stored as given.
    /// </summary>
    public OverworldEntity SetAlliedScoreDecayTimer(float newTimerLeft)
    {
        if (hasAlliedScoreDecayTimer)
        {
            throw new Entitas.EntitasException(
                "Could not set AlliedScoreDecayTimer!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.AlliedScoreDecayTimer!",
                "You should check if the context already has a " + nameof(alliedScoreDecayTimerEntity) +
                " before setting it or use context." + nameof(ReplaceAlliedScoreDecayTimer) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddAlliedScoreDecayTimer(newTimerLeft);
        return entity_;
    }

    /// <summary>
    /// Keeps a single holder across repeated updates. A value written every frame through this
    /// method reuses the same entity instead of creating a new one each time.
    /// </summary>
    public void ReplaceAlliedScoreDecayTimer(float newTimerLeft)
    {
        var entity_ = alliedScoreDecayTimerEntity;
        if (entity_ == null)
        {
            entity_ = SetAlliedScoreDecayTimer(newTimerLeft);
        }
        else
        {
            entity_.ReplaceAlliedScoreDecayTimer(newTimerLeft);
        }
    }

    /// <summary>
    /// Destroys the holder. Calling it when hasAlliedScoreDecayTimer is false leads to Destroy on
    /// the null the getter returns.
    /// </summary>
    public void RemoveAlliedScoreDecayTimer()
    {
        alliedScoreDecayTimerEntity.Destroy();
    }

    /// <summary>
    /// Single holder of BaseAbilitiesActive, found through its matcher's group each time.
    /// </summary>
    public OverworldEntity baseAbilitiesActiveEntity
    {
        get { return GetGroup(OverworldMatcher.BaseAbilitiesActive).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.BaseAbilitiesActive baseAbilitiesActive 
    { 
        get 
        { 
            return this.baseAbilitiesActiveEntity.baseAbilitiesActive;
        } 
    }
    
    public bool hasBaseAbilitiesActive
    { 
        get { return baseAbilitiesActiveEntity != null; }
    }

    /// <summary>
    /// The HashSet&lt;string&gt; argument, newS, is passed straight to AddBaseAbilitiesActive. This
    /// method neither checks it for null nor looks at its contents.
    /// </summary>
    public OverworldEntity SetBaseAbilitiesActive(System.Collections.Generic.HashSet<string> newS)
    {
        if (hasBaseAbilitiesActive)
        {
            throw new Entitas.EntitasException(
                "Could not set BaseAbilitiesActive!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.BaseAbilitiesActive!",
                "You should check if the context already has a " + nameof(baseAbilitiesActiveEntity) +
                " before setting it or use context." + nameof(ReplaceBaseAbilitiesActive) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddBaseAbilitiesActive(newS);
        return entity_;
    }

    /// <summary>
    /// With a holder, the entity's ReplaceBaseAbilitiesActive swaps in the given set. With none,
    /// SetBaseAbilitiesActive builds the holder first, so callers do not need the has check before
    /// this call.
    /// </summary>
    public void ReplaceBaseAbilitiesActive(System.Collections.Generic.HashSet<string> newS)
    {
        var entity_ = baseAbilitiesActiveEntity;
        if (entity_ == null)
        {
            entity_ = SetBaseAbilitiesActive(newS);
        }
        else
        {
            entity_.ReplaceBaseAbilitiesActive(newS);
        }
    }

    /// <summary>
    /// Removal destroys the holder entity, so hasBaseAbilitiesActive stays false until Set or
    /// Replace runs again.
    /// </summary>
    public void RemoveBaseAbilitiesActive()
    {
        baseAbilitiesActiveEntity.Destroy();
    }

    /// <summary>
    /// Separate lookup from baseAbilitiesActiveEntity. Because each Set creates its own entity, the
    /// two sets normally sit on different holders.
    /// </summary>
    public OverworldEntity baseAbilitiesAvailableEntity
    {
        get { return GetGroup(OverworldMatcher.BaseAbilitiesAvailable).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.BaseAbilitiesAvailable baseAbilitiesAvailable 
    { 
        get 
        { 
            return this.baseAbilitiesAvailableEntity.baseAbilitiesAvailable;
        } 
    }
    
    public bool hasBaseAbilitiesAvailable
    { 
        get { return baseAbilitiesAvailableEntity != null; }
    }

    /// <summary>
    /// Same guard-then-create shape as the other setters. If a holder already exists, the exception
    /// fires before any entity is created, so a failed call leaves the context unchanged.
    /// </summary>
    public OverworldEntity SetBaseAbilitiesAvailable(System.Collections.Generic.HashSet<string> newS)
    {
        if (hasBaseAbilitiesAvailable)
        {
            throw new Entitas.EntitasException(
                "Could not set BaseAbilitiesAvailable!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.BaseAbilitiesAvailable!",
                "You should check if the context already has a " + nameof(baseAbilitiesAvailableEntity) +
                " before setting it or use context." + nameof(ReplaceBaseAbilitiesAvailable) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddBaseAbilitiesAvailable(newS);
        return entity_;
    }

    /// <summary>
    /// Replace is the call to use when the available set is rebuilt repeatedly, because it keeps
    /// the existing holder instead of throwing.
    /// </summary>
    public void ReplaceBaseAbilitiesAvailable(System.Collections.Generic.HashSet<string> newS)
    {
        var entity_ = baseAbilitiesAvailableEntity;
        if (entity_ == null)
        {
            entity_ = SetBaseAbilitiesAvailable(newS);
        }
        else
        {
            entity_.ReplaceBaseAbilitiesAvailable(newS);
        }
    }

    /// <summary>
    /// Ends the global value by destroying its entity; the set object itself is left to whatever
    /// still references it.
    /// </summary>
    public void RemoveBaseAbilitiesAvailable()
    {
        baseAbilitiesAvailableEntity.Destroy();
    }

    /// <summary>
    /// Holder lookup for the BaseAbilitiesAvailableRefresh flag; null means the flag is off.
    /// </summary>
    public OverworldEntity baseAbilitiesAvailableRefreshEntity
    {
        get { return GetGroup(OverworldMatcher.BaseAbilitiesAvailableRefresh).GetSingleEntity(); }
    }
    
    /// <summary>
    /// Flag form of the single-entity pattern. The flag carries no data, so whether a holder entity
    /// exists is the whole value.
    /// </summary>
    public bool isBaseAbilitiesAvailableRefresh
    {
        get { return baseAbilitiesAvailableRefreshEntity != null; }
        set
        {
            var entity = baseAbilitiesAvailableRefreshEntity;
            // Acts only when the requested state differs from the current one. True with no holder
            // creates one; true with a holder does nothing; false with a holder destroys it; false
            // with no holder does nothing. So the destroy branch never sees a null entity.
            if (value != (entity != null))
            {
                if (value)
                {
                    // A brand-new entity is created and flagged through the entity's own
                    // isBaseAbilitiesAvailableRefresh setter, which is what places it in the
                    // flag's group.
                    CreateEntity().isBaseAbilitiesAvailableRefresh = true;
                }
                else
                {
                    // Destroys the whole holder, so any other component someone put on that entity
                    // disappears along with the flag.
                    entity.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Lookup for the entity holding BaseAbilitiesUnlocked; it throws rather than choosing if two
    /// entities ever carry it.
    /// </summary>
    public OverworldEntity baseAbilitiesUnlockedEntity
    {
        get { return GetGroup(OverworldMatcher.BaseAbilitiesUnlocked).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.BaseAbilitiesUnlocked baseAbilitiesUnlocked 
    { 
        get 
        { 
            return this.baseAbilitiesUnlockedEntity.baseAbilitiesUnlocked;
        } 
    }
    
    public bool hasBaseAbilitiesUnlocked
    { 
        get { return baseAbilitiesUnlockedEntity != null; }
    }

    /// <summary>
    /// Creates the holder for the unlocked set. Calling this twice without a Remove in between
    /// throws on the second call.
    /// </summary>
    public OverworldEntity SetBaseAbilitiesUnlocked(System.Collections.Generic.HashSet<string> newS)
    {
        if (hasBaseAbilitiesUnlocked)
        {
            throw new Entitas.EntitasException(
                "Could not set BaseAbilitiesUnlocked!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.BaseAbilitiesUnlocked!",
                "You should check if the context already has a " + nameof(baseAbilitiesUnlockedEntity) +
                " before setting it or use context." + nameof(ReplaceBaseAbilitiesUnlocked) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddBaseAbilitiesUnlocked(newS);
        return entity_;
    }

    /// <summary>
    /// Upserts the unlocked set on its single holder; the entity stays the same across updates once
    /// it exists.
    /// </summary>
    public void ReplaceBaseAbilitiesUnlocked(System.Collections.Generic.HashSet<string> newS)
    {
        var entity_ = baseAbilitiesUnlockedEntity;
        if (entity_ == null)
        {
            entity_ = SetBaseAbilitiesUnlocked(newS);
        }
        else
        {
            entity_.ReplaceBaseAbilitiesUnlocked(newS);
        }
    }

    public void RemoveBaseAbilitiesUnlocked()
    {
        baseAbilitiesUnlockedEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the BaseAbilitiesUnlockedRefresh flag holder.
    /// </summary>
    public OverworldEntity baseAbilitiesUnlockedRefreshEntity
    {
        get { return GetGroup(OverworldMatcher.BaseAbilitiesUnlockedRefresh).GetSingleEntity(); }
    }
    
    public bool isBaseAbilitiesUnlockedRefresh
    {
        get { return baseAbilitiesUnlockedRefreshEntity != null; }
        set
        {
            var entity = baseAbilitiesUnlockedRefreshEntity;
            // Same no-op-on-same-state rule as the other flag setters. Setting true twice creates
            // only one entity, and setting false twice destroys only once.
            if (value != (entity != null))
            {
                if (value)
                {
                    // A fresh entity is the only thing that ever carries this flag through this
                    // property.
                    CreateEntity().isBaseAbilitiesUnlockedRefresh = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Single holder for BasePartsInstalled, whose data is a SortedDictionary&lt;string, int&gt;.
    /// </summary>
    public OverworldEntity basePartsInstalledEntity
    {
        get { return GetGroup(OverworldMatcher.BasePartsInstalled).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.BasePartsInstalled basePartsInstalled 
    { 
        get 
        { 
            return this.basePartsInstalledEntity.basePartsInstalled;
        } 
    }
    
    public bool hasBasePartsInstalled
    { 
        get { return basePartsInstalledEntity != null; }
    }

    /// <summary>
    /// The sorted dictionary is handed to AddBasePartsInstalled as given; this method does no
    /// copying or validation.
    /// </summary>
    public OverworldEntity SetBasePartsInstalled(System.Collections.Generic.SortedDictionary<string, int> newS)
    {
        if (hasBasePartsInstalled)
        {
            throw new Entitas.EntitasException(
                "Could not set BasePartsInstalled!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.BasePartsInstalled!",
                "You should check if the context already has a " + nameof(basePartsInstalledEntity) +
                " before setting it or use context." + nameof(ReplaceBasePartsInstalled) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddBasePartsInstalled(newS);
        return entity_;
    }

    /// <summary>
    /// With a holder, the dictionary is replaced on the existing entity. With none, Set creates the
    /// holder, so the first Replace and a Set have the same effect.
    /// </summary>
    public void ReplaceBasePartsInstalled(System.Collections.Generic.SortedDictionary<string, int> newS)
    {
        var entity_ = basePartsInstalledEntity;
        if (entity_ == null)
        {
            entity_ = SetBasePartsInstalled(newS);
        }
        else
        {
            entity_.ReplaceBasePartsInstalled(newS);
        }
    }

    /// <summary>
    /// Destroying the holder clears the global BasePartsInstalled value entirely, not just
    /// individual entries.
    /// </summary>
    public void RemoveBasePartsInstalled()
    {
        basePartsInstalledEntity.Destroy();
    }

    /// <summary>
    /// Holder lookup for BaseStats, whose data is a SortedDictionary&lt;string, float&gt;.
    /// </summary>
    public OverworldEntity baseStatsEntity
    {
        get { return GetGroup(OverworldMatcher.BaseStats).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.BaseStats baseStats 
    { 
        get 
        { 
            return this.baseStatsEntity.baseStats;
        } 
    }
    
    public bool hasBaseStats
    { 
        get { return baseStatsEntity != null; }
    }

    /// <summary>
    /// Guarded creation. On a second call before removal, it throws, and the existing holder and
    /// its stats stay untouched.
    /// </summary>
    public OverworldEntity SetBaseStats(System.Collections.Generic.SortedDictionary<string, float> newS)
    {
        if (hasBaseStats)
        {
            throw new Entitas.EntitasException(
                "Could not set BaseStats!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.BaseStats!",
                "You should check if the context already has a " + nameof(baseStatsEntity) +
                " before setting it or use context." + nameof(ReplaceBaseStats) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddBaseStats(newS);
        return entity_;
    }

    /// <summary>
    /// Upsert of the stats dictionary; the holder entity is created at most once until
    /// RemoveBaseStats destroys it.
    /// </summary>
    public void ReplaceBaseStats(System.Collections.Generic.SortedDictionary<string, float> newS)
    {
        var entity_ = baseStatsEntity;
        if (entity_ == null)
        {
            entity_ = SetBaseStats(newS);
        }
        else
        {
            entity_.ReplaceBaseStats(newS);
        }
    }

    public void RemoveBaseStats()
    {
        baseStatsEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the BattleSiteSpawningTimer holder.
    /// </summary>
    public OverworldEntity battleSiteSpawningTimerEntity
    {
        get { return GetGroup(OverworldMatcher.BattleSiteSpawningTimer).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.BattleSiteSpawningTimer battleSiteSpawningTimer 
    { 
        get 
        { 
            return this.battleSiteSpawningTimerEntity.battleSiteSpawningTimer;
        } 
    }
    
    public bool hasBattleSiteSpawningTimer
    { 
        get { return battleSiteSpawningTimerEntity != null; }
    }

    /// <summary>
    /// Stores newTimerLeft on a new holder; no clamping of the float happens here.
    /// </summary>
    public OverworldEntity SetBattleSiteSpawningTimer(float newTimerLeft)
    {
        if (hasBattleSiteSpawningTimer)
        {
            throw new Entitas.EntitasException(
                "Could not set BattleSiteSpawningTimer!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.BattleSiteSpawningTimer!",
                "You should check if the context already has a " + nameof(battleSiteSpawningTimerEntity) +
                " before setting it or use context." + nameof(ReplaceBattleSiteSpawningTimer) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddBattleSiteSpawningTimer(newTimerLeft);
        return entity_;
    }

    /// <summary>
    /// A per-frame update through this method rewrites the value on the one holder; only the first
    /// call creates it.
    /// </summary>
    public void ReplaceBattleSiteSpawningTimer(float newTimerLeft)
    {
        var entity_ = battleSiteSpawningTimerEntity;
        if (entity_ == null)
        {
            entity_ = SetBattleSiteSpawningTimer(newTimerLeft);
        }
        else
        {
            entity_.ReplaceBattleSiteSpawningTimer(newTimerLeft);
        }
    }

    /// <summary>
    /// After this, battleSiteSpawningTimer cannot be read until a holder is created again.
    /// </summary>
    public void RemoveBattleSiteSpawningTimer()
    {
        battleSiteSpawningTimerEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the CameraFocusRequest holder.
    /// </summary>
    public OverworldEntity cameraFocusRequestEntity
    {
        get { return GetGroup(OverworldMatcher.CameraFocusRequest).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.CameraFocusRequest cameraFocusRequest 
    { 
        get 
        { 
            return this.cameraFocusRequestEntity.cameraFocusRequest;
        } 
    }
    
    public bool hasCameraFocusRequest
    { 
        get { return cameraFocusRequestEntity != null; }
    }

    /// <summary>
    /// UnityEngine.Vector3 is a struct, so the position arrives as a copy, and later changes to the
    /// caller's variable do not reach the component.
    /// </summary>
    public OverworldEntity SetCameraFocusRequest(UnityEngine.Vector3 newV)
    {
        if (hasCameraFocusRequest)
        {
            throw new Entitas.EntitasException(
                "Could not set CameraFocusRequest!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.CameraFocusRequest!",
                "You should check if the context already has a " + nameof(cameraFocusRequestEntity) +
                " before setting it or use context." + nameof(ReplaceCameraFocusRequest) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddCameraFocusRequest(newV);
        return entity_;
    }

    /// <summary>
    /// Repeated requests overwrite the one stored position instead of queuing up. Example: Replace
    /// with (1,0,0) and then (2,0,0) leaves only (2,0,0).
    /// </summary>
    public void ReplaceCameraFocusRequest(UnityEngine.Vector3 newV)
    {
        var entity_ = cameraFocusRequestEntity;
        if (entity_ == null)
        {
            entity_ = SetCameraFocusRequest(newV);
        }
        else
        {
            entity_.ReplaceCameraFocusRequest(newV);
        }
    }

    /// <summary>
    /// Requires an existing holder; code that clears the request only sometimes should test
    /// hasCameraFocusRequest first.
    /// </summary>
    public void RemoveCameraFocusRequest()
    {
        cameraFocusRequestEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the CameraFollowTarget holder.
    /// </summary>
    public OverworldEntity cameraFollowTargetEntity
    {
        get { return GetGroup(OverworldMatcher.CameraFollowTarget).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.CameraFollowTarget cameraFollowTarget 
    { 
        get 
        { 
            return this.cameraFollowTargetEntity.cameraFollowTarget;
        } 
    }
    
    public bool hasCameraFollowTarget
    { 
        get { return cameraFollowTargetEntity != null; }
    }

    /// <summary>
    /// Stores the int newId on a new holder; the id is not checked against any entity here.
    /// </summary>
    public OverworldEntity SetCameraFollowTarget(int newId)
    {
        if (hasCameraFollowTarget)
        {
            throw new Entitas.EntitasException(
                "Could not set CameraFollowTarget!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.CameraFollowTarget!",
                "You should check if the context already has a " + nameof(cameraFollowTargetEntity) +
                " before setting it or use context." + nameof(ReplaceCameraFollowTarget) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddCameraFollowTarget(newId);
        return entity_;
    }

    /// <summary>
    /// Switching the followed id goes through here, so the holder entity stays the same while newId
    /// changes.
    /// </summary>
    public void ReplaceCameraFollowTarget(int newId)
    {
        var entity_ = cameraFollowTargetEntity;
        if (entity_ == null)
        {
            entity_ = SetCameraFollowTarget(newId);
        }
        else
        {
            entity_.ReplaceCameraFollowTarget(newId);
        }
    }

    /// <summary>
    /// Destroys the holder, leaving hasCameraFollowTarget false.
    /// </summary>
    public void RemoveCameraFollowTarget()
    {
        cameraFollowTargetEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the ConvoySpawningTimer holder.
    /// </summary>
    public OverworldEntity convoySpawningTimerEntity
    {
        get { return GetGroup(OverworldMatcher.ConvoySpawningTimer).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.ConvoySpawningTimer convoySpawningTimer 
    { 
        get 
        { 
            return this.convoySpawningTimerEntity.convoySpawningTimer;
        } 
    }
    
    public bool hasConvoySpawningTimer
    { 
        get { return convoySpawningTimerEntity != null; }
    }

    /// <summary>
    /// Same single-float setter shape as the other timer setters; it throws if a holder exists.
    /// </summary>
    public OverworldEntity SetConvoySpawningTimer(float newTimerLeft)
    {
        if (hasConvoySpawningTimer)
        {
            throw new Entitas.EntitasException(
                "Could not set ConvoySpawningTimer!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.ConvoySpawningTimer!",
                "You should check if the context already has a " + nameof(convoySpawningTimerEntity) +
                " before setting it or use context." + nameof(ReplaceConvoySpawningTimer) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddConvoySpawningTimer(newTimerLeft);
        return entity_;
    }

    /// <summary>
    /// Updates or creates the ConvoySpawningTimer value on its one holder.
    /// </summary>
    public void ReplaceConvoySpawningTimer(float newTimerLeft)
    {
        var entity_ = convoySpawningTimerEntity;
        if (entity_ == null)
        {
            entity_ = SetConvoySpawningTimer(newTimerLeft);
        }
        else
        {
            entity_.ReplaceConvoySpawningTimer(newTimerLeft);
        }
    }

    /// <summary>
    /// Destroys the ConvoySpawningTimer holder entity outright.
    /// </summary>
    public void RemoveConvoySpawningTimer()
    {
        convoySpawningTimerEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the EntitySpawningManager holder, whose data is a Queue of SpawnRequest.
    /// </summary>
    public OverworldEntity entitySpawningManagerEntity
    {
        get { return GetGroup(OverworldMatcher.EntitySpawningManager).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.EntitySpawningManager entitySpawningManager 
    { 
        get 
        { 
            return this.entitySpawningManagerEntity.entitySpawningManager;
        } 
    }
    
    public bool hasEntitySpawningManager
    { 
        get { return entitySpawningManagerEntity != null; }
    }

    /// <summary>
    /// The queue object is passed to AddEntitySpawningManager as given. Requests already in it are
    /// not read or validated here.
    /// </summary>
    public OverworldEntity SetEntitySpawningManager(System.Collections.Generic.Queue<PhantomBrigade.Overworld.Components.EntitySpawningManager.SpawnRequest> newRequestQueue)
    {
        if (hasEntitySpawningManager)
        {
            throw new Entitas.EntitasException(
                "Could not set EntitySpawningManager!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.EntitySpawningManager!",
                "You should check if the context already has a " + nameof(entitySpawningManagerEntity) +
                " before setting it or use context." + nameof(ReplaceEntitySpawningManager) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddEntitySpawningManager(newRequestQueue);
        return entity_;
    }

    /// <summary>
    /// Replacing swaps the whole queue object on the holder; items are not merged between the old
    /// queue and the new one.
    /// </summary>
    public void ReplaceEntitySpawningManager(System.Collections.Generic.Queue<PhantomBrigade.Overworld.Components.EntitySpawningManager.SpawnRequest> newRequestQueue)
    {
        var entity_ = entitySpawningManagerEntity;
        if (entity_ == null)
        {
            entity_ = SetEntitySpawningManager(newRequestQueue);
        }
        else
        {
            entity_.ReplaceEntitySpawningManager(newRequestQueue);
        }
    }

    /// <summary>
    /// Destroys the holder, so the context no longer reaches the queue through
    /// entitySpawningManager.
    /// </summary>
    public void RemoveEntitySpawningManager()
    {
        entitySpawningManagerEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the EventEvaluationCooldownLong holder.
    /// </summary>
    public OverworldEntity eventEvaluationCooldownLongEntity
    {
        get { return GetGroup(OverworldMatcher.EventEvaluationCooldownLong).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.EventEvaluationCooldownLong eventEvaluationCooldownLong 
    { 
        get 
        { 
            return this.eventEvaluationCooldownLongEntity.eventEvaluationCooldownLong;
        } 
    }
    
    public bool hasEventEvaluationCooldownLong
    { 
        get { return eventEvaluationCooldownLongEntity != null; }
    }

    /// <summary>
    /// Its single float newF goes to AddEventEvaluationCooldownLong unchanged.
    /// </summary>
    public OverworldEntity SetEventEvaluationCooldownLong(float newF)
    {
        if (hasEventEvaluationCooldownLong)
        {
            throw new Entitas.EntitasException(
                "Could not set EventEvaluationCooldownLong!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.EventEvaluationCooldownLong!",
                "You should check if the context already has a " + nameof(eventEvaluationCooldownLongEntity) +
                " before setting it or use context." + nameof(ReplaceEventEvaluationCooldownLong) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddEventEvaluationCooldownLong(newF);
        return entity_;
    }

    /// <summary>
    /// Upsert for the long cooldown; this holder is separate from the medium and short cooldown
    /// holders below.
    /// </summary>
    public void ReplaceEventEvaluationCooldownLong(float newF)
    {
        var entity_ = eventEvaluationCooldownLongEntity;
        if (entity_ == null)
        {
            entity_ = SetEventEvaluationCooldownLong(newF);
        }
        else
        {
            entity_.ReplaceEventEvaluationCooldownLong(newF);
        }
    }

    public void RemoveEventEvaluationCooldownLong()
    {
        eventEvaluationCooldownLongEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the EventEvaluationCooldownMedium holder; it is an entity of its own, distinct
    /// from the long one.
    /// </summary>
    public OverworldEntity eventEvaluationCooldownMediumEntity
    {
        get { return GetGroup(OverworldMatcher.EventEvaluationCooldownMedium).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.EventEvaluationCooldownMedium eventEvaluationCooldownMedium 
    { 
        get 
        { 
            return this.eventEvaluationCooldownMediumEntity.eventEvaluationCooldownMedium;
        } 
    }
    
    public bool hasEventEvaluationCooldownMedium
    { 
        get { return eventEvaluationCooldownMediumEntity != null; }
    }

    /// <summary>
    /// Throws if a medium cooldown holder exists, whatever the long or short cooldowns hold.
    /// </summary>
    public OverworldEntity SetEventEvaluationCooldownMedium(float newF)
    {
        if (hasEventEvaluationCooldownMedium)
        {
            throw new Entitas.EntitasException(
                "Could not set EventEvaluationCooldownMedium!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.EventEvaluationCooldownMedium!",
                "You should check if the context already has a " + nameof(eventEvaluationCooldownMediumEntity) +
                " before setting it or use context." + nameof(ReplaceEventEvaluationCooldownMedium) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddEventEvaluationCooldownMedium(newF);
        return entity_;
    }

    /// <summary>
    /// Updates or creates the medium cooldown value.
    /// </summary>
    public void ReplaceEventEvaluationCooldownMedium(float newF)
    {
        var entity_ = eventEvaluationCooldownMediumEntity;
        if (entity_ == null)
        {
            entity_ = SetEventEvaluationCooldownMedium(newF);
        }
        else
        {
            entity_.ReplaceEventEvaluationCooldownMedium(newF);
        }
    }

    public void RemoveEventEvaluationCooldownMedium()
    {
        eventEvaluationCooldownMediumEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the EventEvaluationCooldownShort holder.
    /// </summary>
    public OverworldEntity eventEvaluationCooldownShortEntity
    {
        get { return GetGroup(OverworldMatcher.EventEvaluationCooldownShort).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.EventEvaluationCooldownShort eventEvaluationCooldownShort 
    { 
        get 
        { 
            return this.eventEvaluationCooldownShortEntity.eventEvaluationCooldownShort;
        } 
    }
    
    public bool hasEventEvaluationCooldownShort
    { 
        get { return eventEvaluationCooldownShortEntity != null; }
    }

    /// <summary>
    /// Creates the short cooldown holder with newF.
    /// </summary>
    public OverworldEntity SetEventEvaluationCooldownShort(float newF)
    {
        if (hasEventEvaluationCooldownShort)
        {
            throw new Entitas.EntitasException(
                "Could not set EventEvaluationCooldownShort!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.EventEvaluationCooldownShort!",
                "You should check if the context already has a " + nameof(eventEvaluationCooldownShortEntity) +
                " before setting it or use context." + nameof(ReplaceEventEvaluationCooldownShort) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddEventEvaluationCooldownShort(newF);
        return entity_;
    }

    /// <summary>
    /// Upserts the short cooldown. Writing all three cooldowns through Replace leaves three holder
    /// entities, one per component.
    /// </summary>
    public void ReplaceEventEvaluationCooldownShort(float newF)
    {
        var entity_ = eventEvaluationCooldownShortEntity;
        if (entity_ == null)
        {
            entity_ = SetEventEvaluationCooldownShort(newF);
        }
        else
        {
            entity_.ReplaceEventEvaluationCooldownShort(newF);
        }
    }

    public void RemoveEventEvaluationCooldownShort()
    {
        eventEvaluationCooldownShortEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the EventInProgressActorPilots holder, whose data is a Dictionary&lt;string,
    /// int&gt;.
    /// </summary>
    public OverworldEntity eventInProgressActorPilotsEntity
    {
        get { return GetGroup(OverworldMatcher.EventInProgressActorPilots).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.EventInProgressActorPilots eventInProgressActorPilots 
    { 
        get 
        { 
            return this.eventInProgressActorPilotsEntity.eventInProgressActorPilots;
        } 
    }
    
    public bool hasEventInProgressActorPilots
    { 
        get { return eventInProgressActorPilotsEntity != null; }
    }

    /// <summary>
    /// The dictionary reaches AddEventInProgressActorPilots as given; null or empty dictionaries
    /// are not rejected here.
    /// </summary>
    public OverworldEntity SetEventInProgressActorPilots(System.Collections.Generic.Dictionary<string, int> newPersistentIDs)
    {
        if (hasEventInProgressActorPilots)
        {
            throw new Entitas.EntitasException(
                "Could not set EventInProgressActorPilots!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.EventInProgressActorPilots!",
                "You should check if the context already has a " + nameof(eventInProgressActorPilotsEntity) +
                " before setting it or use context." + nameof(ReplaceEventInProgressActorPilots) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddEventInProgressActorPilots(newPersistentIDs);
        return entity_;
    }

    /// <summary>
    /// Replaces the whole dictionary on the holder rather than merging keys into the old one.
    /// </summary>
    public void ReplaceEventInProgressActorPilots(System.Collections.Generic.Dictionary<string, int> newPersistentIDs)
    {
        var entity_ = eventInProgressActorPilotsEntity;
        if (entity_ == null)
        {
            entity_ = SetEventInProgressActorPilots(newPersistentIDs);
        }
        else
        {
            entity_.ReplaceEventInProgressActorPilots(newPersistentIDs);
        }
    }

    /// <summary>
    /// Destroys the pilots holder; the units and world holders are separate entities and stay.
    /// </summary>
    public void RemoveEventInProgressActorPilots()
    {
        eventInProgressActorPilotsEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the EventInProgressActorUnits holder; it has the same dictionary type as the
    /// pilots one but its own entity.
    /// </summary>
    public OverworldEntity eventInProgressActorUnitsEntity
    {
        get { return GetGroup(OverworldMatcher.EventInProgressActorUnits).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.EventInProgressActorUnits eventInProgressActorUnits 
    { 
        get 
        { 
            return this.eventInProgressActorUnitsEntity.eventInProgressActorUnits;
        } 
    }
    
    public bool hasEventInProgressActorUnits
    { 
        get { return eventInProgressActorUnitsEntity != null; }
    }

    /// <summary>
    /// Creates the units holder, throwing if one already exists.
    /// </summary>
    public OverworldEntity SetEventInProgressActorUnits(System.Collections.Generic.Dictionary<string, int> newPersistentIDs)
    {
        if (hasEventInProgressActorUnits)
        {
            throw new Entitas.EntitasException(
                "Could not set EventInProgressActorUnits!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.EventInProgressActorUnits!",
                "You should check if the context already has a " + nameof(eventInProgressActorUnitsEntity) +
                " before setting it or use context." + nameof(ReplaceEventInProgressActorUnits) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddEventInProgressActorUnits(newPersistentIDs);
        return entity_;
    }

    /// <summary>
    /// Upsert for the units dictionary.
    /// </summary>
    public void ReplaceEventInProgressActorUnits(System.Collections.Generic.Dictionary<string, int> newPersistentIDs)
    {
        var entity_ = eventInProgressActorUnitsEntity;
        if (entity_ == null)
        {
            entity_ = SetEventInProgressActorUnits(newPersistentIDs);
        }
        else
        {
            entity_.ReplaceEventInProgressActorUnits(newPersistentIDs);
        }
    }

    public void RemoveEventInProgressActorUnits()
    {
        eventInProgressActorUnitsEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the EventInProgressActorWorld holder.
    /// </summary>
    public OverworldEntity eventInProgressActorWorldEntity
    {
        get { return GetGroup(OverworldMatcher.EventInProgressActorWorld).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.EventInProgressActorWorld eventInProgressActorWorld 
    { 
        get 
        { 
            return this.eventInProgressActorWorldEntity.eventInProgressActorWorld;
        } 
    }
    
    public bool hasEventInProgressActorWorld
    { 
        get { return eventInProgressActorWorldEntity != null; }
    }

    /// <summary>
    /// Creates the world-actor holder from newPersistentIDs.
    /// </summary>
    public OverworldEntity SetEventInProgressActorWorld(System.Collections.Generic.Dictionary<string, int> newPersistentIDs)
    {
        if (hasEventInProgressActorWorld)
        {
            throw new Entitas.EntitasException(
                "Could not set EventInProgressActorWorld!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.EventInProgressActorWorld!",
                "You should check if the context already has a " + nameof(eventInProgressActorWorldEntity) +
                " before setting it or use context." + nameof(ReplaceEventInProgressActorWorld) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddEventInProgressActorWorld(newPersistentIDs);
        return entity_;
    }

    /// <summary>
    /// Upsert for the world-actor dictionary.
    /// </summary>
    public void ReplaceEventInProgressActorWorld(System.Collections.Generic.Dictionary<string, int> newPersistentIDs)
    {
        var entity_ = eventInProgressActorWorldEntity;
        if (entity_ == null)
        {
            entity_ = SetEventInProgressActorWorld(newPersistentIDs);
        }
        else
        {
            entity_.ReplaceEventInProgressActorWorld(newPersistentIDs);
        }
    }

    /// <summary>
    /// Destroys only the world-actor holder; the other EventInProgress holders are not affected.
    /// </summary>
    public void RemoveEventInProgressActorWorld()
    {
        eventInProgressActorWorldEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the EventInProgress holder, which carries a key, a step and a target id.
    /// </summary>
    public OverworldEntity eventInProgressEntity
    {
        get { return GetGroup(OverworldMatcher.EventInProgress).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.EventInProgress eventInProgress 
    { 
        get 
        { 
            return this.eventInProgressEntity.eventInProgress;
        } 
    }
    
    public bool hasEventInProgress
    { 
        get { return eventInProgressEntity != null; }
    }

    /// <summary>
    /// All three values go into one component on a new holder. Passing a null key or step is not
    /// checked here.
    /// </summary>
    public OverworldEntity SetEventInProgress(string newKey, string newStep, int newTargetOverworldID)
    {
        if (hasEventInProgress)
        {
            throw new Entitas.EntitasException(
                "Could not set EventInProgress!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.EventInProgress!",
                "You should check if the context already has a " + nameof(eventInProgressEntity) +
                " before setting it or use context." + nameof(ReplaceEventInProgress) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddEventInProgress(newKey, newStep, newTargetOverworldID);
        return entity_;
    }

    /// <summary>
    /// Updates all three fields together; there is no overload that changes just the step. Example:
    /// Replace(k, "s2", 7) after Set(k, "s1", 7) keeps one holder and only the step differs.
    /// </summary>
    public void ReplaceEventInProgress(string newKey, string newStep, int newTargetOverworldID)
    {
        var entity_ = eventInProgressEntity;
        if (entity_ == null)
        {
            entity_ = SetEventInProgress(newKey, newStep, newTargetOverworldID);
        }
        else
        {
            entity_.ReplaceEventInProgress(newKey, newStep, newTargetOverworldID);
        }
    }

    /// <summary>
    /// Destroys the EventInProgress holder. Related holders such as the actor dictionaries must be
    /// removed with their own calls.
    /// </summary>
    public void RemoveEventInProgress()
    {
        eventInProgressEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the EventInProgressPersistentLookup holder, keyed by int rather than string.
    /// </summary>
    public OverworldEntity eventInProgressPersistentLookupEntity
    {
        get { return GetGroup(OverworldMatcher.EventInProgressPersistentLookup).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.EventInProgressPersistentLookup eventInProgressPersistentLookup 
    { 
        get 
        { 
            return this.eventInProgressPersistentLookupEntity.eventInProgressPersistentLookup;
        } 
    }
    
    public bool hasEventInProgressPersistentLookup
    { 
        get { return eventInProgressPersistentLookupEntity != null; }
    }

    /// <summary>
    /// Stores the Dictionary&lt;int, int&gt; on a new holder.
    /// </summary>
    public OverworldEntity SetEventInProgressPersistentLookup(System.Collections.Generic.Dictionary<int, int> newPersistentIDs)
    {
        if (hasEventInProgressPersistentLookup)
        {
            throw new Entitas.EntitasException(
                "Could not set EventInProgressPersistentLookup!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.EventInProgressPersistentLookup!",
                "You should check if the context already has a " + nameof(eventInProgressPersistentLookupEntity) +
                " before setting it or use context." + nameof(ReplaceEventInProgressPersistentLookup) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddEventInProgressPersistentLookup(newPersistentIDs);
        return entity_;
    }

    /// <summary>
    /// Replaces the int-keyed dictionary or creates the holder for it.
    /// </summary>
    public void ReplaceEventInProgressPersistentLookup(System.Collections.Generic.Dictionary<int, int> newPersistentIDs)
    {
        var entity_ = eventInProgressPersistentLookupEntity;
        if (entity_ == null)
        {
            entity_ = SetEventInProgressPersistentLookup(newPersistentIDs);
        }
        else
        {
            entity_.ReplaceEventInProgressPersistentLookup(newPersistentIDs);
        }
    }

    /// <summary>
    /// Destroys the lookup holder.
    /// </summary>
    public void RemoveEventInProgressPersistentLookup()
    {
        eventInProgressPersistentLookupEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the EventInProgressSpawns holder.
    /// </summary>
    public OverworldEntity eventInProgressSpawnsEntity
    {
        get { return GetGroup(OverworldMatcher.EventInProgressSpawns).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.EventInProgressSpawns eventInProgressSpawns 
    { 
        get 
        { 
            return this.eventInProgressSpawnsEntity.eventInProgressSpawns;
        } 
    }
    
    public bool hasEventInProgressSpawns
    { 
        get { return eventInProgressSpawnsEntity != null; }
    }

    /// <summary>
    /// Creates the spawns holder from the string-keyed dictionary.
    /// </summary>
    public OverworldEntity SetEventInProgressSpawns(System.Collections.Generic.Dictionary<string, int> newPersistentIDs)
    {
        if (hasEventInProgressSpawns)
        {
            throw new Entitas.EntitasException(
                "Could not set EventInProgressSpawns!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.EventInProgressSpawns!",
                "You should check if the context already has a " + nameof(eventInProgressSpawnsEntity) +
                " before setting it or use context." + nameof(ReplaceEventInProgressSpawns) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddEventInProgressSpawns(newPersistentIDs);
        return entity_;
    }

    /// <summary>
    /// Upsert for the spawns dictionary.
    /// </summary>
    public void ReplaceEventInProgressSpawns(System.Collections.Generic.Dictionary<string, int> newPersistentIDs)
    {
        var entity_ = eventInProgressSpawnsEntity;
        if (entity_ == null)
        {
            entity_ = SetEventInProgressSpawns(newPersistentIDs);
        }
        else
        {
            entity_.ReplaceEventInProgressSpawns(newPersistentIDs);
        }
    }

    public void RemoveEventInProgressSpawns()
    {
        eventInProgressSpawnsEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the GraphLoadRequest holder.
    /// </summary>
    public OverworldEntity graphLoadRequestEntity
    {
        get { return GetGroup(OverworldMatcher.GraphLoadRequest).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.GraphLoadRequest graphLoadRequest 
    { 
        get 
        { 
            return this.graphLoadRequestEntity.graphLoadRequest;
        } 
    }
    
    public bool hasGraphLoadRequest
    { 
        get { return graphLoadRequestEntity != null; }
    }

    /// <summary>
    /// Stores the string newS on a new holder; an empty or null string is stored as given.
    /// </summary>
    public OverworldEntity SetGraphLoadRequest(string newS)
    {
        if (hasGraphLoadRequest)
        {
            throw new Entitas.EntitasException(
                "Could not set GraphLoadRequest!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.GraphLoadRequest!",
                "You should check if the context already has a " + nameof(graphLoadRequestEntity) +
                " before setting it or use context." + nameof(ReplaceGraphLoadRequest) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddGraphLoadRequest(newS);
        return entity_;
    }

    /// <summary>
    /// A second load request before the first is removed replaces the first request's string
    /// instead of adding another holder.
    /// </summary>
    public void ReplaceGraphLoadRequest(string newS)
    {
        var entity_ = graphLoadRequestEntity;
        if (entity_ == null)
        {
            entity_ = SetGraphLoadRequest(newS);
        }
        else
        {
            entity_.ReplaceGraphLoadRequest(newS);
        }
    }

    /// <summary>
    /// Destroys the request holder, leaving hasGraphLoadRequest false.
    /// </summary>
    public void RemoveGraphLoadRequest()
    {
        graphLoadRequestEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the Hope holder.
    /// </summary>
    public OverworldEntity hopeEntity
    {
        get { return GetGroup(OverworldMatcher.Hope).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.Hope hope 
    { 
        get 
        { 
            return this.hopeEntity.hope;
        } 
    }
    
    public bool hasHope
    { 
        get { return hopeEntity != null; }
    }

    /// <summary>
    /// Stores the int newI with no range check.
    /// </summary>
    public OverworldEntity SetHope(int newI)
    {
        if (hasHope)
        {
            throw new Entitas.EntitasException(
                "Could not set Hope!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.Hope!",
                "You should check if the context already has a " + nameof(hopeEntity) +
                " before setting it or use context." + nameof(ReplaceHope) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddHope(newI);
        return entity_;
    }

    /// <summary>
    /// Example: Replace(5) with no holder creates one holding 5; a later Replace(4) rewrites it to
    /// 4 on the same entity.
    /// </summary>
    public void ReplaceHope(int newI)
    {
        var entity_ = hopeEntity;
        if (entity_ == null)
        {
            entity_ = SetHope(newI);
        }
        else
        {
            entity_.ReplaceHope(newI);
        }
    }

    /// <summary>
    /// Destroys the Hope holder.
    /// </summary>
    public void RemoveHope()
    {
        hopeEntity.Destroy();
    }

    /// <summary>
    /// The double "Entity" in hoveredEntityEntity comes from the component being named
    /// HoveredEntity: this getter returns the holder, and hoveredEntity below returns the
    /// component.
    /// </summary>
    public OverworldEntity hoveredEntityEntity
    {
        get { return GetGroup(OverworldMatcher.HoveredEntity).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.HoveredEntity hoveredEntity 
    { 
        get 
        { 
            return this.hoveredEntityEntity.hoveredEntity;
        } 
    }
    
    public bool hasHoveredEntity
    { 
        get { return hoveredEntityEntity != null; }
    }

    /// <summary>
    /// Stores the hovered id newId on a new holder.
    /// </summary>
    public OverworldEntity SetHoveredEntity(int newId)
    {
        if (hasHoveredEntity)
        {
            throw new Entitas.EntitasException(
                "Could not set HoveredEntity!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.HoveredEntity!",
                "You should check if the context already has a " + nameof(hoveredEntityEntity) +
                " before setting it or use context." + nameof(ReplaceHoveredEntity) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddHoveredEntity(newId);
        return entity_;
    }

    /// <summary>
    /// Changing the hovered id goes through here so the holder is kept.
    /// </summary>
    public void ReplaceHoveredEntity(int newId)
    {
        var entity_ = hoveredEntityEntity;
        if (entity_ == null)
        {
            entity_ = SetHoveredEntity(newId);
        }
        else
        {
            entity_.ReplaceHoveredEntity(newId);
        }
    }

    /// <summary>
    /// Destroys the holder, leaving hasHoveredEntity false.
    /// </summary>
    public void RemoveHoveredEntity()
    {
        hoveredEntityEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the InteractionEventLock flag holder.
    /// </summary>
    public OverworldEntity interactionEventLockEntity
    {
        get { return GetGroup(OverworldMatcher.InteractionEventLock).GetSingleEntity(); }
    }
    
    public bool isInteractionEventLock
    {
        get { return interactionEventLockEntity != null; }
        set
        {
            var entity = interactionEventLockEntity;
            // Setting the flag to its current state does nothing, so repeated true assignments
            // keep exactly one holder.
            if (value != (entity != null))
            {
                if (value)
                {
                    // Turning the flag on always uses a new entity, never an existing one.
                    CreateEntity().isInteractionEventLock = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Lookup for the LastKnownPlayerLocation holder, which stores a position and a float time.
    /// </summary>
    public OverworldEntity lastKnownPlayerLocationEntity
    {
        get { return GetGroup(OverworldMatcher.LastKnownPlayerLocation).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.LastKnownPlayerLocation lastKnownPlayerLocation 
    { 
        get 
        { 
            return this.lastKnownPlayerLocationEntity.lastKnownPlayerLocation;
        } 
    }
    
    public bool hasLastKnownPlayerLocation
    { 
        get { return lastKnownPlayerLocationEntity != null; }
    }

    /// <summary>
    /// The Vector3 arrives as a struct copy, and both values go to AddLastKnownPlayerLocation
    /// together.
    /// </summary>
    public OverworldEntity SetLastKnownPlayerLocation(UnityEngine.Vector3 newV, float newTime)
    {
        if (hasLastKnownPlayerLocation)
        {
            throw new Entitas.EntitasException(
                "Could not set LastKnownPlayerLocation!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.LastKnownPlayerLocation!",
                "You should check if the context already has a " + nameof(lastKnownPlayerLocationEntity) +
                " before setting it or use context." + nameof(ReplaceLastKnownPlayerLocation) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddLastKnownPlayerLocation(newV, newTime);
        return entity_;
    }

    /// <summary>
    /// Updates position and time together. A caller cannot change one without passing the other, so
    /// pass the stored value again to keep it.
    /// </summary>
    public void ReplaceLastKnownPlayerLocation(UnityEngine.Vector3 newV, float newTime)
    {
        var entity_ = lastKnownPlayerLocationEntity;
        if (entity_ == null)
        {
            entity_ = SetLastKnownPlayerLocation(newV, newTime);
        }
        else
        {
            entity_.ReplaceLastKnownPlayerLocation(newV, newTime);
        }
    }

    /// <summary>
    /// Destroys the location holder.
    /// </summary>
    public void RemoveLastKnownPlayerLocation()
    {
        lastKnownPlayerLocationEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the MovementAttemptRequest flag holder.
    /// </summary>
    public OverworldEntity movementAttemptRequestEntity
    {
        get { return GetGroup(OverworldMatcher.MovementAttemptRequest).GetSingleEntity(); }
    }
    
    public bool isMovementAttemptRequest
    {
        get { return movementAttemptRequestEntity != null; }
        set
        {
            var entity = movementAttemptRequestEntity;
            // Same change-only rule: false with no holder is a no-op, so clearing an already clear
            // request is harmless.
            if (value != (entity != null))
            {
                if (value)
                {
                    // Raising the flag creates a dedicated entity that carries only this flag at
                    // first.
                    CreateEntity().isMovementAttemptRequest = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Lookup for the ObserverVisionRangeMultiplier holder, which stores a current and a target
    /// float.
    /// </summary>
    public OverworldEntity observerVisionRangeMultiplierEntity
    {
        get { return GetGroup(OverworldMatcher.ObserverVisionRangeMultiplier).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.ObserverVisionRangeMultiplier observerVisionRangeMultiplier 
    { 
        get 
        { 
            return this.observerVisionRangeMultiplierEntity.observerVisionRangeMultiplier;
        } 
    }
    
    public bool hasObserverVisionRangeMultiplier
    { 
        get { return observerVisionRangeMultiplierEntity != null; }
    }

    /// <summary>
    /// Both floats are stored as given; nothing here keeps current and target in any order or
    /// range.
    /// </summary>
    public OverworldEntity SetObserverVisionRangeMultiplier(float newCurrent, float newTarget)
    {
        if (hasObserverVisionRangeMultiplier)
        {
            throw new Entitas.EntitasException(
                "Could not set ObserverVisionRangeMultiplier!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.ObserverVisionRangeMultiplier!",
                "You should check if the context already has a " + nameof(observerVisionRangeMultiplierEntity) +
                " before setting it or use context." + nameof(ReplaceObserverVisionRangeMultiplier) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddObserverVisionRangeMultiplier(newCurrent, newTarget);
        return entity_;
    }

    /// <summary>
    /// Rewrites both values on the existing holder, or creates it when absent.
    /// </summary>
    public void ReplaceObserverVisionRangeMultiplier(float newCurrent, float newTarget)
    {
        var entity_ = observerVisionRangeMultiplierEntity;
        if (entity_ == null)
        {
            entity_ = SetObserverVisionRangeMultiplier(newCurrent, newTarget);
        }
        else
        {
            entity_.ReplaceObserverVisionRangeMultiplier(newCurrent, newTarget);
        }
    }

    /// <summary>
    /// Destroys the multiplier holder.
    /// </summary>
    public void RemoveObserverVisionRangeMultiplier()
    {
        observerVisionRangeMultiplierEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the PaintedAbilityTarget holder.
    /// </summary>
    public OverworldEntity paintedAbilityTargetEntity
    {
        get { return GetGroup(OverworldMatcher.PaintedAbilityTarget).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.PaintedAbilityTarget paintedAbilityTarget 
    { 
        get 
        { 
            return this.paintedAbilityTargetEntity.paintedAbilityTarget;
        } 
    }
    
    public bool hasPaintedAbilityTarget
    { 
        get { return paintedAbilityTargetEntity != null; }
    }

    /// <summary>
    /// Stores a copy of the Vector3 target on a new holder.
    /// </summary>
    public OverworldEntity SetPaintedAbilityTarget(UnityEngine.Vector3 newV)
    {
        if (hasPaintedAbilityTarget)
        {
            throw new Entitas.EntitasException(
                "Could not set PaintedAbilityTarget!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.PaintedAbilityTarget!",
                "You should check if the context already has a " + nameof(paintedAbilityTargetEntity) +
                " before setting it or use context." + nameof(ReplacePaintedAbilityTarget) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddPaintedAbilityTarget(newV);
        return entity_;
    }

    /// <summary>
    /// A new target position overwrites the old one on the same holder.
    /// </summary>
    public void ReplacePaintedAbilityTarget(UnityEngine.Vector3 newV)
    {
        var entity_ = paintedAbilityTargetEntity;
        if (entity_ == null)
        {
            entity_ = SetPaintedAbilityTarget(newV);
        }
        else
        {
            entity_.ReplacePaintedAbilityTarget(newV);
        }
    }

    /// <summary>
    /// Destroys the target holder.
    /// </summary>
    public void RemovePaintedAbilityTarget()
    {
        paintedAbilityTargetEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the PathfindingLink holder, which refers to an AstarPath instance.
    /// </summary>
    public OverworldEntity pathfindingLinkEntity
    {
        get { return GetGroup(OverworldMatcher.PathfindingLink).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.PathfindingLink pathfindingLink 
    { 
        get 
        { 
            return this.pathfindingLinkEntity.pathfindingLink;
        } 
    }
    
    public bool hasPathfindingLink
    { 
        get { return pathfindingLinkEntity != null; }
    }

    /// <summary>
    /// Stores the AstarPath reference; a null pathfinder is not rejected here.
    /// </summary>
    public OverworldEntity SetPathfindingLink(AstarPath newPathfinder)
    {
        if (hasPathfindingLink)
        {
            throw new Entitas.EntitasException(
                "Could not set PathfindingLink!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.PathfindingLink!",
                "You should check if the context already has a " + nameof(pathfindingLinkEntity) +
                " before setting it or use context." + nameof(ReplacePathfindingLink) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddPathfindingLink(newPathfinder);
        return entity_;
    }

    /// <summary>
    /// Points the existing holder at a different AstarPath, or creates the holder when none exists.
    /// </summary>
    public void ReplacePathfindingLink(AstarPath newPathfinder)
    {
        var entity_ = pathfindingLinkEntity;
        if (entity_ == null)
        {
            entity_ = SetPathfindingLink(newPathfinder);
        }
        else
        {
            entity_.ReplacePathfindingLink(newPathfinder);
        }
    }

    /// <summary>
    /// Destroys the link entity. The AstarPath object itself is not touched by this call.
    /// </summary>
    public void RemovePathfindingLink()
    {
        pathfindingLinkEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the PatrolSpawningTimer holder.
    /// </summary>
    public OverworldEntity patrolSpawningTimerEntity
    {
        get { return GetGroup(OverworldMatcher.PatrolSpawningTimer).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.PatrolSpawningTimer patrolSpawningTimer 
    { 
        get 
        { 
            return this.patrolSpawningTimerEntity.patrolSpawningTimer;
        } 
    }
    
    public bool hasPatrolSpawningTimer
    { 
        get { return patrolSpawningTimerEntity != null; }
    }

    /// <summary>
    /// Creates the patrol timer holder with newTimerLeft.
    /// </summary>
    public OverworldEntity SetPatrolSpawningTimer(float newTimerLeft)
    {
        if (hasPatrolSpawningTimer)
        {
            throw new Entitas.EntitasException(
                "Could not set PatrolSpawningTimer!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.PatrolSpawningTimer!",
                "You should check if the context already has a " + nameof(patrolSpawningTimerEntity) +
                " before setting it or use context." + nameof(ReplacePatrolSpawningTimer) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddPatrolSpawningTimer(newTimerLeft);
        return entity_;
    }

    /// <summary>
    /// Upsert for the patrol timer.
    /// </summary>
    public void ReplacePatrolSpawningTimer(float newTimerLeft)
    {
        var entity_ = patrolSpawningTimerEntity;
        if (entity_ == null)
        {
            entity_ = SetPatrolSpawningTimer(newTimerLeft);
        }
        else
        {
            entity_.ReplacePatrolSpawningTimer(newTimerLeft);
        }
    }

    public void RemovePatrolSpawningTimer()
    {
        patrolSpawningTimerEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the PlayerWeather holder.
    /// </summary>
    public OverworldEntity playerWeatherEntity
    {
        get { return GetGroup(OverworldMatcher.PlayerWeather).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.PlayerWeather playerWeather 
    { 
        get 
        { 
            return this.playerWeatherEntity.playerWeather;
        } 
    }
    
    public bool hasPlayerWeather
    { 
        get { return playerWeatherEntity != null; }
    }

    /// <summary>
    /// UnityEngine.Color is a struct, so the colour is stored from a copy of the argument.
    /// </summary>
    public OverworldEntity SetPlayerWeather(UnityEngine.Color newC)
    {
        if (hasPlayerWeather)
        {
            throw new Entitas.EntitasException(
                "Could not set PlayerWeather!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.PlayerWeather!",
                "You should check if the context already has a " + nameof(playerWeatherEntity) +
                " before setting it or use context." + nameof(ReplacePlayerWeather) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddPlayerWeather(newC);
        return entity_;
    }

    /// <summary>
    /// Updates the colour on the one holder, or creates it.
    /// </summary>
    public void ReplacePlayerWeather(UnityEngine.Color newC)
    {
        var entity_ = playerWeatherEntity;
        if (entity_ == null)
        {
            entity_ = SetPlayerWeather(newC);
        }
        else
        {
            entity_.ReplacePlayerWeather(newC);
        }
    }

    /// <summary>
    /// Destroys the weather holder.
    /// </summary>
    public void RemovePlayerWeather()
    {
        playerWeatherEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the PostCombatOverworldEntityID holder.
    /// </summary>
    public OverworldEntity postCombatOverworldEntityIDEntity
    {
        get { return GetGroup(OverworldMatcher.PostCombatOverworldEntityID).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.PostCombatOverworldEntityID postCombatOverworldEntityID 
    { 
        get 
        { 
            return this.postCombatOverworldEntityIDEntity.postCombatOverworldEntityID;
        } 
    }
    
    public bool hasPostCombatOverworldEntityID
    { 
        get { return postCombatOverworldEntityIDEntity != null; }
    }

    /// <summary>
    /// Stores newCombatSiteEntityID as given; it is not checked against existing entities.
    /// </summary>
    public OverworldEntity SetPostCombatOverworldEntityID(int newCombatSiteEntityID)
    {
        if (hasPostCombatOverworldEntityID)
        {
            throw new Entitas.EntitasException(
                "Could not set PostCombatOverworldEntityID!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.PostCombatOverworldEntityID!",
                "You should check if the context already has a " + nameof(postCombatOverworldEntityIDEntity) +
                " before setting it or use context." + nameof(ReplacePostCombatOverworldEntityID) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddPostCombatOverworldEntityID(newCombatSiteEntityID);
        return entity_;
    }

    /// <summary>
    /// Upsert for the stored id.
    /// </summary>
    public void ReplacePostCombatOverworldEntityID(int newCombatSiteEntityID)
    {
        var entity_ = postCombatOverworldEntityIDEntity;
        if (entity_ == null)
        {
            entity_ = SetPostCombatOverworldEntityID(newCombatSiteEntityID);
        }
        else
        {
            entity_.ReplacePostCombatOverworldEntityID(newCombatSiteEntityID);
        }
    }

    /// <summary>
    /// Destroys the holder, leaving hasPostCombatOverworldEntityID false.
    /// </summary>
    public void RemovePostCombatOverworldEntityID()
    {
        postCombatOverworldEntityIDEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the ProvinceAtWar holder.
    /// </summary>
    public OverworldEntity provinceAtWarEntity
    {
        get { return GetGroup(OverworldMatcher.ProvinceAtWar).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.ProvinceAtWar provinceAtWar 
    { 
        get 
        { 
            return this.provinceAtWarEntity.provinceAtWar;
        } 
    }
    
    public bool hasProvinceAtWar
    { 
        get { return provinceAtWarEntity != null; }
    }

    /// <summary>
    /// Stores one persistent id. Because the holder is unique, at most one such id is held at a
    /// time.
    /// </summary>
    public OverworldEntity SetProvinceAtWar(int newPersistentID)
    {
        if (hasProvinceAtWar)
        {
            throw new Entitas.EntitasException(
                "Could not set ProvinceAtWar!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.ProvinceAtWar!",
                "You should check if the context already has a " + nameof(provinceAtWarEntity) +
                " before setting it or use context." + nameof(ReplaceProvinceAtWar) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddProvinceAtWar(newPersistentID);
        return entity_;
    }

    /// <summary>
    /// Switching to another id rewrites it on the same holder.
    /// </summary>
    public void ReplaceProvinceAtWar(int newPersistentID)
    {
        var entity_ = provinceAtWarEntity;
        if (entity_ == null)
        {
            entity_ = SetProvinceAtWar(newPersistentID);
        }
        else
        {
            entity_.ReplaceProvinceAtWar(newPersistentID);
        }
    }

    public void RemoveProvinceAtWar()
    {
        provinceAtWarEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the ProvinceDistances holder.
    /// </summary>
    public OverworldEntity provinceDistancesEntity
    {
        get { return GetGroup(OverworldMatcher.ProvinceDistances).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.ProvinceDistances provinceDistances 
    { 
        get 
        { 
            return this.provinceDistancesEntity.provinceDistances;
        } 
    }
    
    public bool hasProvinceDistances
    { 
        get { return provinceDistancesEntity != null; }
    }

    /// <summary>
    /// Stores the Dictionary&lt;string, int&gt; distance table on a new holder.
    /// </summary>
    public OverworldEntity SetProvinceDistances(System.Collections.Generic.Dictionary<string, int> newDistanceDict)
    {
        if (hasProvinceDistances)
        {
            throw new Entitas.EntitasException(
                "Could not set ProvinceDistances!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.ProvinceDistances!",
                "You should check if the context already has a " + nameof(provinceDistancesEntity) +
                " before setting it or use context." + nameof(ReplaceProvinceDistances) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddProvinceDistances(newDistanceDict);
        return entity_;
    }

    /// <summary>
    /// Swaps in a whole new distance table rather than editing entries.
    /// </summary>
    public void ReplaceProvinceDistances(System.Collections.Generic.Dictionary<string, int> newDistanceDict)
    {
        var entity_ = provinceDistancesEntity;
        if (entity_ == null)
        {
            entity_ = SetProvinceDistances(newDistanceDict);
        }
        else
        {
            entity_.ReplaceProvinceDistances(newDistanceDict);
        }
    }

    public void RemoveProvinceDistances()
    {
        provinceDistancesEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the ProvinceLiberatedEventRefresh flag holder.
    /// </summary>
    public OverworldEntity provinceLiberatedEventRefreshEntity
    {
        get { return GetGroup(OverworldMatcher.ProvinceLiberatedEventRefresh).GetSingleEntity(); }
    }
    
    public bool isProvinceLiberatedEventRefresh
    {
        get { return provinceLiberatedEventRefreshEntity != null; }
        set
        {
            var entity = provinceLiberatedEventRefreshEntity;
            // Only a change of state creates or destroys the holder.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().isProvinceLiberatedEventRefresh = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Lookup for the ProvinceOwnershipRefresh flag holder; this is a separate entity from the
    /// liberated-event flag.
    /// </summary>
    public OverworldEntity provinceOwnershipRefreshEntity
    {
        get { return GetGroup(OverworldMatcher.ProvinceOwnershipRefresh).GetSingleEntity(); }
    }
    
    public bool isProvinceOwnershipRefresh
    {
        get { return provinceOwnershipRefreshEntity != null; }
        set
        {
            var entity = provinceOwnershipRefreshEntity;
            // Same change-only rule: setting false twice destroys only once.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().isProvinceOwnershipRefresh = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Lookup for the ProvinceSleepTimer holder.
    /// </summary>
    public OverworldEntity provinceSleepTimerEntity
    {
        get { return GetGroup(OverworldMatcher.ProvinceSleepTimer).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.ProvinceSleepTimer provinceSleepTimer 
    { 
        get 
        { 
            return this.provinceSleepTimerEntity.provinceSleepTimer;
        } 
    }
    
    public bool hasProvinceSleepTimer
    { 
        get { return provinceSleepTimerEntity != null; }
    }

    /// <summary>
    /// Creates the sleep timer holder with newTimerLeft.
    /// </summary>
    public OverworldEntity SetProvinceSleepTimer(float newTimerLeft)
    {
        if (hasProvinceSleepTimer)
        {
            throw new Entitas.EntitasException(
                "Could not set ProvinceSleepTimer!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.ProvinceSleepTimer!",
                "You should check if the context already has a " + nameof(provinceSleepTimerEntity) +
                " before setting it or use context." + nameof(ReplaceProvinceSleepTimer) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddProvinceSleepTimer(newTimerLeft);
        return entity_;
    }

    /// <summary>
    /// Upsert for the sleep timer value.
    /// </summary>
    public void ReplaceProvinceSleepTimer(float newTimerLeft)
    {
        var entity_ = provinceSleepTimerEntity;
        if (entity_ == null)
        {
            entity_ = SetProvinceSleepTimer(newTimerLeft);
        }
        else
        {
            entity_.ReplaceProvinceSleepTimer(newTimerLeft);
        }
    }

    public void RemoveProvinceSleepTimer()
    {
        provinceSleepTimerEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the ProvinceWarCheckRequested flag holder.
    /// </summary>
    public OverworldEntity provinceWarCheckRequestedEntity
    {
        get { return GetGroup(OverworldMatcher.ProvinceWarCheckRequested).GetSingleEntity(); }
    }
    
    public bool isProvinceWarCheckRequested
    {
        get { return provinceWarCheckRequestedEntity != null; }
        set
        {
            var entity = provinceWarCheckRequestedEntity;
            // Repeated requests while the flag is already on create nothing new.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().isProvinceWarCheckRequested = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Lookup for the RecaptureTimer holder.
    /// </summary>
    public OverworldEntity recaptureTimerEntity
    {
        get { return GetGroup(OverworldMatcher.RecaptureTimer).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.RecaptureTimer recaptureTimer 
    { 
        get 
        { 
            return this.recaptureTimerEntity.recaptureTimer;
        } 
    }
    
    public bool hasRecaptureTimer
    { 
        get { return recaptureTimerEntity != null; }
    }

    /// <summary>
    /// Creates the recapture timer holder.
    /// </summary>
    public OverworldEntity SetRecaptureTimer(float newTimerLeft)
    {
        if (hasRecaptureTimer)
        {
            throw new Entitas.EntitasException(
                "Could not set RecaptureTimer!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.RecaptureTimer!",
                "You should check if the context already has a " + nameof(recaptureTimerEntity) +
                " before setting it or use context." + nameof(ReplaceRecaptureTimer) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddRecaptureTimer(newTimerLeft);
        return entity_;
    }

    /// <summary>
    /// Upsert for the recapture timer.
    /// </summary>
    public void ReplaceRecaptureTimer(float newTimerLeft)
    {
        var entity_ = recaptureTimerEntity;
        if (entity_ == null)
        {
            entity_ = SetRecaptureTimer(newTimerLeft);
        }
        else
        {
            entity_.ReplaceRecaptureTimer(newTimerLeft);
        }
    }

    public void RemoveRecaptureTimer()
    {
        recaptureTimerEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the ResupplySiteActive holder.
    /// </summary>
    public OverworldEntity resupplySiteActiveEntity
    {
        get { return GetGroup(OverworldMatcher.ResupplySiteActive).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.ResupplySiteActive resupplySiteActive 
    { 
        get 
        { 
            return this.resupplySiteActiveEntity.resupplySiteActive;
        } 
    }
    
    public bool hasResupplySiteActive
    { 
        get { return resupplySiteActiveEntity != null; }
    }

    /// <summary>
    /// Stores one overworld id, so at most one id is recorded through this holder.
    /// </summary>
    public OverworldEntity SetResupplySiteActive(int newOverworldID)
    {
        if (hasResupplySiteActive)
        {
            throw new Entitas.EntitasException(
                "Could not set ResupplySiteActive!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.ResupplySiteActive!",
                "You should check if the context already has a " + nameof(resupplySiteActiveEntity) +
                " before setting it or use context." + nameof(ReplaceResupplySiteActive) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddResupplySiteActive(newOverworldID);
        return entity_;
    }

    /// <summary>
    /// Points the holder at a new id, or creates it.
    /// </summary>
    public void ReplaceResupplySiteActive(int newOverworldID)
    {
        var entity_ = resupplySiteActiveEntity;
        if (entity_ == null)
        {
            entity_ = SetResupplySiteActive(newOverworldID);
        }
        else
        {
            entity_.ReplaceResupplySiteActive(newOverworldID);
        }
    }

    public void RemoveResupplySiteActive()
    {
        resupplySiteActiveEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the SelectedEntity holder; like hoveredEntityEntity, the doubled name is the
    /// holder getter.
    /// </summary>
    public OverworldEntity selectedEntityEntity
    {
        get { return GetGroup(OverworldMatcher.SelectedEntity).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.SelectedEntity selectedEntity 
    { 
        get 
        { 
            return this.selectedEntityEntity.selectedEntity;
        } 
    }
    
    public bool hasSelectedEntity
    { 
        get { return selectedEntityEntity != null; }
    }

    /// <summary>
    /// Stores the selected id on a new holder.
    /// </summary>
    public OverworldEntity SetSelectedEntity(int newId)
    {
        if (hasSelectedEntity)
        {
            throw new Entitas.EntitasException(
                "Could not set SelectedEntity!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.SelectedEntity!",
                "You should check if the context already has a " + nameof(selectedEntityEntity) +
                " before setting it or use context." + nameof(ReplaceSelectedEntity) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddSelectedEntity(newId);
        return entity_;
    }

    /// <summary>
    /// Changing the selection rewrites the id on the same holder.
    /// </summary>
    public void ReplaceSelectedEntity(int newId)
    {
        var entity_ = selectedEntityEntity;
        if (entity_ == null)
        {
            entity_ = SetSelectedEntity(newId);
        }
        else
        {
            entity_.ReplaceSelectedEntity(newId);
        }
    }

    /// <summary>
    /// Destroys the selection holder.
    /// </summary>
    public void RemoveSelectedEntity()
    {
        selectedEntityEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the SimulateOneFrame flag holder.
    /// </summary>
    public OverworldEntity simulateOneFrameEntity
    {
        get { return GetGroup(OverworldMatcher.SimulateOneFrame).GetSingleEntity(); }
    }
    
    public bool isSimulateOneFrame
    {
        get { return simulateOneFrameEntity != null; }
        set
        {
            var entity = simulateOneFrameEntity;
            // Only a change of state acts, so setting true while the flag is already on does not
            // create a second holder.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().isSimulateOneFrame = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Lookup for the SimulationDeltaTime holder.
    /// </summary>
    public OverworldEntity simulationDeltaTimeEntity
    {
        get { return GetGroup(OverworldMatcher.SimulationDeltaTime).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.SimulationDeltaTime simulationDeltaTime 
    { 
        get 
        { 
            return this.simulationDeltaTimeEntity.simulationDeltaTime;
        } 
    }
    
    public bool hasSimulationDeltaTime
    { 
        get { return simulationDeltaTimeEntity != null; }
    }

    /// <summary>
    /// Stores newF unchecked; zero or negative values are kept as given.
    /// </summary>
    public OverworldEntity SetSimulationDeltaTime(float newF)
    {
        if (hasSimulationDeltaTime)
        {
            throw new Entitas.EntitasException(
                "Could not set SimulationDeltaTime!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.SimulationDeltaTime!",
                "You should check if the context already has a " + nameof(simulationDeltaTimeEntity) +
                " before setting it or use context." + nameof(ReplaceSimulationDeltaTime) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddSimulationDeltaTime(newF);
        return entity_;
    }

    /// <summary>
    /// A value written every frame through this method keeps one holder instead of creating new
    /// ones.
    /// </summary>
    public void ReplaceSimulationDeltaTime(float newF)
    {
        var entity_ = simulationDeltaTimeEntity;
        if (entity_ == null)
        {
            entity_ = SetSimulationDeltaTime(newF);
        }
        else
        {
            entity_.ReplaceSimulationDeltaTime(newF);
        }
    }

    public void RemoveSimulationDeltaTime()
    {
        simulationDeltaTimeEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the SimulationLockCountdown holder.
    /// </summary>
    public OverworldEntity simulationLockCountdownEntity
    {
        get { return GetGroup(OverworldMatcher.SimulationLockCountdown).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.SimulationLockCountdown simulationLockCountdown 
    { 
        get 
        { 
            return this.simulationLockCountdownEntity.simulationLockCountdown;
        } 
    }
    
    public bool hasSimulationLockCountdown
    { 
        get { return simulationLockCountdownEntity != null; }
    }

    /// <summary>
    /// Creates the countdown holder with newF.
    /// </summary>
    public OverworldEntity SetSimulationLockCountdown(float newF)
    {
        if (hasSimulationLockCountdown)
        {
            throw new Entitas.EntitasException(
                "Could not set SimulationLockCountdown!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.SimulationLockCountdown!",
                "You should check if the context already has a " + nameof(simulationLockCountdownEntity) +
                " before setting it or use context." + nameof(ReplaceSimulationLockCountdown) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddSimulationLockCountdown(newF);
        return entity_;
    }

    /// <summary>
    /// Upsert for the countdown value.
    /// </summary>
    public void ReplaceSimulationLockCountdown(float newF)
    {
        var entity_ = simulationLockCountdownEntity;
        if (entity_ == null)
        {
            entity_ = SetSimulationLockCountdown(newF);
        }
        else
        {
            entity_.ReplaceSimulationLockCountdown(newF);
        }
    }

    public void RemoveSimulationLockCountdown()
    {
        simulationLockCountdownEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the SimulationTime holder.
    /// </summary>
    public OverworldEntity simulationTimeEntity
    {
        get { return GetGroup(OverworldMatcher.SimulationTime).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.SimulationTime simulationTime 
    { 
        get 
        { 
            return this.simulationTimeEntity.simulationTime;
        } 
    }
    
    public bool hasSimulationTime
    { 
        get { return simulationTimeEntity != null; }
    }

    /// <summary>
    /// Creates the time holder; it throws if one exists, so later time updates must use
    /// ReplaceSimulationTime.
    /// </summary>
    public OverworldEntity SetSimulationTime(float newF)
    {
        if (hasSimulationTime)
        {
            throw new Entitas.EntitasException(
                "Could not set SimulationTime!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.SimulationTime!",
                "You should check if the context already has a " + nameof(simulationTimeEntity) +
                " before setting it or use context." + nameof(ReplaceSimulationTime) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddSimulationTime(newF);
        return entity_;
    }

    /// <summary>
    /// Rewrites the stored time on the one holder.
    /// </summary>
    public void ReplaceSimulationTime(float newF)
    {
        var entity_ = simulationTimeEntity;
        if (entity_ == null)
        {
            entity_ = SetSimulationTime(newF);
        }
        else
        {
            entity_.ReplaceSimulationTime(newF);
        }
    }

    public void RemoveSimulationTime()
    {
        simulationTimeEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the SimulationTimeScaleBackUp holder; it is kept apart from the
    /// SimulationTimeScale holder.
    /// </summary>
    public OverworldEntity simulationTimeScaleBackUpEntity
    {
        get { return GetGroup(OverworldMatcher.SimulationTimeScaleBackUp).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp simulationTimeScaleBackUp 
    { 
        get 
        { 
            return this.simulationTimeScaleBackUpEntity.simulationTimeScaleBackUp;
        } 
    }
    
    public bool hasSimulationTimeScaleBackUp
    { 
        get { return simulationTimeScaleBackUpEntity != null; }
    }

    /// <summary>
    /// Stores newF in the back-up holder only; the SimulationTimeScale holder is not touched.
    /// </summary>
    public OverworldEntity SetSimulationTimeScaleBackUp(float newF)
    {
        if (hasSimulationTimeScaleBackUp)
        {
            throw new Entitas.EntitasException(
                "Could not set SimulationTimeScaleBackUp!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp!",
                "You should check if the context already has a " + nameof(simulationTimeScaleBackUpEntity) +
                " before setting it or use context." + nameof(ReplaceSimulationTimeScaleBackUp) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddSimulationTimeScaleBackUp(newF);
        return entity_;
    }

    /// <summary>
    /// Upsert for the back-up value.
    /// </summary>
    public void ReplaceSimulationTimeScaleBackUp(float newF)
    {
        var entity_ = simulationTimeScaleBackUpEntity;
        if (entity_ == null)
        {
            entity_ = SetSimulationTimeScaleBackUp(newF);
        }
        else
        {
            entity_.ReplaceSimulationTimeScaleBackUp(newF);
        }
    }

    public void RemoveSimulationTimeScaleBackUp()
    {
        simulationTimeScaleBackUpEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the SimulationTimeScale holder.
    /// </summary>
    public OverworldEntity simulationTimeScaleEntity
    {
        get { return GetGroup(OverworldMatcher.SimulationTimeScale).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.SimulationTimeScale simulationTimeScale 
    { 
        get 
        { 
            return this.simulationTimeScaleEntity.simulationTimeScale;
        } 
    }
    
    public bool hasSimulationTimeScale
    { 
        get { return simulationTimeScaleEntity != null; }
    }

    /// <summary>
    /// Creates the scale holder with newF.
    /// </summary>
    public OverworldEntity SetSimulationTimeScale(float newF)
    {
        if (hasSimulationTimeScale)
        {
            throw new Entitas.EntitasException(
                "Could not set SimulationTimeScale!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.SimulationTimeScale!",
                "You should check if the context already has a " + nameof(simulationTimeScaleEntity) +
                " before setting it or use context." + nameof(ReplaceSimulationTimeScale) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddSimulationTimeScale(newF);
        return entity_;
    }

    /// <summary>
    /// Rewrites the scale value on the same holder, or creates it.
    /// </summary>
    public void ReplaceSimulationTimeScale(float newF)
    {
        var entity_ = simulationTimeScaleEntity;
        if (entity_ == null)
        {
            entity_ = SetSimulationTimeScale(newF);
        }
        else
        {
            entity_.ReplaceSimulationTimeScale(newF);
        }
    }

    public void RemoveSimulationTimeScale()
    {
        simulationTimeScaleEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the StateMachineMessages holder, which stores three MessageInfo lists.
    /// </summary>
    public OverworldEntity stateMachineMessagesEntity
    {
        get { return GetGroup(OverworldMatcher.StateMachineMessages).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.StateMachineMessages stateMachineMessages 
    { 
        get 
        { 
            return this.stateMachineMessagesEntity.stateMachineMessages;
        } 
    }
    
    public bool hasStateMachineMessages
    { 
        get { return stateMachineMessagesEntity != null; }
    }

    /// <summary>
    /// All three lists go into one component on a new holder, in the order to-add, instant, timed.
    /// </summary>
    public OverworldEntity SetStateMachineMessages(System.Collections.Generic.List<PhantomBrigade.Overworld.Components.StateMachineMessages.MessageInfo> newMessagesToAdd, System.Collections.Generic.List<PhantomBrigade.Overworld.Components.StateMachineMessages.MessageInfo> newMessagesInstant, System.Collections.Generic.List<PhantomBrigade.Overworld.Components.StateMachineMessages.MessageInfo> newMessagesTimed)
    {
        if (hasStateMachineMessages)
        {
            throw new Entitas.EntitasException(
                "Could not set StateMachineMessages!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.StateMachineMessages!",
                "You should check if the context already has a " + nameof(stateMachineMessagesEntity) +
                " before setting it or use context." + nameof(ReplaceStateMachineMessages) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddStateMachineMessages(newMessagesToAdd, newMessagesInstant, newMessagesTimed);
        return entity_;
    }

    /// <summary>
    /// Replaces all three lists together. To change one list, the caller passes the other two lists
    /// again.
    /// </summary>
    public void ReplaceStateMachineMessages(System.Collections.Generic.List<PhantomBrigade.Overworld.Components.StateMachineMessages.MessageInfo> newMessagesToAdd, System.Collections.Generic.List<PhantomBrigade.Overworld.Components.StateMachineMessages.MessageInfo> newMessagesInstant, System.Collections.Generic.List<PhantomBrigade.Overworld.Components.StateMachineMessages.MessageInfo> newMessagesTimed)
    {
        var entity_ = stateMachineMessagesEntity;
        if (entity_ == null)
        {
            entity_ = SetStateMachineMessages(newMessagesToAdd, newMessagesInstant, newMessagesTimed);
        }
        else
        {
            entity_.ReplaceStateMachineMessages(newMessagesToAdd, newMessagesInstant, newMessagesTimed);
        }
    }

    /// <summary>
    /// Destroys the holder, so all three lists become unreachable through this context at once.
    /// </summary>
    public void RemoveStateMachineMessages()
    {
        stateMachineMessagesEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the TargetingAttemptRequest flag holder.
    /// </summary>
    public OverworldEntity targetingAttemptRequestEntity
    {
        get { return GetGroup(OverworldMatcher.TargetingAttemptRequest).GetSingleEntity(); }
    }
    
    public bool isTargetingAttemptRequest
    {
        get { return targetingAttemptRequestEntity != null; }
        set
        {
            var entity = targetingAttemptRequestEntity;
            // Change-only rule: true creates a holder when none exists, and false destroys it when
            // one exists.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().isTargetingAttemptRequest = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Lookup for the TimeOfDay holder.
    /// </summary>
    public OverworldEntity timeOfDayEntity
    {
        get { return GetGroup(OverworldMatcher.TimeOfDay).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.TimeOfDay timeOfDay 
    { 
        get 
        { 
            return this.timeOfDayEntity.timeOfDay;
        } 
    }
    
    public bool hasTimeOfDay
    { 
        get { return timeOfDayEntity != null; }
    }

    /// <summary>
    /// Stores newF unchanged; nothing here wraps or clamps it.
    /// </summary>
    public OverworldEntity SetTimeOfDay(float newF)
    {
        if (hasTimeOfDay)
        {
            throw new Entitas.EntitasException(
                "Could not set TimeOfDay!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.TimeOfDay!",
                "You should check if the context already has a " + nameof(timeOfDayEntity) +
                " before setting it or use context." + nameof(ReplaceTimeOfDay) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddTimeOfDay(newF);
        return entity_;
    }

    /// <summary>
    /// Rewrites the time-of-day value on the one holder.
    /// </summary>
    public void ReplaceTimeOfDay(float newF)
    {
        var entity_ = timeOfDayEntity;
        if (entity_ == null)
        {
            entity_ = SetTimeOfDay(newF);
        }
        else
        {
            entity_.ReplaceTimeOfDay(newF);
        }
    }

    public void RemoveTimeOfDay()
    {
        timeOfDayEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the TimeOfDayNight flag holder, which is separate from the TimeOfDay value
    /// holder.
    /// </summary>
    public OverworldEntity timeOfDayNightEntity
    {
        get { return GetGroup(OverworldMatcher.TimeOfDayNight).GetSingleEntity(); }
    }
    
    public bool isTimeOfDayNight
    {
        get { return timeOfDayNightEntity != null; }
        set
        {
            var entity = timeOfDayNightEntity;
            // Setting the flag to the state it already has leaves the context unchanged.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().isTimeOfDayNight = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Lookup for the TimeOfDayRenderedLast holder.
    /// </summary>
    public OverworldEntity timeOfDayRenderedLastEntity
    {
        get { return GetGroup(OverworldMatcher.TimeOfDayRenderedLast).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.TimeOfDayRenderedLast timeOfDayRenderedLast 
    { 
        get 
        { 
            return this.timeOfDayRenderedLastEntity.timeOfDayRenderedLast;
        } 
    }
    
    public bool hasTimeOfDayRenderedLast
    { 
        get { return timeOfDayRenderedLastEntity != null; }
    }

    /// <summary>
    /// Creates the holder with newF.
    /// </summary>
    public OverworldEntity SetTimeOfDayRenderedLast(float newF)
    {
        if (hasTimeOfDayRenderedLast)
        {
            throw new Entitas.EntitasException(
                "Could not set TimeOfDayRenderedLast!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.TimeOfDayRenderedLast!",
                "You should check if the context already has a " + nameof(timeOfDayRenderedLastEntity) +
                " before setting it or use context." + nameof(ReplaceTimeOfDayRenderedLast) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddTimeOfDayRenderedLast(newF);
        return entity_;
    }

    /// <summary>
    /// Upsert; a separate holder from TimeOfDay, so the two values can differ.
    /// </summary>
    public void ReplaceTimeOfDayRenderedLast(float newF)
    {
        var entity_ = timeOfDayRenderedLastEntity;
        if (entity_ == null)
        {
            entity_ = SetTimeOfDayRenderedLast(newF);
        }
        else
        {
            entity_.ReplaceTimeOfDayRenderedLast(newF);
        }
    }

    public void RemoveTimeOfDayRenderedLast()
    {
        timeOfDayRenderedLastEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the TimeOfLastUpkeep holder.
    /// </summary>
    public OverworldEntity timeOfLastUpkeepEntity
    {
        get { return GetGroup(OverworldMatcher.TimeOfLastUpkeep).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.TimeOfLastUpkeep timeOfLastUpkeep 
    { 
        get 
        { 
            return this.timeOfLastUpkeepEntity.timeOfLastUpkeep;
        } 
    }
    
    public bool hasTimeOfLastUpkeep
    { 
        get { return timeOfLastUpkeepEntity != null; }
    }

    /// <summary>
    /// Creates the holder with newF.
    /// </summary>
    public OverworldEntity SetTimeOfLastUpkeep(float newF)
    {
        if (hasTimeOfLastUpkeep)
        {
            throw new Entitas.EntitasException(
                "Could not set TimeOfLastUpkeep!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.TimeOfLastUpkeep!",
                "You should check if the context already has a " + nameof(timeOfLastUpkeepEntity) +
                " before setting it or use context." + nameof(ReplaceTimeOfLastUpkeep) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddTimeOfLastUpkeep(newF);
        return entity_;
    }

    /// <summary>
    /// Rewrites the stored value on the one holder.
    /// </summary>
    public void ReplaceTimeOfLastUpkeep(float newF)
    {
        var entity_ = timeOfLastUpkeepEntity;
        if (entity_ == null)
        {
            entity_ = SetTimeOfLastUpkeep(newF);
        }
        else
        {
            entity_.ReplaceTimeOfLastUpkeep(newF);
        }
    }

    public void RemoveTimeOfLastUpkeep()
    {
        timeOfLastUpkeepEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the WarBaseSpawningTimer holder.
    /// </summary>
    public OverworldEntity warBaseSpawningTimerEntity
    {
        get { return GetGroup(OverworldMatcher.WarBaseSpawningTimer).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.WarBaseSpawningTimer warBaseSpawningTimer 
    { 
        get 
        { 
            return this.warBaseSpawningTimerEntity.warBaseSpawningTimer;
        } 
    }
    
    public bool hasWarBaseSpawningTimer
    { 
        get { return warBaseSpawningTimerEntity != null; }
    }

    /// <summary>
    /// Creates the timer holder.
    /// </summary>
    public OverworldEntity SetWarBaseSpawningTimer(float newTimerLeft)
    {
        if (hasWarBaseSpawningTimer)
        {
            throw new Entitas.EntitasException(
                "Could not set WarBaseSpawningTimer!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.WarBaseSpawningTimer!",
                "You should check if the context already has a " + nameof(warBaseSpawningTimerEntity) +
                " before setting it or use context." + nameof(ReplaceWarBaseSpawningTimer) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddWarBaseSpawningTimer(newTimerLeft);
        return entity_;
    }

    /// <summary>
    /// Upsert for the timer value.
    /// </summary>
    public void ReplaceWarBaseSpawningTimer(float newTimerLeft)
    {
        var entity_ = warBaseSpawningTimerEntity;
        if (entity_ == null)
        {
            entity_ = SetWarBaseSpawningTimer(newTimerLeft);
        }
        else
        {
            entity_.ReplaceWarBaseSpawningTimer(newTimerLeft);
        }
    }

    public void RemoveWarBaseSpawningTimer()
    {
        warBaseSpawningTimerEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the WarObjectiveTimer holder.
    /// </summary>
    public OverworldEntity warObjectiveTimerEntity
    {
        get { return GetGroup(OverworldMatcher.WarObjectiveTimer).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.WarObjectiveTimer warObjectiveTimer 
    { 
        get 
        { 
            return this.warObjectiveTimerEntity.warObjectiveTimer;
        } 
    }
    
    public bool hasWarObjectiveTimer
    { 
        get { return warObjectiveTimerEntity != null; }
    }

    /// <summary>
    /// Creates the objective timer holder.
    /// </summary>
    public OverworldEntity SetWarObjectiveTimer(float newTimerLeft)
    {
        if (hasWarObjectiveTimer)
        {
            throw new Entitas.EntitasException(
                "Could not set WarObjectiveTimer!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.WarObjectiveTimer!",
                "You should check if the context already has a " + nameof(warObjectiveTimerEntity) +
                " before setting it or use context." + nameof(ReplaceWarObjectiveTimer) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddWarObjectiveTimer(newTimerLeft);
        return entity_;
    }

    /// <summary>
    /// Upsert for the objective timer.
    /// </summary>
    public void ReplaceWarObjectiveTimer(float newTimerLeft)
    {
        var entity_ = warObjectiveTimerEntity;
        if (entity_ == null)
        {
            entity_ = SetWarObjectiveTimer(newTimerLeft);
        }
        else
        {
            entity_.ReplaceWarObjectiveTimer(newTimerLeft);
        }
    }

    public void RemoveWarObjectiveTimer()
    {
        warObjectiveTimerEntity.Destroy();
    }

    /// <summary>
    /// Lookup for the WarScores holder, which stores a player score and an enemy score.
    /// </summary>
    public OverworldEntity warScoresEntity
    {
        get { return GetGroup(OverworldMatcher.WarScores).GetSingleEntity(); }
    }
    
    public PhantomBrigade.Overworld.Components.WarScores warScores 
    { 
        get 
        { 
            return this.warScoresEntity.warScores;
        } 
    }
    
    public bool hasWarScores
    { 
        get { return warScoresEntity != null; }
    }

    /// <summary>
    /// Both scores go into one component on a new holder.
    /// </summary>
    public OverworldEntity SetWarScores(float newPlayerWarScore, float newEnemyWarScore)
    {
        if (hasWarScores)
        {
            throw new Entitas.EntitasException(
                "Could not set WarScores!\n" +
                this + " already has an entity with PhantomBrigade.Overworld.Components.WarScores!",
                "You should check if the context already has a " + nameof(warScoresEntity) +
                " before setting it or use context." + nameof(ReplaceWarScores) + "()."
            );
        }

        var entity_ = CreateEntity();
        entity_.AddWarScores(newPlayerWarScore, newEnemyWarScore);
        return entity_;
    }

    /// <summary>
    /// Updates both scores together. Example: Replace(10, 4) and then Replace(12, 4) leaves one
    /// holder with 12 and 4.
    /// </summary>
    public void ReplaceWarScores(float newPlayerWarScore, float newEnemyWarScore)
    {
        var entity_ = warScoresEntity;
        if (entity_ == null)
        {
            entity_ = SetWarScores(newPlayerWarScore, newEnemyWarScore);
        }
        else
        {
            entity_.ReplaceWarScores(newPlayerWarScore, newEnemyWarScore);
        }
    }

    /// <summary>
    /// Destroys the WarScores holder; both scores go with it.
    /// </summary>
    public void RemoveWarScores()
    {
        warScoresEntity.Destroy();
    }
}
