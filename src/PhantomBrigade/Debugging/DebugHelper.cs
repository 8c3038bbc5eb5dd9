/*
 * Three debugging MonoBehaviours for physics contacts and entity lifetimes.
 * PhysicsCollisionListener logs every collision callback on its object. CreationStackTraceUtility
 * subscribes to creation and destruction on every context in Contexts.sharedInstance. For each
 * live entity it keeps a record of the context name, the creation index and a stack trace with the
 * game state appended, and RunEditorQuery looks up one record by context and id. DevContextChecker
 * maps game states to the context names allowed to change in them, and warns once when an entity
 * changes in any other context. Both event-driven components hook in Awake and unhook in
 * OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using Entitas;

namespace PhantomBrigade.Debugging
{
    /// <summary>
    /// Each log line puts the other object's name first and this object's name second; the stay
    /// message repeats for as long as the contact lasts.
    /// </summary>
    public class PhysicsCollisionListener : MonoBehaviour
    {
        private void OnCollisionEnter(Collision other)
        {
            Debug.Log("Collision Enter " + other.gameObject.name + " : " + gameObject.name);
        }

        private void OnCollisionStay(Collision other)
        {
            Debug.Log("Collision Stay " + other.gameObject.name + " : " + gameObject.name);
        }

        private void OnCollisionExit(Collision other)
        {
            Debug.Log("Collision Exit " + other.gameObject.name + " : " + gameObject.name);
        }
    }

    public class CreationStackTraceUtility : MonoBehaviour
    {
        /// <summary>
        /// One record per live entity. It is re-sorted by context name after each addition, and
        /// records leave it only through OnEntityDestroyed.
        /// </summary>
        private readonly List<EntityData> m_entityLog = new List<EntityData>();

        /// <summary>
        /// Query inputs for RunEditorQuery; a record must match both the context name and the
        /// creation index.
        /// </summary>
        private string m_queryContext = "";
        /// <summary>
        /// Result of the last query, or empty when nothing matched.
        /// </summary>
        private string m_stackTrace = "";

        private int m_queryId;

        /// <summary>
        /// Takes the first record matching both query values and copies its trace. When none
        /// matches it clears the result, so a trace from an earlier query does not stay visible.
        /// </summary>
        private void RunEditorQuery()
        {
            var entityData = m_entityLog.Find(ed => ed.context == m_queryContext && ed.id == m_queryId);
            if (entityData == null)
            {
                m_stackTrace = "";
                return;
            }

            m_stackTrace = entityData.stackTrace;
        }

        private void Awake()
        {
            HookIntoEvents();
        }

        private void OnDestroy()
        {
            UnHookEvents();
        }

        /// <summary>
        /// Every context in the shared set is hooked. UnHookEvents removes the same handlers, so
        /// the shared contexts stop calling into this component once it is destroyed.
        /// </summary>
        private void HookIntoEvents()
        {
            // Get all contexts and register for entity created events on each one
            var contextList = Contexts.sharedInstance.allContexts;
            for (int i = 0; i < contextList.Length; i++)
            {
                contextList[i].OnEntityCreated += OnEntityAdded;
                contextList[i].OnEntityDestroyed += OnEntityDestroyed;
            }
        }

        private void UnHookEvents()
        {
            var contextList = Contexts.sharedInstance.allContexts;
            for (int i = 0; i < contextList.Length; i++)
            {
                contextList[i].OnEntityCreated -= OnEntityAdded;
                contextList[i].OnEntityDestroyed -= OnEntityDestroyed;
            }
        }

        /// <summary>
        /// The stack is captured while the creating code is still on it. The current game
        /// controller state is appended, or nothing after "State:" when no state is set.
        /// </summary>
        void OnEntityAdded(IContext context, IEntity entity)
        {
            var gameContext = Contexts.sharedInstance.game;
            string state = "";
            if (gameContext.hasGameControllerStateCurrent)
            {
                state = gameContext.gameControllerStateCurrent.s;
            }

            m_entityLog.Add(new EntityData()
            {
                context = context.contextInfo.name,
                id = entity.creationIndex,
                stackTrace = StackTraceUtility.ExtractStackTrace() + "\nState: " + state
            });

            // The whole list is re-sorted on each creation, so records group by context name.
            // List.Sort is not stable, so order within one context is not kept.
            m_entityLog.Sort((EntityData a, EntityData b) => a.context.CompareTo(b.context));
        }

        void OnEntityDestroyed(IContext context, IEntity entity)
        {
            // Matching on both context name and creation index removes only the record from the
            // context that raised the event.
            m_entityLog.RemoveAll(ed => ed.context == context.contextInfo.name && ed.id == entity.creationIndex);
        }

        private class EntityData
        {
            public string context;
            public int id;
            public string stackTrace;
        }
    }

    public class DevContextChecker : MonoBehaviour
    {
        /// <summary>
        /// Maps a game state name to the context names whose entities may change in that state.
        /// States with no entry are skipped by the check entirely.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> m_allowedContexts = new Dictionary<string, HashSet<string>>();
        public bool m_deactivateOutsideOfEditor = true;
        /// <summary>
        /// Turns on the warning; it is cleared after the first warning, so at most one is printed
        /// until it is set again.
        /// </summary>
        public bool m_reportErrors;

        public void Awake()
        {
            // Defaults to true, so outside the editor it is removed unless the flag is cleared on the component.
            if (m_deactivateOutsideOfEditor && !Application.isEditor)
            {
                // Returning here skips both filling the state table and hooking events.
                Destroy(gameObject);
                return;
            }

            // Main menu, basecrawler and overworld share one list. Combat drops Overworld and
            // OverworldAction and adds Input, AI, Action and Cinematics.
            AddAllowedContexts("mainmenu",
            "Game",
            "Combat",
            "Overworld",
            "OverworldAction",
            "Persistent",
            "Equipment");
            
            AddAllowedContexts("basecrawler",
            "Game",
            "Combat",
            "Overworld",
            "OverworldAction",
            "Persistent",
            "Equipment");

            AddAllowedContexts("overworld",
            "Game",
            "Combat",
            "Overworld",
            "OverworldAction",
            "Persistent",
            "Equipment");

            AddAllowedContexts("combat",
            "Game",
            "Combat",
            "Input",
            "AI",
            "Action",
            "Persistent",
            "Equipment",
            "Cinematics");

            HookIntoEvents();
        }

        private void OnDestroy()
        {
            UnHookEvents();
        }

        private void AddAllowedContexts(string stateName, params string[] allowedContexts)
        {
            // Assigning by key replaces any earlier list for the same state instead of merging
            // with it.
            m_allowedContexts[stateName] = new HashSet<string>(allowedContexts);
        }

        private void HookIntoEvents()
        {
            // Get all contexts and register for entity created events on each one
            var contextList = Contexts.sharedInstance.allContexts;
            for (int i = 0; i < contextList.Length; i++)
            {
                contextList[i].OnEntityCreated += OnContextChanged;
                contextList[i].OnEntityDestroyed += OnContextChanged;
                // Destruction raises both the will-be-destroyed and the destroyed events, so one
                // destroyed entity is checked twice.
                contextList[i].OnEntityWillBeDestroyed += OnContextChanged;
            }
        }

        private void UnHookEvents()
        {
            var contextList = Contexts.sharedInstance.allContexts;
            for (int i = 0; i < contextList.Length; i++)
            {
                contextList[i].OnEntityCreated -= OnContextChanged;
                contextList[i].OnEntityDestroyed -= OnContextChanged;
                contextList[i].OnEntityWillBeDestroyed -= OnContextChanged;
            }
        }

        /// <summary>
        /// Example: in state combat, a new Overworld entity is outside the allowed list. If a push
        /// request to overworld is queued, the change passes because Overworld is in that state's
        /// list; otherwise a warning is logged when reporting is on. With no current state, or a
        /// state missing from the table, nothing is checked.
        /// </summary>
        void OnContextChanged(IContext context, IEntity entity)
        {
            var gameContext = Contexts.sharedInstance.game;
            if (!gameContext.hasGameControllerStateCurrent)
            {
                return;
            }

            var state = gameContext.gameControllerStateCurrent.s;
            if (!m_allowedContexts.TryGetValue(state, out var allowedContext))
            {
                return;
            }

            var contextName = context.contextInfo.name;

            if (!allowedContext.Contains(contextName))
            {
                if (gameContext.hasGameControllerStatePushRequest && m_allowedContexts.TryGetValue(gameContext.gameControllerStatePushRequest.s, out var pushContext) && pushContext.Contains(contextName))
                {
                    // State change is queued to allowed state - can proceed
                }
                else
                {
                    if (m_reportErrors)
                    {
                        Debug.LogWarning($"Entity <color=yellow>#{entity.creationIndex}</color> changed in context <color=yellow>'{contextName}'</color>.  This is forbidden in state <color=yellow>'{state}'</color>");

                        // No need for repeats
                        m_reportErrors = false;
                    }
                }
            }
        }
    }
}
