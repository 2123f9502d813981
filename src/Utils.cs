using System;

/// <summary>
/// JavaScript-millisecond dates: milliseconds since 1970-01-01 UTC.
/// </summary>
public static class Utils
{
    static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long GetJSMillisFromDateTime(DateTime time)
    {
        // Local times are converted; unspecified times are taken as UTC.
        if (time.Kind == DateTimeKind.Local)
        {
            time = time.ToUniversalTime();
        }
        return (long)(time - s_epoch).TotalMilliseconds;
    }

    public static DateTime GetDateTimeFromJSMillis(long jsMillis)
    {
        return s_epoch.AddMilliseconds(jsMillis);
    }
}
