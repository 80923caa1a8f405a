/*
 * Records for printing a day's preparation sheets: per-appointment details with recent reading
 * summaries and birth cards, gathered into one request.
 */
using FortuneKit.Application.Operations;
using TarotPro.Core.Domain;

namespace TarotPro.Application.Operations;

public sealed record PrepSheetAppointmentInput(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    string Theme,
    string Status,
    string? Memo,
    string? LastReadingSummary,
    string? LastReadingCardsSummary,
    string? LastCockpitNoteSummary,
    BirthCardSet? BirthCards,
    string? UnmatchedReason = null);

/// <summary>
/// Profile, trial flag and design theme are optional and default to null, false and null.
/// </summary>
public sealed record PrepSheetPdfRequest(
    DateOnly TargetDate,
    IReadOnlyList<PrepSheetAppointmentInput> Appointments,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
