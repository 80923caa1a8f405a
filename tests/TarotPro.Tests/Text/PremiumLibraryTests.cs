/*
 * The premium library: with PremiumReadingLibrary.Enabled the reading carries the library's
 * deep-dive texts, AllEntries holds every category the library viewer lists, and every key the
 * callers look up for the shipped deck and the catalogue's spreads has its entry.
 * Enabled is static, so the tests that set it share one collection.
 */
using TarotPro.Core.Domain;
using TarotPro.Text;
using TarotPro.Text.Library;

namespace TarotPro.Tests.Text;

/// <summary>
/// Turning off parallelization keeps the tests that flip the library switch from running at the
/// same time as other test collections.
/// </summary>
[CollectionDefinition("PremiumReadingLibrary", DisableParallelization = true)]
public class PremiumReadingLibraryCollection;

[Collection("PremiumReadingLibrary")]
public class PremiumLibraryTests
{
    [Fact]
    public void EnabledLibraryAddsDeepDivesToTheReadingAndListsEveryCategory()
    {
        // The three cards are chosen to cover each kind of lookup: MAJ13 reversed for the major
        // theme, reversal and major decan entries, CUP07 for the numbered-minor and decan entries,
        // and WAN11 for the court entry.
        var spread = TextTestKit.Catalog().GetRequired("TAROT_THREE_PPF").Spread;
        var reading = TextTestKit.Engine.DrawManual(new ReadingSubject("高橋", "", "仕事"), spread,
            [new("MAJ13", Orientation.Reversed), new("CUP07", Orientation.Upright), new("WAN11", Orientation.Upright)], allowReversed: true);
        // Sorting by position index puts the cards in spread order, so cards[0], cards[1] and
        // cards[2] line up with the three cards drawn in order.
        var cards = reading.Cards.OrderBy(c => c.Position.Index).Select(c => c.Card).ToList();
        var generator = new ProfessionalReadingTextGenerator();
        string text, plain;
        try
        {
            // The same reading is generated twice, once with the switch on and once with it off,
            // so the test can show that the deep-dive text appears only because of the library.
            PremiumReadingLibrary.Enabled = true;
            text = generator.Generate(reading, "仕事");
            PremiumReadingLibrary.Enabled = false;
            plain = generator.Generate(reading, "仕事");
        }
        finally
        {
            // Resetting in finally means a throwing Generate cannot leave the library switched on
            // for later tests.
            PremiumReadingLibrary.Enabled = false;
        }

        // The test expects the 仕事 topic to select the "work" theme entry.
        var major = MajorThemeLibrary.Find(cards[0].CardKey, "work")!.Body;
        // Checking the major body, a single space and then the reversal body also fixes their
        // order and how they are joined.
        Assert.Contains(major + " " + ReversalLibrary.FindReversed(cards[0].CardKey)!.Body, text);
        Assert.Contains(DecanAstroLibrary.FindMajor(13)!.Body, text);
        Assert.Contains(MinorCardLibrary.Find(cards[1].CardKey)!.Body, text);
        Assert.Contains(DecanAstroLibrary.FindDecan(cards[1].CardKey)!.Body, text);
        Assert.Contains(CourtLibrary.Find(cards[2].CardKey, "situation")!.Body, text);
        // The plain text is checked only for the absence of the major theme body.
        Assert.DoesNotContain(major, plain);

        // Distinct keeps first-seen order, so this checks the order in which the categories first
        // appear in AllEntries, not just the set of categories.
        Assert.Equal(
            ["大アルカナ×テーマ", "小アルカナ数札の深掘り", "コート札の深掘り", "逆位置の深読み", "ケルト十字ポジションの深読み",
             "複数枚の組み合わせの深読み", "スプレッド活用ガイド", "占星対応の深読み", "バースカードの深読み"],
            PremiumReadingLibrary.AllEntries().Select(e => e.Category).Distinct());
    }

    [Fact]
    public void EveryCardAndSpreadTheCallersLookUpHasItsEntry()
    {
        foreach (var card in TextTestKit.Engine.Deck.Cards)
        {
            if (card.IsMajor)
            {
                // Every major must have an entry for each of these six theme keys.
                foreach (var theme in new[] { "general", "love", "work", "money", "health", "social" })
                    Assert.NotNull(MajorThemeLibrary.Find(card.CardKey, theme));
                Assert.NotNull(ReversalLibrary.FindReversed(card.CardKey));
                Assert.NotNull(BirthCardLibrary.Find(card.Number));
                // The title ending ties each major's decan entry to the astrology label that
                // TarotCorrespondences gives for the same card.
                Assert.EndsWith("× " + TarotCorrespondences.AstrologyLabel(card), DecanAstroLibrary.FindMajor(card.Number)!.Title);
            }
            else if (card.IsCourt)
            {
                Assert.NotNull(CourtLibrary.Find(card.CardKey, "person"));
                Assert.NotNull(CourtLibrary.Find(card.CardKey, "situation"));
            }
            else
            {
                Assert.NotNull(MinorCardLibrary.Find(card.CardKey));
                // Aces are exempt, so only the non-ace numbered cards are required to have a decan
                // entry.
                if (!card.IsAce)
                    Assert.EndsWith("× " + TarotCorrespondences.AstrologyLabel(card), DecanAstroLibrary.FindDecan(card.CardKey)!.Title);
            }
        }
        // Each spread in the catalogue needs guide entries for all three aspects.
        foreach (var spread in TextTestKit.Catalog().GetAll())
            foreach (var aspect in new[] { "flow", "combination", "suited" })
                Assert.NotNull(SpreadGuideLibrary.Find(spread.SpreadId, aspect));
    }
}
