/*
 * Parses a string into enum T ignoring case; on failure it logs a warning naming the input and the
 * type, and returns default(T).
 */
using PhantomBrigade.Data;
using System;
using UnityEngine;

public static class UtilityEnum
{
    public static T ParseEnum<T>(string value) where T : struct, IComparable
    {
        if (!Enum.TryParse<T>(value, ignoreCase: true, out T result))
        {
            Debug.LogWarning($"Failed to parse string {value} as enum of type {typeof(T).Name}, returning default value of {default(T)}");
            return default;
        }
        return result;
    }
}
