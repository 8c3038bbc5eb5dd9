/*
 * Holds conditions for injecting an event option: checks for combat and exit options, an option
 * key filter, sets of compatible and blocked event keys, and a further check. Every field is null
 * until set.
 */
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventOptionInjection
    {
        public DataBlockBoolCheck optionCombatPresent;
        public DataBlockBoolCheck optionExitPresent;
        public SortedDictionary<string, bool> optionKeysFilter;
        public HashSet<string> eventKeysCompatible;
        public HashSet<string> eventKeysBlocked;
        public DataBlockOverworldEventCheck check;
    }
}
