/*
 * Evaluates event conditions against two entities. IsPassed tests the self block against the base,
 * then the target block against the target entity, each through IsTargetPassed. That method checks
 * tags, event memory, resources, faction and resupply status in that order, and it returns false
 * at the first failure.
 */
namespace PhantomBrigade.Data
{
    /// <summary>
    /// The conditions of an event, step, option or text variant on the player base (self) and on
    /// the entity the event is about (target). An absent block passes.
    /// </summary>
    public class DataBlockOverworldEventCheck
    {
        public DataBlockOverworldEventCheckTarget self;
        public DataBlockOverworldEventCheckTarget target;

        /// <summary>
        /// With requireTarget, a target block fails when there is no target entity; otherwise it
        /// is skipped then.
        /// </summary>
        public bool IsPassed (OverworldEntity baseOverworld, OverworldEntity targetOverworld, bool requireTarget = true)
        {
            // Self is tested first, so a failing self block returns false before the target is
            // looked at.
            if (self != null && !IsTargetPassed (self, baseOverworld))
                return false;

            if (target != null)
            {
                // Reaching this line means self passed, so a missing target gives true when
                // requireTarget is false.
                if (targetOverworld == null)
                    return !requireTarget;
                if (!IsTargetPassed (target, targetOverworld))
                    return false;
            }

            return true;
        }

        private static bool IsTargetPassed (DataBlockOverworldEventCheckTarget check, OverworldEntity entity)
        {
            if (entity == null)
                return false;

            // Memory, resource and faction checks read the linked persistent entity; tags and the
            // resupply flag read the overworld entity itself.
            var persistent = IDUtility.GetLinkedPersistentEntity (entity);

            if (check.tags != null && check.tags.Count > 0)
            {
                // An entity with no blueprint link has no tags, so every plain tag fails there and
                // every negated tag passes.
                var tags = entity.hasDataLinkOverworldEntityBlueprint ? entity.dataLinkOverworldEntityBlueprint.data.tagsProcessed : null;
                // A tag passes when its presence differs from its not flag. RequireAll fails on
                // the first failing tag; any other method needs at least one tag to pass. Null
                // entries are skipped, so a list holding only nulls fails in that mode.
                bool requireAll = check.tagsMethod == EntityCheckMethod.RequireAll;
                bool anyPassed = false;
                foreach (var tagCheck in check.tags)
                {
                    if (tagCheck == null)
                        continue;
                    bool present = tags != null && tags.Contains (tagCheck.tag);
                    bool passed = present != tagCheck.not;
                    if (requireAll && !passed)
                        return false;
                    anyPassed |= passed;
                }
                if (!requireAll && !anyPassed)
                    return false;
            }

            if (check.eventMemory != null && !check.eventMemory.IsPassed (persistent))
                return false;

            // Without a persistent entity the resource checks are skipped rather than failed;
            // amounts are compared as rounded inventory counts.
            if (check.resources != null && persistent != null)
            {
                foreach (var kvp in check.resources)
                {
                    if (kvp.Value == null)
                        continue;
                    int amount = EquipmentUtility.GetResourceInInventoryRounded (persistent, kvp.Key);
                    if (!kvp.Value.IsPassed (true, amount))
                        return false;
                }
            }

            // hostileCheck takes precedence, and the faction list is then ignored. The check fails
            // with no faction, or when friendliness equals hostile: hostile true with a friendly
            // faction fails.
            if (check.faction != null && check.faction.hostileCheck)
            {
                string faction = persistent != null && persistent.hasFaction ? persistent.faction.s : null;
                if (faction == null || CombatUIUtility.IsFactionFriendly (faction) == check.faction.hostile)
                    return false;
            }
            else if (check.faction != null && check.faction.factions != null && check.faction.factions.Count > 0)
            {
                string faction = persistent != null && persistent.hasFaction ? persistent.faction.s : null;
                if (faction == null || !check.faction.factions.Contains (faction))
                    return false;
            }

            // present true requires a resupply site and false forbids one.
            if (check.resupplyPoint != null && entity.isResupplySite != check.resupplyPoint.present)
                return false;

            return true;
        }
    }
}
