/// <summary>
/// Connection kinds: direct, game-defined send or user-defined send, numbered zero to two.
/// </summary>
public enum AkConnectionType
{
    ConnectionType_Direct = 0,
    ConnectionType_GameDefSend = 1,
    ConnectionType_UserDefSend = 2,
}
