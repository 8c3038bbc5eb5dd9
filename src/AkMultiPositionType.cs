/// <summary>
/// Multi-position modes: single source, multiple sources or multiple directions, zero to two.
/// </summary>
public enum AkMultiPositionType
{
    MultiPositionType_SingleSource = 0,
    MultiPositionType_MultiSources = 1,
    MultiPositionType_MultiDirections = 2,
}
