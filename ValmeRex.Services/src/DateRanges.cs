namespace ValmeRex.Services;

/// <summary>Inclusive local-date range ends. <see cref="EndOfDay"/> turns a date-only end into the last tick of that day.</summary>
public static class DateRanges
{
    /// <summary>
    /// A midnight end becomes the day's last tick, 23:59:59.9999999. MaxValue's date is left alone
    /// because adding a day would overflow.
    /// </summary>
    public static DateTime EndOfDay(this DateTime end)
        => end.TimeOfDay == TimeSpan.Zero && end != DateTime.MaxValue.Date
            ? end.AddDays(1).AddTicks(-1)
            : end;

    public static DateTime? EndOfDay(this DateTime? end)
        => end is null ? null : EndOfDay(end.Value);
}
