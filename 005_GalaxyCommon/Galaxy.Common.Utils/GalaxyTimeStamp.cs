using System;

namespace Galaxy.Common.Utils;

/// <summary>
///     UInt32 time stamps of the wire and asset meta files: seconds since 1970-01-01 UTC
/// </summary>
public static class GalaxyTimeStamp
{
    public static uint Now => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public static DateTime Date_FromTimestamp(uint timestamp)
    {
        return DateTime.UnixEpoch.AddSeconds(timestamp);
    }
}
