/*
 * Immutable records for a manually entered card (ID and orientation), a drawn card tied to its
 * spread position, and the subject and question of a reading.
 */
namespace TarotPro.Core.Domain;

/// <summary>手動入力された1枚（カードIDと向き）。</summary>
public sealed record ManualCardEntry(string CardId, Orientation Orientation);

/// <summary>引いた1枚。</summary>
public sealed record DrawnCard(SpreadPosition Position, TarotCard Card, Orientation Orientation)
{
    public string OrientationLabel => Orientation.Label();

    /// <summary>
    /// Both derived properties are recomputed on every access from Card and Orientation.
    /// </summary>
    public string BaseMeaning => Card.Meaning(Orientation);
}

/// <summary>誰を／何を占っているのか。</summary>
public sealed record ReadingSubject(string DisplayName, string Question, string Theme);
