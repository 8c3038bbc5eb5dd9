/*
 * Supplies colors and sizes for a behavior-tree debug view, maps each node status to a color, and
 * flattens a node tree into a list of per-node snapshots. RecordNode walks the tree depth-first
 * with a static stack that every call shares and clears at its start, so records come out in
 * pre-order, each tagged with its depth. Each BTNodeDebugRecord copies the node's run status,
 * current status and last tick counter at the moment the walk reaches it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.AIOverworld.BT {
    public static class BTDebugDrawUtility {
        public static readonly Color c_tooltipBackColor = new Color(0.25f, 0.25f, 0.25f);
        public static readonly Color c_tooltipBorderColor = new Color(0.5f, 0.5f, 0.5f);

        public static readonly Color c_headerBackColor = new Color(0.25f, 0.25f, 0.25f);

        public static readonly Color c_timelineBackColor = new Color(0.15f, 0.15f, 0.15f);
        public static readonly Color c_timelineBorderColor = new Color(0.1f, 0.1f, 0.1f);
        public static readonly Color c_timelineOtherMarkerColor = new Color(1f, 1f, 1f, 0.25f);
        public static readonly Color c_timelineMultipleMarkerColor = new Color(1f, 1f, 1f, 1f);
        public static readonly Color c_timelineCurrentMarkerColor = new Color(1f, 1f, 0f);
        public const float c_medPaddingSize = 10f;
        public const float c_smallPaddingSize = 2f;
        public const float c_timelineHeight = 80f;

        public static readonly Color c_separatorColor = new Color(0.15f, 0.15f, 0.15f);

        public static readonly Color c_labelBackColor = new Color(0.15f, 0.15f, 0.15f);
        public const float c_statusIndicatorWidth = 10f;

        public static readonly Color c_depthBackColor = new Color(0.05f, 0.05f, 0.05f, 0.9f);
        public const float c_depthOffset = 30f;
        public const float c_depthIndicatorWidth = 3f;
        /// <summary>
        /// Reused by every RecordNode call so no stack is allocated per call; each entry pairs a
        /// node with its depth.
        /// </summary>
        private static readonly Stack<(BTNode node, int depth)> s_processingStack = new Stack<(BTNode node, int depth)>();
        private static readonly List<BTNodeDebugRecord> s_records = new List<BTNodeDebugRecord>();

        /// <summary>
        /// Statuses outside the five listed cases fall back to white; Error maps to full magenta.
        /// </summary>
        public static Color GetStatusColor(BTStatus p_status) {
            switch (p_status) {
                case BTStatus.Ready: return new Color(0.08f, 0.08f, 0.08f, 1.0f);
                case BTStatus.Running: return new Color(0.8470588f, 0.7843137f, 0.3647059f, 1.0f);
                case BTStatus.Success: return new Color(0f, 0.5686275f, 0.3098039f, 1.0f);
                case BTStatus.Failed: return new Color(0.7568628f, 0.3490196f, 0.3490196f, 1.0f);
                case BTStatus.Error: return new Color(1.0f, 0f, 1f, 1.0f);
                default: return Color.white;
            }
        }
        /// <summary>
        /// Appends to p_records without clearing it, so a caller wanting only this walk clears the
        /// list first. Example: a root with children A and B pushes B then A, so A pops first and
        /// the order is root (p_depth), A and all of A's descendants (p_depth + 1 and deeper), then
        /// B.
        /// </summary>
        private static void RecordNode(BTNode p_node, int p_depth, List<BTNodeDebugRecord> p_records) {
            s_processingStack.Clear();
            s_processingStack.Push((p_node, p_depth));

            while (s_processingStack.Count > 0) {
                var (node, depth) = s_processingStack.Pop();
                p_records.Add(new BTNodeDebugRecord() {
                    m_node = node,
                    m_depth = depth,
                    m_runStatus = node.DebugStatus,
                    m_currentStatus = node.Status,
                    m_tickCounter = node.LastTickDebugCounter
                });

                if (node is IBTNodeParent composite) {
                    for (int i = 0, l = composite.NumChildren; i < l; ++i) {
                        // Children are pushed last-to-first because the stack pops in reverse;
                        // with three children the push order is indices 2, 1, 0, so index 0 is
                        // recorded first.
                        var child = composite.GetChild(l - 1 - i);
                        s_processingStack.Push((child, depth + 1));
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of one node taken during RecordNode; m_depth is p_depth plus the number of
        /// levels below the starting node.
        /// </summary>
        public struct BTNodeDebugRecord {
            public BTNode m_node;
            public int m_depth;
            public BTStatus m_runStatus;
            public BTStatus m_currentStatus;
            public uint m_tickCounter;
        }
        /// <summary>
        /// Pairs tooltip text with the rectangle it belongs to.
        /// </summary>
        public struct TooltipInfo {
            public string m_text;
            public Rect m_rect;
        }
    }
}
