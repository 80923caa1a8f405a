/*
 * Start, licence and assistant jobs of the shell, run as a new user: locked on the activation
 * screen until StartWork starts the one-oracle trial.
 */
using System.Security.Cryptography;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using TarotPro.Desktop;
using TarotPro.Presentation.Navigation;

namespace TarotPro.Tests.Presentation;

public class ShellStartTests
{
    [Fact]
    public void NewUserStartsLockedWithDiagnosticsAndStartWorkOpensTheOneOracleTrial()
    {
        using var h = new ShellHarness();
        // The shell is resolved without StartTrial to observe its state before StartWork runs.
        var shell = h.Get<TarotPro.Presentation.ViewModels.ShellViewModel>();
        Assert.True(shell.IsLocked);
        Assert.False(shell.IsNavigationEnabled);
        Assert.Equal(AppScreen.ManualActivation, shell.SelectedScreen);
        Assert.NotEmpty(shell.DiagnosticsLines);
        Assert.NotEmpty(shell.RecommendedAiMode);

        shell.StartWorkCommand.Execute(null);

        Assert.False(shell.IsLocked);
        Assert.True(shell.IsTrial);
        Assert.EndsWith("体験版", shell.ProductName);
        Assert.Equal(AppScreen.IntakeExecution, shell.SelectedScreen);
        // The trial is expected to show four navigation items and to offer only the one-oracle
        // spread.
        Assert.Equal(4, shell.NavItems.Count);
        Assert.Equal("TAROT_ONE_ORACLE", Assert.Single(shell.SpreadItems).SpreadId);
        // StartWork is expected to persist the first-run flag through the app state store.
        Assert.True(h.Get<IAppStateStore>().Load().FirstRunCompleted);
    }

    [Fact]
    public void LockedShellSendsEveryScreenToActivation()
    {
        using var h = new ShellHarness();
        var shell = h.Get<TarotPro.Presentation.ViewModels.ShellViewModel>();

        // Choosing the dashboard while locked must be redirected back to manual activation.
        shell.SelectedScreen = AppScreen.Dashboard;

        Assert.Equal(AppScreen.ManualActivation, shell.SelectedScreen);
    }

    [Fact]
    public void ActivationRefusesATokenSignedByAnotherKeyAndWritesARequestCode()
    {
        using var h = new ShellHarness();
        var shell = h.Get<TarotPro.Presentation.ViewModels.ShellViewModel>();
        // A freshly generated P-256 key does not match the app's embedded public key, so the
        // token's signature fails verification.
        using var foreignKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);

        shell.ActivationTokenText = new LicenseService().IssueToken("TRP-0001", [], foreignKey, "test").Compact;
        shell.ActivateCommand.Execute(null);

        Assert.False(shell.IsActivated);
        Assert.True(shell.IsLocked);
        Assert.StartsWith("認証できませんでした", shell.ActivationStatus);
        // A rejected token must not be written to the licence path under Root.
        Assert.False(File.Exists(Path.Combine(h.Root, "license.token")));
        shell.LicenseKeyText = "TRP-0001";
        // A request code is still produced from the licence key while the shell stays locked.
        shell.CreateActivationRequestCommand.Execute(null);
        Assert.NotEmpty(shell.ActivationRequestCode);
    }

    [Fact]
    public async Task ChatInTheTrialAnswersWithoutAiAndTheAssistantGivesTheUnavailableGuidance()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();

        shell.ChatInput = "逆位置ってどういう意味ですか？";
        await shell.SendChatCommand.ExecuteAsync(null);

        // The newest reply that is neither the user's message nor the welcome message is the
        // answer to the question.
        var reply = shell.ChatMessages.Last(m => !m.IsUser && !m.IsWelcome);
        Assert.Contains("製品版", reply.Text);
        // Called directly, the use case returns the unavailable-guidance constant verbatim.
        Assert.Equal(TarotAppPlatform.ChatUnavailableGuidance,
            await h.Get<AskAiAssistantUseCase>().ExecuteAsync("system", "逆位置とは？"));
    }

    [Fact]
    public async Task PolishWithoutAiTidiesTheTextAndAddsTheTrailer()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();
        // The input carries trailing spaces, a CRLF and four consecutive newlines. The expected
        // result drops the spaces, turns CRLF into LF, collapses the newline run into one blank
        // line and appends the trailer after a blank line.
        shell.ReadingEditorText = "【鑑定の概要】  \r\n本文です。\n\n\n\n【アドバイス】\n一歩ずつ。";

        await shell.PolishReadingTextCommand.ExecuteAsync(null);

        Assert.Equal("【鑑定の概要】\n本文です。\n\n【アドバイス】\n一歩ずつ。\n\n" + TarotAppPlatform.OfflinePolisherTrailer, shell.ReadingEditorText);
        Assert.Equal(OfflineTextPolisher.Mode, shell.StatusMessage);
    }

    [Fact]
    public async Task SocialPostLeavesOutEveryPartOfTheClientsName()
    {
        using var h = new ShellHarness();
        var shell = h.StartTrial();
        // The given name appears in both the display name and the theme, so the draft must drop
        // every part of the name while keeping the hashtag.
        shell.IntakeDisplayName = "サンプル 花子";
        shell.IntakeThemeText = "花子の転職";
        shell.RecomputeReadingWithSeed(20260614L);

        await shell.GenerateSocialPostCommand.ExecuteAsync(null);

        Assert.Contains("#タロット占い", shell.SocialPostDraftText);
        Assert.DoesNotContain("花子", shell.SocialPostDraftText);
        Assert.DoesNotContain("サンプル", shell.SocialPostDraftText);
    }
}
