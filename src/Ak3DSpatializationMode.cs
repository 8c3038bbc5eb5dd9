/// <summary>
/// Spatialization levels, from none through position only to position with orientation.
/// </summary>
public enum Ak3DSpatializationMode
{
    AK_SpatializationMode_None = 0,
    AK_SpatializationMode_PositionOnly = 1,
    AK_SpatializationMode_PositionAndOrientation = 2,
}
