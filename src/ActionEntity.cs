/*
 * Gives typed access to the components an action entity can carry in an Entitas context, finding
 * each one by its slot number in ActionComponentsLookup. Data components get a getter, a has
 * check, and Add, Replace and Remove methods. Add and Replace build the component through
 * CreateComponent, fill its fields from the arguments, then hand it to the base entity. Marker
 * components are bool properties whose setter adds or removes the component, and only when the
 * value really changes. All calls go through the base Entity, so its events and per-slot component
 * pools are shared with every other user of the entity.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Action.Components;
using PhantomBrigade.Components;
using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds no per-entity fields: each piece of action state lives in a base Entity slot, so a new
/// property here also needs a matching slot in ActionComponentsLookup. The static readonly fields
/// below are shared by every ActionEntity and serve only as fallbacks for marker components when
/// their pool is empty.
/// </summary>
public sealed class ActionEntity : Entity, IDestroyedEntity, IDurationEntity, IIdEntity, IStartTimeEntity {
    /// <summary>
    /// Marker flag read as the presence of the AIAction component. It carries no arguments, so true
    /// and false map straight to attached and detached.
    /// </summary>
    public bool AIAction {
        get {
            // Presence is the whole value: an attached component means true, whichever object
            // instance sits in the slot.
            return HasComponent(ActionComponentsLookup.AIAction);
        }
        set {
            // Comparing with the current state first keeps repeated writes harmless. Entitas
            // throws when adding a component that is already present or removing one that is
            // absent, so setting true twice adds once and the second write does nothing.
            if (value != AIAction) {
                var index = ActionComponentsLookup.AIAction;
                if (value) {
                    // Each slot index has its own pool of spare component objects, filled when
                    // components of that kind are removed or replaced on entities.
                    var componentPool = GetComponentPool(index);
                    // A pooled instance is reused when one exists. With an empty pool the single
                    // static aIActionComponent is attached instead, so many entities can hold the
                    // same object, and the setter never writes to it.
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : aIActionComponent;
            
                    // AddComponent fires the entity's component-added event, which is how groups
                    // and reactive systems watching AIAction learn of the change.
                    AddComponent(index, component);
                } else {
                    // Removing detaches the component and hands it back to the slot's pool, where
                    // the next true assignment on any entity may pick it up.
                    RemoveComponent(index);
                }
            }
        }
    }
    
    /// <summary>
    /// Returns the attached AIActionRefID cast to its concrete type. Entitas throws if the slot is
    /// empty, so test hasAIActionRefID first. The returned object is the live component, and
    /// writing its id directly skips the replace event.
    /// </summary>
    public PhantomBrigade.Action.Components.AIActionRefID aIActionRefID { get { return (PhantomBrigade.Action.Components.AIActionRefID)GetComponent(ActionComponentsLookup.AIActionRefID); } }
    /// <summary>
    /// True while the AIActionRefID slot holds a component, as set by AddAIActionRefID or
    /// ReplaceAIActionRefID.
    /// </summary>
    public bool hasAIActionRefID { get { return HasComponent(ActionComponentsLookup.AIActionRefID); } }
    
    
    /// <summary>
    /// Attaches a new AIActionRefID holding newId. It fails if one is already attached, so use
    /// ReplaceAIActionRefID when the entity may already have it.
    /// </summary>
    public void AddAIActionRefID(uint newId) {
        var index = ActionComponentsLookup.AIActionRefID;
        // CreateComponent pops a spare from the slot's pool or builds a fresh instance of the
        // given type. A reused object may still hold an old id until the next line overwrites it.
        var component = (PhantomBrigade.Action.Components.AIActionRefID)CreateComponent(index, typeof(PhantomBrigade.Action.Components.AIActionRefID));
        // The id is unsigned here, unlike the int combat, equipment and entity ids used by the
        // other components of this entity.
        component.id = newId;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Works whether or not the component is present: with none it acts like an add, and with one
    /// it swaps in the new object. For example, an id of 3 replaced by 7 leaves hasAIActionRefID
    /// true and aIActionRefID.id at 7.
    /// </summary>
    public void ReplaceAIActionRefID(uint newId) {
        var index = ActionComponentsLookup.AIActionRefID;
        var component = (PhantomBrigade.Action.Components.AIActionRefID)CreateComponent(index, typeof(PhantomBrigade.Action.Components.AIActionRefID));
        component.id = newId;
        // ReplaceComponent fires the replaced event and returns the previous AIActionRefID object
        // to the pool. A reference to the old component kept elsewhere may later see values
        // written by its next user.
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Detaches the AIActionRefID. Calling it when none is attached throws, so guard with
    /// hasAIActionRefID.
    /// </summary>
    public void RemoveAIActionRefID() {
        RemoveComponent(ActionComponentsLookup.AIActionRefID);
    }
    /// <summary>
    /// Live ActionOwner component of this action. Read combatID from it only after hasActionOwner
    /// is true, because an empty slot makes the getter throw.
    /// </summary>
    public PhantomBrigade.Action.Components.ActionOwner actionOwner { get { return (PhantomBrigade.Action.Components.ActionOwner)GetComponent(ActionComponentsLookup.ActionOwner); } }
    public bool hasActionOwner { get { return HasComponent(ActionComponentsLookup.ActionOwner); } }
    
    
    /// <summary>
    /// Stores newCombatID as the owner's combat id on a freshly created or pooled ActionOwner and
    /// attaches it. A second call without a removal in between throws.
    /// </summary>
    public void AddActionOwner(int newCombatID) {
        var index = ActionComponentsLookup.ActionOwner;
        var component = (PhantomBrigade.Action.Components.ActionOwner)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ActionOwner));
        // The field is written before AddComponent, so listeners reacting to the add already see
        // the final combatID.
        component.combatID = newCombatID;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Sets the owner to newCombatID whether or not one was recorded. The old ActionOwner object is
    /// returned to the pool rather than edited in place.
    /// </summary>
    public void ReplaceActionOwner(int newCombatID) {
        var index = ActionComponentsLookup.ActionOwner;
        var component = (PhantomBrigade.Action.Components.ActionOwner)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ActionOwner));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Clears the owner slot. Reading actionOwner afterwards throws until an ActionOwner is added
    /// again.
    /// </summary>
    public void RemoveActionOwner() {
        RemoveComponent(ActionComponentsLookup.ActionOwner);
    }
    /// <summary>
    /// Live ActivationSound component. Its s field is a string reference, so a null passed to the
    /// add or replace call is stored as it is.
    /// </summary>
    public PhantomBrigade.Action.Components.ActivationSound activationSound { get { return (PhantomBrigade.Action.Components.ActivationSound)GetComponent(ActionComponentsLookup.ActivationSound); } }
    public bool hasActivationSound { get { return HasComponent(ActionComponentsLookup.ActivationSound); } }
    
    
    /// <summary>
    /// Attaches an ActivationSound whose s field holds newS. Nothing here checks for null or empty
    /// strings.
    /// </summary>
    public void AddActivationSound(string newS) {
        var index = ActionComponentsLookup.ActivationSound;
        var component = (PhantomBrigade.Action.Components.ActivationSound)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ActivationSound));
        component.s = newS;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Swaps the ActivationSound for one holding newS, adding it when the slot was empty, and fires
    /// the replaced event so watchers see the new string.
    /// </summary>
    public void ReplaceActivationSound(string newS) {
        var index = ActionComponentsLookup.ActivationSound;
        var component = (PhantomBrigade.Action.Components.ActivationSound)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ActivationSound));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Detaches the ActivationSound and returns its object to the pool. It throws when none is
    /// attached.
    /// </summary>
    public void RemoveActivationSound() {
        RemoveComponent(ActionComponentsLookup.ActivationSound);
    }
    /// <summary>
    /// Live ActiveEquipmentPart component, holding an int equipmentID. The getter throws on an
    /// empty slot.
    /// </summary>
    public PhantomBrigade.Action.Components.ActiveEquipmentPart activeEquipmentPart { get { return (PhantomBrigade.Action.Components.ActiveEquipmentPart)GetComponent(ActionComponentsLookup.ActiveEquipmentPart); } }
    public bool hasActiveEquipmentPart { get { return HasComponent(ActionComponentsLookup.ActiveEquipmentPart); } }
    
    
    /// <summary>
    /// Records newEquipmentID on a new ActiveEquipmentPart and attaches it. No range check is made
    /// on the id.
    /// </summary>
    public void AddActiveEquipmentPart(int newEquipmentID) {
        var index = ActionComponentsLookup.ActiveEquipmentPart;
        var component = (PhantomBrigade.Action.Components.ActiveEquipmentPart)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ActiveEquipmentPart));
        component.equipmentID = newEquipmentID;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Points the entity at another equipment id through a fresh component, so systems watching the
    /// replaced event see the switch. Editing equipmentID on the live component would not raise
    /// that event.
    /// </summary>
    public void ReplaceActiveEquipmentPart(int newEquipmentID) {
        var index = ActionComponentsLookup.ActiveEquipmentPart;
        var component = (PhantomBrigade.Action.Components.ActiveEquipmentPart)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ActiveEquipmentPart));
        component.equipmentID = newEquipmentID;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Drops the ActiveEquipmentPart. It is only valid while hasActiveEquipmentPart is true.
    /// </summary>
    public void RemoveActiveEquipmentPart() {
        RemoveComponent(ActionComponentsLookup.ActiveEquipmentPart);
    }
    /// <summary>
    /// Live ChangeHeat component carrying a float heatChange. The getter throws when the slot is
    /// empty.
    /// </summary>
    public PhantomBrigade.Action.Components.ChangeHeat changeHeat { get { return (PhantomBrigade.Action.Components.ChangeHeat)GetComponent(ActionComponentsLookup.ChangeHeat); } }
    public bool hasChangeHeat { get { return HasComponent(ActionComponentsLookup.ChangeHeat); } }
    
    
    /// <summary>
    /// Attaches a ChangeHeat with heatChange set to newHeatChange. The float is stored with no
    /// clamping, so negative and zero values pass through as given.
    /// </summary>
    public void AddChangeHeat(float newHeatChange) {
        var index = ActionComponentsLookup.ChangeHeat;
        var component = (PhantomBrigade.Action.Components.ChangeHeat)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ChangeHeat));
        component.heatChange = newHeatChange;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Replaces the stored heat change rather than adding to it. A component holding 5 replaced
    /// with 12.5 leaves changeHeat.heatChange at 12.5, not 17.5.
    /// </summary>
    public void ReplaceChangeHeat(float newHeatChange) {
        var index = ActionComponentsLookup.ChangeHeat;
        var component = (PhantomBrigade.Action.Components.ChangeHeat)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ChangeHeat));
        component.heatChange = newHeatChange;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Removes the ChangeHeat. It throws if the entity has none.
    /// </summary>
    public void RemoveChangeHeat() {
        RemoveComponent(ActionComponentsLookup.ChangeHeat);
    }
    
    /// <summary>
    /// Marker flag for CompletedAction, using the same guarded add and remove as AIAction. Like
    /// AIAction it has no is prefix, unlike most other flags on this entity.
    /// </summary>
    public bool CompletedAction {
        get {
            return HasComponent(ActionComponentsLookup.CompletedAction);
        }
        set {
            // Writing the current value does nothing, so code may set the flag every frame without
            // tripping the Entitas duplicate-add or missing-remove errors.
            if (value != CompletedAction) {
                var index = ActionComponentsLookup.CompletedAction;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Falls back to the shared static completedActionComponent when no spare
                    // exists in the pool.
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : completedActionComponent;
            
                    AddComponent(index, component);
                } else {
                    // Turning the flag off detaches the component, which reactive systems see as a
                    // removal event.
                    RemoveComponent(index);
                }
            }
        }
    }
    
    /// <summary>
    /// Live DataKeyAction component holding a string s. Its type comes from the PhantomBrigade.Data
    /// namespace rather than Action.Components.
    /// </summary>
    public PhantomBrigade.Data.DataKeyAction dataKeyAction { get { return (PhantomBrigade.Data.DataKeyAction)GetComponent(ActionComponentsLookup.DataKeyAction); } }
    public bool hasDataKeyAction { get { return HasComponent(ActionComponentsLookup.DataKeyAction); } }
    
    
    /// <summary>
    /// Attaches a DataKeyAction whose s holds newS. The string is stored by reference and not
    /// validated.
    /// </summary>
    public void AddDataKeyAction(string newS) {
        var index = ActionComponentsLookup.DataKeyAction;
        var component = (PhantomBrigade.Data.DataKeyAction)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyAction));
        component.s = newS;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Sets the key string through a new component, adding one when absent. Replacing one key with
    /// another leaves exactly one DataKeyAction attached.
    /// </summary>
    public void ReplaceDataKeyAction(string newS) {
        var index = ActionComponentsLookup.DataKeyAction;
        var component = (PhantomBrigade.Data.DataKeyAction)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyAction));
        component.s = newS;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Detaches the DataKeyAction. It throws if none is attached.
    /// </summary>
    public void RemoveDataKeyAction() {
        RemoveComponent(ActionComponentsLookup.DataKeyAction);
    }
    /// <summary>
    /// Live DataLinkAction component whose data field refers to a DataContainerAction object.
    /// </summary>
    public PhantomBrigade.Data.DataLinkAction dataLinkAction { get { return (PhantomBrigade.Data.DataLinkAction)GetComponent(ActionComponentsLookup.DataLinkAction); } }
    public bool hasDataLinkAction { get { return HasComponent(ActionComponentsLookup.DataLinkAction); } }
    
    
    /// <summary>
    /// Attaches a DataLinkAction whose data field points at newData. The container is not copied,
    /// so later changes to that object are seen through dataLinkAction.data.
    /// </summary>
    public void AddDataLinkAction(PhantomBrigade.Data.DataContainerAction newData) {
        var index = ActionComponentsLookup.DataLinkAction;
        var component = (PhantomBrigade.Data.DataLinkAction)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkAction));
        component.data = newData;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Points the link at another container by swapping in a new component. The previous
    /// DataLinkAction object goes back to the pool, and the old container itself is left untouched.
    /// </summary>
    public void ReplaceDataLinkAction(PhantomBrigade.Data.DataContainerAction newData) {
        var index = ActionComponentsLookup.DataLinkAction;
        var component = (PhantomBrigade.Data.DataLinkAction)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkAction));
        component.data = newData;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Removes the link component only. The DataContainerAction it referred to is not altered.
    /// </summary>
    public void RemoveDataLinkAction() {
        RemoveComponent(ActionComponentsLookup.DataLinkAction);
    }
    /// <summary>
    /// Live DataLinkActionCore component referring to a DataBlockActionCore.
    /// </summary>
    public PhantomBrigade.Data.DataLinkActionCore dataLinkActionCore { get { return (PhantomBrigade.Data.DataLinkActionCore)GetComponent(ActionComponentsLookup.DataLinkActionCore); } }
    public bool hasDataLinkActionCore { get { return HasComponent(ActionComponentsLookup.DataLinkActionCore); } }
    
    
    /// <summary>
    /// Stores a reference to newData in a new DataLinkActionCore and attaches it. Passing null
    /// stores null.
    /// </summary>
    public void AddDataLinkActionCore(PhantomBrigade.Data.DataBlockActionCore newData) {
        var index = ActionComponentsLookup.DataLinkActionCore;
        var component = (PhantomBrigade.Data.DataLinkActionCore)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkActionCore));
        component.data = newData;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Swaps in a DataLinkActionCore holding newData, adding it if absent, and fires the replaced
    /// event.
    /// </summary>
    public void ReplaceDataLinkActionCore(PhantomBrigade.Data.DataBlockActionCore newData) {
        var index = ActionComponentsLookup.DataLinkActionCore;
        var component = (PhantomBrigade.Data.DataLinkActionCore)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkActionCore));
        component.data = newData;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Detaches the DataLinkActionCore component. It throws if the slot is empty.
    /// </summary>
    public void RemoveDataLinkActionCore() {
        RemoveComponent(ActionComponentsLookup.DataLinkActionCore);
    }
    /// <summary>
    /// Live DataLinkActionCustom component referring to a DataBlockActionCustom.
    /// </summary>
    public PhantomBrigade.Data.DataLinkActionCustom dataLinkActionCustom { get { return (PhantomBrigade.Data.DataLinkActionCustom)GetComponent(ActionComponentsLookup.DataLinkActionCustom); } }
    public bool hasDataLinkActionCustom { get { return HasComponent(ActionComponentsLookup.DataLinkActionCustom); } }
    
    
    /// <summary>
    /// Attaches a DataLinkActionCustom whose data field references newData directly.
    /// </summary>
    public void AddDataLinkActionCustom(PhantomBrigade.Data.DataBlockActionCustom newData) {
        var index = ActionComponentsLookup.DataLinkActionCustom;
        var component = (PhantomBrigade.Data.DataLinkActionCustom)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkActionCustom));
        component.data = newData;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Replaces the custom data link. The new component shares the block object rather than holding
    /// a clone of it.
    /// </summary>
    public void ReplaceDataLinkActionCustom(PhantomBrigade.Data.DataBlockActionCustom newData) {
        var index = ActionComponentsLookup.DataLinkActionCustom;
        var component = (PhantomBrigade.Data.DataLinkActionCustom)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkActionCustom));
        component.data = newData;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Detaches the DataLinkActionCustom and returns its object to the pool.
    /// </summary>
    public void RemoveDataLinkActionCustom() {
        RemoveComponent(ActionComponentsLookup.DataLinkActionCustom);
    }
    /// <summary>
    /// Live DataLinkActionEquipment component referring to a DataBlockActionEquipment.
    /// </summary>
    public PhantomBrigade.Data.DataLinkActionEquipment dataLinkActionEquipment { get { return (PhantomBrigade.Data.DataLinkActionEquipment)GetComponent(ActionComponentsLookup.DataLinkActionEquipment); } }
    public bool hasDataLinkActionEquipment { get { return HasComponent(ActionComponentsLookup.DataLinkActionEquipment); } }
    
    
    /// <summary>
    /// Attaches a DataLinkActionEquipment holding newData by reference. It fails if one is already
    /// present.
    /// </summary>
    public void AddDataLinkActionEquipment(PhantomBrigade.Data.DataBlockActionEquipment newData) {
        var index = ActionComponentsLookup.DataLinkActionEquipment;
        var component = (PhantomBrigade.Data.DataLinkActionEquipment)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkActionEquipment));
        component.data = newData;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Replaces the equipment data link with one holding newData, or adds it to an entity that had
    /// none.
    /// </summary>
    public void ReplaceDataLinkActionEquipment(PhantomBrigade.Data.DataBlockActionEquipment newData) {
        var index = ActionComponentsLookup.DataLinkActionEquipment;
        var component = (PhantomBrigade.Data.DataLinkActionEquipment)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkActionEquipment));
        component.data = newData;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Detaches the DataLinkActionEquipment component.
    /// </summary>
    public void RemoveDataLinkActionEquipment() {
        RemoveComponent(ActionComponentsLookup.DataLinkActionEquipment);
    }
    /// <summary>
    /// Live DataLinkActionMovement component referring to a DataBlockActionMovement.
    /// </summary>
    public PhantomBrigade.Data.DataLinkActionMovement dataLinkActionMovement { get { return (PhantomBrigade.Data.DataLinkActionMovement)GetComponent(ActionComponentsLookup.DataLinkActionMovement); } }
    public bool hasDataLinkActionMovement { get { return HasComponent(ActionComponentsLookup.DataLinkActionMovement); } }
    
    
    /// <summary>
    /// Attaches a DataLinkActionMovement holding newData by reference.
    /// </summary>
    public void AddDataLinkActionMovement(PhantomBrigade.Data.DataBlockActionMovement newData) {
        var index = ActionComponentsLookup.DataLinkActionMovement;
        var component = (PhantomBrigade.Data.DataLinkActionMovement)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkActionMovement));
        component.data = newData;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Replaces the movement data link through a fresh component, so replacement events fire for
    /// watchers of this slot.
    /// </summary>
    public void ReplaceDataLinkActionMovement(PhantomBrigade.Data.DataBlockActionMovement newData) {
        var index = ActionComponentsLookup.DataLinkActionMovement;
        var component = (PhantomBrigade.Data.DataLinkActionMovement)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkActionMovement));
        component.data = newData;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Detaches the DataLinkActionMovement component.
    /// </summary>
    public void RemoveDataLinkActionMovement() {
        RemoveComponent(ActionComponentsLookup.DataLinkActionMovement);
    }
    /// <summary>
    /// Live DataLinkActionUI component referring to a DataBlockActionUI.
    /// </summary>
    public PhantomBrigade.Data.DataLinkActionUI dataLinkActionUI { get { return (PhantomBrigade.Data.DataLinkActionUI)GetComponent(ActionComponentsLookup.DataLinkActionUI); } }
    public bool hasDataLinkActionUI { get { return HasComponent(ActionComponentsLookup.DataLinkActionUI); } }
    
    
    /// <summary>
    /// Attaches a DataLinkActionUI holding newData by reference.
    /// </summary>
    public void AddDataLinkActionUI(PhantomBrigade.Data.DataBlockActionUI newData) {
        var index = ActionComponentsLookup.DataLinkActionUI;
        var component = (PhantomBrigade.Data.DataLinkActionUI)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkActionUI));
        component.data = newData;
        AddComponent(index, component);
    }
    
    /// <summary>
    /// Replaces the UI data link, adding it when absent.
    /// </summary>
    public void ReplaceDataLinkActionUI(PhantomBrigade.Data.DataBlockActionUI newData) {
        var index = ActionComponentsLookup.DataLinkActionUI;
        var component = (PhantomBrigade.Data.DataLinkActionUI)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkActionUI));
        component.data = newData;
        ReplaceComponent(index, component);
    }
    
    /// <summary>
    /// Detaches the DataLinkActionUI component.
    /// </summary>
    public void RemoveDataLinkActionUI() {
        RemoveComponent(ActionComponentsLookup.DataLinkActionUI);
    }

    /// <summary>
    /// Shared fallback AIAction object, used by the AIAction setter when the pool for that slot is
    /// empty. One instance serves every ActionEntity.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.AIAction aIActionComponent = new PhantomBrigade.Action.Components.AIAction();

    /// <summary>
    /// Shared fallback CompletedAction object for the CompletedAction setter, used only when its
    /// pool has no spare.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.CompletedAction completedActionComponent = new PhantomBrigade.Action.Components.CompletedAction();

    /// <summary>
    /// Fallback for the Destroyed marker. Its type comes from PhantomBrigade.Components rather than
    /// the action component namespace.
    /// </summary>
    static readonly PhantomBrigade.Components.DestroyedComponent destroyedComponent = new PhantomBrigade.Components.DestroyedComponent();

    /// <summary>
    /// Destroyed marker under the ActionComponentsLookup.Destroyed slot. Setting it true only
    /// attaches a component; it does not call Destroy on the underlying Entitas entity.
    /// </summary>
    public bool isDestroyed {
        get { return HasComponent(ActionComponentsLookup.Destroyed); }
        set {
            // Guards against a duplicate add or a missing remove, as for the other flags.
            if (value != isDestroyed) {
                var index = ActionComponentsLookup.Destroyed;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : destroyedComponent;

                    AddComponent(index, component);
                } else {
                    // Clearing the flag detaches the marker, so code that checks isDestroyed no
                    // longer treats the entity as destroyed.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Fallback Disposed marker shared by all entities.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.Disposed disposedComponent = new PhantomBrigade.Action.Components.Disposed();

    /// <summary>
    /// Disposed marker, kept apart from isDestroyed. The two live in different slots, so an entity
    /// may have either, both or neither.
    /// </summary>
    public bool isDisposed {
        get { return HasComponent(ActionComponentsLookup.Disposed); }
        set {
            if (value != isDisposed) {
                var index = ActionComponentsLookup.Disposed;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : disposedComponent;

                    // Adding the marker raises the add event for the Disposed slot only. No other
                    // component on the entity is touched.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live Duration component holding float f. The getter throws if the slot is empty.
    /// </summary>
    public PhantomBrigade.Action.Components.Duration duration { get { return (PhantomBrigade.Action.Components.Duration)GetComponent(ActionComponentsLookup.Duration); } }
    public bool hasDuration { get { return HasComponent(ActionComponentsLookup.Duration); } }

    /// <summary>
    /// Attaches a Duration with f set to newF. Zero and negative values are stored as given.
    /// </summary>
    public void AddDuration(float newF) {
        var index = ActionComponentsLookup.Duration;
        var component = (PhantomBrigade.Action.Components.Duration)CreateComponent(index, typeof(PhantomBrigade.Action.Components.Duration));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Changes the stored duration. With f at 1.5, ReplaceDuration(3) attaches a new component with
    /// f of 3 and returns the 1.5 one to the pool.
    /// </summary>
    public void ReplaceDuration(float newF) {
        var index = ActionComponentsLookup.Duration;
        var component = (PhantomBrigade.Action.Components.Duration)CreateComponent(index, typeof(PhantomBrigade.Action.Components.Duration));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the Duration, so hasDuration is false afterwards.
    /// </summary>
    public void RemoveDuration() {
        RemoveComponent(ActionComponentsLookup.Duration);
    }

    /// <summary>
    /// Fallback Ended marker instance.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.Ended endedComponent = new PhantomBrigade.Action.Components.Ended();

    /// <summary>
    /// Ended marker flag. This class does not tie it to isStarted, so both can be true at once.
    /// </summary>
    public bool isEnded {
        get { return HasComponent(ActionComponentsLookup.Ended); }
        set {
            if (value != isEnded) {
                var index = ActionComponentsLookup.Ended;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : endedComponent;

                    AddComponent(index, component);
                } else {
                    // Clearing Ended removes the marker and returns it to the pool. isStarted is
                    // not affected.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Fallback EventsOnDispose marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.EventsOnDispose eventsOnDisposeComponent = new PhantomBrigade.Action.Components.EventsOnDispose();

    /// <summary>
    /// Settable flag despite its has prefix. Unlike the read-only has properties of data
    /// components, writing true or false here adds or removes the EventsOnDispose marker.
    /// </summary>
    public bool hasEventsOnDispose {
        get { return HasComponent(ActionComponentsLookup.EventsOnDispose); }
        set {
            if (value != hasEventsOnDispose) {
                var index = ActionComponentsLookup.EventsOnDispose;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : eventsOnDisposeComponent;

                    // Attaches a pooled or the shared instance, as the other markers do. No
                    // payload is set.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Fallback EventsOnEnd marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.EventsOnEnd eventsOnEndComponent = new PhantomBrigade.Action.Components.EventsOnEnd();

    /// <summary>
    /// Settable flag for the EventsOnEnd marker, following the same rules as hasEventsOnDispose.
    /// </summary>
    public bool hasEventsOnEnd {
        get { return HasComponent(ActionComponentsLookup.EventsOnEnd); }
        set {
            if (value != hasEventsOnEnd) {
                var index = ActionComponentsLookup.EventsOnEnd;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : eventsOnEndComponent;

                    AddComponent(index, component);
                } else {
                    // Writing false when the flag is already false returns before reaching this
                    // removal.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Fallback EventsOnStart marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.EventsOnStart eventsOnStartComponent = new PhantomBrigade.Action.Components.EventsOnStart();

    /// <summary>
    /// Settable flag for the EventsOnStart marker. Reading it reports whether the component is
    /// present.
    /// </summary>
    public bool hasEventsOnStart {
        get { return HasComponent(ActionComponentsLookup.EventsOnStart); }
        set {
            if (value != hasEventsOnStart) {
                var index = ActionComponentsLookup.EventsOnStart;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : eventsOnStartComponent;

                    // Attaching fires the add event for the EventsOnStart slot.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live ExecutionStage component holding int i.
    /// </summary>
    public PhantomBrigade.Action.Components.ExecutionStage executionStage { get { return (PhantomBrigade.Action.Components.ExecutionStage)GetComponent(ActionComponentsLookup.ExecutionStage); } }
    public bool hasExecutionStage { get { return HasComponent(ActionComponentsLookup.ExecutionStage); } }

    /// <summary>
    /// Attaches an ExecutionStage with i set to newI. No bounds are enforced here.
    /// </summary>
    public void AddExecutionStage(int newI) {
        var index = ActionComponentsLookup.ExecutionStage;
        var component = (PhantomBrigade.Action.Components.ExecutionStage)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ExecutionStage));
        component.i = newI;
        AddComponent(index, component);
    }

    /// <summary>
    /// Moves the stage number. A component with i of 0 replaced by ReplaceExecutionStage(1) leaves
    /// i at 1, and the replaced event lets watchers react to each step.
    /// </summary>
    public void ReplaceExecutionStage(int newI) {
        var index = ActionComponentsLookup.ExecutionStage;
        var component = (PhantomBrigade.Action.Components.ExecutionStage)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ExecutionStage));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the ExecutionStage.
    /// </summary>
    public void RemoveExecutionStage() {
        RemoveComponent(ActionComponentsLookup.ExecutionStage);
    }

    /// <summary>
    /// Live FunctionsTimed component whose list field holds FunctionTimed entries.
    /// </summary>
    public PhantomBrigade.Action.Components.FunctionsTimed functionsTimed { get { return (PhantomBrigade.Action.Components.FunctionsTimed)GetComponent(ActionComponentsLookup.FunctionsTimed); } }
    public bool hasFunctionsTimed { get { return HasComponent(ActionComponentsLookup.FunctionsTimed); } }

    /// <summary>
    /// Attaches a FunctionsTimed that stores the newList reference itself. Adding or removing items
    /// on that list afterwards changes what the component holds, without any event.
    /// </summary>
    public void AddFunctionsTimed(System.Collections.Generic.List<PhantomBrigade.Action.Components.FunctionTimed> newList) {
        var index = ActionComponentsLookup.FunctionsTimed;
        var component = (PhantomBrigade.Action.Components.FunctionsTimed)CreateComponent(index, typeof(PhantomBrigade.Action.Components.FunctionsTimed));
        component.list = newList;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps in a component pointing at newList. The previous list object is neither cleared nor
    /// copied; only the component holding it goes back to the pool.
    /// </summary>
    public void ReplaceFunctionsTimed(System.Collections.Generic.List<PhantomBrigade.Action.Components.FunctionTimed> newList) {
        var index = ActionComponentsLookup.FunctionsTimed;
        var component = (PhantomBrigade.Action.Components.FunctionsTimed)CreateComponent(index, typeof(PhantomBrigade.Action.Components.FunctionsTimed));
        component.list = newList;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the FunctionsTimed component and leaves the list it held as it was.
    /// </summary>
    public void RemoveFunctionsTimed() {
        RemoveComponent(ActionComponentsLookup.FunctionsTimed);
    }

    /// <summary>
    /// Live FXTarget component with socket and hardpoint strings.
    /// </summary>
    public PhantomBrigade.Action.Components.FXTarget fXTarget { get { return (PhantomBrigade.Action.Components.FXTarget)GetComponent(ActionComponentsLookup.FXTarget); } }
    public bool hasFXTarget { get { return HasComponent(ActionComponentsLookup.FXTarget); } }

    /// <summary>
    /// Attaches an FXTarget, with newSocket going to socket and newHardpoint to hardpoint. Both are
    /// strings, so swapped arguments compile and swap the fields silently.
    /// </summary>
    public void AddFXTarget(string newSocket, string newHardpoint) {
        var index = ActionComponentsLookup.FXTarget;
        var component = (PhantomBrigade.Action.Components.FXTarget)CreateComponent(index, typeof(PhantomBrigade.Action.Components.FXTarget));
        component.socket = newSocket;
        component.hardpoint = newHardpoint;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both strings at once. To change only one, pass the current value of the other from
    /// fXTarget.
    /// </summary>
    public void ReplaceFXTarget(string newSocket, string newHardpoint) {
        var index = ActionComponentsLookup.FXTarget;
        var component = (PhantomBrigade.Action.Components.FXTarget)CreateComponent(index, typeof(PhantomBrigade.Action.Components.FXTarget));
        component.socket = newSocket;
        component.hardpoint = newHardpoint;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the FXTarget.
    /// </summary>
    public void RemoveFXTarget() {
        RemoveComponent(ActionComponentsLookup.FXTarget);
    }

    /// <summary>
    /// Live HitPredictions component holding a list of ActionHitPrediction.
    /// </summary>
    public PhantomBrigade.Action.Components.HitPredictions hitPredictions { get { return (PhantomBrigade.Action.Components.HitPredictions)GetComponent(ActionComponentsLookup.HitPredictions); } }
    public bool hasHitPredictions { get { return HasComponent(ActionComponentsLookup.HitPredictions); } }

    /// <summary>
    /// Attaches a HitPredictions that stores the given list by reference. An empty list is accepted
    /// and stored as empty.
    /// </summary>
    public void AddHitPredictions(System.Collections.Generic.List<PhantomBrigade.Action.Components.ActionHitPrediction> newHitPredictions) {
        var index = ActionComponentsLookup.HitPredictions;
        var component = (PhantomBrigade.Action.Components.HitPredictions)CreateComponent(index, typeof(PhantomBrigade.Action.Components.HitPredictions));
        component.hitPredictions = newHitPredictions;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the prediction list reference in a new component, raising the replaced event.
    /// Mutating the existing list instead would raise no event.
    /// </summary>
    public void ReplaceHitPredictions(System.Collections.Generic.List<PhantomBrigade.Action.Components.ActionHitPrediction> newHitPredictions) {
        var index = ActionComponentsLookup.HitPredictions;
        var component = (PhantomBrigade.Action.Components.HitPredictions)CreateComponent(index, typeof(PhantomBrigade.Action.Components.HitPredictions));
        component.hitPredictions = newHitPredictions;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches HitPredictions.
    /// </summary>
    public void RemoveHitPredictions() {
        RemoveComponent(ActionComponentsLookup.HitPredictions);
    }

    /// <summary>
    /// Live Id component from PhantomBrigade.Components holding int id. It is a separate slot from
    /// ActionOwner and the other components that store combat ids.
    /// </summary>
    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(ActionComponentsLookup.Id); } }
    public bool hasId { get { return HasComponent(ActionComponentsLookup.Id); } }

    /// <summary>
    /// Attaches an Id with the given value. No uniqueness check across entities is made here.
    /// </summary>
    public void AddId(int newId) {
        var index = ActionComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the id through a new component. Using ReplaceComponent rather than editing id in
    /// place keeps the change visible to component listeners.
    /// </summary>
    public void ReplaceId(int newId) {
        var index = ActionComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the Id component.
    /// </summary>
    public void RemoveId() {
        RemoveComponent(ActionComponentsLookup.Id);
    }

    /// <summary>
    /// Fallback Locked marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.Locked lockedComponent = new PhantomBrigade.Action.Components.Locked();

    /// <summary>
    /// Locked marker flag: a plain presence check with no stored value.
    /// </summary>
    public bool isLocked {
        get { return HasComponent(ActionComponentsLookup.Locked); }
        set {
            if (value != isLocked) {
                var index = ActionComponentsLookup.Locked;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : lockedComponent;

                    // Attaches either a pooled or the shared Locked instance.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live MovementDash component with two floats, durationDashOut and durationDashAlign.
    /// </summary>
    public PhantomBrigade.Action.Components.MovementDash movementDash { get { return (PhantomBrigade.Action.Components.MovementDash)GetComponent(ActionComponentsLookup.MovementDash); } }
    public bool hasMovementDash { get { return HasComponent(ActionComponentsLookup.MovementDash); } }

    /// <summary>
    /// Attaches a MovementDash, with the first argument going to durationDashOut and the second to
    /// durationDashAlign. For example, (0.4, 0.2) gives an out duration of 0.4 and an align
    /// duration of 0.2.
    /// </summary>
    public void AddMovementDash(float newDurationDashOut, float newDurationDashAlign) {
        var index = ActionComponentsLookup.MovementDash;
        var component = (PhantomBrigade.Action.Components.MovementDash)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementDash));
        component.durationDashOut = newDurationDashOut;
        component.durationDashAlign = newDurationDashAlign;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both dash durations together. Values are stored without checks, so zero or negative
    /// durations pass through.
    /// </summary>
    public void ReplaceMovementDash(float newDurationDashOut, float newDurationDashAlign) {
        var index = ActionComponentsLookup.MovementDash;
        var component = (PhantomBrigade.Action.Components.MovementDash)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementDash));
        component.durationDashOut = newDurationDashOut;
        component.durationDashAlign = newDurationDashAlign;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the MovementDash.
    /// </summary>
    public void RemoveMovementDash() {
        RemoveComponent(ActionComponentsLookup.MovementDash);
    }

    /// <summary>
    /// Fallback MovementExtrapolated marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.MovementExtrapolated movementExtrapolatedComponent = new PhantomBrigade.Action.Components.MovementExtrapolated();

    /// <summary>
    /// MovementExtrapolated marker flag, toggled through the same guarded add and remove.
    /// </summary>
    public bool isMovementExtrapolated {
        get { return HasComponent(ActionComponentsLookup.MovementExtrapolated); }
        set {
            if (value != isMovementExtrapolated) {
                var index = ActionComponentsLookup.MovementExtrapolated;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : movementExtrapolatedComponent;

                    AddComponent(index, component);
                } else {
                    // This removal path runs only when the flag was true.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live MovementMeleeAttacker component with five fields, set together by the add and replace
    /// calls.
    /// </summary>
    public PhantomBrigade.Action.Components.MovementMeleeAttacker movementMeleeAttacker { get { return (PhantomBrigade.Action.Components.MovementMeleeAttacker)GetComponent(ActionComponentsLookup.MovementMeleeAttacker); } }
    public bool hasMovementMeleeAttacker { get { return HasComponent(ActionComponentsLookup.MovementMeleeAttacker); } }

    /// <summary>
    /// Attaches a MovementMeleeAttacker, filling isOffsetRight, isSocketRight, animationVariant,
    /// shockwaveKey and partUsed from the matching arguments. Three of the five are bools, so
    /// argument order is the only guard against mixing them up.
    /// </summary>
    public void AddMovementMeleeAttacker(bool newIsOffsetRight, bool newIsSocketRight, int newAnimationVariant, string newShockwaveKey, bool newPartUsed) {
        var index = ActionComponentsLookup.MovementMeleeAttacker;
        var component = (PhantomBrigade.Action.Components.MovementMeleeAttacker)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeAttacker));
        component.isOffsetRight = newIsOffsetRight;
        component.isSocketRight = newIsSocketRight;
        component.animationVariant = newAnimationVariant;
        component.shockwaveKey = newShockwaveKey;
        // partUsed is written last but still before AddComponent, so the component is complete
        // when listeners see it.
        component.partUsed = newPartUsed;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces all five fields at once. To change one, pass the current values of the other four
    /// from movementMeleeAttacker.
    /// </summary>
    public void ReplaceMovementMeleeAttacker(bool newIsOffsetRight, bool newIsSocketRight, int newAnimationVariant, string newShockwaveKey, bool newPartUsed) {
        var index = ActionComponentsLookup.MovementMeleeAttacker;
        var component = (PhantomBrigade.Action.Components.MovementMeleeAttacker)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeAttacker));
        component.isOffsetRight = newIsOffsetRight;
        component.isSocketRight = newIsSocketRight;
        component.animationVariant = newAnimationVariant;
        component.shockwaveKey = newShockwaveKey;
        component.partUsed = newPartUsed;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the MovementMeleeAttacker.
    /// </summary>
    public void RemoveMovementMeleeAttacker() {
        RemoveComponent(ActionComponentsLookup.MovementMeleeAttacker);
    }

    /// <summary>
    /// Live MovementMeleeCollision component with Vector3 size and offset.
    /// </summary>
    public PhantomBrigade.Action.Components.MovementMeleeCollision movementMeleeCollision { get { return (PhantomBrigade.Action.Components.MovementMeleeCollision)GetComponent(ActionComponentsLookup.MovementMeleeCollision); } }
    public bool hasMovementMeleeCollision { get { return HasComponent(ActionComponentsLookup.MovementMeleeCollision); } }

    /// <summary>
    /// Attaches size and offset. Vector3 is a struct, so the component holds its own copies, and
    /// later changes to the caller's vectors do not reach it.
    /// </summary>
    public void AddMovementMeleeCollision(UnityEngine.Vector3 newSize, UnityEngine.Vector3 newOffset) {
        var index = ActionComponentsLookup.MovementMeleeCollision;
        var component = (PhantomBrigade.Action.Components.MovementMeleeCollision)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeCollision));
        component.size = newSize;
        component.offset = newOffset;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both vectors. Passing size (1, 2, 1) and offset (0, 1, 0) stores exactly those
    /// values, with no scaling applied here.
    /// </summary>
    public void ReplaceMovementMeleeCollision(UnityEngine.Vector3 newSize, UnityEngine.Vector3 newOffset) {
        var index = ActionComponentsLookup.MovementMeleeCollision;
        var component = (PhantomBrigade.Action.Components.MovementMeleeCollision)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeCollision));
        component.size = newSize;
        component.offset = newOffset;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the MovementMeleeCollision.
    /// </summary>
    public void RemoveMovementMeleeCollision() {
        RemoveComponent(ActionComponentsLookup.MovementMeleeCollision);
    }

    /// <summary>
    /// Live MovementMeleeContacts component holding a HashSet of int combat ids.
    /// </summary>
    public PhantomBrigade.Action.Components.MovementMeleeContacts movementMeleeContacts { get { return (PhantomBrigade.Action.Components.MovementMeleeContacts)GetComponent(ActionComponentsLookup.MovementMeleeContacts); } }
    public bool hasMovementMeleeContacts { get { return HasComponent(ActionComponentsLookup.MovementMeleeContacts); } }

    /// <summary>
    /// Attaches a MovementMeleeContacts that stores the set by reference. A HashSet holds no
    /// duplicates, so adding an id already present leaves the set unchanged.
    /// </summary>
    public void AddMovementMeleeContacts(System.Collections.Generic.HashSet<int> newCombatIDs) {
        var index = ActionComponentsLookup.MovementMeleeContacts;
        var component = (PhantomBrigade.Action.Components.MovementMeleeContacts)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeContacts));
        component.combatIDs = newCombatIDs;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the stored set reference. Items added to the old set afterwards are not seen
    /// through the new component.
    /// </summary>
    public void ReplaceMovementMeleeContacts(System.Collections.Generic.HashSet<int> newCombatIDs) {
        var index = ActionComponentsLookup.MovementMeleeContacts;
        var component = (PhantomBrigade.Action.Components.MovementMeleeContacts)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeContacts));
        component.combatIDs = newCombatIDs;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the contacts component without clearing the set it held.
    /// </summary>
    public void RemoveMovementMeleeContacts() {
        RemoveComponent(ActionComponentsLookup.MovementMeleeContacts);
    }

    /// <summary>
    /// Live MovementMeleeDirectionInterpolant component holding float f.
    /// </summary>
    public PhantomBrigade.Action.Components.MovementMeleeDirectionInterpolant movementMeleeDirectionInterpolant { get { return (PhantomBrigade.Action.Components.MovementMeleeDirectionInterpolant)GetComponent(ActionComponentsLookup.MovementMeleeDirectionInterpolant); } }
    public bool hasMovementMeleeDirectionInterpolant { get { return HasComponent(ActionComponentsLookup.MovementMeleeDirectionInterpolant); } }

    /// <summary>
    /// Attaches the component with f set to newF. No clamp to any range is applied here.
    /// </summary>
    public void AddMovementMeleeDirectionInterpolant(float newF) {
        var index = ActionComponentsLookup.MovementMeleeDirectionInterpolant;
        var component = (PhantomBrigade.Action.Components.MovementMeleeDirectionInterpolant)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeDirectionInterpolant));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces f through a fresh component, which raises a replaced event on every call. Updating
    /// it every frame means one event and one pooled swap per frame.
    /// </summary>
    public void ReplaceMovementMeleeDirectionInterpolant(float newF) {
        var index = ActionComponentsLookup.MovementMeleeDirectionInterpolant;
        var component = (PhantomBrigade.Action.Components.MovementMeleeDirectionInterpolant)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeDirectionInterpolant));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the MovementMeleeDirectionInterpolant.
    /// </summary>
    public void RemoveMovementMeleeDirectionInterpolant() {
        RemoveComponent(ActionComponentsLookup.MovementMeleeDirectionInterpolant);
    }

    /// <summary>
    /// Fallback MovementMeleeInvalid marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.MovementMeleeInvalid movementMeleeInvalidComponent = new PhantomBrigade.Action.Components.MovementMeleeInvalid();

    /// <summary>
    /// MovementMeleeInvalid marker flag.
    /// </summary>
    public bool isMovementMeleeInvalid {
        get { return HasComponent(ActionComponentsLookup.MovementMeleeInvalid); }
        set {
            if (value != isMovementMeleeInvalid) {
                var index = ActionComponentsLookup.MovementMeleeInvalid;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : movementMeleeInvalidComponent;

                    AddComponent(index, component);
                } else {
                    // Removal returns the marker object to the pool for the next entity that sets
                    // the flag.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live MovementMeleeOffsetInterpolant component holding float f, in a slot separate from the
    /// direction interpolant.
    /// </summary>
    public PhantomBrigade.Action.Components.MovementMeleeOffsetInterpolant movementMeleeOffsetInterpolant { get { return (PhantomBrigade.Action.Components.MovementMeleeOffsetInterpolant)GetComponent(ActionComponentsLookup.MovementMeleeOffsetInterpolant); } }
    public bool hasMovementMeleeOffsetInterpolant { get { return HasComponent(ActionComponentsLookup.MovementMeleeOffsetInterpolant); } }

    /// <summary>
    /// Attaches the offset interpolant with f set to newF.
    /// </summary>
    public void AddMovementMeleeOffsetInterpolant(float newF) {
        var index = ActionComponentsLookup.MovementMeleeOffsetInterpolant;
        var component = (PhantomBrigade.Action.Components.MovementMeleeOffsetInterpolant)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeOffsetInterpolant));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the offset interpolant value, adding the component if it is missing.
    /// </summary>
    public void ReplaceMovementMeleeOffsetInterpolant(float newF) {
        var index = ActionComponentsLookup.MovementMeleeOffsetInterpolant;
        var component = (PhantomBrigade.Action.Components.MovementMeleeOffsetInterpolant)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeOffsetInterpolant));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the MovementMeleeOffsetInterpolant.
    /// </summary>
    public void RemoveMovementMeleeOffsetInterpolant() {
        RemoveComponent(ActionComponentsLookup.MovementMeleeOffsetInterpolant);
    }

    /// <summary>
    /// Live MovementMeleeTransformLink component holding a UnityEngine.Transform reference.
    /// </summary>
    public PhantomBrigade.Action.Components.MovementMeleeTransformLink movementMeleeTransformLink { get { return (PhantomBrigade.Action.Components.MovementMeleeTransformLink)GetComponent(ActionComponentsLookup.MovementMeleeTransformLink); } }
    public bool hasMovementMeleeTransformLink { get { return HasComponent(ActionComponentsLookup.MovementMeleeTransformLink); } }

    /// <summary>
    /// Stores the Transform reference itself. If that Unity object is destroyed, the component
    /// keeps a reference that Unity compares as equal to null.
    /// </summary>
    public void AddMovementMeleeTransformLink(UnityEngine.Transform newTransform) {
        var index = ActionComponentsLookup.MovementMeleeTransformLink;
        var component = (PhantomBrigade.Action.Components.MovementMeleeTransformLink)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeTransformLink));
        component.transform = newTransform;
        AddComponent(index, component);
    }

    /// <summary>
    /// Points the link at a different Transform through a new component.
    /// </summary>
    public void ReplaceMovementMeleeTransformLink(UnityEngine.Transform newTransform) {
        var index = ActionComponentsLookup.MovementMeleeTransformLink;
        var component = (PhantomBrigade.Action.Components.MovementMeleeTransformLink)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeTransformLink));
        component.transform = newTransform;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the transform link. The Transform itself is not destroyed.
    /// </summary>
    public void RemoveMovementMeleeTransformLink() {
        RemoveComponent(ActionComponentsLookup.MovementMeleeTransformLink);
    }

    /// <summary>
    /// Live MovementMeleeTransformPositionLast component holding Vector3 v.
    /// </summary>
    public PhantomBrigade.Action.Components.MovementMeleeTransformPositionLast movementMeleeTransformPositionLast { get { return (PhantomBrigade.Action.Components.MovementMeleeTransformPositionLast)GetComponent(ActionComponentsLookup.MovementMeleeTransformPositionLast); } }
    public bool hasMovementMeleeTransformPositionLast { get { return HasComponent(ActionComponentsLookup.MovementMeleeTransformPositionLast); } }

    /// <summary>
    /// Attaches a copy of the given position vector.
    /// </summary>
    public void AddMovementMeleeTransformPositionLast(UnityEngine.Vector3 newV) {
        var index = ActionComponentsLookup.MovementMeleeTransformPositionLast;
        var component = (PhantomBrigade.Action.Components.MovementMeleeTransformPositionLast)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeTransformPositionLast));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the stored position. Because Vector3 is a value type, later edits to newV in the
    /// caller do not affect it.
    /// </summary>
    public void ReplaceMovementMeleeTransformPositionLast(UnityEngine.Vector3 newV) {
        var index = ActionComponentsLookup.MovementMeleeTransformPositionLast;
        var component = (PhantomBrigade.Action.Components.MovementMeleeTransformPositionLast)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementMeleeTransformPositionLast));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the MovementMeleeTransformPositionLast component.
    /// </summary>
    public void RemoveMovementMeleeTransformPositionLast() {
        RemoveComponent(ActionComponentsLookup.MovementMeleeTransformPositionLast);
    }

    /// <summary>
    /// Fallback MovementPathChanged marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.MovementPathChanged movementPathChangedComponent = new PhantomBrigade.Action.Components.MovementPathChanged();

    /// <summary>
    /// MovementPathChanged marker flag.
    /// </summary>
    public bool isMovementPathChanged {
        get { return HasComponent(ActionComponentsLookup.MovementPathChanged); }
        set {
            if (value != isMovementPathChanged) {
                var index = ActionComponentsLookup.MovementPathChanged;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : movementPathChangedComponent;

                    // Setting true raises an add event on the MovementPathChanged slot. Setting
                    // true again while the marker is present raises nothing.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live MovementPath component holding a list of points and a list of AreaNavLink entries.
    /// </summary>
    public PhantomBrigade.Action.Components.MovementPath movementPath { get { return (PhantomBrigade.Action.Components.MovementPath)GetComponent(ActionComponentsLookup.MovementPath); } }
    public bool hasMovementPath { get { return HasComponent(ActionComponentsLookup.MovementPath); } }

    /// <summary>
    /// Attaches a MovementPath storing both list references. Nothing here checks that points and
    /// links have matching counts.
    /// </summary>
    public void AddMovementPath(System.Collections.Generic.List<UnityEngine.Vector3> newPoints, System.Collections.Generic.List<Area.AreaNavLink> newLinks) {
        var index = ActionComponentsLookup.MovementPath;
        var component = (PhantomBrigade.Action.Components.MovementPath)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementPath));
        component.points = newPoints;
        component.links = newLinks;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both lists together. The earlier lists are not cleared.
    /// </summary>
    public void ReplaceMovementPath(System.Collections.Generic.List<UnityEngine.Vector3> newPoints, System.Collections.Generic.List<Area.AreaNavLink> newLinks) {
        var index = ActionComponentsLookup.MovementPath;
        var component = (PhantomBrigade.Action.Components.MovementPath)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementPath));
        component.points = newPoints;
        component.links = newLinks;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the MovementPath.
    /// </summary>
    public void RemoveMovementPath() {
        RemoveComponent(ActionComponentsLookup.MovementPath);
    }

    /// <summary>
    /// Live MovementPathProcessed component with four lists, two bools and two floats.
    /// </summary>
    public PhantomBrigade.Action.Components.MovementPathProcessed movementPathProcessed { get { return (PhantomBrigade.Action.Components.MovementPathProcessed)GetComponent(ActionComponentsLookup.MovementPathProcessed); } }
    public bool hasMovementPathProcessed { get { return HasComponent(ActionComponentsLookup.MovementPathProcessed); } }

    /// <summary>
    /// Attaches a MovementPathProcessed, filling points, directions, links, ids, start, end, length
    /// and precedingWait in parameter order. The four lists are stored by reference and their
    /// lengths are not compared.
    /// </summary>
    public void AddMovementPathProcessed(System.Collections.Generic.List<UnityEngine.Vector3> newPoints, System.Collections.Generic.List<UnityEngine.Vector3> newDirections, System.Collections.Generic.List<Area.AreaNavLinkType> newLinks, System.Collections.Generic.List<int> newIds, bool newStart, bool newEnd, float newLength, float newPrecedingWait) {
        var index = ActionComponentsLookup.MovementPathProcessed;
        var component = (PhantomBrigade.Action.Components.MovementPathProcessed)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementPathProcessed));
        component.points = newPoints;
        component.directions = newDirections;
        component.links = newLinks;
        component.ids = newIds;
        // start and end are adjacent bools, and length and precedingWait are adjacent floats, so a
        // swapped argument compiles and is stored unnoticed.
        component.start = newStart;
        component.end = newEnd;
        component.length = newLength;
        component.precedingWait = newPrecedingWait;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces all eight fields at once. Old lists still referenced elsewhere are left unchanged
    /// when fresh lists are passed here.
    /// </summary>
    public void ReplaceMovementPathProcessed(System.Collections.Generic.List<UnityEngine.Vector3> newPoints, System.Collections.Generic.List<UnityEngine.Vector3> newDirections, System.Collections.Generic.List<Area.AreaNavLinkType> newLinks, System.Collections.Generic.List<int> newIds, bool newStart, bool newEnd, float newLength, float newPrecedingWait) {
        var index = ActionComponentsLookup.MovementPathProcessed;
        var component = (PhantomBrigade.Action.Components.MovementPathProcessed)CreateComponent(index, typeof(PhantomBrigade.Action.Components.MovementPathProcessed));
        component.points = newPoints;
        component.directions = newDirections;
        component.links = newLinks;
        component.ids = newIds;
        component.start = newStart;
        component.end = newEnd;
        component.length = newLength;
        component.precedingWait = newPrecedingWait;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the processed path.
    /// </summary>
    public void RemoveMovementPathProcessed() {
        RemoveComponent(ActionComponentsLookup.MovementPathProcessed);
    }

    /// <summary>
    /// Fallback OnPrimaryTrack marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.OnPrimaryTrack onPrimaryTrackComponent = new PhantomBrigade.Action.Components.OnPrimaryTrack();

    /// <summary>
    /// OnPrimaryTrack marker flag. It and isOnSecondaryTrack are separate slots, so nothing here
    /// stops both from being true.
    /// </summary>
    public bool isOnPrimaryTrack {
        get { return HasComponent(ActionComponentsLookup.OnPrimaryTrack); }
        set {
            if (value != isOnPrimaryTrack) {
                var index = ActionComponentsLookup.OnPrimaryTrack;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : onPrimaryTrackComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Fallback OnSecondaryTrack marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.OnSecondaryTrack onSecondaryTrackComponent = new PhantomBrigade.Action.Components.OnSecondaryTrack();

    /// <summary>
    /// OnSecondaryTrack marker flag.
    /// </summary>
    public bool isOnSecondaryTrack {
        get { return HasComponent(ActionComponentsLookup.OnSecondaryTrack); }
        set {
            if (value != isOnSecondaryTrack) {
                var index = ActionComponentsLookup.OnSecondaryTrack;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : onSecondaryTrackComponent;

                    AddComponent(index, component);
                } else {
                    // Removal path; isOnPrimaryTrack is left as it was.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live OwnedCombatEntity component holding int combatID. It is a separate slot from
    /// ActionOwner, though both store a combat id.
    /// </summary>
    public PhantomBrigade.Action.Components.OwnedCombatEntity ownedCombatEntity { get { return (PhantomBrigade.Action.Components.OwnedCombatEntity)GetComponent(ActionComponentsLookup.OwnedCombatEntity); } }
    public bool hasOwnedCombatEntity { get { return HasComponent(ActionComponentsLookup.OwnedCombatEntity); } }

    /// <summary>
    /// Attaches an OwnedCombatEntity with combatID set to newCombatID.
    /// </summary>
    public void AddOwnedCombatEntity(int newCombatID) {
        var index = ActionComponentsLookup.OwnedCombatEntity;
        var component = (PhantomBrigade.Action.Components.OwnedCombatEntity)CreateComponent(index, typeof(PhantomBrigade.Action.Components.OwnedCombatEntity));
        component.combatID = newCombatID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the owned combat id, adding the component if it is absent.
    /// </summary>
    public void ReplaceOwnedCombatEntity(int newCombatID) {
        var index = ActionComponentsLookup.OwnedCombatEntity;
        var component = (PhantomBrigade.Action.Components.OwnedCombatEntity)CreateComponent(index, typeof(PhantomBrigade.Action.Components.OwnedCombatEntity));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the OwnedCombatEntity.
    /// </summary>
    public void RemoveOwnedCombatEntity() {
        RemoveComponent(ActionComponentsLookup.OwnedCombatEntity);
    }

    /// <summary>
    /// Live PreviousAttackPoint component with Vector3 from and to, plus float time.
    /// </summary>
    public PhantomBrigade.Action.Components.PreviousAttackPoint previousAttackPoint { get { return (PhantomBrigade.Action.Components.PreviousAttackPoint)GetComponent(ActionComponentsLookup.PreviousAttackPoint); } }
    public bool hasPreviousAttackPoint { get { return HasComponent(ActionComponentsLookup.PreviousAttackPoint); } }

    /// <summary>
    /// Attaches the component, with newFrom, newTo and newTime filling from, to and time. The
    /// vectors are copied as values.
    /// </summary>
    public void AddPreviousAttackPoint(UnityEngine.Vector3 newFrom, UnityEngine.Vector3 newTo, float newTime) {
        var index = ActionComponentsLookup.PreviousAttackPoint;
        var component = (PhantomBrigade.Action.Components.PreviousAttackPoint)CreateComponent(index, typeof(PhantomBrigade.Action.Components.PreviousAttackPoint));
        component.from = newFrom;
        component.to = newTo;
        component.time = newTime;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces all three fields. For example, from (0, 0, 0), to (0, 0, 10) and time 1.2 are
    /// stored exactly as passed.
    /// </summary>
    public void ReplacePreviousAttackPoint(UnityEngine.Vector3 newFrom, UnityEngine.Vector3 newTo, float newTime) {
        var index = ActionComponentsLookup.PreviousAttackPoint;
        var component = (PhantomBrigade.Action.Components.PreviousAttackPoint)CreateComponent(index, typeof(PhantomBrigade.Action.Components.PreviousAttackPoint));
        component.from = newFrom;
        component.to = newTo;
        component.time = newTime;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the PreviousAttackPoint.
    /// </summary>
    public void RemovePreviousAttackPoint() {
        RemoveComponent(ActionComponentsLookup.PreviousAttackPoint);
    }

    /// <summary>
    /// Live RailgunPenetrateContacts component holding a HashSet of combat ids.
    /// </summary>
    public PhantomBrigade.Action.Components.RailgunPenetrateContacts railgunPenetrateContacts { get { return (PhantomBrigade.Action.Components.RailgunPenetrateContacts)GetComponent(ActionComponentsLookup.RailgunPenetrateContacts); } }
    public bool hasRailgunPenetrateContacts { get { return HasComponent(ActionComponentsLookup.RailgunPenetrateContacts); } }

    /// <summary>
    /// Stores the given set by reference. If the same set object were also passed to
    /// MovementMeleeContacts, both components would share it.
    /// </summary>
    public void AddRailgunPenetrateContacts(System.Collections.Generic.HashSet<int> newCombatIDs) {
        var index = ActionComponentsLookup.RailgunPenetrateContacts;
        var component = (PhantomBrigade.Action.Components.RailgunPenetrateContacts)CreateComponent(index, typeof(PhantomBrigade.Action.Components.RailgunPenetrateContacts));
        component.combatIDs = newCombatIDs;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the stored set reference through a new component.
    /// </summary>
    public void ReplaceRailgunPenetrateContacts(System.Collections.Generic.HashSet<int> newCombatIDs) {
        var index = ActionComponentsLookup.RailgunPenetrateContacts;
        var component = (PhantomBrigade.Action.Components.RailgunPenetrateContacts)CreateComponent(index, typeof(PhantomBrigade.Action.Components.RailgunPenetrateContacts));
        component.combatIDs = newCombatIDs;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the component without clearing its set.
    /// </summary>
    public void RemoveRailgunPenetrateContacts() {
        RemoveComponent(ActionComponentsLookup.RailgunPenetrateContacts);
    }

    /// <summary>
    /// Fallback Reaction marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.Reaction reactionComponent = new PhantomBrigade.Action.Components.Reaction();

    /// <summary>
    /// Reaction marker flag. It is separate from the ReactionChecks and ReactionDependency data
    /// slots, which are set on their own.
    /// </summary>
    public bool isReaction {
        get { return HasComponent(ActionComponentsLookup.Reaction); }
        set {
            if (value != isReaction) {
                var index = ActionComponentsLookup.Reaction;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : reactionComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live ReactionChecks component with lineOfSight, angleThreshold and rotationSpeed.
    /// </summary>
    public PhantomBrigade.Action.Components.ReactionChecks reactionChecks { get { return (PhantomBrigade.Action.Components.ReactionChecks)GetComponent(ActionComponentsLookup.ReactionChecks); } }
    public bool hasReactionChecks { get { return HasComponent(ActionComponentsLookup.ReactionChecks); } }

    /// <summary>
    /// Attaches ReactionChecks, with the bool going to lineOfSight and the two floats to
    /// angleThreshold then rotationSpeed. Swapping the floats is not caught at compile time.
    /// </summary>
    public void AddReactionChecks(bool newLineOfSight, float newAngleThreshold, float newRotationSpeed) {
        var index = ActionComponentsLookup.ReactionChecks;
        var component = (PhantomBrigade.Action.Components.ReactionChecks)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionChecks));
        component.lineOfSight = newLineOfSight;
        component.angleThreshold = newAngleThreshold;
        component.rotationSpeed = newRotationSpeed;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces all three values together.
    /// </summary>
    public void ReplaceReactionChecks(bool newLineOfSight, float newAngleThreshold, float newRotationSpeed) {
        var index = ActionComponentsLookup.ReactionChecks;
        var component = (PhantomBrigade.Action.Components.ReactionChecks)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionChecks));
        component.lineOfSight = newLineOfSight;
        component.angleThreshold = newAngleThreshold;
        component.rotationSpeed = newRotationSpeed;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches ReactionChecks.
    /// </summary>
    public void RemoveReactionChecks() {
        RemoveComponent(ActionComponentsLookup.ReactionChecks);
    }

    /// <summary>
    /// Live ReactionDependencyData component referring to a DataContainerAction, the same container
    /// type DataLinkAction uses.
    /// </summary>
    public PhantomBrigade.Action.Components.ReactionDependencyData reactionDependencyData { get { return (PhantomBrigade.Action.Components.ReactionDependencyData)GetComponent(ActionComponentsLookup.ReactionDependencyData); } }
    public bool hasReactionDependencyData { get { return HasComponent(ActionComponentsLookup.ReactionDependencyData); } }

    /// <summary>
    /// Attaches the dependency data, holding newData by reference.
    /// </summary>
    public void AddReactionDependencyData(PhantomBrigade.Data.DataContainerAction newData) {
        var index = ActionComponentsLookup.ReactionDependencyData;
        var component = (PhantomBrigade.Action.Components.ReactionDependencyData)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionDependencyData));
        component.data = newData;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the dependency container reference.
    /// </summary>
    public void ReplaceReactionDependencyData(PhantomBrigade.Data.DataContainerAction newData) {
        var index = ActionComponentsLookup.ReactionDependencyData;
        var component = (PhantomBrigade.Action.Components.ReactionDependencyData)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionDependencyData));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches ReactionDependencyData.
    /// </summary>
    public void RemoveReactionDependencyData() {
        RemoveComponent(ActionComponentsLookup.ReactionDependencyData);
    }

    /// <summary>
    /// Live ReactionDependencyFunctions component holding a list of FunctionTimed, the same element
    /// type FunctionsTimed uses.
    /// </summary>
    public PhantomBrigade.Action.Components.ReactionDependencyFunctions reactionDependencyFunctions { get { return (PhantomBrigade.Action.Components.ReactionDependencyFunctions)GetComponent(ActionComponentsLookup.ReactionDependencyFunctions); } }
    public bool hasReactionDependencyFunctions { get { return HasComponent(ActionComponentsLookup.ReactionDependencyFunctions); } }

    /// <summary>
    /// Stores the list reference. Passing the very list used by FunctionsTimed would make both
    /// components share one list.
    /// </summary>
    public void AddReactionDependencyFunctions(System.Collections.Generic.List<PhantomBrigade.Action.Components.FunctionTimed> newList) {
        var index = ActionComponentsLookup.ReactionDependencyFunctions;
        var component = (PhantomBrigade.Action.Components.ReactionDependencyFunctions)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionDependencyFunctions));
        component.list = newList;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the list reference in a new component.
    /// </summary>
    public void ReplaceReactionDependencyFunctions(System.Collections.Generic.List<PhantomBrigade.Action.Components.FunctionTimed> newList) {
        var index = ActionComponentsLookup.ReactionDependencyFunctions;
        var component = (PhantomBrigade.Action.Components.ReactionDependencyFunctions)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionDependencyFunctions));
        component.list = newList;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the component, leaving its list intact.
    /// </summary>
    public void RemoveReactionDependencyFunctions() {
        RemoveComponent(ActionComponentsLookup.ReactionDependencyFunctions);
    }

    /// <summary>
    /// Live ReactionDependencyKey component holding string s.
    /// </summary>
    public PhantomBrigade.Action.Components.ReactionDependencyKey reactionDependencyKey { get { return (PhantomBrigade.Action.Components.ReactionDependencyKey)GetComponent(ActionComponentsLookup.ReactionDependencyKey); } }
    public bool hasReactionDependencyKey { get { return HasComponent(ActionComponentsLookup.ReactionDependencyKey); } }

    /// <summary>
    /// Attaches the key string without checks.
    /// </summary>
    public void AddReactionDependencyKey(string newS) {
        var index = ActionComponentsLookup.ReactionDependencyKey;
        var component = (PhantomBrigade.Action.Components.ReactionDependencyKey)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionDependencyKey));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the key string.
    /// </summary>
    public void ReplaceReactionDependencyKey(string newS) {
        var index = ActionComponentsLookup.ReactionDependencyKey;
        var component = (PhantomBrigade.Action.Components.ReactionDependencyKey)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionDependencyKey));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches ReactionDependencyKey.
    /// </summary>
    public void RemoveReactionDependencyKey() {
        RemoveComponent(ActionComponentsLookup.ReactionDependencyKey);
    }

    /// <summary>
    /// Live ReactionDependencyRange component holding Vector2 v.
    /// </summary>
    public PhantomBrigade.Action.Components.ReactionDependencyRange reactionDependencyRange { get { return (PhantomBrigade.Action.Components.ReactionDependencyRange)GetComponent(ActionComponentsLookup.ReactionDependencyRange); } }
    public bool hasReactionDependencyRange { get { return HasComponent(ActionComponentsLookup.ReactionDependencyRange); } }

    /// <summary>
    /// Attaches v, with both parts of the Vector2 stored as given and no ordering enforced between
    /// x and y.
    /// </summary>
    public void AddReactionDependencyRange(UnityEngine.Vector2 newV) {
        var index = ActionComponentsLookup.ReactionDependencyRange;
        var component = (PhantomBrigade.Action.Components.ReactionDependencyRange)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionDependencyRange));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces v. For example, (5, 20) is kept as x 5 and y 20, and (20, 5) would be kept just as
    /// it is.
    /// </summary>
    public void ReplaceReactionDependencyRange(UnityEngine.Vector2 newV) {
        var index = ActionComponentsLookup.ReactionDependencyRange;
        var component = (PhantomBrigade.Action.Components.ReactionDependencyRange)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionDependencyRange));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the range.
    /// </summary>
    public void RemoveReactionDependencyRange() {
        RemoveComponent(ActionComponentsLookup.ReactionDependencyRange);
    }

    /// <summary>
    /// Live ReactionDependencyTiming component with float delay and duration. Its duration field is
    /// unrelated to the Duration slot of this entity.
    /// </summary>
    public PhantomBrigade.Action.Components.ReactionDependencyTiming reactionDependencyTiming { get { return (PhantomBrigade.Action.Components.ReactionDependencyTiming)GetComponent(ActionComponentsLookup.ReactionDependencyTiming); } }
    public bool hasReactionDependencyTiming { get { return HasComponent(ActionComponentsLookup.ReactionDependencyTiming); } }

    /// <summary>
    /// Attaches delay then duration from the matching arguments. For example, (0.5, 2) gives a
    /// delay of 0.5 and a duration of 2.
    /// </summary>
    public void AddReactionDependencyTiming(float newDelay, float newDuration) {
        var index = ActionComponentsLookup.ReactionDependencyTiming;
        var component = (PhantomBrigade.Action.Components.ReactionDependencyTiming)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionDependencyTiming));
        component.delay = newDelay;
        component.duration = newDuration;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both timing values together.
    /// </summary>
    public void ReplaceReactionDependencyTiming(float newDelay, float newDuration) {
        var index = ActionComponentsLookup.ReactionDependencyTiming;
        var component = (PhantomBrigade.Action.Components.ReactionDependencyTiming)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionDependencyTiming));
        component.delay = newDelay;
        component.duration = newDuration;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the timing component.
    /// </summary>
    public void RemoveReactionDependencyTiming() {
        RemoveComponent(ActionComponentsLookup.ReactionDependencyTiming);
    }

    /// <summary>
    /// Fallback ReactionExitTriggered marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.ReactionExitTriggered reactionExitTriggeredComponent = new PhantomBrigade.Action.Components.ReactionExitTriggered();

    /// <summary>
    /// ReactionExitTriggered marker flag.
    /// </summary>
    public bool isReactionExitTriggered {
        get { return HasComponent(ActionComponentsLookup.ReactionExitTriggered); }
        set {
            if (value != isReactionExitTriggered) {
                var index = ActionComponentsLookup.ReactionExitTriggered;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : reactionExitTriggeredComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live ReactionRotationTargets component with angleFrom and angleTo floats.
    /// </summary>
    public PhantomBrigade.Action.Components.ReactionRotationTargets reactionRotationTargets { get { return (PhantomBrigade.Action.Components.ReactionRotationTargets)GetComponent(ActionComponentsLookup.ReactionRotationTargets); } }
    public bool hasReactionRotationTargets { get { return HasComponent(ActionComponentsLookup.ReactionRotationTargets); } }

    /// <summary>
    /// Attaches the two angles in from, to order. No normalisation or wrap is applied, so 370 stays
    /// 370.
    /// </summary>
    public void AddReactionRotationTargets(float newAngleFrom, float newAngleTo) {
        var index = ActionComponentsLookup.ReactionRotationTargets;
        var component = (PhantomBrigade.Action.Components.ReactionRotationTargets)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionRotationTargets));
        component.angleFrom = newAngleFrom;
        component.angleTo = newAngleTo;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both angles.
    /// </summary>
    public void ReplaceReactionRotationTargets(float newAngleFrom, float newAngleTo) {
        var index = ActionComponentsLookup.ReactionRotationTargets;
        var component = (PhantomBrigade.Action.Components.ReactionRotationTargets)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ReactionRotationTargets));
        component.angleFrom = newAngleFrom;
        component.angleTo = newAngleTo;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the rotation targets.
    /// </summary>
    public void RemoveReactionRotationTargets() {
        RemoveComponent(ActionComponentsLookup.ReactionRotationTargets);
    }

    /// <summary>
    /// Live RequiredEquipment component holding a list of int equipment ids.
    /// </summary>
    public PhantomBrigade.Action.Components.RequiredEquipment requiredEquipment { get { return (PhantomBrigade.Action.Components.RequiredEquipment)GetComponent(ActionComponentsLookup.RequiredEquipment); } }
    public bool hasRequiredEquipment { get { return HasComponent(ActionComponentsLookup.RequiredEquipment); } }

    /// <summary>
    /// Stores the id list by reference. Duplicates in the list are kept, as a List does not filter
    /// them.
    /// </summary>
    public void AddRequiredEquipment(System.Collections.Generic.List<int> newEquipmentIDs) {
        var index = ActionComponentsLookup.RequiredEquipment;
        var component = (PhantomBrigade.Action.Components.RequiredEquipment)CreateComponent(index, typeof(PhantomBrigade.Action.Components.RequiredEquipment));
        component.equipmentIDs = newEquipmentIDs;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the list reference.
    /// </summary>
    public void ReplaceRequiredEquipment(System.Collections.Generic.List<int> newEquipmentIDs) {
        var index = ActionComponentsLookup.RequiredEquipment;
        var component = (PhantomBrigade.Action.Components.RequiredEquipment)CreateComponent(index, typeof(PhantomBrigade.Action.Components.RequiredEquipment));
        component.equipmentIDs = newEquipmentIDs;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches RequiredEquipment.
    /// </summary>
    public void RemoveRequiredEquipment() {
        RemoveComponent(ActionComponentsLookup.RequiredEquipment);
    }

    /// <summary>
    /// Live RetreatAirliftData component holding float angle.
    /// </summary>
    public PhantomBrigade.Action.Components.RetreatAirliftData retreatAirliftData { get { return (PhantomBrigade.Action.Components.RetreatAirliftData)GetComponent(ActionComponentsLookup.RetreatAirliftData); } }
    public bool hasRetreatAirliftData { get { return HasComponent(ActionComponentsLookup.RetreatAirliftData); } }

    /// <summary>
    /// Attaches the angle as given.
    /// </summary>
    public void AddRetreatAirliftData(float newAngle) {
        var index = ActionComponentsLookup.RetreatAirliftData;
        var component = (PhantomBrigade.Action.Components.RetreatAirliftData)CreateComponent(index, typeof(PhantomBrigade.Action.Components.RetreatAirliftData));
        component.angle = newAngle;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the angle.
    /// </summary>
    public void ReplaceRetreatAirliftData(float newAngle) {
        var index = ActionComponentsLookup.RetreatAirliftData;
        var component = (PhantomBrigade.Action.Components.RetreatAirliftData)CreateComponent(index, typeof(PhantomBrigade.Action.Components.RetreatAirliftData));
        component.angle = newAngle;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches RetreatAirliftData.
    /// </summary>
    public void RemoveRetreatAirliftData() {
        RemoveComponent(ActionComponentsLookup.RetreatAirliftData);
    }

    /// <summary>
    /// Live ScheduledAttack component holding int parentActionID.
    /// </summary>
    public PhantomBrigade.Action.Components.ScheduledAttack scheduledAttack { get { return (PhantomBrigade.Action.Components.ScheduledAttack)GetComponent(ActionComponentsLookup.ScheduledAttack); } }
    public bool hasScheduledAttack { get { return HasComponent(ActionComponentsLookup.ScheduledAttack); } }

    /// <summary>
    /// Attaches the parent action id. Nothing here checks that an action with that id exists.
    /// </summary>
    public void AddScheduledAttack(int newParentActionID) {
        var index = ActionComponentsLookup.ScheduledAttack;
        var component = (PhantomBrigade.Action.Components.ScheduledAttack)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ScheduledAttack));
        component.parentActionID = newParentActionID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the parent action id.
    /// </summary>
    public void ReplaceScheduledAttack(int newParentActionID) {
        var index = ActionComponentsLookup.ScheduledAttack;
        var component = (PhantomBrigade.Action.Components.ScheduledAttack)CreateComponent(index, typeof(PhantomBrigade.Action.Components.ScheduledAttack));
        component.parentActionID = newParentActionID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches ScheduledAttack. The ScheduledAttackStart, ScheduledAttackEnd and
    /// ScheduledAttackPersistent markers are separate slots and stay as they are.
    /// </summary>
    public void RemoveScheduledAttack() {
        RemoveComponent(ActionComponentsLookup.ScheduledAttack);
    }

    /// <summary>
    /// Fallback ScheduledAttackEnd marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.ScheduledAttackEnd scheduledAttackEndComponent = new PhantomBrigade.Action.Components.ScheduledAttackEnd();

    /// <summary>
    /// ScheduledAttackEnd marker flag. The property shares its name with the component type, so
    /// inside this class the unqualified name refers to the property, which is why the type is
    /// always written fully qualified.
    /// </summary>
    public bool ScheduledAttackEnd {
        get { return HasComponent(ActionComponentsLookup.ScheduledAttackEnd); }
        set {
            // Reads the property itself for the comparison that guards the add and remove.
            if (value != ScheduledAttackEnd) {
                var index = ActionComponentsLookup.ScheduledAttackEnd;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : scheduledAttackEndComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Fallback ScheduledAttackPersistent marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.ScheduledAttackPersistent scheduledAttackPersistentComponent = new PhantomBrigade.Action.Components.ScheduledAttackPersistent();

    /// <summary>
    /// ScheduledAttackPersistent marker flag, named without an is prefix like the other
    /// ScheduledAttack flags.
    /// </summary>
    public bool ScheduledAttackPersistent {
        get { return HasComponent(ActionComponentsLookup.ScheduledAttackPersistent); }
        set {
            if (value != ScheduledAttackPersistent) {
                var index = ActionComponentsLookup.ScheduledAttackPersistent;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : scheduledAttackPersistentComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Fallback ScheduledAttackStart marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.ScheduledAttackStart scheduledAttackStartComponent = new PhantomBrigade.Action.Components.ScheduledAttackStart();

    /// <summary>
    /// ScheduledAttackStart marker flag.
    /// </summary>
    public bool ScheduledAttackStart {
        get { return HasComponent(ActionComponentsLookup.ScheduledAttackStart); }
        set {
            if (value != ScheduledAttackStart) {
                var index = ActionComponentsLookup.ScheduledAttackStart;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : scheduledAttackStartComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Fallback SequenceRestricted marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.SequenceRestricted sequenceRestrictedComponent = new PhantomBrigade.Action.Components.SequenceRestricted();

    /// <summary>
    /// SequenceRestricted marker flag.
    /// </summary>
    public bool isSequenceRestricted {
        get { return HasComponent(ActionComponentsLookup.SequenceRestricted); }
        set {
            if (value != isSequenceRestricted) {
                var index = ActionComponentsLookup.SequenceRestricted;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : sequenceRestrictedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Fallback Started marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.Started startedComponent = new PhantomBrigade.Action.Components.Started();

    /// <summary>
    /// Started marker flag. It is independent of the StartTime data slot, so an entity can have a
    /// start time without being started, and the reverse.
    /// </summary>
    public bool isStarted {
        get { return HasComponent(ActionComponentsLookup.Started); }
        set {
            if (value != isStarted) {
                var index = ActionComponentsLookup.Started;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : startedComponent;

                    // Adding Started raises the add event that watchers of this slot react to.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live StartTime component holding float f.
    /// </summary>
    public PhantomBrigade.Action.Components.StartTime startTime { get { return (PhantomBrigade.Action.Components.StartTime)GetComponent(ActionComponentsLookup.StartTime); } }
    public bool hasStartTime { get { return HasComponent(ActionComponentsLookup.StartTime); } }

    /// <summary>
    /// Attaches the start time with f set to newF.
    /// </summary>
    public void AddStartTime(float newF) {
        var index = ActionComponentsLookup.StartTime;
        var component = (PhantomBrigade.Action.Components.StartTime)CreateComponent(index, typeof(PhantomBrigade.Action.Components.StartTime));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the start time. Moving it from 2 to 4.5 leaves startTime.f at 4.5, while
    /// duration.f, if present, is unchanged.
    /// </summary>
    public void ReplaceStartTime(float newF) {
        var index = ActionComponentsLookup.StartTime;
        var component = (PhantomBrigade.Action.Components.StartTime)CreateComponent(index, typeof(PhantomBrigade.Action.Components.StartTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches StartTime.
    /// </summary>
    public void RemoveStartTime() {
        RemoveComponent(ActionComponentsLookup.StartTime);
    }

    /// <summary>
    /// Fallback StrikeAttached marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.StrikeAttached strikeAttachedComponent = new PhantomBrigade.Action.Components.StrikeAttached();

    /// <summary>
    /// StrikeAttached marker flag.
    /// </summary>
    public bool isStrikeAttached {
        get { return HasComponent(ActionComponentsLookup.StrikeAttached); }
        set {
            if (value != isStrikeAttached) {
                var index = ActionComponentsLookup.StrikeAttached;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : strikeAttachedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live SubActionIndex component holding int i.
    /// </summary>
    public PhantomBrigade.Action.Components.SubActionIndex subActionIndex { get { return (PhantomBrigade.Action.Components.SubActionIndex)GetComponent(ActionComponentsLookup.SubActionIndex); } }
    public bool hasSubActionIndex { get { return HasComponent(ActionComponentsLookup.SubActionIndex); } }

    /// <summary>
    /// Attaches i set to newI. Negative values are stored as given.
    /// </summary>
    public void AddSubActionIndex(int newI) {
        var index = ActionComponentsLookup.SubActionIndex;
        var component = (PhantomBrigade.Action.Components.SubActionIndex)CreateComponent(index, typeof(PhantomBrigade.Action.Components.SubActionIndex));
        component.i = newI;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the index.
    /// </summary>
    public void ReplaceSubActionIndex(int newI) {
        var index = ActionComponentsLookup.SubActionIndex;
        var component = (PhantomBrigade.Action.Components.SubActionIndex)CreateComponent(index, typeof(PhantomBrigade.Action.Components.SubActionIndex));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches SubActionIndex.
    /// </summary>
    public void RemoveSubActionIndex() {
        RemoveComponent(ActionComponentsLookup.SubActionIndex);
    }

    /// <summary>
    /// Fallback TargetWarningUsed marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.TargetWarningUsed targetWarningUsedComponent = new PhantomBrigade.Action.Components.TargetWarningUsed();

    /// <summary>
    /// TargetWarningUsed marker flag.
    /// </summary>
    public bool isTargetWarningUsed {
        get { return HasComponent(ActionComponentsLookup.TargetWarningUsed); }
        set {
            if (value != isTargetWarningUsed) {
                var index = ActionComponentsLookup.TargetWarningUsed;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : targetWarningUsedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Live TargetedDirection component holding Vector3 v.
    /// </summary>
    public PhantomBrigade.Action.Components.TargetedDirection targetedDirection { get { return (PhantomBrigade.Action.Components.TargetedDirection)GetComponent(ActionComponentsLookup.TargetedDirection); } }
    public bool hasTargetedDirection { get { return HasComponent(ActionComponentsLookup.TargetedDirection); } }

    /// <summary>
    /// Attaches v as given. It is not normalised here, so a zero vector is stored as zero.
    /// </summary>
    public void AddTargetedDirection(UnityEngine.Vector3 newV) {
        var index = ActionComponentsLookup.TargetedDirection;
        var component = (PhantomBrigade.Action.Components.TargetedDirection)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedDirection));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the direction.
    /// </summary>
    public void ReplaceTargetedDirection(UnityEngine.Vector3 newV) {
        var index = ActionComponentsLookup.TargetedDirection;
        var component = (PhantomBrigade.Action.Components.TargetedDirection)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedDirection));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches TargetedDirection.
    /// </summary>
    public void RemoveTargetedDirection() {
        RemoveComponent(ActionComponentsLookup.TargetedDirection);
    }

    /// <summary>
    /// Live TargetedEntity component holding int combatID.
    /// </summary>
    public PhantomBrigade.Action.Components.TargetedEntity targetedEntity { get { return (PhantomBrigade.Action.Components.TargetedEntity)GetComponent(ActionComponentsLookup.TargetedEntity); } }
    public bool hasTargetedEntity { get { return HasComponent(ActionComponentsLookup.TargetedEntity); } }

    /// <summary>
    /// Attaches the target's combat id.
    /// </summary>
    public void AddTargetedEntity(int newCombatID) {
        var index = ActionComponentsLookup.TargetedEntity;
        var component = (PhantomBrigade.Action.Components.TargetedEntity)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedEntity));
        component.combatID = newCombatID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the target combat id.
    /// </summary>
    public void ReplaceTargetedEntity(int newCombatID) {
        var index = ActionComponentsLookup.TargetedEntity;
        var component = (PhantomBrigade.Action.Components.TargetedEntity)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedEntity));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches TargetedEntity. The TargetedPart, TargetedPoint and other target slots are left as
    /// they are.
    /// </summary>
    public void RemoveTargetedEntity() {
        RemoveComponent(ActionComponentsLookup.TargetedEntity);
    }

    /// <summary>
    /// Live TargetedEntityLocalOffsets component with from and to vectors and two interpolation
    /// bools.
    /// </summary>
    public PhantomBrigade.Action.Components.TargetedEntityLocalOffsets targetedEntityLocalOffsets { get { return (PhantomBrigade.Action.Components.TargetedEntityLocalOffsets)GetComponent(ActionComponentsLookup.TargetedEntityLocalOffsets); } }
    public bool hasTargetedEntityLocalOffsets { get { return HasComponent(ActionComponentsLookup.TargetedEntityLocalOffsets); } }

    /// <summary>
    /// Attaches from, to, interpolationEased and interpolationLinear. The two flags are set
    /// independently, so nothing here prevents both from being true.
    /// </summary>
    public void AddTargetedEntityLocalOffsets(UnityEngine.Vector3 newFrom, UnityEngine.Vector3 newTo, bool newInterpolationEased, bool newInterpolationLinear) {
        var index = ActionComponentsLookup.TargetedEntityLocalOffsets;
        var component = (PhantomBrigade.Action.Components.TargetedEntityLocalOffsets)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedEntityLocalOffsets));
        component.from = newFrom;
        component.to = newTo;
        component.interpolationEased = newInterpolationEased;
        component.interpolationLinear = newInterpolationLinear;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces all four fields together.
    /// </summary>
    public void ReplaceTargetedEntityLocalOffsets(UnityEngine.Vector3 newFrom, UnityEngine.Vector3 newTo, bool newInterpolationEased, bool newInterpolationLinear) {
        var index = ActionComponentsLookup.TargetedEntityLocalOffsets;
        var component = (PhantomBrigade.Action.Components.TargetedEntityLocalOffsets)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedEntityLocalOffsets));
        component.from = newFrom;
        component.to = newTo;
        component.interpolationEased = newInterpolationEased;
        component.interpolationLinear = newInterpolationLinear;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the offsets.
    /// </summary>
    public void RemoveTargetedEntityLocalOffsets() {
        RemoveComponent(ActionComponentsLookup.TargetedEntityLocalOffsets);
    }

    /// <summary>
    /// Live TargetedPart component holding int equipmentID.
    /// </summary>
    public PhantomBrigade.Action.Components.TargetedPart targetedPart { get { return (PhantomBrigade.Action.Components.TargetedPart)GetComponent(ActionComponentsLookup.TargetedPart); } }
    public bool hasTargetedPart { get { return HasComponent(ActionComponentsLookup.TargetedPart); } }

    /// <summary>
    /// Attaches the targeted equipment id.
    /// </summary>
    public void AddTargetedPart(int newEquipmentID) {
        var index = ActionComponentsLookup.TargetedPart;
        var component = (PhantomBrigade.Action.Components.TargetedPart)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedPart));
        component.equipmentID = newEquipmentID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the targeted equipment id.
    /// </summary>
    public void ReplaceTargetedPart(int newEquipmentID) {
        var index = ActionComponentsLookup.TargetedPart;
        var component = (PhantomBrigade.Action.Components.TargetedPart)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedPart));
        component.equipmentID = newEquipmentID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches TargetedPart.
    /// </summary>
    public void RemoveTargetedPart() {
        RemoveComponent(ActionComponentsLookup.TargetedPart);
    }

    /// <summary>
    /// Live TargetedPoint component holding Vector3 v.
    /// </summary>
    public PhantomBrigade.Action.Components.TargetedPoint targetedPoint { get { return (PhantomBrigade.Action.Components.TargetedPoint)GetComponent(ActionComponentsLookup.TargetedPoint); } }
    public bool hasTargetedPoint { get { return HasComponent(ActionComponentsLookup.TargetedPoint); } }

    /// <summary>
    /// Attaches a copy of the point.
    /// </summary>
    public void AddTargetedPoint(UnityEngine.Vector3 newV) {
        var index = ActionComponentsLookup.TargetedPoint;
        var component = (PhantomBrigade.Action.Components.TargetedPoint)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedPoint));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the point.
    /// </summary>
    public void ReplaceTargetedPoint(UnityEngine.Vector3 newV) {
        var index = ActionComponentsLookup.TargetedPoint;
        var component = (PhantomBrigade.Action.Components.TargetedPoint)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedPoint));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches TargetedPoint. TargetedPointFinal, TargetedPointLocal and TargetedPointSecondary
    /// are separate slots.
    /// </summary>
    public void RemoveTargetedPoint() {
        RemoveComponent(ActionComponentsLookup.TargetedPoint);
    }

    /// <summary>
    /// Live TargetedPointFinal component with Vector3 v and offset.
    /// </summary>
    public PhantomBrigade.Action.Components.TargetedPointFinal targetedPointFinal { get { return (PhantomBrigade.Action.Components.TargetedPointFinal)GetComponent(ActionComponentsLookup.TargetedPointFinal); } }
    public bool hasTargetedPointFinal { get { return HasComponent(ActionComponentsLookup.TargetedPointFinal); } }

    /// <summary>
    /// Attaches v and offset as two separate values. Nothing here adds them together.
    /// </summary>
    public void AddTargetedPointFinal(UnityEngine.Vector3 newV, UnityEngine.Vector3 newOffset) {
        var index = ActionComponentsLookup.TargetedPointFinal;
        var component = (PhantomBrigade.Action.Components.TargetedPointFinal)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedPointFinal));
        component.v = newV;
        component.offset = newOffset;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both vectors.
    /// </summary>
    public void ReplaceTargetedPointFinal(UnityEngine.Vector3 newV, UnityEngine.Vector3 newOffset) {
        var index = ActionComponentsLookup.TargetedPointFinal;
        var component = (PhantomBrigade.Action.Components.TargetedPointFinal)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedPointFinal));
        component.v = newV;
        component.offset = newOffset;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches TargetedPointFinal.
    /// </summary>
    public void RemoveTargetedPointFinal() {
        RemoveComponent(ActionComponentsLookup.TargetedPointFinal);
    }

    /// <summary>
    /// Live TargetedPointLocal component with bool grounded and float groundOffset. It holds no
    /// position of its own.
    /// </summary>
    public PhantomBrigade.Action.Components.TargetedPointLocal targetedPointLocal { get { return (PhantomBrigade.Action.Components.TargetedPointLocal)GetComponent(ActionComponentsLookup.TargetedPointLocal); } }
    public bool hasTargetedPointLocal { get { return HasComponent(ActionComponentsLookup.TargetedPointLocal); } }

    /// <summary>
    /// Attaches grounded and groundOffset. The offset is stored even when grounded is false.
    /// </summary>
    public void AddTargetedPointLocal(bool newGrounded, float newGroundOffset) {
        var index = ActionComponentsLookup.TargetedPointLocal;
        var component = (PhantomBrigade.Action.Components.TargetedPointLocal)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedPointLocal));
        component.grounded = newGrounded;
        component.groundOffset = newGroundOffset;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both fields.
    /// </summary>
    public void ReplaceTargetedPointLocal(bool newGrounded, float newGroundOffset) {
        var index = ActionComponentsLookup.TargetedPointLocal;
        var component = (PhantomBrigade.Action.Components.TargetedPointLocal)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedPointLocal));
        component.grounded = newGrounded;
        component.groundOffset = newGroundOffset;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches TargetedPointLocal.
    /// </summary>
    public void RemoveTargetedPointLocal() {
        RemoveComponent(ActionComponentsLookup.TargetedPointLocal);
    }

    /// <summary>
    /// Live TargetedPointSecondary component with v, interpolationEased, interpolationMode and
    /// midpointOffsetLocal.
    /// </summary>
    public PhantomBrigade.Action.Components.TargetedPointSecondary targetedPointSecondary { get { return (PhantomBrigade.Action.Components.TargetedPointSecondary)GetComponent(ActionComponentsLookup.TargetedPointSecondary); } }
    public bool hasTargetedPointSecondary { get { return HasComponent(ActionComponentsLookup.TargetedPointSecondary); } }

    /// <summary>
    /// Attaches all four fields. The mode is a TargetedPointInterpolationMode value taken as
    /// passed, and the eased flag is stored beside it without any cross-check.
    /// </summary>
    public void AddTargetedPointSecondary(UnityEngine.Vector3 newV, bool newInterpolationEased, PhantomBrigade.Functions.TargetedPointInterpolationMode newInterpolationMode, UnityEngine.Vector3 newMidpointOffsetLocal) {
        var index = ActionComponentsLookup.TargetedPointSecondary;
        var component = (PhantomBrigade.Action.Components.TargetedPointSecondary)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedPointSecondary));
        component.v = newV;
        component.interpolationEased = newInterpolationEased;
        component.interpolationMode = newInterpolationMode;
        component.midpointOffsetLocal = newMidpointOffsetLocal;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces all four fields at once.
    /// </summary>
    public void ReplaceTargetedPointSecondary(UnityEngine.Vector3 newV, bool newInterpolationEased, PhantomBrigade.Functions.TargetedPointInterpolationMode newInterpolationMode, UnityEngine.Vector3 newMidpointOffsetLocal) {
        var index = ActionComponentsLookup.TargetedPointSecondary;
        var component = (PhantomBrigade.Action.Components.TargetedPointSecondary)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedPointSecondary));
        component.v = newV;
        component.interpolationEased = newInterpolationEased;
        component.interpolationMode = newInterpolationMode;
        component.midpointOffsetLocal = newMidpointOffsetLocal;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches TargetedPointSecondary.
    /// </summary>
    public void RemoveTargetedPointSecondary() {
        RemoveComponent(ActionComponentsLookup.TargetedPointSecondary);
    }

    /// <summary>
    /// Live TargetedSystem component holding string hardpoint.
    /// </summary>
    public PhantomBrigade.Action.Components.TargetedSystem targetedSystem { get { return (PhantomBrigade.Action.Components.TargetedSystem)GetComponent(ActionComponentsLookup.TargetedSystem); } }
    public bool hasTargetedSystem { get { return HasComponent(ActionComponentsLookup.TargetedSystem); } }

    /// <summary>
    /// Attaches the hardpoint string without checks.
    /// </summary>
    public void AddTargetedSystem(string newHardpoint) {
        var index = ActionComponentsLookup.TargetedSystem;
        var component = (PhantomBrigade.Action.Components.TargetedSystem)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedSystem));
        component.hardpoint = newHardpoint;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the hardpoint string.
    /// </summary>
    public void ReplaceTargetedSystem(string newHardpoint) {
        var index = ActionComponentsLookup.TargetedSystem;
        var component = (PhantomBrigade.Action.Components.TargetedSystem)CreateComponent(index, typeof(PhantomBrigade.Action.Components.TargetedSystem));
        component.hardpoint = newHardpoint;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches TargetedSystem.
    /// </summary>
    public void RemoveTargetedSystem() {
        RemoveComponent(ActionComponentsLookup.TargetedSystem);
    }

    /// <summary>
    /// Fallback VisualsOnStart marker.
    /// </summary>
    static readonly PhantomBrigade.Action.Components.VisualsOnStart visualsOnStartComponent = new PhantomBrigade.Action.Components.VisualsOnStart();

    /// <summary>
    /// Settable flag for the VisualsOnStart marker despite its has prefix, like hasEventsOnStart.
    /// </summary>
    public bool hasVisualsOnStart {
        get { return HasComponent(ActionComponentsLookup.VisualsOnStart); }
        set {
            if (value != hasVisualsOnStart) {
                var index = ActionComponentsLookup.VisualsOnStart;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : visualsOnStartComponent;

                    // Attaches a pooled VisualsOnStart when one exists, and otherwise the shared
                    // static instance.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
}
