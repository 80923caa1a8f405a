/*
 * Turns appointments into iCalendar text. Build keeps those whose local date falls in the window,
 * sorts them by start time and writes one hour-long VEVENT for each between the VCALENDAR header
 * and footer. It returns the text together with the event count.
 */
using System.Globalization;
using System.Text;
using FortuneKit.Application.Practice;

namespace TarotPro.Application.Operations;

public static class IcsCalendarBuilder
{
    private const string ProductId = "-//DaltaRio//TarotPro//JA";
    private const int DefaultDurationMinutes = 60;

    public static BuildResult Build(IReadOnlyList<AppointmentDto> appointments, DateOnly fromDate, int days)
    {
        // A negative day count is clamped to zero, which leaves the window empty; from day 1 with
        // days 7, days 1 through 7 are kept.
        var toDateExclusive = fromDate.AddDays(Math.Max(days, 0));
        var selected = appointments
            .Where(a =>
            {
                // The window is tested against the machine's local time zone, not the stored
                // offset.
                var local = DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime);
                return local >= fromDate && local < toDateExclusive;
            })
            .OrderBy(a => a.ScheduledAt)
            .ToList();

        var sb = new StringBuilder();
        AppendLine(sb, "BEGIN:VCALENDAR");
        AppendLine(sb, "VERSION:2.0");
        AppendLine(sb, $"PRODID:{ProductId}");
        AppendLine(sb, "CALSCALE:GREGORIAN");

        foreach (var a in selected)
        {
            AppendLine(sb, "BEGIN:VEVENT");
            AppendLine(sb, $"UID:{EscapeIcsText(a.AppointmentId)}@tarotpro");
            // DTSTAMP is the current UTC time, so the same input gives different text on each
            // call.
            AppendLine(sb, $"DTSTAMP:{DateTime.UtcNow:yyyyMMdd'T'HHmmss'Z'}");
            AppendLine(sb, $"DTSTART:{FormatLocal(a.ScheduledAt)}");
            AppendLine(sb, $"DTEND:{FormatLocal(a.ScheduledAt.AddMinutes(DefaultDurationMinutes))}");
            // Trim removes the joining space when either part is empty.
            AppendLine(sb, $"SUMMARY:{EscapeIcsText((a.CustomerName + " " + a.Theme).Trim())}");
            if (!string.IsNullOrWhiteSpace(a.Memo))
                AppendLine(sb, $"DESCRIPTION:{EscapeIcsText(a.Memo)}");
            AppendLine(sb, "END:VEVENT");
        }

        AppendLine(sb, "END:VCALENDAR");
        return new BuildResult(sb.ToString(), selected.Count);
    }

    private static void AppendLine(StringBuilder sb, string text) =>
        sb.Append(text).Append("\r\n");

    /// <summary>
    /// This writes the clock time in the machine's local time zone, the same time the window test
    /// uses, with no Z or TZID, so calendars read it as floating time.
    /// </summary>
    private static string FormatLocal(DateTimeOffset dt) =>
        dt.LocalDateTime.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);

    /// <summary>
    /// Backslashes are escaped first so added ones aren't doubled, and CRLF is replaced before LF
    /// so it becomes one \n.
    /// </summary>
    public static string EscapeIcsText(string text) =>
        text.Replace("\\", "\\\\")
            .Replace(";", "\\;")
            .Replace(",", "\\,")
            .Replace("\r\n", "\\n")
            .Replace("\n", "\\n");

    public sealed record BuildResult(string Content, int EventCount);
}
