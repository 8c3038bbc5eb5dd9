// Stand-in for the pathfinding library's graph modifier components: enabled modifiers are told when a graph has been scanned.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public abstract class GraphModifier : MonoBehaviour
    {
        private static readonly List<GraphModifier> activeModifiers = new List<GraphModifier>();

        protected virtual void OnEnable()
        {
            if (!activeModifiers.Contains(this))
                activeModifiers.Add(this);
        }

        protected virtual void OnDisable()
        {
            activeModifiers.Remove(this);
        }

        /// <summary>Tells every enabled modifier that a graph has been scanned.</summary>
        public static void TriggerLatePostScan()
        {
            foreach (GraphModifier modifier in activeModifiers.ToArray())
                modifier.OnLatePostScan();
        }

        /// <summary>Called after every graph scan.</summary>
        public virtual void OnLatePostScan()
        {
        }

        /// <summary>Called after graph updates (none are run here).</summary>
        public virtual void OnGraphsPostUpdate()
        {
        }

        /// <summary>Called after graphs are loaded from a cache (none is read here).</summary>
        public virtual void OnPostCacheLoad()
        {
        }
    }
}
