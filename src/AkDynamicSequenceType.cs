/// <summary>
/// Dynamic sequence transition mode, either sample-accurate (0) or normal transition (1).
/// </summary>
public enum AkDynamicSequenceType
{
    DynamicSequenceType_SampleAccurate = 0,
    DynamicSequenceType_NormalTransition = 1,
}
