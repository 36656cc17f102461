/*
 * Converts a DateTime to whole seconds since the Unix epoch in UTC, rounding via Convert.ToInt32.
 */
using System;
public class Epoch
{
    public static int dateTimeToEpoch(DateTime dateTime)
    {
        DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        double diff = (dateTime.ToUniversalTime() - origin).TotalSeconds;
        return Convert.ToInt32(diff);
    }
}
