/*
 * Tests of the numerology, quintessence and elemental-dignity calculations on the shipped deck.
 */
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using static TarotPro.Tests.Core.TarotEngineTests;

namespace TarotPro.Tests.Core;

public class TarotCalculationTests
{
    [Fact]
    public void BirthCards_FoldsDigitSums_And22BecomesFool()
    {
        // BirthCards takes the deck as an argument and uses it to turn the folded numbers into
        // major card ids and names.
        var deck = new TarotEngine().Deck;

        // 3 + 4 + (1+9+7+5=22) = 29 → 11 正義、1桁で 2 女教皇。その年 2026: 3 + 4 + 10 = 17 星。
        var set = TarotNumerology.BirthCards(new DateOnly(1975, 3, 4), 2026, deck);
        // 2049: 3 + 4 + 15 = 22 → 0 愚者。
        var fool = TarotNumerology.BirthCards(new DateOnly(1975, 3, 4), 2049, deck);

        Assert.Equal((2, "女教皇", "MAJ02"), (set.SoulNumber, set.SoulCardName, set.SoulCardId));
        Assert.Equal((11, "正義", "MAJ11"), (set.PersonalityNumber, set.PersonalityCardName, set.PersonalityCardId));
        Assert.Equal((17, "星", "MAJ17"), (set.YearNumber, set.YearCardName, set.YearCardId));
        Assert.Equal((0, "MAJ00"), (fool.YearNumber, fool.YearCardId));
    }

    [Fact]
    public void Quintessence_SumsRanksAndFoldsToMajor()
    {
        var engine = new TarotEngine();
        // 運命の輪10 + カップのキング14 + ワンドのエース1 = 25 → 7 戦車
        var reading = Manual(engine, "MAJ10", "CUP14", "WAN01");

        var q = QuintessenceCalculator.Compute(reading, engine.Deck);

        Assert.Equal((25, 7, "MAJ07", "戦車"), (q.Total, q.ReducedValue, q.CardId, q.CardName));
    }

    [Fact]
    public void ElementalDignity_RatesByTwoNearestNeighbours()
    {
        var engine = new TarotEngine();
        // 火・火・水を一列に: 両端はそれぞれ隣と遠い方の2枚で判定する。
        var results = ElementalDignityAnalyzer.Analyze(Manual(engine, "WAN01", "WAN02", "CUP01"));
        var single = ElementalDignityAnalyzer.Analyze(Manual(engine, "WAN01"));

        // Results come back in row order; both fire cards rate +1 and the water card at the far
        // end rates -2.
        Assert.Equal([(1, "強化"), (1, "強化"), (-2, "弱化")], results.Select(r => (r.Net, r.Dignity)));
        // The element reported is the card's own, so a cup card is Water.
        Assert.Equal(TarotElement.Water, results[2].Element);
        Assert.Equal(("中立", "隣接カードがないため判定なし"), (single[0].Dignity, single[0].Detail));
    }
}
