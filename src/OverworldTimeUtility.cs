/*
 * Formats a duration given in hours as an hours:minutes string with at least two digits each,
 * rounded to the nearest minute. With wrapHours the hour count wraps at 24; otherwise it can
 * exceed 24. One static StringBuilder is reused by every call.
 */
using System.Text;
using UnityEngine;

public static class OverworldTimeUtility
{
    private const string format = "00";
    private const char separator = ':';

    private static StringBuilder timeBuilder = new StringBuilder(5);

    public static string GetReadableTime(float time, bool wrapHours = false)
    {
        // Example: 7.5 hours gives 450 minutes, which splits into 7 hours and 30 minutes and
        // prints as "07:30". With wrapHours, 25.5 gives "01:30".
        float minutes = Mathf.Round(time * 60f);
        int hours = Mathf.FloorToInt(minutes / 60f);
        minutes %= 60f;

        timeBuilder.Clear();
        if (wrapHours)
        {
            hours %= 24;
            timeBuilder.Append(hours.ToString(format));
            timeBuilder.Append(separator);
            timeBuilder.Append(minutes.ToString(format));
        }
        else
        {
            timeBuilder.Append(hours.ToString(format));
            timeBuilder.Append(separator);
            timeBuilder.Append(minutes.ToString(format));
        }

        return timeBuilder.ToString();
    }
}
