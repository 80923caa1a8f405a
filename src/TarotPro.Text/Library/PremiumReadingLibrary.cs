/*
 * Gathers every premium reading collection into one list, built on the first call to AllEntries
 * and reused afterwards. Entries keep each collection's order, with position readings fifth, and
 * duplicate keys are kept.
 */
using TarotPro.Core;

namespace TarotPro.Text.Library;

public static class PremiumReadingLibrary
{
    public static bool Enabled { get; set; }

    /// <summary>
    /// A Lazy created with only a factory is thread-safe, so BuildAllEntries runs once even when
    /// several threads call AllEntries at the same time.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<PremiumReadingEntry>> AllEntriesLazy = new(BuildAllEntries);

    public static IEnumerable<PremiumReadingEntry> AllEntries() => AllEntriesLazy.Value;

    private static IReadOnlyList<PremiumReadingEntry> BuildAllEntries()
    {
        var entries = new List<PremiumReadingEntry>();
        entries.AddRange(MajorThemeLibrary.Entries);
        entries.AddRange(MinorCardLibrary.Entries);
        entries.AddRange(CourtLibrary.Entries);
        entries.AddRange(ReversalLibrary.Entries);
        entries.AddRange(PositionLibrary.Entries);
        entries.AddRange(CombinationLibrary.Entries);
        entries.AddRange(SpreadGuideLibrary.Entries);
        entries.AddRange(DecanAstroLibrary.Entries);
        entries.AddRange(BirthCardLibrary.Entries);
        return entries;
    }
}
