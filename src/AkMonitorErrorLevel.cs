/// <summary>
/// Error level flags; All adds Message 1 and Error 2 into 3.
/// </summary>
public enum AkMonitorErrorLevel
{
    ErrorLevel_Message = 1,
    ErrorLevel_Error = 1 << 1,
    ErrorLevel_All = ErrorLevel_Error + ErrorLevel_Message
}
