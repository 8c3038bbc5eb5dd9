// Stand-in for the platform service's client API: a signed-in client with no workshop subscriptions; stats and achievements kept in memory; nothing owned beyond the application itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public override string ToString() => m_AppId.ToString();
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value)
        {
            m_PublishedFileId = value;
        }

        public override string ToString() => m_PublishedFileId.ToString();
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    /// <summary>Checks that the managed and native halves match; there is no native half here.</summary>
    public static class Packsize
    {
        public static bool Test() => true;
    }

    public static class DllCheck
    {
        public static bool Test() => true;
    }

    public static class SteamAPI
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>True would mean the platform must relaunch the application; it is already running as itself.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;

        public static bool Init()
        {
            IsInitialized = true;
            return true;
        }

        /// <summary>Delivers pending callbacks; no request here ever leaves one pending.</summary>
        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public static class SteamClient
    {
        internal static SteamAPIWarningMessageHook_t warningMessageHook;

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
            warningMessageHook = pFunction;
        }
    }

    public static class SteamUGC
    {
        /// <summary>Fills the array with the subscribed workshop items and returns their count: there are none.</summary>
        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) => 0;
    }

    public static class SteamApps
    {
        /// <summary>The folder the application runs from, cut to the buffer size; returns the length written.</summary>
        public static uint GetAppInstallDir(AppId_t appID, out string pchFolder, uint cchFolderBufferSize)
        {
            string folder = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
            if (cchFolderBufferSize > 0 && folder.Length >= cchFolderBufferSize)
                folder = folder.Substring(0, (int)cchFolderBufferSize - 1);
            pchFolder = folder;
            return (uint)folder.Length;
        }
    }

    /// <summary>Stats and achievements of the signed-in user, kept in memory for the session.</summary>
    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        private static readonly HashSet<string> achievements = new HashSet<string>();

        public static bool SetAchievement(string pchName)
        {
            if (string.IsNullOrEmpty(pchName))
                return false;
            if (achievements.Add(pchName))
                UnityEngine.Debug.Log($"Steam | Achievement unlocked, kept in memory: {pchName}");
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            if (pchName == null)
            {
                pData = 0;
                return false;
            }
            stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (string.IsNullOrEmpty(pchName))
                return false;
            stats[pchName] = nData;
            return true;
        }

        /// <summary>Sends changed stats to the service; they are kept in memory only, so this succeeds at once.</summary>
        public static bool StoreStats() => SteamAPI.IsInitialized;
    }
}
