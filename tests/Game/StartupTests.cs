using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    // The start loads mods and data and runs every frame phase over shared static state, so the
    // collection runs alone.
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection { }

    [Collection("Game")]
    public class StartupTests
    {
        // Errors and exceptions logged on the thread that wakes the game and steps its frames.
        private static readonly List<string> faults = new List<string>();
        private static int stepThread;
        private static readonly Lazy<GameObject> heartbeat = new Lazy<GameObject>(() =>
        {
            // The game turns logging off unless the debug settings ask for it.
            string settings = Path.Combine(Application.dataPath, "Configs", "Data", "Settings");
            Directory.CreateDirectory(settings);
            File.WriteAllText(Path.Combine(settings, "debug.yaml"), "log: true\n");
            DataLinker<DataContainerSettingsDebug>.LoadData();
            // The sessions counted by earlier runs.
            PlayerPrefs.SetInt("sessionID", 41);
            Application.logMessageReceivedThreaded += (message, stack, type) =>
            {
                if (type != LogType.Log && type != LogType.Warning && Environment.CurrentManagedThreadId == stepThread)
                    lock (faults) faults.Add(message + "\n" + stack);
            };
            // As the engine starts: the load hooks, then the scene's entry point and the behaviour
            // that forwards late updates to it.
            var assembly = typeof(Heartbeat).Assembly;
            foreach (var load in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                PlayerLoopRunner.RunInitializeOnLoadMethods(assembly, load);
            var go = new GameObject("Heartbeat");
            go.AddComponent<Heartbeat>();
            go.AddComponent<HeartbeatLateUpdate>();
            PlayerLoopRunner.RunInitializeOnLoadMethods(assembly, RuntimeInitializeLoadType.AfterSceneLoad);
            return go;
        });

        // Steps frames with the game's object active; between tests it sleeps, so frames that
        // other tests step do not run the game.
        private static void Frames(int count)
        {
            stepThread = Environment.CurrentManagedThreadId;
            heartbeat.Value.SetActive(true);
            for (int i = 0; i < count; i++)
                PlayerLoopRunner.Step(0.02f);
            stepThread = 0;
            heartbeat.Value.SetActive(false);
        }

        private static string[] Stack() => GameController.GetInstance().m_stateStack.ConvertAll(s => s.Name).ToArray();

        [Fact]
        public void GameStartsIntoMainMenuOverItsPermanentStatesAndRunsFrames()
        {
            Frames(3);
            Assert.Equal(new[] { "game", "gameLate", "mainmenu" }, Stack());
            Assert.True(IDUtility.IsGameState("mainmenu"));

            // The late update, sent to the forwarding behaviour, runs the cleanup of the permanent states.
            var entity = Contexts.sharedInstance.game.CreateEntity();
            entity.isDestroyed = true;
            Frames(1);
            Assert.False(entity.isEnabled);
            Assert.Empty(faults);
        }

        [Fact]
        public void RequestsForTheTopStateAStateNotInTheStackOrAnUnknownStateAreRefused()
        {
            Frames(1);
            var game = Contexts.sharedInstance.game;
            game.ReplaceGameControllerStatePopRequest("mainmenu");
            Frames(1);
            game.ReplaceGameControllerStatePopRequest("combat");
            game.ReplaceGameControllerStatePushRequest("game");
            Frames(1);
            game.ReplaceGameControllerStatePushRequest("credits");
            Frames(1);
            Assert.Equal(new[] { "game", "gameLate", "mainmenu" }, Stack());
            Assert.False(game.hasGameControllerStatePopRequest || game.hasGameControllerStatePushRequest);
            Assert.Equal("mainmenu", game.gameControllerStateCurrent.s);
            Assert.Empty(faults);
        }

        [Fact]
        public void APopRequestPopsDownToTheNamedStateAndAPushPutsAStateBackOnTop()
        {
            Frames(1);
            var game = Contexts.sharedInstance.game;
            game.ReplaceGameControllerStatePopRequest("gameLate");
            Frames(1);
            Assert.Equal(new[] { "game", "gameLate" }, Stack());
            Assert.True(IDUtility.IsGameState("gameLate"));

            game.ReplaceGameControllerStatePushRequest("mainmenu");
            Frames(2);
            Assert.Equal(new[] { "game", "gameLate", "mainmenu" }, Stack());
            Assert.True(IDUtility.IsGameState("mainmenu"));
            Assert.Empty(faults);
        }

        [Fact]
        public void EachStartCountsOneMoreSessionThanTheRunsBefore()
        {
            Frames(1);
            Assert.Equal(42, PlayerPrefs.GetInt("sessionID"));
        }
    }
}
