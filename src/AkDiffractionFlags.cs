/// <summary>
/// Diffraction option bits that combine by OR; the default sets values 1, 2 and 8, so it equals 11,
/// and bit value 4 has no name.
/// </summary>
public enum AkDiffractionFlags
{
    DiffractionFlags_UseBuiltInParam = 1 << 0,
    DiffractionFlags_UseObstruction = 1 << 1,
    DiffractionFlags_CalcEmitterVirtualPosition = 1 << 3,
    DefaultDiffractionFlags = AkDiffractionFlags.DiffractionFlags_UseBuiltInParam | AkDiffractionFlags.DiffractionFlags_UseObstruction | AkDiffractionFlags.DiffractionFlags_CalcEmitterVirtualPosition
}
