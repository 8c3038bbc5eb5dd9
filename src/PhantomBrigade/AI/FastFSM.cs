/*
 * Builds and runs compact finite state machines whose states carry a data object of type T.
 * FSMBuilder collects named states, each with transitions given as (message, destination state)
 * pairs and an initial state name. Compile numbers states and messages and hands the builder to
 * FastFSM, which stores a states-by-messages table of destination ids for direct lookup. Unset
 * transitions and failed lookups give -1, an empty name or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PhantomBrigade.AI
{
    [Serializable]
    public class FSMBuilder<T> where T : class
    {
        /// <summary>
        /// Returns a new, empty builder with no initial state.
        /// </summary>
        public static FSMBuilder<T> Start()
        {
            var result = new FSMBuilder<T>();
            result.states.Clear();
            result.initialState = null;
            return result;
        }

        [Serializable]
        public class StateData
        {
            public string name;
            public T linkedData;
            /// <summary>
            /// Each tuple is (message name, destination state name).
            /// </summary>
            public List<(string, string)> transitions = new List<(string, string)>();
        }

        public List<StateData> states = new List<StateData>();
        public string initialState;

        /// <summary>
        /// Name-to-id maps filled by Compile and read by the FastFSM constructor, so Compile must
        /// run before a machine is built from this builder.
        /// </summary>
        public readonly Dictionary<string, int> stateNameDict = new Dictionary<string, int>();
        public readonly Dictionary<string, int> msgNameDict = new Dictionary<string, int>();

        /// <summary>
        /// State ids follow the order of the states list; message ids follow first appearance
        /// across all transitions. Example: Idle with ("see", "Attack") and Attack with ("lost",
        /// "Idle") yield Idle 0, Attack 1, see 0, lost 1.
        /// </summary>
        public FastFSM<T> Compile()
        {
            stateNameDict.Clear();
            msgNameDict.Clear();

            foreach (var stateData in states)
            {
                // Dictionary.Add throws on a duplicate state name, so state names must be unique.
                stateNameDict.Add(stateData.name, stateNameDict.Count);

                foreach (var t in stateData.transitions)
                {
                    if (!msgNameDict.ContainsKey(t.Item1))
                    {
                        msgNameDict.Add(t.Item1, msgNameDict.Count);
                    }
                }
            }

            return new FastFSM<T>(this);
        }
    }

    /// <summary>
    /// Non-generic home of the invalid-id marker -1 shared by every FastFSM&lt;T&gt;; any
    /// non-negative id counts as valid.
    /// </summary>
    public static class FastFSM
    {
        public static int InvalidID = -1;
        public static bool IsValidID(int id) => id >= 0;
    }

    public class FastFSM<T> where T : class
    {
        public static bool IsValidID(int id) => FastFSM.IsValidID(id);

        int numStates;
        int numMessages;
        int[,] transitionTable;

        string[] stateNames;
        Dictionary<string, int> stateNameToId;

        string[] msgNames;
        Dictionary<string, int> msgNameToId;

        T[] linkedData;

        public string Name { get; set; } = "Unnamed";

        public int NumStates => numStates;
        public int NumMessages => numMessages;

        int startingStateId = FastFSM.InvalidID;

        public int StartingStateID => startingStateId;

        /// <summary>
        /// Copies the builder's name maps into dictionaries of its own, so later edits to the
        /// builder leave this machine unchanged.
        /// </summary>
        public FastFSM(FSMBuilder<T> builder)
        {
            numStates = builder.stateNameDict.Count;

            stateNames = new string[numStates];
            stateNameToId = new Dictionary<string, int>(builder.stateNameDict);

            foreach (var kvp in builder.stateNameDict)
            {
                stateNames[kvp.Value] = kvp.Key;
            }

            numMessages = builder.msgNameDict.Count;

            msgNames = new string[numMessages];
            msgNameToId = new Dictionary<string, int>(builder.msgNameDict);

            foreach (var kvp in builder.msgNameDict)
            {
                msgNames[kvp.Value] = kvp.Key;
            }

            linkedData = new T[numStates];

            // Every cell starts at -1, meaning no transition for that state and message.
            transitionTable = new int[numStates, numMessages];
            for (int a = 0; a < numStates; a++)
            for (int b = 0; b < numMessages; b++)
            {
                transitionTable[a, b] = FastFSM.InvalidID;
            }

            foreach (var srcState in builder.states)
            {
                int srcStateId = stateNameToId[srcState.name];

                // If initialState matches no state name, the starting id stays -1.
                if (srcState.name == builder.initialState)
                {
                    startingStateId = srcStateId;
                }

                linkedData[srcStateId] = srcState.linkedData;

                foreach (var t in srcState.transitions)
                {
                    // A destination name absent from the states list throws KeyNotFoundException
                    // here.
                    int dstStateId = stateNameToId[t.Item2];
                    int msgId = msgNameToId[t.Item1];

                    // A second transition for the same message from one state overwrites the
                    // first.
                    transitionTable[srcStateId, msgId] = dstStateId;
                }
            }
        }

        /// <summary>
        /// Lists each state, flags the starting one, and prints its defined transitions as
        /// tab-indented "message -&gt; state" lines.
        /// </summary>
        public string DebugPrint()
        {
            var debugSw = new StringWriter();

            for (int m = 0; m < numStates; m++)
            {
                debugSw.WriteLine($"State({StateIdToName(m)})" + (m == startingStateId ? $" - Starting State " : ""));

                for (int n = 0; n < numMessages; n++)
                {
                    int nextState = transitionTable[m, n];
                    if(FastFSM<T>.IsValidID(nextState))
                        debugSw.WriteLine($"\t{MessageIdToName(n)} -> {StateIdToName(nextState)}");
                }
            }

            return debugSw.ToString();
        }

        /// <summary>
        /// Returns -1 for an out-of-range state or message id, and also when no transition is
        /// defined for the pair.
        /// </summary>
        public int GetNextState(int currentStateId, int messageId)
        {
            if(currentStateId < 0 || currentStateId >= numStates)
            {
                return FastFSM.InvalidID;
            }

            if(messageId < 0 || messageId >= numMessages)
            {
                return FastFSM.InvalidID;
            }

            return transitionTable[currentStateId, messageId];
        }

        /// <summary>
        /// Returns the data object linked to a state, or null for an out-of-range id.
        /// </summary>
        public T GetLinkedData(int id)
        {
            if(id < 0 || id >= numStates)
            {
                return null;
            }

            return linkedData[id];
        }

        public string StateIdToName(int id)
        {
            if(id < 0 || id >= numStates)
            {
                return "";
            }

            return stateNames[id];
        }

        public string MessageIdToName(int id)
        {
            if(id < 0 || id >= numMessages)
            {
                return "";
            }

            return msgNames[id];
        }

        /// <summary>
        /// Returns -1 for an unknown state name; MessageNameToId below does the same for messages.
        /// </summary>
        public int StateNameToId(string name)
        {
            if(!stateNameToId.TryGetValue(name, out int result))
            {
                return FastFSM.InvalidID;
            }

            return result;
        }

        public int MessageNameToId(string name)
        {
            if(!msgNameToId.TryGetValue(name, out int result))
            {
                return FastFSM.InvalidID;
            }

            return result;
        }
    }
}
