/// <summary>
/// Bit flags for audio device states; All ORs the four together into 15, so a mask can select any
/// mix.
/// </summary>
public enum AkAudioDeviceState
{
    AkDeviceState_Active = 1 << 0,
    AkDeviceState_Disabled = 1 << 1,
    AkDeviceState_NotPresent = 1 << 2,
    AkDeviceState_Unplugged = 1 << 3,
    AkDeviceState_All = AkDeviceState_Active | AkDeviceState_Disabled | AkDeviceState_NotPresent | AkDeviceState_Unplugged
};
