/*
 * Data holder for action restrictions: an inverted flag and two string key sets, both starting
 * empty rather than null.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioActionRestrictions 
    {
        public bool inverted = false;
        public HashSet<string> keys = new HashSet<string>();
        public HashSet<string> keysDisabled = new HashSet<string>();
    }
}
