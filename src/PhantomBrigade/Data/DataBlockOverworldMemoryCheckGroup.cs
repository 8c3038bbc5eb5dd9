/*
 * Combines the checks with early exit: the loop returns at the first failed check under
 * RequireAll, or at the first passed check under any other method.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Memory checks on one entity: all must pass, or one, as method says. An empty group passes.
    /// </summary>
    public class DataBlockOverworldMemoryCheckGroup
    {
        public EntityCheckMethod method = EntityCheckMethod.RequireAll;
        public List<DataBlockOverworldMemoryCheck> checks;

        public bool IsPassed (PersistentEntity entity)
        {
            if (checks == null || checks.Count == 0)
                return true;

            bool requireAll = method == EntityCheckMethod.RequireAll;
            foreach (var check in checks)
            {
                // Null entries count as neither pass nor fail, so a group holding only nulls
                // passes under RequireAll and fails otherwise.
                if (check == null)
                    continue;

                bool passed = check.IsPassed (entity);
                if (requireAll && !passed)
                    return false;
                if (!requireAll && passed)
                    return true;
            }
            // Reaching this point means no early exit happened: RequireAll gives true, and any
            // other method gives false because no check passed.
            return requireAll;
        }

        /// <summary>
        /// Joins the checks' own texts, so two checks a and b read "a and b" under RequireAll and
        /// "a or b" otherwise.
        /// </summary>
        public override string ToString () => checks != null ? string.Join (method == EntityCheckMethod.RequireAll ? " and " : " or ", checks) : string.Empty;
    }
}
