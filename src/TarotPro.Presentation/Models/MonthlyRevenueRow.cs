/*
 * Immutable, value-compared row pairing a month label with its count and revenue total.
 */
namespace TarotPro.Presentation.Models;

public sealed record MonthlyRevenueRow(string Month, int Count, long Revenue);
