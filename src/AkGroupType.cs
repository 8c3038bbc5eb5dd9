/// <summary>
/// Tells switch groups (0) apart from state groups (1).
/// </summary>
public enum AkGroupType
{
    AkGroupType_Switch = 0,
    AkGroupType_State = 1,
}
