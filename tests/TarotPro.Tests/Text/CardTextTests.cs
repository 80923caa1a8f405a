/*
 * Texts for a single card: the daily card's library entries by card kind, and the SNS post
 * material (today's card, the week's flow, card words) with reversed cards marked reversed.
 */
using TarotPro.Core.Domain;
using TarotPro.Text;
using TarotPro.Text.Library;

namespace TarotPro.Tests.Text;

public class CardTextTests
{
    [Fact]
    public void DailyCardLibraryPicksEntriesByCardKind()
    {
        // All cards come from the shared engine's deck in TextTestKit.
        var deck = TextTestKit.Engine.Deck;
        var (death, page, seven) = (deck.ById("MAJ13"), deck.ById("WAN11"), deck.ById("CUP07"));

        // An upright major card gets only its general theme entry, and the reversed one adds its
        // reversal entry after it.
        Assert.Equal<PremiumReadingEntry>([MajorThemeLibrary.Find(death.CardKey, "general")!],
            DailyCardLibrarySelector.ForCard(death, Orientation.Upright));
        Assert.Equal<PremiumReadingEntry>([MajorThemeLibrary.Find(death.CardKey, "general")!, ReversalLibrary.FindReversed(death.CardKey)!],
            DailyCardLibrarySelector.ForCard(death, Orientation.Reversed));
        // Even reversed, a court card gets its person and situation entries and no reversal entry.
        Assert.Equal<PremiumReadingEntry>([CourtLibrary.Find(page.CardKey, "person")!, CourtLibrary.Find(page.CardKey, "situation")!],
            DailyCardLibrarySelector.ForCard(page, Orientation.Reversed));
        // A numbered minor card gets its single entry whatever its orientation.
        Assert.Equal<PremiumReadingEntry>([MinorCardLibrary.Find(seven.CardKey)!],
            DailyCardLibrarySelector.ForCard(seven, Orientation.Reversed));
    }

    [Fact]
    public void SnsContentCarriesTheCardsAndMarksReversedOnes()
    {
        var spread = TextTestKit.Catalog().GetRequired("TAROT_THREE_PPF").Spread;
        // The manual draw fixes the cards and orientations. Sorting by position index makes
        // drawn[i] the card at position i+1.
        var drawn = TextTestKit.Engine.DrawManual(new ReadingSubject("", "", ""), spread,
                [new("MAJ13", Orientation.Reversed), new("CUP07", Orientation.Upright), new("SWO11", Orientation.Reversed)], allowReversed: true)
            .Cards.OrderBy(c => c.Position.Index).ToList();
        var day = new DateOnly(2026, 3, 2);

        var today = SnsContentBuilder.BuildTodayCard(day, drawn[0]);
        Assert.Equal(("MAJ13", drawn[0].Card.JapaneseName, "逆位置", true, TarotCardText.KeywordsLabel(drawn[0].Card)),
            (today.CardId, today.CardName, today.OrientationLabel, today.IsReversed, today.Keywords));

        // The days are passed out of order. The result is expected sorted by date, with each day
        // keeping its own card's reversed flag.
        var week = SnsContentBuilder.BuildWeekFlow(day, [(day.AddDays(2), drawn[2]), (day, drawn[0]), (day.AddDays(1), drawn[1])]);
        Assert.Equal([(day, true), (day.AddDays(1), false), (day.AddDays(2), true)], week.Days.Select(d => (d.Date, d.IsReversed)));

        var words = SnsContentBuilder.BuildCardWords(day, drawn[1]);
        // An upright card's excerpt is its upright meaning.
        Assert.Equal((drawn[1].Card.JapaneseName, drawn[1].Card.UprightMeaning), (words.CardName, words.MeaningExcerpt));
    }
}
