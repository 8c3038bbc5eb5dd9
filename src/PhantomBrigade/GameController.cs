/*
 * Runs the game's Entitas system groups through a stack of named states, with one controller
 * instance reachable statically. The constructor registers every state by name, and Initialize
 * then pushes game, gameLate and mainmenu. Each frame, OnUpdate first applies push or pop requests
 * found on the game context. Every update pass runs the top state plus lower states flagged to
 * stay active, either before or after it. Pushing exits the old top and initializes and enters the
 * new one; popping exits and tears down states until a target is on top, and the top state's name
 * is mirrored into the game context.
 */
using System;
using System.Collections.Generic;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.AI.Systems;
using PhantomBrigade.BaseCrawler.Systems;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Debugging;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Mods;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;

namespace PhantomBrigade
{
    public sealed class GameController
    {
        /// <summary>
        /// Set by the first constructor call only; a later controller logs a warning and stays
        /// unregistered and empty.
        /// </summary>
        private static GameController instance;
        
        // Static method to return the instance
        public static GameController GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Every registered state by name, whether or not it is on the stack; reactive-system
        /// toggling walks this, not the stack.
        /// </summary>
        public readonly Dictionary<string, GameControllerState> m_stateDict = new Dictionary<string, GameControllerState>();
        /// <summary>
        /// Index 0 is the bottom and the last entry is the top; a state appears at most once
        /// because PushState skips states already present.
        /// </summary>
        public readonly List<GameControllerState> m_stateStack = new List<GameControllerState>();

        /// <summary>
        /// A named bundle of Systems that is initialized, enabled, updated and torn down together,
        /// plus two flags deciding whether it still runs when not on top.
        /// </summary>
        public sealed class GameControllerState
        {
            public string Name { get; private set; }
            public readonly List<Systems> m_systems = new List<Systems>();
            
            // Active even when another state is on top, e.g., the bulk of anything that's gameplay and not UI
            public bool AlwaysActiveInStack { get; private set; } = false;
            // Active when it's not at the top with a "higher priority", e.g., UI processing after most UI but before the rest
            public bool AlwaysActiveAfterStack { get; private set; } = false;

            public GameControllerState(string p_name)
            {
                Name = p_name;
            }
            
            public GameControllerState AddSystems(Systems p_systems)
            {
                m_systems.Add(p_systems);
                return this;
            }
            
            /// <summary>
            /// Matches the exact runtime type, so a subclass of T is not found; returns the first
            /// match or null.
            /// </summary>
            public Systems GetSystems<T>() where T : Systems
            {
                Type systemsType = typeof(T);
                
                if (m_systems == null)
                    return null;
                
                foreach (var system in m_systems)
                    if (system.GetType() == systemsType)
                        return system;

                return null;
            }

            public GameControllerState SetAlwaysActiveInStack(bool p_alwaysActiveInStack)
            {
                AlwaysActiveInStack = p_alwaysActiveInStack;
                return this;
            }
            
            public GameControllerState SetAlwaysActiveAfterStack(bool p_alwaysActiveAfterStack)
            {
                AlwaysActiveAfterStack = p_alwaysActiveAfterStack;
                return this;
            }

            public void Initialize()
            {
                foreach (var system in m_systems)
                {
                    system.Initialize();
                }
            }

            public void OnFixedUpdate()
            {
                foreach (var system in m_systems)
                {
                    system.FixedExecute();
                }
            }

            /// <summary>
            /// All late passes finish before any Cleanup runs, so no system's cleanup happens ahead
            /// of another system's late pass in the same state.
            /// </summary>
            public void OnLateUpdate()
            {
                foreach (var system in m_systems)
                {
                    system.LateExecute();
                }

                foreach (var system in m_systems)
                {
                    system.Cleanup();
                }
            }

            public void OnUpdate()
            {
                foreach (var system in m_systems)
                {
                    system.Execute();
                }
            }

            public void OnTeardown()
            {
                foreach (var system in m_systems)
                {
                    system.TearDown();
                }
            }

            public void DeactivateReactiveSystems()
            {
                foreach (var system in m_systems)
                {
                    system.DeactivateReactiveSystems();
                }
            }

            public void ActivateReactiveSystems()
            {
                foreach (var system in m_systems)
                {
                    system.ActivateReactiveSystems();
                }
            }

            /// <summary>
            /// Called each time the state becomes top, whether newly pushed or uncovered by a pop.
            /// </summary>
            public void OnStateEnter()
            {
                Debug.Log($"Enabling state {Name}");

                foreach (var system in m_systems)
                {
                    system.Enable();
                }
            }
            
            /// <summary>
            /// Called when another state is pushed over this one or when it is popped off the top;
            /// covered states are not exited again when popped through.
            /// </summary>
            public void OnStateExit()
            {
                Debug.Log($"Disabling state {Name}");
                
                foreach (var system in m_systems)
                {
                    system.Disable();
                }
            }
        }

        #region Constructor
        /// <summary>
        /// Registers all six states but pushes none, so Initialize must run before any update does
        /// work.
        /// </summary>
        public GameController(Contexts contexts)
        {
            if (instance != null)
            {
                Debug.LogWarning("Only one Game Controller may exist at a time");
                return;
            }
            
            instance = this;

            // Always active systems - game and game late only, and never leaves the bottom of the stack
            AddState(new GameControllerState("game")).AddSystems(new GameSystems(contexts))
                .AddSystems(new PhantomBrigade.Equipment.Systems.EquipmentSystems(contexts))
                .AddSystems(new PhantomBrigade.Persistent.Systems.PersistentSystems(contexts)).SetAlwaysActiveInStack(true);
            // Flagged to run after the top state in every pass, so these systems see what the top
            // state did in that frame.
            AddState(new GameControllerState("gameLate")).AddSystems(new OverworldSystemsPermanent(contexts))
                .AddSystems(new PhantomBrigade.Combat.Systems.CombatSystemsPermanent(contexts)).SetAlwaysActiveAfterStack(true);

            // Exclusive, always one at a time systems on top of the permanent ones
            AddState(new GameControllerState("mainmenu")).AddSystems(new PhantomBrigade.MainMenu.Systems.MainMenuSystems(contexts));
            // The remaining states have neither flag, so each runs only while it is on top.
            AddState(new GameControllerState("overworld")).AddSystems(new OverworldSystems(contexts));
            AddState(new GameControllerState("basecrawler")).AddSystems(new BaseCrawlerSystems(contexts));
            AddState(new GameControllerState("combat")).AddSystems(new CombatSystems(contexts));
        }

        /// <summary>
        /// On a duplicate name the first registration is kept and the argument is still returned,
        /// so systems chained onto it never reach the dictionary.
        /// </summary>
        private GameControllerState AddState(GameControllerState p_state)
        {
            if (m_stateDict.ContainsKey(p_state.Name))
            {
                Debug.LogWarning($"Duplicate GameControllerState - '{p_state.Name}'");
                return p_state;
            }

            m_stateDict.Add(p_state.Name, p_state);
            return p_state;
        }
        #endregion
        
        /// <summary>
        /// Null when the stack is empty.
        /// </summary>
        public GameControllerState TopState => m_stateStack.Count > 0 ? m_stateStack[m_stateStack.Count - 1] : null;
        
        #region State Modification
        /// <summary>
        /// Unknown names and states already anywhere in the stack are ignored. The old top is
        /// exited but stays on the stack without teardown, and the new state is initialized on
        /// every push, not just its first.
        /// </summary>
        private void PushState(string p_stateName)
        {
            if (!m_stateDict.TryGetValue(p_stateName, out var state))
            {
                Debug.LogWarning($"Attempting to push invalid GameControllerState - '{p_stateName}'");
                return;
            }
            
            // Ignore request if same state is in stack
            if(m_stateStack.Contains(state))
                return;

            GameControllerState topState = TopState;

            if (topState != null)
            {
                topState.OnStateExit();
            }

            m_stateStack.Add(state);
            // The context is updated before Initialize and Enable, so the new state's systems
            // already see their own name as current.
            Contexts.sharedInstance.game.ReplaceGameControllerStateCurrent(state.Name);
            state.Initialize();
            state.OnStateEnter();
        }
    
        /// <summary>
        /// An empty name pops only the top state; any other name pops until that state is on top.
        /// With game, gameLate, mainmenu, overworld and target gameLate, overworld is exited and
        /// torn down, mainmenu is torn down, then gameLate is entered.
        /// </summary>
        private void PopUntilState(string stateName)
        {
            if (m_stateStack.Count <= 0)
            {
                Debug.LogWarning("Attempting to pop empty GameControllerState stack");
                return;
            }

            var currentState = TopState;
            if (currentState.Name == stateName)
            {
                Debug.LogWarning($"Failed to pop stack to state {stateName} as it's already the current state");
                return;
            }
            
            // An empty name needs no match, so the search only matters for a named target.
            bool flagFoundState = stateName.Length == 0;
            foreach (var state in m_stateStack)
            {
                if (state.Name == stateName)
                {
                    flagFoundState = true;
                    break;
                }
            }
    
            if (!flagFoundState)
            {
                Debug.LogWarning($"Failed to find state {stateName} in the current GameControllerState stack, can't pop to reach it");
                return;
            }

            // Deactivate reactive systems in currently active state
            DeactivateReactiveSystemsSelective();

            Debug.Log($"Popping game controller state '{currentState.Name}'");
    
            currentState.OnStateExit();
            currentState.OnTeardown();
            
            m_stateStack.RemoveAt(m_stateStack.Count - 1);
            
            if (stateName.Length > 0)
            {
                while (TopState != null && TopState.Name != stateName)
                {
                    // Covered states were already exited when something was pushed over them, so
                    // they only get teardown here.
                    TopState.OnTeardown();
                    m_stateStack.RemoveAt(m_stateStack.Count - 1);
                }
            }

            // Reactivates reactive systems of every registered state, including those not on the
            // stack.
            ActivateReactiveSystemsAll();
            currentState = TopState;
            if (currentState != null)
            {
                Contexts.sharedInstance.game.ReplaceGameControllerStateCurrent(currentState.Name);
                currentState.OnStateEnter();
            }
            else
            {
                // An empty stack leaves no current-state component at all.
                Contexts.sharedInstance.game.RemoveGameControllerStateCurrent();
            }
        }
        
        // -1 if not in stack, 0 if top, 1 if 1 step away from the top, etc.
        public int GetStateStackDepth(string stateName)
        {
            for (int i = 0; i < m_stateStack.Count; i++)
            {
                if (m_stateStack[m_stateStack.Count - 1 - i].Name == stateName)
                    return i;
            }
            return -1;
        }
        
        /// <summary>
        /// Applies pending requests now instead of at the start of the next OnUpdate; needs a
        /// constructed instance.
        /// </summary>
        public static void ProcessRequestsImmediately()
        {
            instance.ProcessRequests();
        }
        
        /// <summary>
        /// Pop is handled before push, so a pop and a push set in the same frame replace the top:
        /// with game, gameLate, mainmenu, popping "" and pushing overworld leaves game, gameLate,
        /// overworld.
        /// </summary>
        private void ProcessRequests()
        {
            GameContext game = Contexts.sharedInstance.game;
            
            if (game.hasGameControllerStatePopRequest)
            {
                string stateName = game.gameControllerStatePopRequest.s;
                game.RemoveGameControllerStatePopRequest();
                
                if (stateName.Length > 0)
                {
                    int depth = GetStateStackDepth(stateName);
                    
                    // Depth 0 means already on top and -1 means absent; neither can be popped to.
                    if (depth <= 0)
                    {
                        Debug.LogWarning($"Pop until '{stateName}' request ignored.  State is either on top of stack or not in stack at all.");
                    }
                    else
                    {
                        PopUntilState(stateName);
                    }
                }
                else
                {
                    PopUntilState("");
                }
            }

            if (game.hasGameControllerStatePushRequest)
            {
                PushState(game.gameControllerStatePushRequest.s);
                // The request is cleared even if PushState ignored it, so an invalid push is not
                // retried.
                game.RemoveGameControllerStatePushRequest();
            }
        }
        #endregion
        
        #region Mono-Based Methods
        /// <summary>
        /// Push order defines the stack from bottom to top, leaving mainmenu on top; each push
        /// exits the state before it.
        /// </summary>
        public void Initialize()
        {
            PushState("game");
            PushState("gameLate");
            PushState("mainmenu");
        }

        /// <summary>
        /// Runs states below the top that are flagged in-stack, then the top, then those below it
        /// flagged after-stack; with game, gameLate, overworld the order is game, overworld,
        /// gameLate. A flagged state that is itself on top runs once, as the top.
        /// </summary>
        public void OnFixedUpdate()
        {
            if (m_stateStack.Count <= 0)
                return;

            for (int i = 0; i < m_stateStack.Count - 1; i++)
            {
                GameControllerState state = m_stateStack[i];
                if (state.AlwaysActiveInStack)
                    state.OnFixedUpdate();
            }

            m_stateStack[m_stateStack.Count - 1].OnFixedUpdate();

            for (int i = 0; i < m_stateStack.Count - 1; i++)
            {
                GameControllerState state = m_stateStack[i];
                if (state.AlwaysActiveAfterStack)
                    state.OnFixedUpdate();
            }
        }

        public void OnLateUpdate()
        {
            if (m_stateStack.Count <= 0)
                return;
            
            for (int i = 0; i < m_stateStack.Count - 1; i++)
            {
                GameControllerState state = m_stateStack[i];
                if (state.AlwaysActiveInStack)
                    state.OnLateUpdate();
            }

            m_stateStack[m_stateStack.Count - 1].OnLateUpdate();

            for (int i = 0; i < m_stateStack.Count - 1; i++)
            {
                GameControllerState state = m_stateStack[i];
                if (state.AlwaysActiveAfterStack)
                    state.OnLateUpdate();
            }
        }
        
        /// <summary>
        /// Requests are applied first, so a push or pop takes effect in this same frame's update.
        /// </summary>
        public void OnUpdate()
        {
            ProcessRequests();
            
            if (m_stateStack.Count <= 0)
                return;
            
            for (int i = 0; i < m_stateStack.Count - 1; i++)
            {
                GameControllerState state = m_stateStack[i];
                if (state.AlwaysActiveInStack) 
                    state.OnUpdate();
            }

            m_stateStack[m_stateStack.Count - 1].OnUpdate();

            for (int i = 0; i < m_stateStack.Count - 1; i++)
            {
                GameControllerState state = m_stateStack[i];
                if (state.AlwaysActiveAfterStack) 
                    state.OnUpdate();
            }
        }

        public void OnTeardown()
        {
        }
        #endregion

        /// <summary>
        /// Walks all registered states, not only the stack.
        /// </summary>
        private void DeactivateReactiveSystemsAll()
        {
            foreach (var state in m_stateDict.Values)
            {
                state.DeactivateReactiveSystems();
            }
        }
        
        private void ActivateReactiveSystemsAll()
        {
            foreach (var state in m_stateDict.Values)
            {
                state.ActivateReactiveSystems();
            }
        }

        /// <summary>
        /// Leaves the flagged permanent states' reactive systems running.
        /// </summary>
        private void DeactivateReactiveSystemsSelective()
        {
            foreach (var state in m_stateDict.Values)
            {
                if (!state.AlwaysActiveInStack && !state.AlwaysActiveAfterStack)
                {
                    state.DeactivateReactiveSystems();
                }
            }
        }
        
        /// <summary>
        /// Covers flagged states below the top plus the top itself, leaving unflagged covered
        /// states inactive.
        /// </summary>
        private void ActivateReactiveSystemsSelective()
        {
            if (m_stateStack.Count <= 0)
                return;
            
            for (int i = 0; i < m_stateStack.Count - 1; i++)
            {
                GameControllerState state = m_stateStack[i];
                if (state.AlwaysActiveInStack || state.AlwaysActiveAfterStack)
                {
                    state.ActivateReactiveSystems();
                }
            }
            
            m_stateStack[m_stateStack.Count - 1].ActivateReactiveSystems();
        }
    }
}
