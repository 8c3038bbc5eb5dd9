/*
 * Computes, for one origin node of the navigation graph, the summed link cost of reaching every
 * node along its links. It does this with a Dijkstra search that can run a few steps at a time,
 * then uses the resulting table to steer AI movement. AINavigationService keeps one table per pair
 * of origin node and movement restriction: RequestCostGraph creates it, ProcessRequests advances
 * unfinished ones in batches, and InvalidateTerrain drops them all. The fast-forward, retreat and
 * blocker-avoiding queries do nothing or return false until the table's search has finished, since
 * they read final costs and reuse its queue and scratch arrays. A restricted table follows only
 * Horizontal and Diagonal links, both in its search and in its queries.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Area;
using PhantomBrigade.AI.Components;
using PhantomBrigade.AI.Systems;
using Pathfinding;
using Priority_Queue;

namespace PhantomBrigade.AI
{
    /// <summary>
    /// Cost map of the navigation graph towards an origin node
    /// </summary>
    public class AINavCostTable
    {
        /// <summary>
        /// Per-node scratch for GetRetreatPath and GetPathAroundBlockers; both reset every entry
        /// first, so contents only mean something during and right after one search.
        /// </summary>
        private struct AStarData
        {
            /// <summary>
            /// Node this one was reached from on the best route so far, or -1 when none;
            /// backtracking stops at -1.
            /// </summary>
            public int m_comeFromIndex;
            /// <summary>
            /// Type of the link used to arrive from m_comeFromIndex, later turned into the move's
            /// cost with AreaNavUtility.GetNodeCost.
            /// </summary>
            public AreaNavLinkType m_linkType;
            /// <summary>
            /// Best priority recorded for this node, float.MaxValue while unseen; a route replaces
            /// it only when its priority is lower or equal.
            /// </summary>
            public float m_priority;
            /// <summary>
            /// The exact entry in the queue, or null once dequeued or never queued; UpdatePriority
            /// must be given this same object, which is why it is kept.
            /// </summary>
            public CostQueueNode m_queuedNode;
        }

        /// <summary>
        /// Becomes true once the cost search's queue is empty; the query methods refuse to run
        /// before that.
        /// </summary>
        public             bool                       ProcessingComplete { get; private set; }
        public int                                    OriginNodeIndex    => m_originNodeIndex;
        private            int                        m_originNodeIndex;
        private            bool                       m_restrictMovement;
        /// <summary>
        /// Cost from the origin to each node, indexed like m_nodes; uint.MaxValue marks a node not
        /// reached so far.
        /// </summary>
        private readonly   uint[]                     m_costs;
        /// <summary>
        /// Used by the cost search and afterwards by the path searches, which clear it first;
        /// capacity is the node count.
        /// </summary>
        private            FastPriorityQueue<CostQueueNode>        m_queue;
        /// <summary>
        /// The caller's list, kept by reference; link destination indices and m_costs indices both
        /// refer to it.
        /// </summary>
        private readonly   List<IAreaNavNode>         m_nodes;
        private readonly   AStarData[]                m_astarData;

        /// <summary>
        /// Only seeds the search: the origin gets cost 0 and is queued while every other node
        /// starts unreached; no link is expanded until ProcessNSteps or ProcessUntilComplete runs.
        /// </summary>
        public AINavCostTable(int p_originNodeIndex, bool p_restrictMovement, List<IAreaNavNode> p_nodes)
        {
            m_originNodeIndex     = p_originNodeIndex;
            m_restrictMovement    = p_restrictMovement;
            m_nodes               = p_nodes;
            m_costs               = new uint[m_nodes.Count];
            m_queue               = new FastPriorityQueue<CostQueueNode>(m_costs.Length);
            m_astarData           = new AStarData[m_nodes.Count];
            for (int h = 0; h < m_costs.Length; h++)
            {
                m_costs[h] = uint.MaxValue;
            }

            m_costs[m_originNodeIndex] = 0;
            m_queue.Enqueue(new CostQueueNode { m_index = m_originNodeIndex, m_cost = 0 }, 0);       // Push start node into the open queue, with 0 cost and NULL parent
            ProcessingComplete         = false;
        }

        public uint GetCostForIndex(int p_index)
        {
            return m_costs[p_index];
        }

        /// <summary>
        /// Performs up to p_steps queue pops of Dijkstra's search and reports whether the queue is
        /// now empty. A node can be queued several times as cheaper costs appear, so a pop of a
        /// stale entry still uses up a step. Calling it after completion pops nothing and returns
        /// true.
        /// </summary>
        public bool ProcessNSteps(int p_steps)
        {
            int index;
            for (int i = 0; i < p_steps; i++)
            {
                if (m_queue.Count > 0)
                {
                    CostQueueNode current = m_queue.Dequeue();    // Dequeue the item from the queue
                    index = current.m_index;
                    
                    // Stale entries carry a cost above the node's current best and are skipped;
                    // e.g. a node queued at 40 and later lowered to 35 is popped twice, and only
                    // the 35 entry expands its links.
                    if (m_costs[index] >= current.m_cost)           // If we've found a better or equal way, keep going
                    {
                        List<AreaNavLink> links = m_nodes[index].GetLinks();
                        if (links != null)
                        {
                            foreach (AreaNavLink link in links)
                            {
                                // A restricted table only follows Horizontal and Diagonal links,
                                // so its costs differ from an unrestricted table for the same
                                // origin.
                                bool walkable = !m_restrictMovement || link.type == AreaNavLinkType.Horizontal || link.type == AreaNavLinkType.Diagonal;
                                if (walkable)
                                {
                                    // Cost of reaching the destination through this node: its
                                    // settled cost plus the cost AreaNavUtility gives this link
                                    // type.
                                    uint hyp = current.m_cost + AreaNavUtility.GetNodeCost(link.type);		// Calculate it into a new hypothetical cost
                                    int destIndex = link.destinationIndex;
                                    // Destinations outside the node list are logged and ignored
                                    // instead of indexing past the arrays.
                                    if (destIndex < 0 || destIndex >= m_costs.Length)
                                    {
                                        Debug.LogWarning($"AI Navigation Error | destinationIndex={link.destinationIndex} m_costs.Length={m_costs.Length}");
                                    }
                                    else if (m_costs[destIndex] > hyp)
                                    {
                                        // Only a strictly cheaper route updates the cost and
                                        // queues a fresh entry, so equal costs keep the route
                                        // found first.
                                        m_costs[destIndex] = hyp;
                                        m_queue.Enqueue(new CostQueueNode { m_index = destIndex, m_cost = hyp }, hyp);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Running out of steps with entries left reports false, so the caller continues later.
            ProcessingComplete = m_queue.Count <= 0;
            
            return ProcessingComplete;
        }

        /// <summary>
        /// Drives the search to the end in batches of 10000 pops, blocking until every reachable
        /// node has its final cost.
        /// </summary>
        public void ProcessUntilComplete()
        {
            do
            {
            }while(ProcessNSteps(10000) == false);
        }
        
        /// <summary>
        /// Walks greedily from the start node to the walkable neighbour with the lowest table cost,
        /// or with p_retreat the highest reached cost. The walk stops when no neighbour strictly
        /// improves on the current node or the current node lies outside p_maxRange. The farthest
        /// visited node strictly between p_minRange and p_maxRange from p_startPos is returned. It
        /// returns false if the search is unfinished or no visited node fell in that band.
        /// </summary>
        public bool GetFastForwardPos(Vector3 p_startPos, int p_startIndex, float p_minRange, float p_maxRange, bool p_retreat, out Vector3 p_result)
        {
            p_result = Vector3.zero;
            
            if (!ProcessingComplete)
                return false;

            IAreaNavNode result             = null;
            float        resultDistSqr      = float.MinValue;
            int          currentNodeIndex   = p_startIndex;
            while (true)
            {
                IAreaNavNode currentNode = m_nodes[currentNodeIndex];
                uint         currentCost = m_costs[currentNodeIndex];
                // A plain distance, not squared, so both range limits are compared as distances.
                float        currentDistSqr = (p_startPos - currentNode.GetPosition()).magnitude;
                if (currentDistSqr < p_maxRange)
                {
                    if (currentDistSqr > p_minRange)
                    {
                        if (resultDistSqr < currentDistSqr)
                        {
                            result             = currentNode;
                            resultDistSqr      = currentDistSqr;
                        }
                    }
                    
                    List<AreaNavLink> links = m_nodes[currentNodeIndex].GetLinks();
                    if (links == null)
                    {
                        break;
                    }
                
                    AreaNavLink nextLink = null;
                    // Sets the bar a neighbour must beat: advancing ignores costs at or above
                    // int.MaxValue, which covers unreached nodes, and retreating starts at 0 while
                    // the check below excludes unreached nodes.
                    uint        nextCost = p_retreat ? 0u : (uint)int.MaxValue;
                    foreach (AreaNavLink link in links)
                    {
                        bool walkable = !m_restrictMovement || link.type == AreaNavLinkType.Horizontal || link.type == AreaNavLinkType.Diagonal;
                        if (walkable)
                        {
                            if (p_retreat == false && m_costs[link.destinationIndex] < nextCost || 
                                p_retreat == true && m_costs[link.destinationIndex] > nextCost && m_costs[link.destinationIndex] != uint.MaxValue)
                            {
                                nextLink = link;
                                nextCost = m_costs[link.destinationIndex];
                            }
                        }
                    }

                    // Cost must strictly fall when advancing and strictly rise when retreating, so
                    // the walk ends; e.g. from cost 30 with neighbours at 20, 25 and 40, advancing
                    // goes to 20 and retreating to 40.
                    if (p_retreat == false && nextCost >= currentCost || 
                        p_retreat == true && nextCost <= currentCost || 
                        nextLink == null)
                        break;
                    else
                    {
                        currentNodeIndex = nextLink.destinationIndex;
                    }
                }
                else
                {
                    // A node beyond p_maxRange ends the walk and is neither a candidate nor
                    // stepped through.
                    break;
                }
            }

            if (result == null)
                return false;

            p_result = result.GetPosition();
            return true;
        }

        /// <summary>
        /// Runs a Dijkstra search from the start node limited to p_maxCost of accumulated link
        /// cost, then picks the reached node with the highest cost in this table. The path to that
        /// node is written to p_results, last move first. If the table is unfinished it returns
        /// before touching p_results.
        /// </summary>
        public void GetRetreatPath(Vector3 p_startPos, int p_startIndex, List<AIMoveOption> p_results, uint p_maxCost)
        {
            if (!ProcessingComplete)
                return;

            // Resetting every entry is required because values carry over from earlier searches on
            // this table.
            for (int i = 0; i < m_astarData.Length; i++)
            {
                m_astarData[i].m_priority = float.MaxValue;
                m_astarData[i].m_comeFromIndex = -1;
                m_astarData[i].m_queuedNode = null;
            }

            // The cost search has finished, so its empty queue is reused as this search's open
            // list.
            m_queue.Clear();

            m_astarData[p_startIndex].m_queuedNode = new CostQueueNode() { m_index = p_startIndex, m_cost = 0 };
            m_queue.Enqueue(m_astarData[p_startIndex].m_queuedNode, 0);
            m_astarData[p_startIndex].m_priority   = 0;

            p_results.Clear();

            int   pathEndIndex = -1;
            uint  pathEndCost  = 0;
            while (m_queue.Count > 0)
            {
                CostQueueNode current = m_queue.Dequeue();
                // Clearing the handle marks the node as out of the queue, so a later cheaper route
                // enqueues a new entry rather than updating this one.
                m_astarData[current.m_index].m_queuedNode = null;

                // Keeps the first node popped with the highest table cost; the start is popped
                // first, so if nothing reached beats its cost it stays the end and no moves are
                // written.
                if (pathEndIndex < 0 || pathEndCost < m_costs[current.m_index])
                {
                    pathEndIndex = current.m_index;
                    pathEndCost  = m_costs[current.m_index];
                }
                
                List<AreaNavLink> links = m_nodes[current.m_index].GetLinks();
                if (links == null)
                    continue;
                
                foreach (AreaNavLink link in links)
                {
                    bool walkable = !m_restrictMovement || link.type == AreaNavLinkType.Horizontal || link.type == AreaNavLinkType.Diagonal;
                    if (walkable)
                    {
                        uint hyp = current.m_cost + AreaNavUtility.GetNodeCost(link.type);          // Calculate it into a new hypothetical cost
                        // Moves whose accumulated cost exceeds p_maxCost are dropped, bounding how
                        // far the retreat reaches.
                        if (hyp <= p_maxCost)
                        {
                            int destIndex = link.destinationIndex;
                            ref AStarData dest = ref m_astarData[destIndex];
                            // Lower or equal priority replaces the recorded route, so on a tie the
                            // route found later wins.
                            if (hyp <= dest.m_priority)
                            {
                                if (dest.m_queuedNode != null)
                                {
                                    // The node is still queued, so its existing entry is
                                    // reprioritised instead of being added twice.
                                    m_queue.UpdatePriority(dest.m_queuedNode, hyp);
                                    dest.m_priority = hyp;
                                    dest.m_comeFromIndex = current.m_index;
                                    dest.m_linkType = link.type;
                                }
                                else
                                {
                                    dest.m_queuedNode = new CostQueueNode() { m_index = destIndex, m_cost = hyp };
                                    dest.m_priority = hyp;
                                    dest.m_comeFromIndex = current.m_index;
                                    dest.m_linkType = link.type;
                                    m_queue.Enqueue(dest.m_queuedNode, hyp);
                                }
                            }
                        }
                    }
                }
            }

            if (pathEndIndex >= 0)
            {
                // Backtracking through m_comeFromIndex runs from end to start, which puts the
                // final move at index 0.
                int comeFromIndex = m_astarData[pathEndIndex].m_comeFromIndex;
                int currentIndex  = pathEndIndex;
                while (comeFromIndex >= 0 && currentIndex >= 0)
                {
                    p_results.Add(new AIMoveOption()
                    {
                        m_from       = m_nodes[comeFromIndex].GetPosition(),
                        m_fromNode   = m_nodes[comeFromIndex],
                        m_toNode     = m_nodes[currentIndex],
                        m_fromCost   = m_costs[comeFromIndex],
                        m_linkType   = m_astarData[currentIndex].m_linkType,
                        m_costBase   = m_costs[currentIndex],
                        m_costOfMove = AreaNavUtility.GetNodeCost(m_astarData[currentIndex].m_linkType)
                    });

                    currentIndex  = comeFromIndex;
                    comeFromIndex = m_astarData[currentIndex].m_comeFromIndex;
                }

                // Update the from position on first node

                int last = p_results.Count - 1;
                // The earliest move starts at the start node's position; replacing it with
                // p_startPos makes the path begin where the unit actually is.
                if (last >= 0 && p_results[last].m_fromNode.GetNodeIndex() == p_startIndex)
                    p_results[last].m_from = p_startPos;
            }
        }

        /// <summary>
        /// Based on A*. Searches from the start node towards the origin of this cost table, using the table's costs as the heuristic and
        /// skipping links that pass through any of the blockers. The search stops at the first node whose cost is below the success threshold
        /// and the path leading to it is written to the results, last move first. If no such node is reached, the results stay empty.
        /// </summary>
        public void GetPathAroundBlockers(Vector3 p_startPos, int p_startIndex, List<MovementBlocker> p_blockers, int p_ignoreBlockerID, float p_myRadius, List<AIMoveOption> p_results, uint p_maxCost, uint p_successThreshold)
        {
            if (!ProcessingComplete)
                return;

            for (int i = 0; i < m_astarData.Length; i++)
            {
                m_astarData[i].m_priority = float.MaxValue;
                m_astarData[i].m_comeFromIndex = -1;
                m_astarData[i].m_queuedNode = null;
            }

            // The start's table cost is its heuristic, and its accumulated cost is 0, so its
            // priority equals that table cost.
            uint fastForwardCost = m_costs[p_startIndex];
            m_queue.Clear();

            m_astarData[p_startIndex].m_queuedNode = new CostQueueNode() { m_index = p_startIndex, m_cost = 0 };
            m_queue.Enqueue(m_astarData[p_startIndex].m_queuedNode, (float)fastForwardCost);
            m_astarData[p_startIndex].m_priority   = fastForwardCost;

            p_results.Clear();

            while (m_queue.Count > 0)
            {
                CostQueueNode current = m_queue.Dequeue();
                m_astarData[current.m_index].m_queuedNode = null;
                
                // Success is tested when a node is popped, so the first popped node below the
                // threshold ends the search; if the start itself qualifies, the results stay
                // empty.
                if (m_costs[current.m_index] < p_successThreshold)
                {
                    int comeFromIndex = m_astarData[current.m_index].m_comeFromIndex;
                    int currentIndex  = current.m_index;

                    while (comeFromIndex >= 0 && currentIndex >= 0)
                    {
                        p_results.Add(new AIMoveOption()
                        {
                            m_from       = m_nodes[comeFromIndex].GetPosition(),
                            m_fromNode   = m_nodes[comeFromIndex],
                            m_toNode     = m_nodes[currentIndex],
                            m_fromCost   = m_costs[comeFromIndex],
                            m_linkType   = m_astarData[currentIndex].m_linkType,
                            m_costBase   = m_costs[currentIndex],
                            m_costOfMove = AreaNavUtility.GetNodeCost(m_astarData[currentIndex].m_linkType)
                        });

                        currentIndex  = comeFromIndex;
                        comeFromIndex = m_astarData[currentIndex].m_comeFromIndex;
                    }

                    // Update the from position on first node

                    int last = p_results.Count - 1;
                    if (last >= 0 && p_results[last].m_fromNode.GetNodeIndex() == p_startIndex)
                        p_results[last].m_from = p_startPos;
                    
                    return;
                }

                List<AreaNavLink> links = m_nodes[current.m_index].GetLinks();
                if (links == null)
                    continue;

                // Segments leaving the start node begin at the real start position, so the blocker
                // test covers that first partial step.
                Vector3 currentPosition = current.m_index == p_startIndex ? p_startPos : m_nodes[current.m_index].GetPosition();
                foreach (AreaNavLink link in links)
                {
                    bool walkable = !m_restrictMovement || link.type == AreaNavLinkType.Horizontal || link.type == AreaNavLinkType.Diagonal;
                    if (walkable)
                    {
                        uint costLink = AreaNavUtility.GetNodeCost(link.type);
                        uint hyp = current.m_cost + costLink;          // Calculate it into a new hypothetical cost
                        if (hyp <= p_maxCost)
                        {
                            int destIndex = link.destinationIndex;
                            Vector3 destPos = m_nodes[destIndex].GetPosition();

                            if (p_blockers != null)
                            {
                                bool destIsBlocked = false;
                                foreach (MovementBlocker movementBlocker in p_blockers)
                                {
                                    // A blocker whose m_linkedAIEntityID equals p_ignoreBlockerID
                                    // never blocks.
                                    if (movementBlocker.m_linkedAIEntityID != p_ignoreBlockerID)
                                    {
                                        // Both radii are added and squared for the comparison;
                                        // e.g. 1.5 and 0.5 give 2, so the link is skipped when
                                        // GetDistSqr returns at most 4 and its afterEnd flag is
                                        // false.
                                        float radius = movementBlocker.m_radius + p_myRadius;
                                        Vector3 vB = movementBlocker.m_pos - destPos;
                                        (float distSqrAlteredSlope, bool afterEnd) = CombatAIBehaviorInvokeSystem.GetDistSqr(movementBlocker.m_pos - currentPosition, vB);
                                        if (distSqrAlteredSlope <= radius * radius && !afterEnd)
                                        {
                                            destIsBlocked = true;
                                            break;
                                        }
                                    }
                                }

                                if (destIsBlocked)
                                    continue;
                            }

                            // Priority is the accumulated cost plus the destination's table cost;
                            // e.g. 30 travelled and a table cost of 50 give 80, so routes toward
                            // the origin are popped first.
                            float hypPriority = (float)(m_costs[destIndex] + hyp);  // Heuristic

                            ref AStarData dest = ref m_astarData[destIndex];
                            // As in GetRetreatPath, equal priority replaces the route and a
                            // still-queued node is reprioritised rather than re-added.
                            if (hypPriority <= dest.m_priority)
                            {
                                if (dest.m_queuedNode != null)
                                {
                                    m_queue.UpdatePriority(dest.m_queuedNode, hypPriority);
                                    dest.m_priority = hypPriority;
                                    dest.m_comeFromIndex = current.m_index;
                                    dest.m_linkType      = link.type;
                                }
                                else
                                {
                                    dest.m_queuedNode = new CostQueueNode() { m_index = destIndex, m_cost = hyp };
                                    dest.m_priority = hypPriority;
                                    dest.m_comeFromIndex = current.m_index;
                                    dest.m_linkType      = link.type;
                                    m_queue.Enqueue(dest.m_queuedNode, hypPriority);
                                }
                            }
                        }
                    }
                }
            }
        }
        
        public void DebugViz()
        {
        }
    }

    /// <summary>
    /// Caches cost tables by the node nearest a destination and by movement restriction, and
    /// answers move queries from them.
    /// </summary>
    public class AINavigationService
    {
        public  enum    RequestStatus
        {
            Busy,
            Failed,
            Success
        }
        
        /// <summary>
        /// Restricted and unrestricted tables for the same origin are kept apart because their
        /// costs differ.
        /// </summary>
        private readonly        Dictionary<(int, bool), AINavCostTable> m_requestsByOrigin = new Dictionary<(int, bool), AINavCostTable>();
        private static          AINavigationService                     s_instance;
        /// <summary>
        /// Created lazily on first access, without any locking.
        /// </summary>
        public static           AINavigationService                     ins
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new AINavigationService();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Drops every cached table, unfinished ones too, so later requests rebuild from the
        /// current PhantomNavGraph.areaNodes.
        /// </summary>
        public void InvalidateTerrain()
        {
            m_requestsByOrigin.Clear();
        }

        /// <summary>
        /// Returns the node itself, found by a linear scan for the smallest squared distance,
        /// keeping the first on ties; null when there is no node list or it is empty.
        /// </summary>
        public IAreaNavNode GetNodeIndexClosestTo(Vector3 p_from)
        {
            List<IAreaNavNode> nodes = PhantomNavGraph.areaNodes;
            if (nodes == null)
                return null;
            
            IAreaNavNode fromNode = null;
            float closestDistSqr = float.MaxValue;
            foreach (IAreaNavNode node in nodes)
            {
                float sqrMagnitude = (p_from - node.GetPosition()).sqrMagnitude;
                if (sqrMagnitude < closestDistSqr)
                {
                    closestDistSqr = sqrMagnitude;
                    fromNode = node;
                }
            }

            return fromNode;
        }

        /// <summary>
        /// Looks up or creates the table whose origin is the node nearest p_destPos. A new table is
        /// only seeded unless p_processUntilComplete finishes it at once; otherwise ProcessRequests
        /// must run until this returns Success. Failed means no graph node was found.
        /// </summary>
        public RequestStatus RequestCostGraph(Vector3 p_destPos, bool p_movementRestricted, bool p_processUntilComplete = false)
        {
            IAreaNavNode fromNode = GetNodeIndexClosestTo(p_destPos);
            if (fromNode == null)
                return RequestStatus.Failed;

            if (!m_requestsByOrigin.TryGetValue((fromNode.GetNodeIndex(), p_movementRestricted), out AINavCostTable requestsByOrigin))
            {
                requestsByOrigin = new AINavCostTable(fromNode.GetNodeIndex(), p_movementRestricted, PhantomNavGraph.areaNodes);
                if (p_processUntilComplete)
                    requestsByOrigin.ProcessUntilComplete();
                m_requestsByOrigin.Add((requestsByOrigin.OriginNodeIndex, p_movementRestricted), requestsByOrigin);
            }

            if (requestsByOrigin.ProcessingComplete)
                return RequestStatus.Success;
            
            return RequestStatus.Busy;
        }

        /// <summary>
        /// Advances only the first unfinished table in dictionary order, by 4000 pops per call, so
        /// pending tables complete one after another across calls.
        /// </summary>
        public void ProcessRequests()
        {
            foreach (var value in m_requestsByOrigin)
            {
                if (!value.Value.ProcessingComplete)
                {
                    value.Value.ProcessNSteps(4000);
                    return;
                }
            }
        }

        /// <summary>
        /// Appends to p_possibleMoves, without clearing it, one option per walkable link out of the
        /// node nearest p_fromPos, each carrying the cached table's costs for both ends. It returns
        /// false when no table exists for the destination, and true even if no link qualified. An
        /// unfinished table is still used, so costs may not yet be final.
        /// </summary>
        public bool GetPossibleMovesFrom(Vector3 p_destPos, bool p_movementRestricted, Vector3 p_fromPos, List<AIMoveOption> p_possibleMoves)
        {
            IAreaNavNode destNode = GetNodeIndexClosestTo(p_destPos);
            if (destNode == null)
                return false;

            if (!m_requestsByOrigin.TryGetValue((destNode.GetNodeIndex(), p_movementRestricted), out AINavCostTable requestsByOrigin))
                return false;
            
            IAreaNavNode fromNode = GetNodeIndexClosestTo(p_fromPos);
            if (fromNode == null)
                return false;
            
            if (requestsByOrigin == null)
                return false;
            
            uint currentCost = requestsByOrigin.GetCostForIndex(fromNode.GetNodeIndex());

            List<AreaNavLink> links = fromNode.GetLinks();
            if (links == null)
                return false;
            
            foreach (AreaNavLink link in links)
            {
                bool walkable = true;
                // Null links are skipped.
                if (link != null)
                {
                    // If the destination is movement restricted - only use orthogonal and diagonal links
                    if (p_movementRestricted == true && link.type != AreaNavLinkType.Horizontal && link.type != AreaNavLinkType.Diagonal)
                        walkable = false;
                    
                    if (walkable)
                    {
                        p_possibleMoves.Add(new AIMoveOption()
                        {
                            m_from       = p_fromPos,
                            m_fromNode   = fromNode,
                            m_toNode     = PhantomNavGraph.areaNodes[link.destinationIndex],
                            m_fromCost   = currentCost,
                            m_linkType   = link.type,
                            m_costBase   = requestsByOrigin.GetCostForIndex(link.destinationIndex),
                            m_costOfMove = AreaNavUtility.GetNodeCost(link.type)
                        });
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Only returns a table that is already cached, finished or not; it never creates one.
        /// </summary>
        public AINavCostTable GetCostGraph(Vector3 p_destPos, bool p_movementRestricted)
        {
            IAreaNavNode destNode = GetNodeIndexClosestTo(p_destPos);
            if (destNode == null)
                return null;

            if (!m_requestsByOrigin.TryGetValue((destNode.GetNodeIndex(), p_movementRestricted), out AINavCostTable requestsByOrigin))
                return null;

            return requestsByOrigin;
        }
    }
}
