/*
 * Keeps behavior-tree execution traces in a list and answers lookups over it through the shared
 * instance ins. FindTrace picks a trace by combat entity and time. GetNextTrace and GetPrevTrace
 * step between traces of the same entity by TraceCount.
 */
using System.Collections.Generic;
using PhantomBrigade.AI.Components;
using UnityEngine;

namespace PhantomBrigade.AI.BT {
    public class BTDebugDatabase {
        /// <summary>
        /// Returns the list itself, not a copy, so whatever callers add here is what the lookups
        /// search.
        /// </summary>
        public List<BTExecutionTrace> Traces => m_traces;
        private readonly List<BTExecutionTrace> m_traces = new List<BTExecutionTrace>();

        /// <summary>
        /// Keyed by combat entity ID; an ID with no entry reads as 0 in GetTraceCountFor.
        /// </summary>
        private Dictionary<int, int> m_traceCountForID = new Dictionary<int, int>();

        public void Clear() { }

        public void Record(AIEntity p_entity, float p_timestamp, AIEntity[] p_positionEnts) { }

        public int GetTraceCountFor(int p_combatEntityID) {
            if (m_traceCountForID.TryGetValue(p_combatEntityID, out var count)) {
                return count;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Scans backward from the end and returns the first match at or before p_timestamp. With
        /// entity 5 traced at 1.0, 2.0 and 3.0 in that order, a query at 2.5 returns the 2.0 trace
        /// and a query at 0.5 returns null.
        /// </summary>
        public BTExecutionTrace FindTrace(int p_combatEntityID, float p_timestamp) {
            for (var i = 0; i < m_traces.Count; i++) {
                var trace = m_traces[m_traces.Count - 1 - i];
                if (trace.CombatEntityID == p_combatEntityID && trace.Timestamp <= p_timestamp) {
                    return trace;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first same-entity trace in list order with a higher TraceCount, which is the
        /// immediate next one only if the list is sorted by count.
        /// </summary>
        public BTExecutionTrace GetNextTrace(BTExecutionTrace p_prevTrace) {
            if (p_prevTrace == null) {
                return null;
            }

            for (var i = 0; i < m_traces.Count; i++) {
                var trace = m_traces[i];
                if (trace.CombatEntityID == p_prevTrace.CombatEntityID && trace.TraceCount > p_prevTrace.TraceCount) {
                    return trace;
                }
            }

            return null;
        }
        /// <summary>
        /// Mirror of GetNextTrace, scanning from the end for a lower TraceCount; a null argument
        /// gives null.
        /// </summary>
        public BTExecutionTrace GetPrevTrace(BTExecutionTrace p_nextTrace) {
            if (p_nextTrace == null) {
                return null;
            }

            for (var i = 0; i < m_traces.Count; i++) {
                var trace = m_traces[m_traces.Count - 1 - i];
                if (trace.CombatEntityID == p_nextTrace.CombatEntityID && trace.TraceCount < p_nextTrace.TraceCount) {
                    return trace;
                }
            }

            return null;
        }

        public static BTDebugDatabase ins { get; } = new BTDebugDatabase();
    }
}
