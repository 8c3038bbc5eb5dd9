/// <summary>
/// Scopes for reading an RTPC value, from default to unavailable, numbered zero to four.
/// </summary>
public enum AkQueryRTPCValue
{
    RTPCValue_Default = 0,
    RTPCValue_Global = 1,
    RTPCValue_GameObject = 2,
    RTPCValue_PlayingID = 3,
    RTPCValue_Unavailable = 4,
}
