/// <summary>
/// Channel ordering choice, either standard (0) or run-time (1).
/// </summary>
public enum AkChannelOrdering
{
    ChannelOrdering_Standard = 0,		///< Standard ordering
    ChannelOrdering_RunTime = 1
};
