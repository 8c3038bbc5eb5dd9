using UnityEngine;

/// <summary>
/// Frame time for effects that follow game time: it stretches with the time scale and stops
/// while the game is paused.
/// </summary>
public static class SwitchedTime
{
    public static float deltaTime => Time.deltaTime;
}
