/*
 * Holds a finished draw and computes its summary values from Cards on every access, with no
 * caching. Each derived property walks the list again, so its results follow the order and
 * contents of Cards as given. The signature string also depends on that order. The other records
 * only carry audit, dignity and quintessence results.
 */
namespace TarotPro.Core.Domain;

/// <summary>
/// An immutable tarot reading. Pure data: no rendering, no IO.
/// </summary>
public sealed record TarotReading(
    ReadingSubject Subject,
    SpreadDefinition Spread,
    IReadOnlyList<DrawnCard> Cards,
    long Seed,
    DrawMode Mode,
    bool AllowReversed,
    DateTimeOffset DrawnAt,
    string DeckId,
    string MasterVersion,
    IReadOnlyList<string> Warnings,
    ReversalMethod Reversal = ReversalMethod.Traditional)
{
    /// <summary>
    /// Recomputed on each read; for example, three cards with one reversed give 1.
    /// </summary>
    public int ReversedCount => Cards.Count(c => c.Orientation == Orientation.Reversed);
    public int MajorCount => Cards.Count(c => c.Card.IsMajor);

    /// <summary>
    /// Matches on the position's Index rather than the list offset, so it works in any card order.
    /// It returns null when no card has that index, or the first match when several share it.
    /// </summary>
    public DrawnCard? At(int positionIndex) => Cards.FirstOrDefault(c => c.Position.Index == positionIndex);

    /// <summary>The suit that appears most often among the minor arcana (ties go to the suit drawn first).</summary>
    public Suit DominantSuit => Cards.Where(c => !c.Card.IsMajor)
        .GroupBy(c => c.Card.Suit).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();

    /// <summary>Stable signature of the draw.</summary>
    public string DrawSignature => $"tarot.v1;spread={Spread.SpreadId};mode={Mode};rev={AllowReversed};seed={Seed};" +
        string.Join(",", Cards.Select(c => $"{c.Position.Index}:{c.Card.CardId}:{TarotCodes.ShortLabel(c.Orientation)}"));
}

/// <summary>Result of a deck integrity audit.</summary>
public sealed record DeckIntegrityReport(bool IsValid, int CardCount, int MajorCount, int MinorCount, IReadOnlyList<string> Issues);

/// <summary>One line of the elemental-dignity analysis for a drawn card.</summary>
public sealed record DignityResult(
    int PositionIndex, string PositionName, string CardName, TarotElement Element,
    int Net, string Dignity, string Detail);

/// <summary>Quintessence result: a total and its reduced value, with the matching Major Arcana card.</summary>
public sealed record QuintessenceResult(int Total, int ReducedValue, string CardId, string CardName,
    string ImageFile, string? Meaning);
