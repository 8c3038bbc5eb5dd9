/// <summary>
/// Channel configuration kinds: anonymous, standard layout or ambisonic, numbered zero to two.
/// </summary>
public enum AkChannelConfigType
{
    AK_ChannelConfigType_Anonymous = 0,
    AK_ChannelConfigType_Standard = 1,
    AK_ChannelConfigType_Ambisonic = 2
};
