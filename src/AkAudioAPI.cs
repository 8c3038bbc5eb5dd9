/// <summary>
/// Bit flags for audio output APIs; Default ORs all three together into 7.
/// </summary>
public enum AkAudioAPI
{
    AkAPI_Wasapi = 1 << 0,
    AkAPI_XAudio2 = 1 << 1,
    AkAPI_DirectSound = 1 << 2,

    AkAPI_Default = AkAPI_DirectSound | AkAPI_Wasapi | AkAPI_XAudio2,
};
