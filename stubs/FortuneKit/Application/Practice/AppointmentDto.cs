// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Application.Practice;

/// <summary>予約1件。</summary>
public sealed record AppointmentDto(
    string AppointmentId,
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string? Memo);
