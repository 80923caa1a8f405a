/*
 * Declares immutable positional records that hold display rows; each compares by value, and times
 * such as When are stored as ready-formatted strings rather than dates.
 */
namespace TarotPro.Presentation.Models;

public sealed record CustomerAlert(
    string DisplayName,
    string When,
    string Detail);

public sealed record ReadingHistoryRow(string When, string Theme, string Spread);

public sealed record CompatibilityThemeRow(
    string Theme,
    int Score,
    string Grade,
    string Comment);

/// <summary>
/// BarWidth is stored separately from Count, so the drawn length is whatever the caller computed.
/// </summary>
public sealed record DrawStatBar(string Label, int Count, int BarWidth, bool Accent);

public sealed record ReadingArchiveRow(
    string Id,
    string When,
    string Theme,
    string Spread,
    string Cards);

public sealed record GroupPairRow(
    string NameA,
    string NameB,
    int Score,
    string Label);

public sealed record BatchReadingRow(
    string DisplayName,
    string CardName,
    string Orientation,
    string Element,
    string Error);
