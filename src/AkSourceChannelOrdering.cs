public enum AkSourceChannelOrdering
{
    /// <summary>
    /// Standard is zero, so default-initialized fields use standard source ordering.
    /// </summary>
    SourceChannelOrdering_Standard = 0,	///< Standard ordering
    SourceChannelOrdering_Film = 1,		///< Film Ordering
    SourceChannelOrdering_FuMa = 2			///< FuMa Ordering
};
