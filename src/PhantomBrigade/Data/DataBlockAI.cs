using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Saved AI state of an overworld entity: its orders, role, blackboards and state machine.
    /// Blackboard entities are stored by internal name, since entity IDs do not survive a load.
    /// </summary>
    [Serializable]
    public class DataBlockAI
    {
        public string currentOrder;
        public string previousOrder;
        public string role;

        public SortedDictionary<string, float> dataBlackboardFloat;
        public SortedDictionary<string, Vector3> dataBlackboardVector;
        public SortedDictionary<string, string> entityBlackboardNames;

        public string fsmName;
        public string fsmState;
        public List<DataBlockFSMMessage> fsmMessages;
    }
}
