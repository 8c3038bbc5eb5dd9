/// <summary>
/// Holds the shadow and time-of-day settings that the active scene's cameras follow; each game
/// state sets its own shadow distance when it starts.
/// </summary>
public static class UtilityCameraLinker
{
    public static float shadowDistance { get; private set; }
    public static float shadowOffset { get; private set; }
    public static bool night { get; private set; }

    public static void OnShadowDistanceChange(float distance, float offset)
    {
        shadowDistance = distance;
        shadowOffset = offset;
    }

    public static void OnNightfall(bool isNight)
    {
        night = isNight;
    }
}
