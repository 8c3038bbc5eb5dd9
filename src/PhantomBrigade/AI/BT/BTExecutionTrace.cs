/*
 * Captures one tick of a behavior tree for one combat entity. The constructor walks the tree from
 * the root in depth-first pre-order and copies each node's statuses, tick counter and log into
 * Records with its depth. It then clears each node's log and debug line, so this must run after
 * the tick and only once per tick; a second trace would see empty logs. Later calls add the move
 * and equipment suggestions and planned positions.
 */
using System.Collections.Generic;
using PhantomBrigade.AI.Components;
using UnityEngine;

namespace PhantomBrigade.AI.BT {
    public class BTExecutionTrace {
        public int TraceCount { get; private set; }
        public int CombatEntityID { get; private set; }
        public BehaviorTree Tree { get; private set; }
        public float Timestamp { get; private set; }
        public AIEquipmentUseSuggestion UseSuggestion { get; private set; }
        public Vector3 AgentPlannedPosition { get; private set; }
        public List<BTNodeDebugRecord> Records { get; } = new List<BTNodeDebugRecord>();
        public List<AIMoveOption> MoveSuggestions { get; } = new List<AIMoveOption>();
        public List<(BTNode, Vector3, Vector3)> DebugLines { get; } = new List<(BTNode, Vector3, Vector3)>();
        /// <summary>
        /// Shared by all traces, so two traces must not be built at the same time.
        /// </summary>
        private static readonly Stack<(BTNode, int)> s_processingStack = new Stack<(BTNode, int)>();
        /// <summary>
        /// Each entry holds position, radius and height as passed to RecordListPosition.
        /// </summary>
        public List<(Vector3, float, float)> PlannedPositions = new List<(Vector3, float, float)>();

        public BTExecutionTrace(int p_traceCount, int p_combatEntityID, BehaviorTree p_tree, float p_timestamp) {
            TraceCount = p_traceCount;
            CombatEntityID = p_combatEntityID;
            Tree = p_tree;
            Timestamp = p_timestamp;

            // The root is recorded at depth 0, and each child gets its parent's depth plus 1.
            RecordNode(Tree.RootNode, 0);
        }

        private void RecordNode(BTNode p_node, int p_depth) {
            s_processingStack.Clear();
            s_processingStack.Push((p_node, p_depth));

            while (s_processingStack.Count > 0) {
                var node = s_processingStack.Pop();
                var lnode = node.Item1;
                var ldepth = node.Item2;

                var record = new BTNodeDebugRecord {
                    m_node = lnode,
                    m_depth = ldepth,
                    m_runStatus = lnode.DebugStatus,
                    m_currentStatus = lnode.Status,
                    m_tickCounter = lnode.LastTickDebugCounter,
                    m_log = lnode.LogMessage,
                };

                Records.Add(record);

                // ClearDebugData resets both ends to Vector3.zero, so a node that set no line
                // since its last recording is skipped.
                if (lnode.DebugLine.Item1 != lnode.DebugLine.Item2) {
                    DebugLines.Add((lnode, lnode.DebugLine.Item1, lnode.DebugLine.Item2));
                }

                if (lnode is IBTNodeParent) {
                    var parent = (IBTNodeParent) lnode;
                    var childN = parent.NumChildren;

                    // Children are pushed last to first so the first child pops next. For children
                    // A, B, C the pushes are C, B, A, and A's whole subtree is recorded before B.
                    for (var i = 0; i < childN; i++) {
                        var child = parent.GetChild(childN - 1 - i);
                        s_processingStack.Push((child, ldepth + 1));
                    }
                }

                // Runs after the log and line were copied into the record, so nothing is lost.
                lnode.ClearDebugData();
            }
        }

        public void RecordSuggestions(SuggestedMoveOptions p_moveSuggestions) {
            foreach (var option in p_moveSuggestions.options) {
                // Appends the Clone() result of each option, adding to any options already
                // recorded.
                MoveSuggestions.Add(option.Clone());
            }
        }
        public void RecordSuggestions(SuggestedEquipmentUse p_useSuggestions) {
            // A null suggestion leaves the previously recorded UseSuggestion unchanged.
            if (p_useSuggestions.suggestion != null) {
                UseSuggestion = p_useSuggestions.suggestion.Clone();
            }
        }
        public void RecordAgentPosition(PlannedPosition p_position) {
            AgentPlannedPosition = p_position.v;
        }
        public void RecordListPosition(Vector3 p_pos, float p_radius, float p_height) {
            PlannedPositions.Add((p_pos, p_radius, p_height));
        }
    }
}
