/*
 * Builds an iCalendar text feed from a sequence of appointments: a fixed calendar header, one
 * VEVENT per appointment, then the closing line. Every output line goes through Line, which folds
 * it and ends it with CRLF. Calendar name and titles go through Escape first.
 */
using System.Globalization;
using System.Text;

namespace ValmeRex.Services.Implementations;

public static class CalendarFeedWriter
{
    /// <summary>
    /// Date is read only when Start is null. Start is written without a time zone, while Updated is
    /// converted to UTC.
    /// </summary>
    public sealed record Appointment(
        Guid Id,
        DateTime Date,
        DateTime? Start,
        int DurationMinutes,
        string Title,
        DateTime Updated);

    public static string Write(
        string calendarName,
        IEnumerable<Appointment> appointments)
    {
        var ics = new StringBuilder();
        Line(ics, "BEGIN:VCALENDAR");
        Line(ics, "VERSION:2.0");
        Line(ics, "PRODID:-//Calnoto//Clinic//EN");
        Line(ics, "CALSCALE:GREGORIAN");
        Line(ics, "METHOD:PUBLISH");
        Line(ics, "X-WR-CALNAME:" + Escape(calendarName));
        Line(ics, "X-PUBLISHED-TTL:PT1H");
        Line(ics, "REFRESH-INTERVAL;VALUE=DURATION:PT1H");

        foreach (var appointment in appointments)
        {
            Line(ics, "BEGIN:VEVENT");
            Line(ics, $"UID:{appointment.Id:N}@calnoto.example");
            Line(ics, "DTSTAMP:" + appointment.Updated.ToUniversalTime().ToString(
                "yyyyMMdd'T'HHmmss'Z'",
                CultureInfo.InvariantCulture));

            // Timed events get a floating start and an end at least five minutes later, so a
            // duration of 0 or -10 still ends at start plus 5 minutes.
            if (appointment.Start is { } start)
            {
                Line(ics, "DTSTART:" + Floating(start));
                Line(
                    ics,
                    "DTEND:" + Floating(
                        start.AddMinutes(Math.Max(
                            5,
                            appointment.DurationMinutes))));
            }
            else
            {
                // All-day events use an exclusive end date, so DTEND is Date plus one day.
                Line(
                    ics,
                    "DTSTART;VALUE=DATE:" +
                    appointment.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                Line(
                    ics,
                    "DTEND;VALUE=DATE:" +
                    appointment.Date.AddDays(1)
                        .ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            }

            Line(ics, "SUMMARY:" + Escape(appointment.Title));
            Line(ics, "TRANSP:OPAQUE");
            Line(ics, "END:VEVENT");
        }

        Line(ics, "END:VCALENDAR");
        return ics.ToString();
    }

    private static string Floating(DateTime time) =>
        time.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);

    /// <summary>
    /// Backslash is escaped first so backslashes added by later replacements are not doubled, and
    /// CRLF is replaced before LF so the pair becomes one \n.
    /// </summary>
    private static string Escape(string text) =>
        text
            .Replace(@"\", @"\\")
            .Replace(";", @"\;")
            .Replace(",", @"\,")
            .Replace("\r\n", @"\n")
            .Replace("\n", @"\n");

    private static void Line(StringBuilder ics, string line)
    {
        var bytes = 0;
        var start = 0;
        for (var i = 0; i < line.Length; i++)
        {
            var width = char.IsSurrogatePair(line, i)
                ? 4
                : Encoding.UTF8.GetByteCount(line.AsSpan(i, 1));
            var first = start == 0;
            // The first segment may hold 75 UTF-8 bytes and each continuation 74, since its
            // leading space counts; an 80-byte ASCII line becomes 75 bytes, CRLF, space, then 5
            // bytes.
            if (bytes + width > (first ? 75 : 74))
            {
                ics.Append(line, start, i - start).Append("\r\n ");
                start = i;
                bytes = 0;
            }
            bytes += width;
            // Skipping the low surrogate keeps a pair, counted as 4 bytes, from being split across
            // a fold.
            if (char.IsSurrogatePair(line, i))
                i++;
        }
        ics.Append(line, start, line.Length - start).Append("\r\n");
    }
}
