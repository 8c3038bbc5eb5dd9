// Stand-in for the Wwise sound engine: every call answers success and plays nothing.
using UnityEngine;

public enum AKRESULT
{
    AK_Success = 1,
}

[System.Flags]
public enum AkCallbackType
{
    AK_MusicSyncUserCue = 0x20000,
}

public class AkMusicSyncCallbackInfo
{
    public int segmentInfo_iCurrentPosition;
    public int segmentInfo_iPreEntryDuration;
    public string userCueName;
}

public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, object in_info);
}

public static class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;

    // Each posted event gets a new playing id, so a caller can tell it from the invalid id 0.
    private static uint lastPlayingId;

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        return ++lastPlayingId;
    }

    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
    {
        return ++lastPlayingId;
    }

    public static AKRESULT PostTrigger(uint in_triggerID, GameObject in_gameObjectID) => AKRESULT.AK_Success;

    public static AKRESULT SetState(string in_pszStateGroup, string in_pszState) => AKRESULT.AK_Success;

    public static AKRESULT SetState(uint in_stateGroup, uint in_state) => AKRESULT.AK_Success;

    public static AKRESULT SetSwitch(uint in_switchGroup, uint in_switchState, GameObject in_gameObjectID) => AKRESULT.AK_Success;

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value) => AKRESULT.AK_Success;

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID) => AKRESULT.AK_Success;

    public static AKRESULT SetRTPCValue(uint in_rtpcID, float in_value) => AKRESULT.AK_Success;

    public static AKRESULT SetRTPCValue(uint in_rtpcID, float in_value, GameObject in_gameObjectID) => AKRESULT.AK_Success;

    // Nothing plays, so no parameter has been driven: the value reads 0 and its scope is left as asked.
    public static AKRESULT GetRTPCValue(uint in_rtpcID, GameObject in_gameObjectID, uint in_playingID, out float out_rValue, ref int io_rValueType)
    {
        out_rValue = 0f;
        return AKRESULT.AK_Success;
    }
}
