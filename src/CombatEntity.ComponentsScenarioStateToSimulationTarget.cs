/*
 * Gives the combat entity typed access to a run of its components: scenario state records,
 * secondary rotation, sensor, force, and simulation timing values. Each is stored in the entity's
 * slot at the matching CombatComponentsLookup index. Data components get a casting getter, a
 * has-check, and Add, Replace and Remove methods; each of these takes an instance from
 * CreateComponent, writes the passed value into it and hands it to Entitas. Flag components
 * instead get a bool property whose setter adds or removes a marker instance. Collections passed
 * in are stored by reference and are not copied.
 */
using System.Collections.Generic;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;
using Components = PhantomBrigade.Combat.Components;

public sealed partial class CombatEntity : Entitas.Entity, IAssetEntity, IAssetKeyEntity, IAssetLinkEntity, IContextLinkPersistentEntity, IDestroyedEntity, IDurationEntity, IFacingEntity, IHiddenEntity, IIdEntity, IPositionEntity, IRotationEntity, IScaleEntity, IStartTimeEntity, ITransformLinkEntity, IUnitTagEntity {
    /// <summary>
    /// Works whether or not the entity already holds the component: ReplaceComponent adds it when
    /// the slot is empty and otherwise swaps the old instance out. The sorted dictionary is kept as
    /// the same object the caller passed, so the caller and the component share one map.
    /// </summary>
    public void ReplaceScenarioStateLocations(System.Collections.Generic.SortedDictionary<string, string> newS) {
        var index = CombatComponentsLookup.ScenarioStateLocations;
        // CreateComponent may return a recycled instance from this index's pool, which can still
        // carry a previous owner's value, so the field must be written before the component is
        // attached.
        var component = (Components.ScenarioStateLocations)CreateComponent(index, typeof(Components.ScenarioStateLocations));
        component.s = newS;
        // Replacing the component, rather than editing component.s in place, is what raises the
        // entity's replace event; changing the stored dictionary directly alters the data with no
        // event at all.
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Entitas throws when asked to remove a component the entity does not hold, so presence has to
    /// be known before this call.
    /// </summary>
    public void RemoveScenarioStateLocations() {
        RemoveComponent(CombatComponentsLookup.ScenarioStateLocations);
    }
    
    /// <summary>
    /// Casts whatever sits at the ScenarioStateRefresh index; GetComponent throws when that slot is
    /// empty, so test hasScenarioStateRefresh first.
    /// </summary>
    public Components.ScenarioStateRefresh scenarioStateRefresh { get { return (Components.ScenarioStateRefresh)GetComponent(CombatComponentsLookup.ScenarioStateRefresh); } }
    
    public bool hasScenarioStateRefresh { get { return HasComponent(CombatComponentsLookup.ScenarioStateRefresh); } }

    /// <summary>
    /// Only valid while the entity lacks this component, because AddComponent throws on a second
    /// add; use ReplaceScenarioStateRefresh to update. The int is stored as given under the name
    /// contexts, with no range check.
    /// </summary>
    public void AddScenarioStateRefresh(int newContexts) {
        var index = CombatComponentsLookup.ScenarioStateRefresh;
        var component = (Components.ScenarioStateRefresh)CreateComponent(index, typeof(Components.ScenarioStateRefresh));
        component.contexts = newContexts;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Example: an entity holding contexts = 1 that gets ReplaceScenarioStateRefresh(3) ends up
    /// with a freshly created instance carrying 3, and Entitas returns the old instance to the pool
    /// for reuse.
    /// </summary>
    public void ReplaceScenarioStateRefresh(int newContexts) {
        var index = CombatComponentsLookup.ScenarioStateRefresh;
        var component = (Components.ScenarioStateRefresh)CreateComponent(index, typeof(Components.ScenarioStateRefresh));
        component.contexts = newContexts;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioStateRefresh() {
        RemoveComponent(CombatComponentsLookup.ScenarioStateRefresh);
    }
    
    /// <summary>
    /// Throws like the other getters when the component is absent; check hasScenarioStateScope
    /// first.
    /// </summary>
    public Components.ScenarioStateScope scenarioStateScope { get { return (Components.ScenarioStateScope)GetComponent(CombatComponentsLookup.ScenarioStateScope); } }
    
    public bool hasScenarioStateScope { get { return HasComponent(CombatComponentsLookup.ScenarioStateScope); } }
    
    /// <summary>
    /// Unlike the sorted state maps in this file, this is a plain Dictionary, so code that
    /// enumerates it cannot rely on key order.
    /// </summary>
    public void AddScenarioStateScope(System.Collections.Generic.Dictionary<string, Components.ScenarioStateScopeMetadata> newS) {
        var index = CombatComponentsLookup.ScenarioStateScope;
        var component = (Components.ScenarioStateScope)CreateComponent(index, typeof(Components.ScenarioStateScope));
        component.s = newS;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Accepts the map whether or not a scope component is already present; passing null stores
    /// null, and nothing here guards against it.
    /// </summary>
    public void ReplaceScenarioStateScope(System.Collections.Generic.Dictionary<string, Components.ScenarioStateScopeMetadata> newS) {
        var index = CombatComponentsLookup.ScenarioStateScope;
        var component = (Components.ScenarioStateScope)CreateComponent(index, typeof(Components.ScenarioStateScope));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioStateScope() {
        RemoveComponent(CombatComponentsLookup.ScenarioStateScope);
    }
    
    /// <summary>
    /// Has the same value type as scenarioStateScope, but it sits in its own slot and is read and
    /// written independently of it.
    /// </summary>
    public Components.ScenarioStateScopeLast scenarioStateScopeLast { get { return (Components.ScenarioStateScopeLast)GetComponent(CombatComponentsLookup.ScenarioStateScopeLast); } }
    
    public bool hasScenarioStateScopeLast { get { return HasComponent(CombatComponentsLookup.ScenarioStateScopeLast); } }
    
    /// <summary>
    /// Passing the very dictionary object already held by scenarioStateScope makes both components
    /// share one map, so a later edit through either one shows in both.
    /// </summary>
    public void AddScenarioStateScopeLast(System.Collections.Generic.Dictionary<string, Components.ScenarioStateScopeMetadata> newS) {
        var index = CombatComponentsLookup.ScenarioStateScopeLast;
        var component = (Components.ScenarioStateScopeLast)CreateComponent(index, typeof(Components.ScenarioStateScopeLast));
        component.s = newS;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// A separate dictionary instance must be supplied if this component is to keep its own
    /// contents when scenarioStateScope changes afterward.
    /// </summary>
    public void ReplaceScenarioStateScopeLast(System.Collections.Generic.Dictionary<string, Components.ScenarioStateScopeMetadata> newS) {
        var index = CombatComponentsLookup.ScenarioStateScopeLast;
        var component = (Components.ScenarioStateScopeLast)CreateComponent(index, typeof(Components.ScenarioStateScopeLast));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioStateScopeLast() {
        RemoveComponent(CombatComponentsLookup.ScenarioStateScopeLast);
    }
    
    /// <summary>
    /// Counts live in a SortedDictionary keyed by string; nothing in these accessors increments
    /// them.
    /// </summary>
    public Components.ScenarioStateTriggerCounts scenarioStateTriggerCounts { get { return (Components.ScenarioStateTriggerCounts)GetComponent(CombatComponentsLookup.ScenarioStateTriggerCounts); } }
    
    public bool hasScenarioStateTriggerCounts { get { return HasComponent(CombatComponentsLookup.ScenarioStateTriggerCounts); } }
    
    /// <summary>
    /// AddComponent throws if the entity already holds trigger counts, so a second call needs
    /// ReplaceScenarioStateTriggerCounts instead.
    /// </summary>
    public void AddScenarioStateTriggerCounts(System.Collections.Generic.SortedDictionary<string, int> newS) {
        var index = CombatComponentsLookup.ScenarioStateTriggerCounts;
        var component = (Components.ScenarioStateTriggerCounts)CreateComponent(index, typeof(Components.ScenarioStateTriggerCounts));
        component.s = newS;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Bumping a count inside the existing dictionary changes the data without the replace event;
    /// calling this method with the map is what raises it.
    /// </summary>
    public void ReplaceScenarioStateTriggerCounts(System.Collections.Generic.SortedDictionary<string, int> newS) {
        var index = CombatComponentsLookup.ScenarioStateTriggerCounts;
        var component = (Components.ScenarioStateTriggerCounts)CreateComponent(index, typeof(Components.ScenarioStateTriggerCounts));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioStateTriggerCounts() {
        RemoveComponent(CombatComponentsLookup.ScenarioStateTriggerCounts);
    }
    
    /// <summary>
    /// Getter for the string-to-bool state map; throws when the component is missing.
    /// </summary>
    public Components.ScenarioStateValues scenarioStateValues { get { return (Components.ScenarioStateValues)GetComponent(CombatComponentsLookup.ScenarioStateValues); } }
    
    public bool hasScenarioStateValues { get { return HasComponent(CombatComponentsLookup.ScenarioStateValues); } }
    
    /// <summary>
    /// Keys are kept in sorted order by the SortedDictionary itself, and a key can map to only one
    /// bool.
    /// </summary>
    public void AddScenarioStateValues(System.Collections.Generic.SortedDictionary<string, bool> newS) {
        var index = CombatComponentsLookup.ScenarioStateValues;
        var component = (Components.ScenarioStateValues)CreateComponent(index, typeof(Components.ScenarioStateValues));
        component.s = newS;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Replaces the whole map at once; a single entry cannot be swapped through this API without
    /// passing a full dictionary.
    /// </summary>
    public void ReplaceScenarioStateValues(System.Collections.Generic.SortedDictionary<string, bool> newS) {
        var index = CombatComponentsLookup.ScenarioStateValues;
        var component = (Components.ScenarioStateValues)CreateComponent(index, typeof(Components.ScenarioStateValues));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioStateValues() {
        RemoveComponent(CombatComponentsLookup.ScenarioStateValues);
    }
    
    /// <summary>
    /// Same key and value types as scenarioStateValues, but it is held in a different slot and is
    /// not updated by any of the methods for that component.
    /// </summary>
    public Components.ScenarioStateValuesLast scenarioStateValuesLast { get { return (Components.ScenarioStateValuesLast)GetComponent(CombatComponentsLookup.ScenarioStateValuesLast); } }
    
    public bool hasScenarioStateValuesLast { get { return HasComponent(CombatComponentsLookup.ScenarioStateValuesLast); } }
    
    /// <summary>
    /// As with the scope pair, handing over the dictionary already held by scenarioStateValues
    /// leaves both components pointing at one map.
    /// </summary>
    public void AddScenarioStateValuesLast(System.Collections.Generic.SortedDictionary<string, bool> newS) {
        var index = CombatComponentsLookup.ScenarioStateValuesLast;
        var component = (Components.ScenarioStateValuesLast)CreateComponent(index, typeof(Components.ScenarioStateValuesLast));
        component.s = newS;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Use this rather than AddScenarioStateValuesLast when the component may already be present,
    /// since Add would throw.
    /// </summary>
    public void ReplaceScenarioStateValuesLast(System.Collections.Generic.SortedDictionary<string, bool> newS) {
        var index = CombatComponentsLookup.ScenarioStateValuesLast;
        var component = (Components.ScenarioStateValuesLast)CreateComponent(index, typeof(Components.ScenarioStateValuesLast));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioStateValuesLast() {
        RemoveComponent(CombatComponentsLookup.ScenarioStateValuesLast);
    }
    
    /// <summary>
    /// Maps string keys to int values held in the field named combatIDs rather than s.
    /// </summary>
    public Components.ScenarioStateVisuals scenarioStateVisuals { get { return (Components.ScenarioStateVisuals)GetComponent(CombatComponentsLookup.ScenarioStateVisuals); } }
    
    public bool hasScenarioStateVisuals { get { return HasComponent(CombatComponentsLookup.ScenarioStateVisuals); } }
    
    /// <summary>
    /// Ids are stored exactly as given, and these accessors do not check them against existing
    /// entities.
    /// </summary>
    public void AddScenarioStateVisuals(System.Collections.Generic.SortedDictionary<string, int> newCombatIDs) {
        var index = CombatComponentsLookup.ScenarioStateVisuals;
        var component = (Components.ScenarioStateVisuals)CreateComponent(index, typeof(Components.ScenarioStateVisuals));
        component.combatIDs = newCombatIDs;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// The previous instance goes back to the component pool after replacement, so a reference to
    /// it kept elsewhere may later be reused with other data.
    /// </summary>
    public void ReplaceScenarioStateVisuals(System.Collections.Generic.SortedDictionary<string, int> newCombatIDs) {
        var index = CombatComponentsLookup.ScenarioStateVisuals;
        var component = (Components.ScenarioStateVisuals)CreateComponent(index, typeof(Components.ScenarioStateVisuals));
        component.combatIDs = newCombatIDs;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioStateVisuals() {
        RemoveComponent(CombatComponentsLookup.ScenarioStateVisuals);
    }
    
    /// <summary>
    /// Has the same string-to-string sorted map type as the ScenarioStateLocations component, but
    /// the two occupy separate slots.
    /// </summary>
    public Components.ScenarioStateVolume scenarioStateVolume { get { return (Components.ScenarioStateVolume)GetComponent(CombatComponentsLookup.ScenarioStateVolume); } }
    
    public bool hasScenarioStateVolume { get { return HasComponent(CombatComponentsLookup.ScenarioStateVolume); } }
    
    /// <summary>
    /// AddComponent throws when the entity already holds this component.
    /// </summary>
    public void AddScenarioStateVolume(System.Collections.Generic.SortedDictionary<string, string> newS) {
        var index = CombatComponentsLookup.ScenarioStateVolume;
        var component = (Components.ScenarioStateVolume)CreateComponent(index, typeof(Components.ScenarioStateVolume));
        component.s = newS;
        AddComponent(index, component);
    }
    
    public void ReplaceScenarioStateVolume(System.Collections.Generic.SortedDictionary<string, string> newS) {
        var index = CombatComponentsLookup.ScenarioStateVolume;
        var component = (Components.ScenarioStateVolume)CreateComponent(index, typeof(Components.ScenarioStateVolume));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioStateVolume() {
        RemoveComponent(CombatComponentsLookup.ScenarioStateVolume);
    }
    
    /// <summary>
    /// Holds a single string; GetComponent throws if the entity has none.
    /// </summary>
    public Components.ScenarioStepCurrent scenarioStepCurrent { get { return (Components.ScenarioStepCurrent)GetComponent(CombatComponentsLookup.ScenarioStepCurrent); } }
    
    public bool hasScenarioStepCurrent { get { return HasComponent(CombatComponentsLookup.ScenarioStepCurrent); } }
    
    /// <summary>
    /// Null or any other string is stored unchanged, because nothing here validates the value.
    /// </summary>
    public void AddScenarioStepCurrent(string newS) {
        var index = CombatComponentsLookup.ScenarioStepCurrent;
        var component = (Components.ScenarioStepCurrent)CreateComponent(index, typeof(Components.ScenarioStepCurrent));
        component.s = newS;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Replacing with an equal string still creates and attaches a new instance and raises the
    /// replace event.
    /// </summary>
    public void ReplaceScenarioStepCurrent(string newS) {
        var index = CombatComponentsLookup.ScenarioStepCurrent;
        var component = (Components.ScenarioStepCurrent)CreateComponent(index, typeof(Components.ScenarioStepCurrent));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioStepCurrent() {
        RemoveComponent(CombatComponentsLookup.ScenarioStepCurrent);
    }
    
    /// <summary>
    /// Getter for the map named lookup that goes from string keys to ScenarioStepStartInfo values.
    /// </summary>
    public Components.ScenarioStepsStartInfo scenarioStepsStartInfo { get { return (Components.ScenarioStepsStartInfo)GetComponent(CombatComponentsLookup.ScenarioStepsStartInfo); } }
    
    public bool hasScenarioStepsStartInfo { get { return HasComponent(CombatComponentsLookup.ScenarioStepsStartInfo); } }
    
    /// <summary>
    /// The Dictionary is kept by reference, and AddComponent throws if this component is already
    /// present.
    /// </summary>
    public void AddScenarioStepsStartInfo(System.Collections.Generic.Dictionary<string, Components.ScenarioStepStartInfo> newLookup) {
        var index = CombatComponentsLookup.ScenarioStepsStartInfo;
        var component = (Components.ScenarioStepsStartInfo)CreateComponent(index, typeof(Components.ScenarioStepsStartInfo));
        component.lookup = newLookup;
        AddComponent(index, component);
    }
    
    public void ReplaceScenarioStepsStartInfo(System.Collections.Generic.Dictionary<string, Components.ScenarioStepStartInfo> newLookup) {
        var index = CombatComponentsLookup.ScenarioStepsStartInfo;
        var component = (Components.ScenarioStepsStartInfo)CreateComponent(index, typeof(Components.ScenarioStepsStartInfo));
        component.lookup = newLookup;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioStepsStartInfo() {
        RemoveComponent(CombatComponentsLookup.ScenarioStepsStartInfo);
    }
    
    /// <summary>
    /// Holds one string in field s; throws when absent.
    /// </summary>
    public Components.ScenarioTransitionCleared scenarioTransitionCleared { get { return (Components.ScenarioTransitionCleared)GetComponent(CombatComponentsLookup.ScenarioTransitionCleared); } }
    
    public bool hasScenarioTransitionCleared { get { return HasComponent(CombatComponentsLookup.ScenarioTransitionCleared); } }
    
    /// <summary>
    /// Only for an entity that does not yet have the component; otherwise AddComponent throws.
    /// </summary>
    public void AddScenarioTransitionCleared(string newS) {
        var index = CombatComponentsLookup.ScenarioTransitionCleared;
        var component = (Components.ScenarioTransitionCleared)CreateComponent(index, typeof(Components.ScenarioTransitionCleared));
        component.s = newS;
        AddComponent(index, component);
    }
    
    public void ReplaceScenarioTransitionCleared(string newS) {
        var index = CombatComponentsLookup.ScenarioTransitionCleared;
        var component = (Components.ScenarioTransitionCleared)CreateComponent(index, typeof(Components.ScenarioTransitionCleared));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioTransitionCleared() {
        RemoveComponent(CombatComponentsLookup.ScenarioTransitionCleared);
    }
    
    /// <summary>
    /// Presence of the component is the whole value: true means the entity carries the marker, and
    /// false means the slot is empty.
    /// </summary>
    public bool isScenarioTransitionRefresh {
        get { return HasComponent(CombatComponentsLookup.ScenarioTransitionRefresh); }
        set {
            // Skipping when the value is unchanged avoids adding a component twice or removing an
            // absent one, both of which Entitas would reject with an exception.
            if (value != isScenarioTransitionRefresh) {
                var index = CombatComponentsLookup.ScenarioTransitionRefresh;
                if (value) {
                    // Reuses an instance from this index's pool when one is available.
                    var componentPool = GetComponentPool(index);
                    // With an empty pool, the instance held in scenarioTransitionRefreshComponent
                    // is attached instead, so no new object is created here.
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : scenarioTransitionRefreshComponent;

                    AddComponent(index, component);
                } else {
                    // Removal hands the marker back to Entitas; a later set to true can pop it
                    // from the pool again.
                    RemoveComponent(index);
                }
            }
        }
    }
    
    /// <summary>
    /// Getter for stepsToSlots, a nested map from string keys to int keys to lists of ints.
    /// </summary>
    public Components.ScenarioUnitLookup scenarioUnitLookup { get { return (Components.ScenarioUnitLookup)GetComponent(CombatComponentsLookup.ScenarioUnitLookup); } }
    
    public bool hasScenarioUnitLookup { get { return HasComponent(CombatComponentsLookup.ScenarioUnitLookup); } }
    
    /// <summary>
    /// Every level is stored by reference, inner dictionaries and lists included, so edits at any
    /// depth change the component's data without raising an event.
    /// </summary>
    public void AddScenarioUnitLookup(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>> newStepsToSlots) {
        var index = CombatComponentsLookup.ScenarioUnitLookup;
        var component = (Components.ScenarioUnitLookup)CreateComponent(index, typeof(Components.ScenarioUnitLookup));
        component.stepsToSlots = newStepsToSlots;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Swaps in the whole nested structure at once; the old outer dictionary is not merged with the
    /// new one.
    /// </summary>
    public void ReplaceScenarioUnitLookup(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>> newStepsToSlots) {
        var index = CombatComponentsLookup.ScenarioUnitLookup;
        var component = (Components.ScenarioUnitLookup)CreateComponent(index, typeof(Components.ScenarioUnitLookup));
        component.stepsToSlots = newStepsToSlots;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioUnitLookup() {
        RemoveComponent(CombatComponentsLookup.ScenarioUnitLookup);
    }
    
    /// <summary>
    /// Getter for statesToActivationsToSlots, a map from string keys to int keys to
    /// UnitGroupsPerStateActivation values.
    /// </summary>
    public Components.ScenarioUnitLookupStates scenarioUnitLookupStates { get { return (Components.ScenarioUnitLookupStates)GetComponent(CombatComponentsLookup.ScenarioUnitLookupStates); } }
    
    public bool hasScenarioUnitLookupStates { get { return HasComponent(CombatComponentsLookup.ScenarioUnitLookupStates); } }
    
    /// <summary>
    /// Throws via AddComponent when the component already exists; the nested maps are kept as
    /// passed.
    /// </summary>
    public void AddScenarioUnitLookupStates(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<int, Components.UnitGroupsPerStateActivation>> newStatesToActivationsToSlots) {
        var index = CombatComponentsLookup.ScenarioUnitLookupStates;
        var component = (Components.ScenarioUnitLookupStates)CreateComponent(index, typeof(Components.ScenarioUnitLookupStates));
        component.statesToActivationsToSlots = newStatesToActivationsToSlots;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Works with or without an existing component and keeps the caller's nested maps by reference.
    /// </summary>
    public void ReplaceScenarioUnitLookupStates(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<int, Components.UnitGroupsPerStateActivation>> newStatesToActivationsToSlots) {
        var index = CombatComponentsLookup.ScenarioUnitLookupStates;
        var component = (Components.ScenarioUnitLookupStates)CreateComponent(index, typeof(Components.ScenarioUnitLookupStates));
        component.statesToActivationsToSlots = newStatesToActivationsToSlots;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioUnitLookupStates() {
        RemoveComponent(CombatComponentsLookup.ScenarioUnitLookupStates);
    }
    
    /// <summary>
    /// The set holds each string once, because HashSet drops a duplicate when it is added.
    /// </summary>
    public Components.ScenarioUnitTagsDisplayed scenarioUnitTagsDisplayed { get { return (Components.ScenarioUnitTagsDisplayed)GetComponent(CombatComponentsLookup.ScenarioUnitTagsDisplayed); } }
    
    public bool hasScenarioUnitTagsDisplayed { get { return HasComponent(CombatComponentsLookup.ScenarioUnitTagsDisplayed); } }
    
    /// <summary>
    /// AddComponent throws on a second add; use ReplaceScenarioUnitTagsDisplayed to update.
    /// </summary>
    public void AddScenarioUnitTagsDisplayed(System.Collections.Generic.HashSet<string> newS) {
        var index = CombatComponentsLookup.ScenarioUnitTagsDisplayed;
        var component = (Components.ScenarioUnitTagsDisplayed)CreateComponent(index, typeof(Components.ScenarioUnitTagsDisplayed));
        component.s = newS;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Adding a tag to the stored set in place raises no event; passing the set here does.
    /// </summary>
    public void ReplaceScenarioUnitTagsDisplayed(System.Collections.Generic.HashSet<string> newS) {
        var index = CombatComponentsLookup.ScenarioUnitTagsDisplayed;
        var component = (Components.ScenarioUnitTagsDisplayed)CreateComponent(index, typeof(Components.ScenarioUnitTagsDisplayed));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    public void RemoveScenarioUnitTagsDisplayed() {
        RemoveComponent(CombatComponentsLookup.ScenarioUnitTagsDisplayed);
    }
    
    /// <summary>
    /// Getter for the rotation stored in field q; throws when absent.
    /// </summary>
    public Components.SecondaryRotation secondaryRotation { get { return (Components.SecondaryRotation)GetComponent(CombatComponentsLookup.SecondaryRotation); } }
    
    public bool hasSecondaryRotation { get { return HasComponent(CombatComponentsLookup.SecondaryRotation); } }
    
    /// <summary>
    /// Quaternion is a struct, so the component gets its own copy, and later changes to the
    /// caller's variable do not reach it. The value is stored without being normalized.
    /// </summary>
    public void AddSecondaryRotation(UnityEngine.Quaternion newQ) {
        var index = CombatComponentsLookup.SecondaryRotation;
        var component = (Components.SecondaryRotation)CreateComponent(index, typeof(Components.SecondaryRotation));
        component.q = newQ;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Replaces the stored rotation, adding the component first if the entity lacks it.
    /// </summary>
    public void ReplaceSecondaryRotation(UnityEngine.Quaternion newQ) {
        var index = CombatComponentsLookup.SecondaryRotation;
        var component = (Components.SecondaryRotation)CreateComponent(index, typeof(Components.SecondaryRotation));
        component.q = newQ;
        ReplaceComponent(index, component);
    }
    
    public void RemoveSecondaryRotation() {
        RemoveComponent(CombatComponentsLookup.SecondaryRotation);
    }
    
    /// <summary>
    /// Holds one float in field f; throws when the component is absent.
    /// </summary>
    public Components.SecondaryRotationSpeedCurrent secondaryRotationSpeedCurrent { get { return (Components.SecondaryRotationSpeedCurrent)GetComponent(CombatComponentsLookup.SecondaryRotationSpeedCurrent); } }
    
    public bool hasSecondaryRotationSpeedCurrent { get { return HasComponent(CombatComponentsLookup.SecondaryRotationSpeedCurrent); } }
    
    /// <summary>
    /// Any float is accepted, including negative or NaN values, since nothing here checks the
    /// range.
    /// </summary>
    public void AddSecondaryRotationSpeedCurrent(float newF) {
        var index = CombatComponentsLookup.SecondaryRotationSpeedCurrent;
        var component = (Components.SecondaryRotationSpeedCurrent)CreateComponent(index, typeof(Components.SecondaryRotationSpeedCurrent));
        component.f = newF;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Use this for per-update changes; calling Add on an entity that already holds the component
    /// throws.
    /// </summary>
    public void ReplaceSecondaryRotationSpeedCurrent(float newF) {
        var index = CombatComponentsLookup.SecondaryRotationSpeedCurrent;
        var component = (Components.SecondaryRotationSpeedCurrent)CreateComponent(index, typeof(Components.SecondaryRotationSpeedCurrent));
        component.f = newF;
        ReplaceComponent(index, component);
    }
    
    public void RemoveSecondaryRotationSpeedCurrent() {
        RemoveComponent(CombatComponentsLookup.SecondaryRotationSpeedCurrent);
    }
    
    /// <summary>
    /// Getter for the stored Vector3 named position.
    /// </summary>
    public Components.Sensor sensor { get { return (Components.Sensor)GetComponent(CombatComponentsLookup.Sensor); } }
    
    public bool hasSensor { get { return HasComponent(CombatComponentsLookup.Sensor); } }
    
    /// <summary>
    /// Vector3 is copied into the component by value; AddComponent throws if a sensor is already
    /// attached.
    /// </summary>
    public void AddSensor(Vector3 newPosition) {
        var index = CombatComponentsLookup.Sensor;
        var component = (Components.Sensor)CreateComponent(index, typeof(Components.Sensor));
        component.position = newPosition;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Replaces the whole position at once, so a single axis cannot be changed without passing a
    /// full vector.
    /// </summary>
    public void ReplaceSensor(Vector3 newPosition) {
        var index = CombatComponentsLookup.Sensor;
        var component = (Components.Sensor)CreateComponent(index, typeof(Components.Sensor));
        component.position = newPosition;
        ReplaceComponent(index, component);
    }
    
    public void RemoveSensor() {
        RemoveComponent(CombatComponentsLookup.Sensor);
    }
    
    /// <summary>
    /// A marker property that behaves like isScenarioTransitionRefresh: reading it tests presence,
    /// and setting it adds or removes the marker.
    /// </summary>
    public bool SimpleFaceMotion {
        get { return HasComponent(CombatComponentsLookup.SimpleFaceMotion); }
        set {
            // Leaving an unchanged value alone prevents the double add or absent removal that
            // would throw.
            if (value != SimpleFaceMotion) {
                var index = CombatComponentsLookup.SimpleFaceMotion;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Takes a pooled instance when one exists, otherwise attaches
                    // simpleFaceMotionComponent.
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : simpleFaceMotionComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
    
    /// <summary>
    /// Getter for the stored Vector3 named v.
    /// </summary>
    public Components.SimpleForce simpleForce { get { return (Components.SimpleForce)GetComponent(CombatComponentsLookup.SimpleForce); } }
    
    public bool hasSimpleForce { get { return HasComponent(CombatComponentsLookup.SimpleForce); } }
    
    /// <summary>
    /// The vector is copied in by value; a second Add throws.
    /// </summary>
    public void AddSimpleForce(Vector3 newV) {
        var index = CombatComponentsLookup.SimpleForce;
        var component = (Components.SimpleForce)CreateComponent(index, typeof(Components.SimpleForce));
        component.v = newV;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Replaces the stored force vector, or adds it when the entity lacks one.
    /// </summary>
    public void ReplaceSimpleForce(Vector3 newV) {
        var index = CombatComponentsLookup.SimpleForce;
        var component = (Components.SimpleForce)CreateComponent(index, typeof(Components.SimpleForce));
        component.v = newV;
        ReplaceComponent(index, component);
    }
    
    public void RemoveSimpleForce() {
        RemoveComponent(CombatComponentsLookup.SimpleForce);
    }
    
    /// <summary>
    /// Marker property: true means the entity holds the component.
    /// </summary>
    public bool SimpleMovement {
        get { return HasComponent(CombatComponentsLookup.SimpleMovement); }
        set {
            if (value != SimpleMovement) {
                var index = CombatComponentsLookup.SimpleMovement;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Falls back to simpleMovementComponent when the index's pool is empty.
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : simpleMovementComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
    
    /// <summary>
    /// Example: for an entity without the marker, setting Simulating = true finds true differs from
    /// false, pops a pooled instance or uses simulatingComponent, and adds it. Setting it true
    /// again matches the current value and does nothing.
    /// </summary>
    public bool Simulating {
        get { return HasComponent(CombatComponentsLookup.Simulating); }
        set {
            if (value != Simulating) {
                var index = CombatComponentsLookup.Simulating;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : simulatingComponent;

                    AddComponent(index, component);
                } else {
                    // Setting false on an entity that holds the marker removes it.
                    RemoveComponent(index);
                }
            }
        }
    }
    
    /// <summary>
    /// Holds one float in field f; GetComponent throws when it is absent.
    /// </summary>
    public Components.SimulationDeltaTime simulationDeltaTime { get { return (Components.SimulationDeltaTime)GetComponent(CombatComponentsLookup.SimulationDeltaTime); } }
    
    public bool hasSimulationDeltaTime { get { return HasComponent(CombatComponentsLookup.SimulationDeltaTime); } }
    
    /// <summary>
    /// The delta is stored as given, and zero or negative values are not rejected.
    /// </summary>
    public void AddSimulationDeltaTime(float newF) {
        var index = CombatComponentsLookup.SimulationDeltaTime;
        var component = (Components.SimulationDeltaTime)CreateComponent(index, typeof(Components.SimulationDeltaTime));
        component.f = newF;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Example: ReplaceSimulationDeltaTime(0.02f) attaches a component with f = 0.02 when the
    /// entity has none, and otherwise swaps in a new instance carrying 0.02.
    /// </summary>
    public void ReplaceSimulationDeltaTime(float newF) {
        var index = CombatComponentsLookup.SimulationDeltaTime;
        var component = (Components.SimulationDeltaTime)CreateComponent(index, typeof(Components.SimulationDeltaTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }
    
    public void RemoveSimulationDeltaTime() {
        RemoveComponent(CombatComponentsLookup.SimulationDeltaTime);
    }
    
    /// <summary>
    /// Holds one float time scale in field f; throws when absent.
    /// </summary>
    public Components.SimulationStandardTimeScale simulationStandardTimeScale { get { return (Components.SimulationStandardTimeScale)GetComponent(CombatComponentsLookup.SimulationStandardTimeScale); } }
    
    public bool hasSimulationStandardTimeScale { get { return HasComponent(CombatComponentsLookup.SimulationStandardTimeScale); } }
    
    /// <summary>
    /// Accepts any float without checking it; AddComponent throws on a second add.
    /// </summary>
    public void AddSimulationStandardTimeScale(float newF) {
        var index = CombatComponentsLookup.SimulationStandardTimeScale;
        var component = (Components.SimulationStandardTimeScale)CreateComponent(index, typeof(Components.SimulationStandardTimeScale));
        component.f = newF;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Adds or replaces the scale, and each call raises the replace event even when the value is
    /// unchanged.
    /// </summary>
    public void ReplaceSimulationStandardTimeScale(float newF) {
        var index = CombatComponentsLookup.SimulationStandardTimeScale;
        var component = (Components.SimulationStandardTimeScale)CreateComponent(index, typeof(Components.SimulationStandardTimeScale));
        component.f = newF;
        ReplaceComponent(index, component);
    }
    
    public void RemoveSimulationStandardTimeScale() {
        RemoveComponent(CombatComponentsLookup.SimulationStandardTimeScale);
    }
    
    /// <summary>
    /// Holds the target time as one float in field f; check hasSimulationTargetTime before reading.
    /// </summary>
    public Components.SimulationTargetTime simulationTargetTime { get { return (Components.SimulationTargetTime)GetComponent(CombatComponentsLookup.SimulationTargetTime); } }
    
    public bool hasSimulationTargetTime { get { return HasComponent(CombatComponentsLookup.SimulationTargetTime); } }
    
    /// <summary>
    /// AddComponent throws if the entity already holds a target time, so this method only works on
    /// an entity that lacks one.
    /// </summary>
    public void AddSimulationTargetTime(float newF) {
        var index = CombatComponentsLookup.SimulationTargetTime;
        var component = (Components.SimulationTargetTime)CreateComponent(index, typeof(Components.SimulationTargetTime));
        component.f = newF;
        AddComponent(index, component);
    }
}
