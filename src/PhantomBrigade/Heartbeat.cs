/*
 * Unity entry point that boots the game and drives the GameController. Awake sets up Steam,
 * logging, invariant culture, localization, YAML and mods, bumps a stored session counter, keeps
 * this object across scene loads and creates the controller once. Start pushes the initial states
 * and applies player settings one frame later. Update and FixedUpdate forward to the controller,
 * while late updates come through the static OnLateUpdate.
 */
using System.Globalization;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Debugging;
using PhantomBrigade.Mods;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;

namespace PhantomBrigade
{
    public sealed class Heartbeat : MonoBehaviour
    {
        private static GameController _gameController;

        private void Awake()
        {
            SteamHelper.InitSteam();

            if (!DataShortcuts.debug.log)
            {
                Debug.LogWarning("Disabling logging due to debug.yaml setting. Only use this to get some performance during sessions where performance is critical, e.g. trailer recordings.");
                Debug.unityLogger.logEnabled = false;
            }

            // Makes number and date formatting and parsing on every thread independent of the
            // player's system locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

            DataManagerText.RefreshLocalizationListBuiltin();
            UtilitiesYAML.RebuildTagMappings();
            UtilitiesYAML.RebuildDeserializer();
            ModManager.LoadEverything(true);
            
            // Session id for optional analytics, incremented whenever app is opened, a bit more robust than using timestamps because they may not match up to local pcs
            const string keySessionID = "sessionID";
            // A negative stored value is clamped to 0, so the first launch gets 1 and a stored 5
            // becomes 6.
            int sessionID = PlayerPrefs.HasKey(keySessionID) ? Mathf.Max(0, PlayerPrefs.GetInt(keySessionID)) : 0;
            sessionID += 1;
            PlayerPrefs.SetInt(keySessionID, sessionID);
            Debug.LogWarning($"Starting the game... | HW: {SystemInfo.deviceUniqueIdentifier} | SID: {sessionID}");

            DontDestroyOnLoad(gameObject);

            Contexts c = Contexts.sharedInstance;
            c.SubscribeToId();
            
            AnalyticsWrapper.GameStart();
            AnalyticsWrapper.GameHardwareDetected();

            if (GarbageCollector.isIncremental)
            {
                Debug.Log("Garbage Collector is running in incremental mode");
            }

            // The static field survives across Heartbeat instances, so a second one reuses the
            // existing controller.
            if (_gameController == null)
                _gameController = new GameController(c);
        }
        
        private void OnApplicationQuit()
        {
            // Campaign exit is raised on quit only when the game state is not mainmenu.
            if (!IDUtility.IsGameState("mainmenu"))
                GameEventUtility.OnEventGeneral(GameEventGeneral.CampaignExit);

            AnalyticsWrapper.GameExit();
        }

        /// <summary>
        /// This is not a Unity message name, so it runs only when called from elsewhere; the null
        /// check covers calls made before Awake.
        /// </summary>
        public static void OnLateUpdate()
        {
            _gameController?.OnLateUpdate();
        }

        private void Start()
        {
            // Start runs after all Awake calls, so the controller exists before the first state
            // push. The player's settings are read and applied on the next frame, once every
            // object, the views included, has started.
            Co.DelayFrames(1, () =>
            {
                SettingUtility.ApplyEverything();
                AnalyticsWrapper.GameSettingsApplied();
            });
            _gameController.Initialize();
        }

        private void Update()
        {
            SteamHelper.RunCallbacks();
            _gameController.OnUpdate();
        }
        
        private void FixedUpdate()
        {
            _gameController.OnFixedUpdate();
        }
        
        private void OnEnable()
        {
            SteamHelper.OnEnableSteam();
        }
        
        private void OnDestroy()
        {
            SteamHelper.Shutdown();

            _gameController.OnTeardown();
        }
    }
}
