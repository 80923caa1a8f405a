/*
 * Tests the spread catalogue, the JSON reading archive and the daily card. Each catalogue sits
 * over a user spread file in Dir. The archive tests draw a three-card reading with seed 42 and
 * save snapshots of it to a JSON file in the same folder.
 */
using TarotPro.Application.Operations;
using TarotPro.Application.RuleSets;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Rulesets;

namespace TarotPro.Tests.Application;

public sealed class SpreadAndReadingTests : TempFolder
{
    /// <summary>
    /// A new catalogue on each call, backed by a user spread file under this test's Dir.
    /// </summary>
    private DefaultSpreadCatalog Catalog() => new(new JsonUserSpreadStore(Path.Combine(Dir, "user-spread.json")));

    [Fact]
    public void SpreadListHoldsTheBuiltInSpreads()
    {
        var ids = new GetSpreadsUseCase(Catalog()).Execute().Select(s => s.SpreadId).ToList();

        // Subset lets the catalogue hold further spreads besides these five.
        Assert.Subset(ids.ToHashSet(), new HashSet<string>
        {
            "TAROT_ONE_ORACLE", "TAROT_THREE_PPF", "TAROT_CELTIC_CROSS", "TAROT_RELATIONSHIP", "TAROT_USER_DEFINED",
        });
    }

    [Fact]
    public void ArchiveListsEachCustomersReadings()
    {
        var engine = new TarotEngine();
        var spread = Catalog().GetRequired("TAROT_THREE_PPF").Spread;
        var store = new JsonReadingArchiveStore(Path.Combine(Dir, "reading-archive.json"));
        var reading = engine.DrawDigital(new ReadingSubject("山田", "仕事", "総合"), spread, new DrawOptions(), 42);

        store.Save(ReadingSnapshot.FromReading(reading, "C-1"));
        store.Save(ReadingSnapshot.FromReading(reading, "C-2"));

        // A second store opened on the same file must see what the first saved, and filtering by
        // C-1 must leave exactly one of the two snapshots.
        var listed = Assert.Single(new JsonReadingArchiveStore(Path.Combine(Dir, "reading-archive.json")).List("C-1"));
        Assert.Equal(reading.DrawSignature, listed.Signature);
        // The card ids must survive the save and load in draw order.
        Assert.Equal(reading.Cards.Select(c => c.Card.CardId), listed.ToManualEntries().Select(e => e.CardId));
        // List with no customer returns the snapshots of both customers.
        Assert.Equal(2, store.List().Count);
    }

    [Fact]
    public void SaveLeavesADamagedArchiveFileAsItIs()
    {
        var path = Path.Combine(Dir, "reading-archive.json");
        // Truncated JSON that cannot be parsed.
        File.WriteAllText(path, "[{\"id\":\"R-1\"");
        var reading = new TarotEngine().DrawDigital(new ReadingSubject("山田", "仕事", "総合"), Catalog().GetRequired("TAROT_THREE_PPF").Spread, new DrawOptions(), 42);

        // Save must fail rather than replace the unreadable archive, and the file keeps exactly
        // the text written above.
        Assert.ThrowsAny<Exception>(() => new JsonReadingArchiveStore(path).Save(ReadingSnapshot.FromReading(reading, "C-1")));
        Assert.Equal("[{\"id\":\"R-1\"", File.ReadAllText(path));
    }

    [Fact]
    public void DailyCardDependsOnlyOnTheDate()
    {
        var date = new DateOnly(2030, 3, 14);

        var first = DailyCardService.Compute(new TarotEngine(), Catalog(), date);
        var again = DailyCardService.Compute(new TarotEngine(), Catalog(), date);
        var next = DailyCardService.Compute(new TarotEngine(), Catalog(), date.AddDays(1));

        Assert.Equal((first.Seed, first.Drawn.Card.CardId, first.Drawn.Orientation),
            (again.Seed, again.Drawn.Card.CardId, again.Drawn.Orientation));
        // Only the seed is required to change with the date, since the next day's card may still
        // be the same.
        Assert.NotEqual(first.Seed, next.Seed);
    }
}
