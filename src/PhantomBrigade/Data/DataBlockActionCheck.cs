using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A requirement on the parts of the unit using an action: the unit needs a part in the listed
    /// sockets, in all of them or in one, as method says.
    /// </summary>
    public class DataBlockActionCheck
    {
        public EntityCheckMethod method = EntityCheckMethod.RequireAll;
        public List<string> sockets = new List<string> ();

        /// <summary>
        /// parts, when given, are the unit's parts to look at instead of those it holds now.
        /// </summary>
        public bool IsTriggered (PersistentEntity unitPersistent, HashSet<EquipmentEntity> parts)
        {
            if (unitPersistent == null)
                return false;
            if (sockets == null || sockets.Count == 0)
                return true;

            bool requireAll = method == EntityCheckMethod.RequireAll;
            foreach (var socket in sockets)
            {
                bool present = EquipmentUtility.GetPartInUnit (unitPersistent, socket, false, parts) != null;
                if (requireAll && !present)
                    return false;
                if (!requireAll && present)
                    return true;
            }
            return requireAll;
        }
    }
}
