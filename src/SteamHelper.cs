/*
 * Wraps Steamworks.NET in static calls. InitSteam runs once per session: it quits on load or init
 * failure, or when Steam asks to relaunch. On success it records subscribed workshop items and
 * passes the install folder and app ID to the data path helper. Callback, warning-hook and
 * shutdown calls return early until init has succeeded. Achievement and stat calls go straight to
 * Steam user stats and are stored immediately.
 */
using System.Text;
using UnityEngine;
using PhantomBrigade.Data;
using Steamworks;
using PhantomBrigade;

public class SteamHelper 
{
  protected static SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

  protected static bool isSteamInitialized = false;
  protected static bool isSteamEverInitialized = false;

  private static SteamHelper _ins = null;
  /// <summary>
  /// Created lazily on first access; the static methods use no instance state.
  /// </summary>
  public static SteamHelper ins
  {
    get
    {
      if (_ins == null)
      {
        _ins = new SteamHelper();
      }
      return _ins;
    }
  }

  private static AppId_t steamAppID = new AppId_t(0);

  private static uint subscriptionCount = 0;
  private const int subscriptionLimit = 1000;
  /// <summary>
  /// Receives up to subscriptionLimit workshop item IDs; subscriptionCount holds how many were
  /// returned.
  /// </summary>
  private static PublishedFileId_t[] subscriptionIDs = new PublishedFileId_t[subscriptionLimit];

  /// <summary>
  /// The guard only throws after a successful init; failed attempts leave the flag false. The
  /// Packsize and DLL checks only log errors.
  /// </summary>
  public static void InitSteam()
  {
    if (isSteamEverInitialized)
    {
      throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
    }

    if (!Packsize.Test())
    {
      Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
    }

    if (!DllCheck.Test())
    {
      Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
    }

    try
    {
      // When Steam reports that the game must be relaunched through it, the app quits and Steam
      // starts it again.
      if (SteamAPI.RestartAppIfNecessary(steamAppID))
      {
        Debug.Log("[Steamworks.NET] Shutting down because RestartAppIfNecessary returned true. Steam will restart the application.");
        Application.Quit();
        return;
      }
    }
    catch (System.DllNotFoundException e)
    {
      Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e);
      Application.Quit();
      return;
    }

    isSteamInitialized = SteamAPI.Init();

    if (!isSteamInitialized)
    {
      Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.");
      Application.Quit();
      return;
    }

    isSteamEverInitialized = true;

    subscriptionCount = SteamUGC.GetSubscribedItems(subscriptionIDs, subscriptionLimit);
    // The install folder is read with a buffer size of subscriptionLimit.
    SteamApps.GetAppInstallDir(steamAppID, out string folder, subscriptionLimit);
    Debug.Log($"Steam | Initialized | App ID: {steamAppID} Detected item subscriptions: {subscriptionCount} | Install folder path: {folder}");
    DataPathHelper.UpdatePathsFromSteam(folder, steamAppID.m_AppId);
  }

  public static void RunCallbacks()
  {
    if (!isSteamEverInitialized)
    {
      return;
    }

    SteamAPI.RunCallbacks();
  }

  public static void OnEnableSteam()
  {
    if (!isSteamEverInitialized)
    {
      return;
    }

    // Installed once. Keeping the delegate in a static field stops it being garbage-collected
    // while native code holds it.
    if (m_SteamAPIWarningMessageHook == null)
    {
      m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
      SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
    }
  }

  public static void Shutdown()
  {
    if (!isSteamEverInitialized)
    {
      return;
    }

    SteamAPI.Shutdown();
  }

  protected static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
  {
    Debug.LogWarning(pchDebugText);
  }

  /// <summary>
  /// Runs when play mode starts, before scenes load, so the once-per-session guard begins cleared.
  /// </summary>
  [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
  private static void InitOnPlayMode()
  {
    isSteamEverInitialized = false;
  }

  public static void UnlockAchievement(string achievement)
  {
    SteamUserStats.SetAchievement(achievement);
    SteamUserStats.StoreStats();
  }

  /// <summary>
  /// Example: a stored value of 5 and an amount of 3 writes back 8.
  /// </summary>
  public static void UpdateStats(string statName, int amount)
  {
    // The passed amount is added to the stored stat.
    SteamUserStats.GetStat(statName, out int current);
    amount += current;
    SteamUserStats.SetStat(statName, amount);
    SteamUserStats.StoreStats();
  }
}
