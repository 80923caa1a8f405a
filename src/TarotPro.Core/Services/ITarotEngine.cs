/*
 * Engine contract that exposes and checks a deck and produces readings, redraws, significators and
 * compatibility results from subjects, spreads and options.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Core.Services;

public interface ITarotEngine
{
    TarotDeck Deck { get; }
    DeckIntegrityReport VerifyDeck();

    /// <summary>
    /// The seed is optional here, while DrawSignificator requires one.
    /// </summary>
    TarotReading DrawDigital(ReadingSubject subject, SpreadDefinition spread, DrawOptions options, long? seed = null);
    TarotReading DrawManual(ReadingSubject subject, SpreadDefinition spread, IReadOnlyList<ManualCardEntry> entries, bool allowReversed);
    TarotReading Redraw(TarotReading previous);

    TarotReading DrawSignificator(ReadingSubject subject, DrawOptions options, long seed);
    /// <summary>
    /// Both birth dates are optional and default to null.
    /// </summary>
    TarotCompatibilityResult Analyze(
        TarotReading a, TarotReading b,
        DateOnly? birthA = null, DateOnly? birthB = null);
}
