/*
 * Tests of the spread catalogue: the built-in spreads the app and the reading text rely on, and
 * the user spread read through JsonUserSpreadStore.
 */
using TarotPro.Core.Domain;
using TarotPro.Rulesets;

namespace TarotPro.Tests.Rulesets;

public class DefaultSpreadCatalogTests
{
    /// <summary>
    /// Each call points at a new GUID-named folder, so the user spread file does not yet exist when
    /// a test starts.
    /// </summary>
    private static string TempPath() => Path.Combine(Path.GetTempPath(), "tarotpro-tests", Guid.NewGuid().ToString("N"), "user-spread.json");

    [Fact]
    public void GetAll_ListsBuiltInsAndUserSpread_WithLayoutTheTextReadsBy()
    {
        var catalog = new DefaultSpreadCatalog(new JsonUserSpreadStore(TempPath()));

        // The five built-in ids come back in this order, with the user-defined spread last.
        Assert.Equal(
            ["TAROT_ONE_ORACLE", "TAROT_THREE_PPF", "TAROT_CELTIC_CROSS", "TAROT_RELATIONSHIP", "TAROT_USER_DEFINED"],
            catalog.GetAll().Select(s => s.SpreadId));
        Assert.Single(catalog.GetRequired("TAROT_ONE_ORACLE").Spread.Positions);
        // Every position coordinate is normalised to the range 0 to 1.
        Assert.All(catalog.GetAll().SelectMany(s => s.Spread.Positions), p => Assert.True(p.X is >= 0 and <= 1 && p.Y is >= 0 and <= 1));

        var celtic = catalog.GetRequired("TAROT_CELTIC_CROSS").Spread;
        // PositionAt is 1-based, so this reads positions 1 through 10.
        Assert.Equal(
            ["現在", "課題", "過去", "未来", "顕在意識", "潜在意識", "助言", "外的要因", "希望と恐れ", "結果"],
            Enumerable.Range(1, 10).Select(i => celtic.PositionAt(i).Name));
        // Position 2 sits on position 1's X and Y and is turned 90 degrees.
        Assert.Equal((celtic.PositionAt(1).X, celtic.PositionAt(1).Y, 90), (celtic.PositionAt(2).X, celtic.PositionAt(2).Y, celtic.PositionAt(2).Rotation));

        var names = catalog.GetRequired("TAROT_RELATIONSHIP").Spread.Positions.Select(p => p.Name).ToList();
        Assert.Contains(names, n => n.StartsWith("あなた") && n.Contains("本心"));
        Assert.Contains(names, n => n.StartsWith("相手") && n.Contains("本心"));
        Assert.Single(names, n => n.Contains("関係"));

        Assert.Throws<InvalidOperationException>(() => catalog.GetRequired("TAROT_UNKNOWN"));
    }

    [Fact]
    public void UserSpread_DefaultUntilSaved_ThenReadBackAfterRefresh()
    {
        var store = new JsonUserSpreadStore(TempPath());
        var catalog = new DefaultSpreadCatalog(store);

        var initial = catalog.GetRequired("TAROT_USER_DEFINED");
        Assert.True(initial.Editable);
        // Before any save, the user spread is the default: aspect ratio 1.95 with three positions.
        Assert.Equal((1.95, 3), (initial.Spread.AspectRatio, initial.Spread.PositionCount));

        store.Save(new SpreadDefinition("ignored", "ignored", "ユーザー定義", "二択を比べる", 1.2,
            [new SpreadPosition(1, "選択A", "Position 1", "Aを選んだ場合", 0.3, 0.5), new SpreadPosition(2, "選択B", "Position 2", "Bを選んだ場合", 0.7, 0.5)]));
        // The saved definition has two positions, yet the catalog still reports three until
        // Refresh, because it keeps what it loaded earlier.
        Assert.Equal(3, catalog.GetRequired("TAROT_USER_DEFINED").Spread.PositionCount);
        catalog.Refresh();

        var saved = catalog.GetRequired("TAROT_USER_DEFINED");
        // After Refresh the description and aspect ratio are taken as saved, the display name
        // gains a suffix, and the id and name passed to Save do not replace TAROT_USER_DEFINED.
        Assert.Equal(("ユーザー定義スプレッド", "二択を比べる", 1.2), (saved.DisplayName, saved.Description, saved.Spread.AspectRatio));
        Assert.Equal(["選択A", "選択B"], saved.Spread.Positions.Select(p => p.Name));
    }
}
