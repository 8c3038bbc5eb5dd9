public enum AkActionOnEventType
{
    /// <summary>
    /// Values 0 to 4 are sequential choices, not flags, so never combine them.
    /// </summary>
    AkActionOnEventType_Stop		= 0,	///< Stop
    AkActionOnEventType_Pause		= 1,	///< Pause
    AkActionOnEventType_Resume		= 2,	///< Resume
    AkActionOnEventType_Break       = 3,	///< Break
    AkActionOnEventType_ReleaseEnvelope = 4	///< Release envelope
}
