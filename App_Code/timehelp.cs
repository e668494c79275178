/*
 * Converts a DateTime to Unix seconds, treating Unspecified as local time and truncating fractions
 * toward zero.
 */
using System;

/// <summary>
/// 时间转换
/// </summary>
public class timehelp
{
    /// <summary>转为Unix时间戳(秒)</summary>
    public static long ConvertDateTimeToInt(DateTime time)
    {
        return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }
}
