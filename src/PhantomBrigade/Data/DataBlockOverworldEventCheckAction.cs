/*
 * Data holder pairing an entity check method with a list of action subchecks.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventCheckAction
    {
        public EntityCheckMethod actionMethod;
        public List<DataBlockOverworldEventSubcheckAction> actions;
    }
}
