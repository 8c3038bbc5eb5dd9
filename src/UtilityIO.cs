using System;
using System.IO;
using System.Reflection;

/// <summary>
/// File helpers.
/// </summary>
public static class UtilityIO
{
    /// <summary>
    /// When the assembly was built: the link time stamp in its PE header (seconds since 1970,
    /// UTC), or the file's last write time when the header holds none, as in reproducible
    /// builds whose stamp is a hash and reads as a date far outside the expected range.
    /// </summary>
    public static DateTime GetLinkerTimestampUtc(Assembly assembly)
    {
        string path = assembly?.Location;
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return DateTime.UtcNow;

        const int peHeaderOffsetPosition = 60;
        const int timestampOffset = 8;
        var buffer = new byte[2048];
        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            stream.Read(buffer, 0, buffer.Length);

        int peHeaderOffset = BitConverter.ToInt32(buffer, peHeaderOffsetPosition);
        if (peHeaderOffset > 0 && peHeaderOffset + timestampOffset + 4 <= buffer.Length)
        {
            int secondsSince1970 = BitConverter.ToInt32(buffer, peHeaderOffset + timestampOffset);
            DateTime linkTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970);
            if (linkTime.Year >= 2000 && linkTime <= DateTime.UtcNow)
                return linkTime;
        }
        return File.GetLastWriteTimeUtc(path);
    }
}
