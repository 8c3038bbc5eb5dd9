/// <summary>
/// Panning rule for speaker (0) or headphone (1) output.
/// </summary>
public enum AkPanningRule
{
    AkPanningRule_Speakers = 0,
    AkPanningRule_Headphones = 1
}
