/// <summary>
/// Picks the floor plane axes; Default aliases XZ, so both equal zero.
/// </summary>
public enum AkFloorPlane
{
    AkFloorPlane_XZ = 0,
    AkFloorPlane_XY = 1,
    AkFloorPlane_YZ = 2,
    AkFloorPlane_Default = AkFloorPlane.AkFloorPlane_XZ
}
