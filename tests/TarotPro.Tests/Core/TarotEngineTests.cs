/*
 * Tests of the tarot engine on the shipped deck: deck check, seeded and manual draws, redraw,
 * significator and compatibility.
 */
using TarotPro.Core.Domain;
using TarotPro.Core.Services;

namespace TarotPro.Tests.Core;

public class TarotEngineTests
{
    /// <summary>
    /// Shared with other test classes through a using static import, so every reading built by
    /// Manual has the same subject.
    /// </summary>
    internal static readonly ReadingSubject Subject = new("山田 花子", "今後の流れ", "総合");

    /// <summary>n 枚を横一列に並べたテスト用スプレッド。</summary>
    internal static SpreadDefinition Row(int n) => new(
        "TEST_ROW", "テスト", "テスト", "", 1.0,
        Enumerable.Range(1, n).Select(i => new SpreadPosition(i, $"位置{i}", $"P{i}", "", i / (n + 1.0), 0.5)).ToList());

    /// <summary>
    /// The row has exactly as many positions as ids, so no position is left for the engine to fill;
    /// the final false turns reversals off.
    /// </summary>
    internal static TarotReading Manual(TarotEngine engine, params string[] cardIds) =>
        engine.DrawManual(Subject, Row(cardIds.Length), cardIds.Select(id => new ManualCardEntry(id, Orientation.Upright)).ToList(), false);

    [Fact]
    public void ShippedDeck_LoadsValidWithTeamIds()
    {
        var engine = new TarotEngine();

        var report = engine.VerifyDeck();

        // The issues are joined into the failure message, so a broken deck shows what is wrong.
        Assert.True(report.IsValid, string.Join(" / ", report.Issues));
        // 78 cards split as 22 majors and 56 minors.
        Assert.Equal((78, 22, 56), (report.CardCount, report.MajorCount, report.MinorCount));
        Assert.Equal("2026.1", engine.Deck.MasterVersion);
        Assert.Equal("MAJOR_00_FOOL", engine.Deck.ById("MAJ00").CardKey);
        var page = engine.Deck.ById("SWO11");
        Assert.Equal(("SWORDS_11_PAGE", "ソードのペイジ", CourtRank.Page), (page.CardKey, page.JapaneseName, page.Court));
        Assert.Equal(("PENTACLES_14_KING", 14), (engine.Deck.ById("PEN14").CardKey, engine.Deck.ById("PEN14").Number));
    }

    [Fact]
    public void DrawDigital_SameSeedReplays_OtherSeedDiffers_NoReversalsAllUpright()
    {
        var spread = Row(10);
        // Reversals are allowed at 50% so the seeded draw mixes orientations.
        var options = new DrawOptions(AllowReversed: true, ReversedPercent: 50);

        // Each draw uses a new engine, so a matching signature shows the result depends on the
        // seed and not on engine state.
        var first = new TarotEngine().DrawDigital(Subject, spread, options, 42);
        var replay = new TarotEngine().DrawDigital(Subject, spread, options, 42);
        var other = new TarotEngine().DrawDigital(Subject, spread, options, 43);
        // ReversedPercent is 100 but AllowReversed is false; the flag must win, so every card
        // comes out upright.
        var upright = new TarotEngine().DrawDigital(Subject, spread, new DrawOptions(AllowReversed: false, ReversedPercent: 100), 42);

        Assert.Equal(first.DrawSignature, replay.DrawSignature);
        // Ten different ids in ten positions: no card is drawn twice.
        Assert.Equal(10, first.Cards.Select(c => c.Card.CardId).Distinct().Count());
        Assert.NotEqual(first.Cards.Select(c => c.Card.CardId), other.Cards.Select(c => c.Card.CardId));
        Assert.All(upright.Cards, c => Assert.Equal(Orientation.Upright, c.Orientation));
    }

    [Fact]
    public void DrawManual_PlacesEntries_FillsRestDeterministically_AndRejectsUnknownId()
    {
        var engine = new TarotEngine();
        var entries = new[] { new ManualCardEntry("MAJ00", Orientation.Reversed), new ManualCardEntry("CUP02", Orientation.Upright) };

        // Two entries for three positions, so the engine fills the third.
        var reading = engine.DrawManual(Subject, Row(3), entries, allowReversed: true);
        var again = engine.DrawManual(Subject, Row(3), entries, allowReversed: true);
        // MAJ00 was entered reversed, yet with reversals off it must come back upright.
        var noReversals = engine.DrawManual(Subject, Row(2), entries, allowReversed: false);

        Assert.Equal(DrawMode.Manual, reading.Mode);
        Assert.Equal(("MAJ00", Orientation.Reversed), (reading.Cards[0].Card.CardId, reading.Cards[0].Orientation));
        Assert.Equal("CUP02", reading.Cards[1].Card.CardId);
        Assert.DoesNotContain(reading.Cards[2].Card.CardId, new[] { "MAJ00", "CUP02" });
        Assert.Single(reading.Warnings);
        // The filled card is the same on a second call, so filling is deterministic for the same
        // entries.
        Assert.Equal(reading.DrawSignature, again.DrawSignature);
        Assert.All(noReversals.Cards, c => Assert.Equal(Orientation.Upright, c.Orientation));
        // An id missing from the deck throws instead of being skipped.
        Assert.Throws<InvalidOperationException>(() =>
            engine.DrawManual(Subject, Row(1), [new ManualCardEntry("XXX99", Orientation.Upright)], true));
    }

    [Fact]
    public void Redraw_KeepsSubjectSpreadAndReversalMethod()
    {
        var engine = new TarotEngine();
        // Reversal is changed after the draw, so the redraw can only keep it by copying it from
        // the previous reading.
        var previous = engine.DrawDigital(Subject, Row(10), new DrawOptions(), 7) with { Reversal = ReversalMethod.Internalized };

        var redrawn = engine.Redraw(previous);

        Assert.Equal(ReversalMethod.Internalized, redrawn.Reversal);
        // Same checks reference identity, so the redraw reuses the spread instance; the subject is
        // compared by value.
        Assert.Same(previous.Spread, redrawn.Spread);
        Assert.Equal(previous.Subject, redrawn.Subject);
        Assert.NotEqual(previous.Seed, redrawn.Seed);
    }

    [Fact]
    public void DrawSignificator_OneCardReplayedBySeed()
    {
        var engine = new TarotEngine();

        // The same seed twice must give the same one-card draw.
        var a = engine.DrawSignificator(Subject, new DrawOptions(), 2026);
        var b = engine.DrawSignificator(Subject, new DrawOptions(), 2026);

        Assert.Single(a.Cards);
        Assert.Equal("TAROT_SIGNIFICATOR", a.Spread.SpreadId);
        Assert.Equal(a.DrawSignature, b.DrawSignature);
    }

    [Fact]
    public void Analyze_BlendsThemes_AndAddsBirthThemeOnlyWithBothDates()
    {
        // 愚者（風・0）正位置 × ワンドのエース（火・1）正位置: 親和75・正逆100・大1枚70・番号差1で95。
        var engine = new TarotEngine();
        var a = Manual(engine, "MAJ00");
        var b = Manual(engine, "WAN01");

        var plain = engine.Analyze(a, b);
        var withBirth = engine.Analyze(a, b, new DateOnly(1975, 3, 4), new DateOnly(1975, 3, 4));
        var oneDate = engine.Analyze(a, b, new DateOnly(1975, 3, 4));

        // The overall score is their mean: (84 + 87 + 88 + 85 + 86) / 5 = 430 / 5 = 86.
        Assert.Equal([84, 87, 88, 85, 86], plain.Themes.Select(t => t.Score));
        Assert.Equal(86, plain.OverallScore);
        Assert.Equal("参考スコア 86 点。とても相性の良い組み合わせです（愚者 × ワンドのエース）。", plain.Headline);
        var birth = Assert.Single(withBirth.Themes, t => t.Theme == "数秘（バースカード）");
        // With the birth theme added, (430 + 95) / 6 = 87.5, which is expected to come out as 88.
        Assert.Equal(95, birth.Score);
        Assert.Equal(88, withBirth.OverallScore);
        // With only one date no birth theme is added, so the five plain themes remain.
        Assert.Equal(5, oneDate.Themes.Count);
    }
}
