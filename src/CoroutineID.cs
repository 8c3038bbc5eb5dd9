/*
 * Coroutine key constants for state entry and exit, each equal to its own name.
 */
using Entitas;

public static class CoroutineID
{
    public const string stateEntry = "stateEntry";
    public const string stateExit = "stateExit";
}
