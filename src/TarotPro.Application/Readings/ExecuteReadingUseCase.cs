/*
 * Runs a reading from the intake: looks the spread up in the catalogue, draws through the engine
 * (manual entries or a seeded digital shuffle), stamps the chosen reversal method on the reading
 * and writes the text through the reading-text generator. RegenerateText keeps the drawn cards and
 * seed and only replaces the subject (name, question, theme) and the reversal method before the
 * text is written again.
 */
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Rulesets;

namespace TarotPro.Application.Readings;

/// <summary>鑑定の実行要求。</summary>
/// <param name="DisplayName">ご相談者名。</param>
/// <param name="Question">ご相談内容。</param>
/// <param name="Theme">鑑定テーマ。</param>
/// <param name="SpreadId">スプレッド ID。</param>
/// <param name="Mode">引き方（デジタルシャッフル／手動入力）。</param>
/// <param name="AllowReversed">逆位置を使うか。</param>
/// <param name="Seed">シード（null なら新しく引く）。</param>
/// <param name="ManualCards">手動入力のカード（手動入力時のみ）。</param>
/// <param name="Reversal">逆位置の読み方。</param>
public sealed record ReadingRequest(
    string DisplayName,
    string Question,
    string Theme,
    string SpreadId,
    DrawMode Mode,
    bool AllowReversed,
    long? Seed,
    IReadOnlyList<ManualCardEntry>? ManualCards,
    ReversalMethod Reversal);

/// <summary>鑑定結果と鑑定文。</summary>
public sealed record ReadingResult(TarotReading Reading, string ReadingText);

/// <summary>鑑定の実行と鑑定文の再生成。</summary>
public sealed class ExecuteReadingUseCase
{
    private readonly ITarotEngine _engine;
    private readonly ISpreadCatalog _spreadCatalog;
    private readonly IProfessionalReadingTextGenerator _textGenerator;

    public ExecuteReadingUseCase(ITarotEngine engine, ISpreadCatalog spreadCatalog, IProfessionalReadingTextGenerator textGenerator)
    {
        _engine = engine;
        _spreadCatalog = spreadCatalog;
        _textGenerator = textGenerator;
    }

    /// <summary>
    /// Manual mode places the entered cards (an empty list lets the engine fill every position);
    /// any other mode is a digital shuffle with the request's seed.
    /// </summary>
    public ReadingResult Execute(ReadingRequest request)
    {
        var subject = new ReadingSubject(request.DisplayName, request.Question, request.Theme);
        var spread = _spreadCatalog.GetRequired(request.SpreadId).Spread;
        var reading = request.Mode == DrawMode.Manual
            ? _engine.DrawManual(subject, spread, request.ManualCards ?? [], request.AllowReversed)
            : _engine.DrawDigital(subject, spread, new DrawOptions(DrawMode.DigitalShuffle, request.AllowReversed), request.Seed);
        reading = reading with { Reversal = request.Reversal };
        return new ReadingResult(reading, _textGenerator.Generate(reading, request.Theme));
    }

    /// <summary>
    /// The cards, seed and draw signature stay as they are; the generator reads the new question
    /// from the reading's subject.
    /// </summary>
    public ReadingResult RegenerateText(TarotReading reading, string displayName, string question, string theme, ReversalMethod reversal)
    {
        var updated = reading with
        {
            Subject = new ReadingSubject(displayName, question, theme),
            Reversal = reversal,
        };
        return new ReadingResult(updated, _textGenerator.Generate(updated, theme));
    }
}
