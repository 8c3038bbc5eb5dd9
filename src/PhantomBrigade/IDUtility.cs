/*
 * Resolves integer ids and internal names to entities in the shared ECS contexts: persistent,
 * combat, equipment, overworld, overworld action, AI and action. It also follows the link
 * components that tie an entity in one context to its counterpart in another. Most lookups are
 * extension methods that read `Contexts.sharedInstance` directly and return null on null input or
 * a missing link. The file also reports the selected combat unit and the current game state,
 * lazily caches the player base in two static fields that `ResetCache` clears, and formats
 * entities into short log strings.
 */
using System.Collections.Generic;

namespace PhantomBrigade
{
    public static class IDUtility
    {
        /// <summary>
        /// Lazily filled on first read of `game` and never refreshed. If
        /// `Contexts.sharedInstance.game` later returns a different object, this property keeps
        /// returning the first one it saw.
        /// </summary>
        static GameContext _game;
        public static GameContext game
        {
            get
            {
                if (_game == null)
                {
                    _game = Contexts.sharedInstance.game;
                }

                return _game;
            }
        }

        /// <summary>
        /// Cached the same way as `_game`: filled once from the shared instance on first access.
        /// </summary>
        static PersistentContext _persistent;

        public static PersistentContext persistent
        {
            get
            {
                if (_persistent == null)
                {
                    _persistent = Contexts.sharedInstance.persistent;
                }

                return _persistent;
            }
        }

        /// <summary>
        /// Sentinel id. `GetSelectedCombatEntityID` returns it when there is no usable selection,
        /// and the validity checks below reject it before any lookup.
        /// </summary>
        public const int invalidID = -99;

        /// <summary>
        /// Combat id that stands for "no unit" in targeting and overlap lookups; it shares the
        /// sentinel value, so it never resolves to an entity.
        /// </summary>
        public const int nullCombatID = invalidID;

        /// <summary>
        /// Short-circuits on the sentinel, so the context lookup runs only for other ids. Any other
        /// id is valid only if the persistent context currently holds an entity with it.
        /// </summary>
        public static bool IsPersistentIDValid(int id)
        {
            return id != IDUtility.invalidID && Contexts.sharedInstance.persistent.GetEntityWithId(id) != null;
        }

        /// <summary>
        /// Same rule as `IsPersistentIDValid`, but checked against the combat context.
        /// </summary>
        public static bool IsCombatIDValid(int id)
        {
            return id != IDUtility.invalidID && Contexts.sharedInstance.combat.GetEntityWithId(id) != null;
        }

        /// <summary>
        /// Null for a null entity or one without a parent link. Otherwise it returns whatever the
        /// combat lookup yields for the stored `combatID`.
        /// </summary>
        public static CombatEntity GetCombatParent(CombatEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasParentEntityLink) return null;
            return Contexts.sharedInstance.combat.GetEntityWithId(entity.parentEntityLink.combatID);
        }

        /// <summary>
        /// Mirror of `GetCombatParent`, following `childEntityLink` instead.
        /// </summary>
        public static CombatEntity GetCombatChild(CombatEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasChildEntityLink) return null;
            return Contexts.sharedInstance.combat.GetEntityWithId(entity.childEntityLink.combatID);
        }

        /// <summary>
        /// Unlike the overloads below, this one is not an extension method and does not check for
        /// the sentinel.
        /// </summary>
        public static AIEntity GetAIEntity(int aiID)
        {
            return Contexts.sharedInstance.aI.GetEntityWithId(aiID);
        }

        /// <summary>
        /// Extension on `int`, so callers can write `id.GetPersistentEntity()`. No sentinel check
        /// is made, unlike `ToCombatEntity`.
        /// </summary>
        public static PersistentEntity GetPersistentEntity(this int id)
        {
            return Contexts.sharedInstance.persistent.GetEntityWithId(id);
        }

        /// <summary>
        /// A null or empty name returns null without querying the nameInternal index.
        /// </summary>
        public static PersistentEntity GetPersistentEntity(this string nameInternal)
        {
            if (string.IsNullOrEmpty(nameInternal)) return null;
            return Contexts.sharedInstance.persistent.GetEntityWithNameInternal(nameInternal);
        }

        public static EquipmentEntity GetEquipmentEntity(this int id)
        {
            return Contexts.sharedInstance.equipment.GetEntityWithId(id);
        }

        public static EquipmentEntity GetEquipmentEntity(this string nameInternal)
        {
            if (string.IsNullOrEmpty(nameInternal)) return null;
            return Contexts.sharedInstance.equipment.GetEntityWithNameInternal(nameInternal);
        }

        public static OverworldEntity GetOverworldEntity(this int overworldID)
        {
            return Contexts.sharedInstance.overworld.GetEntityWithId(overworldID);
        }

        public static OverworldEntity GetOverworldEntity(this string nameInternal)
        {
            if (string.IsNullOrEmpty(nameInternal)) return null;
            return Contexts.sharedInstance.overworld.GetEntityWithNameInternal(nameInternal);
        }

        public static OverworldActionEntity GetOverworldActionEntity(int overworldActionID)
        {
            return Contexts.sharedInstance.overworldAction.GetEntityWithId(overworldActionID);
        }

        /// <summary>
        /// Crosses contexts: the persistent entity stores the overworld id in
        /// `contextLinkOverworld`, and that id is resolved in the overworld context.
        /// </summary>
        public static OverworldEntity GetLinkedOverworldEntity(this PersistentEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasContextLinkOverworld) return null;
            return Contexts.sharedInstance.overworld.GetEntityWithId(entity.contextLinkOverworld.id);
        }

        /// <summary>
        /// The three overworld-action helpers share one pattern: null entity or missing component
        /// gives null, otherwise the id stored in that component is resolved in its own context.
        /// </summary>
        public static OverworldEntity GetOverworldActionOwner(OverworldActionEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasOverworldOwner) return null;
            return Contexts.sharedInstance.overworld.GetEntityWithId(entity.overworldOwner.overworldID);
        }

        public static PersistentEntity GetOverworldActionPersistentTarget(OverworldActionEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasPersistentTarget) return null;
            return Contexts.sharedInstance.persistent.GetEntityWithId(entity.persistentTarget.persistentID);
        }

        public static OverworldEntity GetOverworldActionOverworldTarget(OverworldActionEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasOverworldTarget) return null;
            return Contexts.sharedInstance.overworld.GetEntityWithId(entity.overworldTarget.overworldID);
        }

        /// <summary>
        /// The three `GetLinkedPersistentEntity` overloads differ only in the source entity type;
        /// each reads `contextLinkPersistent.id`.
        /// </summary>
        public static PersistentEntity GetLinkedPersistentEntity(this OverworldEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasContextLinkPersistent) return null;
            return Contexts.sharedInstance.persistent.GetEntityWithId(entity.contextLinkPersistent.id);
        }

        public static PersistentEntity GetLinkedPersistentEntity(this CombatEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasContextLinkPersistent) return null;
            return Contexts.sharedInstance.persistent.GetEntityWithId(entity.contextLinkPersistent.id);
        }

        public static PersistentEntity GetLinkedPersistentEntity(this AIEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasContextLinkPersistent) return null;
            return Contexts.sharedInstance.persistent.GetEntityWithId(entity.contextLinkPersistent.id);
        }

        public static CombatEntity GetLinkedCombatEntity(this PersistentEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasContextLinkCombat) return null;
            return Contexts.sharedInstance.combat.GetEntityWithId(entity.contextLinkCombat.id);
        }

        public static CombatEntity GetLinkedCombatEntity(this AIEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasContextLinkCombat) return null;
            return Contexts.sharedInstance.combat.GetEntityWithId(entity.contextLinkCombat.id);
        }

        /// <summary>
        /// Only unit-tagged combat entities can have an agent. Several AI entities may link to one
        /// combat id, and the first with the `Agent` flag wins. HashSet iteration order is
        /// unspecified, so if more than one is an agent, which is returned is not fixed. An empty
        /// set returns null.
        /// </summary>
        public static AIEntity GetLinkedAIAgent(this CombatEntity entity)
        {
            if (entity == null || !entity.isUnitTag)
            {
                return null;
            }

            // Queries the AI context's index by this combat entity's id, the reverse direction of
            // `GetLinkedCombatEntity(AIEntity)`.
            HashSet<AIEntity> entities = Contexts.sharedInstance.aI.GetEntitiesWithContextLinkCombat(entity.id.id);
            AIEntity agent = null;

            foreach (AIEntity candidate in entities)
            {
                if (candidate.Agent)
                {
                    agent = candidate;
                    break;
                }
            }

            return agent;
        }

        /// <summary>
        /// Follows `entityLinkPersistentParent` within the persistent context.
        /// </summary>
        public static PersistentEntity GetPersistentParent(PersistentEntity entity)
        {
            if (entity == null) return null;
            if (!entity.hasEntityLinkPersistentParent) return null;
            return Contexts.sharedInstance.persistent.GetEntityWithId(entity.entityLinkPersistentParent.persistentID);
        }

        /// <summary>
        /// When nothing is selected, the null from `GetSelectedCombatEntity` passes straight
        /// through, because `GetLinkedPersistentEntity` returns null for a null entity.
        /// </summary>
        public static PersistentEntity GetSelectedPersistentEntity()
        {
            return IDUtility.GetLinkedPersistentEntity(GetSelectedCombatEntity());
        }

        /// <summary>
        /// Returns the sentinel in two cases: when no selection component exists, and when the
        /// selected id no longer resolves to a combat entity. A stale selection therefore reads as
        /// "none" here.
        /// </summary>
        public static int GetSelectedCombatEntityID()
        {
            if (!Contexts.sharedInstance.combat.hasUnitSelected || !IDUtility.IsCombatIDValid(Contexts.sharedInstance.combat.unitSelected.id))
            {
                return IDUtility.invalidID;
            }

            return Contexts.sharedInstance.combat.unitSelected.id;
        }

        /// <summary>
        /// Unlike `GetSelectedCombatEntityID`, this does not validate the id first. It relies on
        /// the lookup itself returning no entity for a stale id.
        /// </summary>
        public static CombatEntity GetSelectedCombatEntity()
        {
            if (!Contexts.sharedInstance.combat.hasUnitSelected)
            {
                return null;
            }

            return IDUtility.GetCombatEntity(Contexts.sharedInstance.combat.unitSelected.id);
        }

        public static CombatEntity GetCombatEntity(this int id)
        {
            return Contexts.sharedInstance.combat.GetEntityWithId(id);
        }

        /// <summary>
        /// Null for the null/invalid sentinel as well as for an id with no combat entity.
        /// </summary>
        public static CombatEntity ToCombatEntity(this int id)
        {
            return id == nullCombatID ? null : Contexts.sharedInstance.combat.GetEntityWithId(id);
        }

        public static ActionEntity GetActionEntity(this int id)
        {
            return Contexts.sharedInstance.action.GetEntityWithId(id);
        }

        /// <summary>
        /// Resolves the pilot through `entityLinkPersistentParent`'s sibling component,
        /// `entityLinkPersistentPilot`, storing a persistent id.
        /// </summary>
        public static PersistentEntity GetLinkedPilot(this PersistentEntity source)
        {
            if (source == null || !source.hasEntityLinkPilot)
            {
                return null;
            }

            return Contexts.sharedInstance.persistent.GetEntityWithId(source.entityLinkPilot.persistentID); ;
        }

        /// <summary>
        /// Checks the component on `Contexts.sharedInstance.game` but reads through the cached
        /// `game`; the two are the same object as long as the shared context is not replaced. Null
        /// when no state component exists.
        /// </summary>
        public static string gameState
        {
            get
            {
                if (!Contexts.sharedInstance.game.hasGameControllerStateCurrent) return null;
                return game.gameControllerStateCurrent.s;
            }
        }

        /// <summary>
        /// Plain string equality. With no state set, it is true only for a null argument.
        /// </summary>
        public static bool IsGameState(string gameStateCompared)
        {
            return gameState == gameStateCompared;
        }

        public static string GetGameState()
        {
            return gameState;
        }

        /// <summary>
        /// Treated as loaded only when none of these hold: a load in progress, one of the three
        /// listed states, no save key on the persistent context, or a pending campaign teardown.
        /// For example, state "mainmenu" returns false even if a save key exists.
        /// </summary>
        public static bool IsGameLoaded()
        {
            string state = IDUtility.gameState;

            if 
            (   game.isLoadingInProgress 
                || state == "game" 
                || state == "gameLate" 
                || state == "mainmenu" 
                || !persistent.hasDataKeySave
                || game.isTeardownOfCampaignRequested
            )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both player base fields are filled once and never revalidated, so they must be cleared
        /// whenever the underlying entities may change. They refill lazily on next access.
        /// </summary>
        public static void ResetCache()
        {
            playerBasePersistentInternal = null;
            playerBaseOverworldInternal = null;
        }

        static PersistentEntity playerBasePersistentInternal = null;

        /// <summary>
        /// Refuses access and logs an error until the persistent context has a save key. Otherwise
        /// it looks up the single entity in the `PlayerBase` group. A null result is not cached, so
        /// each later access repeats the lookup and logs the warning again.
        /// </summary>
        public static PersistentEntity playerBasePersistent
        {
            get
            {
                if (!Contexts.sharedInstance.persistent.hasDataKeySave)
                {
                    UnityEngine.Debug.LogError("Attempt to access player base before save is loaded!");
                    return null;
                }

                if (playerBasePersistentInternal == null)
                {
			        playerBasePersistentInternal = Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.PlayerBase).GetSingleEntity();
                    if (playerBasePersistentInternal == null)
                    {
                        UnityEngine.Debug.LogWarning("Failed to find player base entity (persistent), which shouldn't normally happen");
                    }
                }

                return playerBasePersistentInternal;
            }
        }

        /// <summary>
        /// Cached separately from the persistent base, but derived from it. `ResetCache` clears
        /// both so they cannot point at different saves.
        /// </summary>
        static OverworldEntity playerBaseOverworldInternal = null;

        public static OverworldEntity playerBaseOverworld
        {
            get
            {
                if (!Contexts.sharedInstance.persistent.hasDataKeySave)
                {
                    UnityEngine.Debug.LogError("Attempt to access player base before save is loaded!");
                    return null;
                }

                if (playerBaseOverworldInternal == null)
                {
			        // Goes through `playerBasePersistent`, so a missing persistent base also
			        // leaves this null. The warning below then fires on every access.
			        playerBaseOverworldInternal = GetLinkedOverworldEntity(playerBasePersistent);
                    if (playerBaseOverworldInternal == null)
                    {
                        UnityEngine.Debug.LogWarning("Failed to find player base entity (overworld), which shouldn't normally happen");
                    }
                }

                return playerBaseOverworldInternal;
            }
        }

        /// <summary>
        /// The `ToLog` overloads give each context its own prefix and print "null" for a null
        /// entity. A named persistent entity with id 12 and name "x" prints "x (P-ID 12)"; without
        /// a name it prints "P-ID 12".
        /// </summary>
        public static string ToLog(this CombatEntity entity)
        {
            if (entity == null) return "null";
            return "C-ID " + entity.id.id;
        }

        public static string ToLog(this PersistentEntity entity)
        {
            if (entity == null) return "null";

            return entity.hasNameInternal
                ? (entity.nameInternal.s + " (P-ID " + entity.id.id + ")")
                : ("P-ID " + entity.id.id);
        }

        public static string ToLog(this OverworldEntity entity)
        {
            if (entity == null) return "null";

            return entity.hasNameInternal
                ? (entity.nameInternal.s + " (O-ID " + entity.id.id + ")")
                : ("O-ID " + entity.id.id);
        }

        public static string ToLog(this OverworldActionEntity entity)
        {
            if (entity == null) return "null";
            return "OA-ID " + entity.id.id;
        }

        public static string ToLog(this EquipmentEntity entity)
        {
            if (entity == null) return "null";

            return entity.hasNameInternal
                ? (entity.nameInternal.s + " (E-ID " + entity.id.id + ")")
                : ("E-ID " + entity.id.id);
        }

        /// <summary>
        /// Action entities use their data key instead of a name, and "?" when there is none.
        /// Without a key, id 5 prints "? (A-ID 5)".
        /// </summary>
        public static string ToLog(this ActionEntity entity)
        {
            if (entity == null) return "null";

            return (entity.hasDataKeyAction ? entity.dataKeyAction.s : "?") + " (A-ID " + entity.id.id + ")";
        }

        public static string ToLog(this InputEntity entity)
        {
            if (entity == null) return "null";

            return "I-ID " + entity.id.id;
        }

        public static string ToLog(this GameEntity entity)
        {
            if (entity == null) return "null";

            return "G-ID " + entity.id.id;
        }
    }
}
