/*
 * Holds one premium reading: its category, lookup key, title and body.
 */
namespace TarotPro.Text.Library;

public sealed record PremiumReadingEntry(
    string Category,
    string Key,
    string Title,
    string Body);
