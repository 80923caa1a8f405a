/*
 * Reading, customer, archive, compatibility, batch, encyclopedia and spread-editor jobs of the
 * shell in the one-oracle trial.
 */
using FortuneKit.Application.Customers;
using TarotPro.Presentation.Navigation;
using TarotPro.Rulesets;

namespace TarotPro.Tests.Presentation;

public class ShellReadingTests
{
    [Fact]
    public void SeededReadingRepeatsQuestionEditKeepsTheCardsAndManualModeBlocksRedraw()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();
        // The same seed must produce the same DrawSignature both times.
        shell.RecomputeReadingWithSeed(555L);
        var signature = shell.LastReading!.DrawSignature;
        shell.RecomputeReadingWithSeed(555L);
        Assert.Equal(signature, shell.LastReading!.DrawSignature);

        // Editing the question must not trigger a redraw: the signature stays the same while the
        // preview text picks up the new question.
        shell.IntakeQuestion = "今後の展開について知りたいです。";
        Assert.Equal(signature, shell.LastReading!.DrawSignature);
        Assert.Contains("今後の展開について知りたいです", shell.PreviewText);

        // In manual mode, one card id with the reversed marker gives exactly one drawn card.
        shell.DrawModeText = "手動入力";
        shell.ManualCardsText = "MAJ00,逆";
        shell.RecomputeReading();
        var manual = Assert.Single(shell.LastReading!.Cards);
        Assert.Equal("MAJ00", manual.Card.CardId);
        // Redraw must leave the very same card instance in place (Assert.Same) and explain itself
        // in the status message.
        shell.RedrawCommand.Execute(null);
        Assert.Same(manual, Assert.Single(shell.LastReading!.Cards));
        Assert.Contains("引き直し", shell.StatusMessage);
    }

    [Fact]
    public void TrialCreatesCustomersUpToFiveAndDeletesThem()
    {
        // Four seeded customers plus one created here reach five. The sixth creation is expected
        // to be refused, with both the shell list and the store staying at five.
        using var h = new ShellHarness("顧客 一", "顧客 二", "顧客 三", "顧客 四");
        var shell = h.StartTrial();
        // This counts customers through the use case (one page of 100 from offset 0), so the check
        // does not rely on the shell's own list.
        int Stored() => h.Get<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 100, 0)).GetAwaiter().GetResult().Count;

        shell.IntakeDisplayName = "顧客 五";
        shell.CreateCustomerCommand.Execute(null);
        shell.IntakeDisplayName = "顧客 六";
        shell.CreateCustomerCommand.Execute(null);
        Assert.Contains("5件まで", shell.StatusMessage);
        Assert.Equal(5, shell.Customers.Count);
        Assert.Equal(5, Stored());

        shell.SelectedCustomer = shell.Customers.Single(c => c.DisplayName == "顧客 五");
        // AlwaysYes confirms the deletion, so the customer is removed from both the list and the
        // store.
        shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.Equal(4, shell.Customers.Count);
        Assert.Equal(4, Stored());
    }

    [Fact]
    public void DeletedCustomerLeavesTheGroupMembers()
    {
        using var h = new ShellHarness("佐藤 美咲");
        var shell = h.StartTrial();
        // The empty name still creates a customer, under the default display name that the next
        // line selects.
        foreach (var name in new[] { "高橋 健", "" })
        {
            shell.IntakeDisplayName = name;
            shell.CreateCustomerCommand.Execute(null);
        }

        shell.SelectedCustomer = shell.Customers.Single(c => c.DisplayName == "ご相談者");
        shell.DeleteSelectedCustomerCommand.Execute(null);
        // Deleting that customer is expected to leave the two other customers as group members, in
        // this order.
        Assert.Equal(["高橋 健", "佐藤 美咲"], shell.GroupMembers.Select(m => m.DisplayName));
    }

    [Fact]
    public async Task ArchiveIsKeptPerCustomerAndReproducesTheDraw()
    {
        using var h = new ShellHarness("依頼 A", "依頼 B");
        var shell = h.StartTrial();
        var (a, b) = (shell.Customers.Single(c => c.DisplayName == "依頼 A"), shell.Customers.Single(c => c.DisplayName == "依頼 B"));
        shell.SelectedCustomer = a;
        // Executing a reading, as opposed to only recomputing it, is what puts a row in the
        // selected customer's archive.
        await shell.ExecuteReadingCommand.ExecuteAsync(null);
        var signature = shell.LastReading!.DrawSignature;

        shell.SelectedCustomer = b;
        // The archive follows the selected customer: B sees no rows and A sees its one row.
        Assert.Empty(shell.ReadingArchive);
        shell.SelectedCustomer = a;
        var row = Assert.Single(shell.ReadingArchive);
        // Seed 1 replaces the current draw first, so a matching signature after reproducing can
        // only come from the archived row.
        shell.RecomputeReadingWithSeed(1L);
        shell.ReproduceReadingCommand.Execute(row.Id);

        Assert.Equal(signature, shell.LastReading!.DrawSignature);
    }

    [Fact]
    public void CompatibilityScoresSixThemesWithBirthCardsAndGroupsPairEveryone()
    {
        using var h = new ShellHarness("相手 一", "相手 二", "相手 三");
        var shell = h.StartTrial();
        shell.IntakeBirthDateText = "1990/04/12";
        // Compatibility runs between the intake birth date and the second customer in the list.
        shell.SelectedCompatibilityCustomerB = shell.Customers[1];

        shell.ExecuteCompatibilityCommand.Execute(null);
        foreach (var member in shell.GroupMembers)
        {
            member.IsSelected = true;
        }
        // The expected 3 pairs is n(n−1)/2 for three selected members.
        shell.ComputeGroupCompatibilityCommand.Execute(null);

        Assert.Equal(6, shell.CompatibilityThemes.Count);
        Assert.Contains(shell.CompatibilityThemes, t => t.Theme == "数秘（バースカード）");
        Assert.Equal(AppScreen.Compatibility, shell.SelectedScreen);
        Assert.Equal(3, shell.GroupPairs.Count);
    }

    [Fact]
    public void BatchReadingDrawsOneCardPerCsvRowAndSkipsTheHeader()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();
        shell.BatchCsvPath = Path.Combine(h.Root, "batch.csv");
        // The header line is skipped, and so is the blank line. The last row has no question
        // column but still yields a result.
        File.WriteAllLines(shell.BatchCsvPath, ["氏名,質問", "田中 一郎,仕事は？", "", "鈴木 二郎"]);

        shell.RunBatchReadingCommand.Execute(null);

        Assert.Equal(["田中 一郎", "鈴木 二郎"], shell.BatchResults.Select(r => r.DisplayName));
        Assert.All(shell.BatchResults, r => Assert.NotEmpty(r.CardName));
    }

    [Fact]
    public void EncyclopediaSearchFiltersAndTheCardJumpClearsTheSearch()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();

        // Searching by the English card name is expected to narrow the list to a single card.
        shell.CardSearchText = "The Fool";
        Assert.Equal("MAJ00", Assert.Single(shell.CardEncyclopedia).CardId);
        // Jumping to a card clears the search, restores all 78 cards, selects the card and
        // switches to the encyclopedia screen.
        shell.ShowCardInEncyclopediaCommand.Execute("MAJ01");

        Assert.Equal("", shell.CardSearchText);
        Assert.Equal(78, shell.CardEncyclopedia.Count);
        Assert.Equal("MAJ01", shell.SelectedEncyclopediaCard?.CardId);
        Assert.Equal(AppScreen.CardEncyclopedia, shell.SelectedScreen);
    }

    [Fact]
    public void UserSpreadEditorSavesIntoTheCatalog()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();
        int before = shell.UserSpreadPositions.Count;

        shell.AddUserPositionCommand.Execute(null);
        shell.UserSpreadPositions[^1].Name = "追加の位置";
        shell.SaveUserSpreadCommand.Execute(null);

        // When the store is saved directly, DefaultSpreadCatalogTests shows the catalog needs
        // Refresh first. Here the shell's save is expected to appear in the catalog at once.
        var saved = h.Get<ISpreadCatalog>().GetRequired("TAROT_USER_DEFINED").Spread.Positions;
        Assert.Equal(before + 1, saved.Count);
        Assert.Equal("追加の位置", saved[^1].Name);
    }
}
