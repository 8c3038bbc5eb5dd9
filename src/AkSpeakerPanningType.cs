/// <summary>
/// Speaker panning, either direct speaker assignment (0) or balance-fade-height (1).
/// </summary>
public enum AkSpeakerPanningType
{
    AK_DirectSpeakerAssignment = 0,
    AK_BalanceFadeHeight = 1
}
