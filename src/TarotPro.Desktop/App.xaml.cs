/*
 * Starts the WPF tarot reading application: it applies calendar, skin and accent settings, builds
 * a dependency-injection container in ConfigureServices, then checks the command line for one of
 * many headless modes such as license tooling, self-checks, UI rendering and file exports. The
 * first mode flag found runs its helper against the container's singleton ShellViewModel and shuts
 * the app down with an exit code; only when no mode matches does the main window open. The export
 * helpers share one pattern: make the output folder absolute and create it, make sure a reading
 * exists, call an exporter service, then write a result JSON beside the output. Mode options are
 * read by TryGetArgValue in both "--key value" and "--key=value" form.
 */
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.LocalAi;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using FortuneKit.Wpf;
using FortuneKit.Wpf.Services;
using Microsoft.Extensions.DependencyInjection;
using TarotPro.Application.Operations;
using TarotPro.Application.Readings;
using TarotPro.Application.RuleSets;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Desktop.Rendering;
using TarotPro.Pdf;
using TarotPro.Presentation.Navigation;
using TarotPro.Presentation.ViewModels;
using TarotPro.Rulesets;
using TarotPro.Text;
using TarotPro.Text.Library;

namespace TarotPro.Desktop;

/// <summary>
/// タロット鑑定システム WPF アプリケーション。
/// </summary>
public partial class App : System.Windows.Application
{
    /// <summary>
    /// Set once in OnStartup and disposed in OnExit; it stays null if startup never reaches the
    /// build step, which is why OnExit uses the null-conditional call.
    /// </summary>
    private ServiceProvider? _serviceProvider;

    /// <summary>
    /// Order matters here: culture, skin and edition switches are applied before the container is
    /// built, the container is built before any command-line mode so each mode can resolve
    /// services, and each mode calls Shutdown and then returns so the window code at the end never
    /// runs for it.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        AppCulture.EnsureGregorianCalendar();
        base.OnStartup(e);
        FortuneSkin.Apply(this);
        // 実用スキンが有効なときは Wpf.Ui の既定アクセント（淡い水色）ではなく青緑で統一する
        if (FortuneSkin.IsActive)
        {
            Wpf.Ui.Appearance.ApplicationAccentColorManager.Apply(
                System.Windows.Media.Color.FromRgb(14, 110, 92),
                Wpf.Ui.Appearance.ApplicationTheme.Light, false, false);
        }

        // The premium library switch follows the edition and is set before any service is resolved
        // from the container.
        PremiumReadingLibrary.Enabled = AppEdition.IsPremium;

        var services = new ServiceCollection();
        ConfigureServices(services);
        _serviceProvider = services.BuildServiceProvider();

        // ライセンス関連のコマンドラインモードは UI 描画前に処理して即終了する。
        string? cliKeygenOut = TryGetArgValue(e.Args, "--license-keygen");
        // Key generation writes to the value given after --license-keygen; a bare flag with no
        // value yields null, so this mode is skipped.
        if (cliKeygenOut is not null)
        {
            LicenseCli.GenerateKeys(cliKeygenOut);
            Shutdown(0);
            return;
        }
        // Unlike TryGetArgValue, Contains is an exact, case-sensitive match on a whole argument,
        // so "--LICENSE-ISSUE" or "--license-issue=x" does not enter this branch. A missing
        // --reason becomes "purchase"; a missing --key, --request or --out is passed on as null.
        if (e.Args.Contains("--license-issue"))
        {
            LicenseCli.IssueToken(
                TryGetArgValue(e.Args, "--key"),
                TryGetArgValue(e.Args, "--request"),
                TryGetArgValue(e.Args, "--reason") ?? "purchase",
                TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }
        // 連番ライセンスパックの一括出力。
        if (e.Args.Contains("--license-batch"))
        {
            // A missing or non-numeric --count becomes 100, while "25" gives 25; any parsed
            // integer, including zero or a negative, is passed on unchanged.
            int batchCount = int.TryParse(TryGetArgValue(e.Args, "--count"), out int cv) ? cv : 100;
            LicenseCli.GenerateBatch(
                TryGetArgValue(e.Args, "--key"),
                batchCount,
                TryGetArgValue(e.Args, "--out"),
                TryGetArgValue(e.Args, "--prefix") ?? "TRP");
            Shutdown(0);
            return;
        }

        var cliRequestOut = TryGetArgValue(e.Args, "--license-request");
        if (cliRequestOut is not null)
        {
            // The request is built from the product code and a "machine|user" pair, and only its
            // RequestCode text is written to the --license-request path.
            var request = (_serviceProvider.GetRequiredService<CreateManualActivationRequestUseCase>())
                .Execute("PRO-LICENSE", $"{System.Environment.MachineName}|{System.Environment.UserName}");
            File.WriteAllText(cliRequestOut, request.RequestCode);
            Shutdown(0);
            return;
        }
        var activateToken = TryGetArgValue(e.Args, "--license-activate");
        if (activateToken is not null)
        {
            // Leading and trailing whitespace is removed from the token before activation, so a
            // token pasted with a trailing newline is still passed cleanly.
            var result = (_serviceProvider.GetRequiredService<ActivateLicenseUseCase>())
                .Execute(activateToken.Trim());
            // The summary goes to standard output, and when --out is given the full result is also
            // written as indented JSON; the exit code is 0 only when IsActivated is true.
            Console.WriteLine($"IsActivated={result.IsActivated} / Edition={result.Edition} / Detail={result.Detail}");
            var outPath = TryGetArgValue(e.Args, "--out");
            if (outPath is not null)
            {
                File.WriteAllText(outPath, JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }));
            }
            Shutdown(result.IsActivated ? 0 : 1);
            return;
        }

        // テスト用コマンドライン: --self-test で起動状態・デッキ・サンプル鑑定の検証結果を JSON に書き出して終了する。
        var selfTestPath = TryGetArgValue(e.Args, "--self-test");
        // The self-test and the check modes below always exit with 0; their PASS or FAIL verdict
        // exists only in the JSON they write.
        if (selfTestPath is not null)
        {
            RunSelfTest(_serviceProvider, selfTestPath);
            Shutdown(0);
            return;
        }

        // テスト用コマンドライン: --verify-lock-fix でロック時の画面遷移を検証して JSON に書き出す。
        var lockFixPath = TryGetArgValue(e.Args, "--verify-lock-fix");
        if (lockFixPath is not null)
        {
            RunVerifyLockFix(_serviceProvider, lockFixPath);
            Shutdown(0);
            return;
        }
        // テスト用コマンドライン: --verify-fixes で鑑定・相性・カード図鑑まわりの挙動を検証して JSON に書き出す。
        var verifyFixesPath = TryGetArgValue(e.Args, "--verify-fixes");
        if (verifyFixesPath is not null)
        {
            RunVerifyFixes(_serviceProvider, verifyFixesPath);
            Shutdown(0);
            return;
        }

        // テスト用コマンドライン: --chat-test でAIチャットを1問送り、回答をJSONに書き出す。
        var chatTestPath = TryGetArgValue(e.Args, "--chat-test");
        if (chatTestPath is not null)
        {
            // A missing --q falls back to a fixed sample question about reversed cards.
            RunChatTest(_serviceProvider, chatTestPath, TryGetArgValue(e.Args, "--q") ?? "逆位置ってどういう意味ですか？");
            Shutdown(0);
            return;
        }

        // テスト用コマンドライン: --social-test でSNS 投稿用報告投稿文をAIまたはオフライン手法から生成し、JSONに書き出す。
        var socialTestPath = TryGetArgValue(e.Args, "--social-test");
        if (socialTestPath is not null)
        {
            RunSocialPostTest(_serviceProvider, socialTestPath);
            Shutdown(0);
            return;
        }

        // テスト用コマンドライン: --render-ui <path> で今の画面を PNG に書き出して終了する。
        var renderPath = TryGetArgValue(e.Args, "--render-ui");
        if (renderPath is not null)
        {
            // --screen defaults to "board", which ApplyScreen maps to the spread board; the other
            // options stay null when absent, and RenderUi skips each null one.
            RenderUi(
                _serviceProvider,
                renderPath,
                TryGetArgValue(e.Args, "--screen") ?? "board",
                TryGetArgValue(e.Args, "--spread"),
                TryGetArgValue(e.Args, "--seed"),
                TryGetArgValue(e.Args, "--name"),
                TryGetArgValue(e.Args, "--question"),
                TryGetArgValue(e.Args, "--theme"),
                TryGetArgValue(e.Args, "--date"));
            Shutdown(0);
            return;
        }

        // サンプル鑑定書PDF: --export-sample-pdf <出力フォルダ> [--pdf-kind summary|detail|compatibility|complete] [--trial]
        // 固定シードのサンプル鑑定から出力する。
        var sampleExportDir = TryGetArgValue(e.Args, "--export-sample-pdf");
        if (sampleExportDir is not null)
        {
            // --trial is a presence flag checked with an exact Contains, so it has no "=value"
            // form.
            ExportSamplePdf(_serviceProvider, sampleExportDir, TryGetArgValue(e.Args, "--pdf-kind"), e.Args.Contains("--trial"));
            Shutdown(0);
            return;
        }

        // ── SNS 紹介カード画像の書き出し ──
        // --export-sns <出力フォルダ> [--date] [--template] [--size] [--color] [--week]
        // 出力先には sns-export-result.json を出す。
        var snsExportDir = TryGetArgValue(e.Args, "--export-sns");
        if (snsExportDir is not null)
        {
            // This and the following export modes turn their boolean result into the exit code: 0
            // on success, 1 on failure.
            bool snsOk = ExportSnsImages(
                _serviceProvider,
                snsExportDir,
                TryGetArgValue(e.Args, "--date"),
                TryGetArgValue(e.Args, "--template"),
                TryGetArgValue(e.Args, "--size"),
                TryGetArgValue(e.Args, "--color"),
                e.Args.Contains("--week"));
            Shutdown(snsOk ? 0 : 1);
            return;
        }

        // ── メール鑑定パック 下書き書き出し ──
        var mailDraftDir = TryGetArgValue(e.Args, "--export-mail-draft");
        if (mailDraftDir is not null)
        {
            bool mailOk = ExportMailDraft(_serviceProvider, mailDraftDir, TryGetArgValue(e.Args, "--chars"), TryGetArgValue(e.Args, "--theme"));
            Shutdown(mailOk ? 0 : 1);
            return;
        }

        // ── 鑑定文の TXT / Word(RTF) 書き出し ──
        var textExportDir = TryGetArgValue(e.Args, "--export-text");
        if (textExportDir is not null)
        {
            bool textOk = ExportTextReport(_serviceProvider, textExportDir, TryGetArgValue(e.Args, "--format"));
            Shutdown(textOk ? 0 : 1);
            return;
        }

        // ── 予約 ICS カレンダー出力 ──
        var icsExportDir = TryGetArgValue(e.Args, "--export-ics");
        if (icsExportDir is not null)
        {
            bool icsOk = ExportIcsCalendar(_serviceProvider, icsExportDir, TryGetArgValue(e.Args, "--from"), TryGetArgValue(e.Args, "--days"));
            Shutdown(icsOk ? 0 : 1);
            return;
        }

        // ── 事前準備シート（PDF）──
        var prepExportDir = TryGetArgValue(e.Args, "--export-prepsheet");
        if (prepExportDir is not null)
        {
            bool prepOk = ExportPrepSheetPdf(_serviceProvider, prepExportDir, TryGetArgValue(e.Args, "--date"), TryGetArgValue(e.Args, "--theme"));
            Shutdown(prepOk ? 0 : 1);
            return;
        }

        // テスト用コマンドライン: --open-screen <id> で起動直後に指定の画面を開く（ロック状態はそのまま）。
        var openScreen = TryGetArgValue(e.Args, "--open-screen");
        // The shell is resolved even when --open-screen is absent; as a singleton it is the same
        // instance every later resolution from this container returns.
        var shell = _serviceProvider.GetRequiredService<ShellViewModel>();
        if (openScreen is not null)
        {
            ApplyScreen(shell, openScreen, allowUnlock: false);
        }

        // Pro 以上では起動時に PC に合った AI モデルを用意する。
        if (AppEdition.IsProLevel)
        {
            // The model check runs before the main window is created, with no owner window, and
            // only for Pro-level editions.
            ModelDownloadDialog.EnsureModel(TarotAppPlatform.LocalAi, owner: null);
        }

        // MainWindow is a singleton, so this is the same window instance any other resolution from
        // this container would return.
        var window = _serviceProvider.GetRequiredService<MainWindow>();
        window.Show();

        // アップデート確認。失敗してもアプリは継続。
        UpdatePrompt.StartBackgroundCheck(window, "tarot-pro", true);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Disposing the provider also disposes the IDisposable services it created; this happens
        // before the base class exit handling runs.
        _serviceProvider?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Most services are singletons, so one instance per app run is shared by every consumer, while
    /// use cases are transient and created fresh on each resolution. Factory registrations pass
    /// paths and settings from TarotAppPlatform, so storage locations are chosen here and not
    /// inside the services.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe(TarotAppPlatform.AppDataFolderName));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        // The license manager receives the license service, an embedded PEM public key passed
        // verbatim as a string, and the token path.
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
            sp.GetRequiredService<ILicenseService>(),
            // ライセンス検証用の公開鍵。
            "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAER5zr19QGqXDBEVUP/4OVEbW+ZxyU\n+M2AUIsQFZCNcS69H2Sanjz8F5C3zHp2a2vWmXacvQXLLG8qSBE33hkMrw==\n-----END PUBLIC KEY-----",
            TarotAppPlatform.LicenseTokenPath));
        services.AddSingleton<IUserSpreadStore>(_ => new JsonUserSpreadStore(null));
        // The spread catalog is built on the user spread store resolved from the container, so
        // both share the one store singleton registered just above.
        services.AddSingleton<ISpreadCatalog>(sp =>
            new DefaultSpreadCatalog(sp.GetRequiredService<IUserSpreadStore>()));
        services.AddSingleton<IDeckProvider, CsvDeckProvider>();
        services.AddSingleton<ITarotEngine, TarotEngine>();

        services.AddSingleton<IReadingArchiveStore>(_ => new JsonReadingArchiveStore(null));
        services.AddSingleton<IProfessionalReadingTextGenerator, ProfessionalReadingTextGenerator>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(TarotAppPlatform.ReportLayoutPath));
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(TarotAppPlatform.CockpitNoteStorePath));
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(TarotAppPlatform.MailTemplateStorePath));
        // メール文面＋PDF の併用出力: PDF 部分は別プロジェクトで実装し注入する。
        services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
        // プレーンテキスト／Word(RTF) 出力
        services.AddSingleton<ITextReportExporter, TextReportExporter>();
        // 予約の ICS（RFC 5545）書き出し。
        services.AddSingleton<IIcsExporter, IcsExporter>();
        services.AddSingleton<IPrepSheetPdfExporter, PrepSheetPdfExporter>();
        // 鑑定結果PDF: アプリ依存の TarotPdfReportExporter を IReadingReportExporter として提供する。
        services.AddSingleton<IReadingReportExporter, TarotPdfReportExporter>();
        // The previewer is not a separate object: it resolves the registered exporter and casts
        // it, so both interfaces share one instance, and the cast throws InvalidCastException at
        // resolution if the exporter type does not implement IReadingReportPreviewer.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddSingleton<ISnsCardImageExporter, SnsCardImageExporter>();
        services.AddSingleton<IConfirmationDialog, WpfConfirmationDialog>();
        services.AddTransient<DeleteCustomerUseCase>();

        // One LlamaServerHost instance is shared by the text polisher, the AI chat and the social
        // post generator registered below.
        services.AddSingleton<LlamaServerHost>(_ => new LlamaServerHost(TarotAppPlatform.LocalAi));
        // アプリ側の磨き用指示文（占いの用語・カード名・誇張しない方針）を渡す。
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
            sp.GetRequiredService<LlamaServerHost>(), TarotAppPlatform.PolisherSystemPrompt,
            new OfflineTextPolisher(TarotAppPlatform.OfflinePolisherTrailer)));

        // AI チャット（補足の質問応答）。AI が使えない PC 向けの案内文はアプリ側に置く。
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(
            sp.GetRequiredService<LlamaServerHost>(), TarotAppPlatform.ChatUnavailableGuidance));
        services.AddTransient<AskAiAssistantUseCase>();

        // SNS 投稿用の報告投稿文生成。AI が使えない場合はオフライン生成にフォールバック。
        services.AddSingleton<OfflineSocialPostComposer>();
        // The generator takes the shared host plus the OfflineSocialPostComposer singleton
        // registered on the line above, the same instance any other consumer receives.
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
            sp.GetRequiredService<LlamaServerHost>(), sp.GetRequiredService<OfflineSocialPostComposer>()));
        services.AddTransient<GenerateSocialPostUseCase>();

        // The practitioner's own identity is data, not code: branding defaults read from this
        // profile, seeded with the shipped tarot defaults.
        services.AddSingleton<IPractitionerProfileStore>(_ =>
            new JsonPractitionerProfileStore(TarotAppPlatform.PractitionerProfilePath, TarotBranding.DefaultProfile));

        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(TarotAppPlatform.AppStatePath));
        services.AddSingleton<ISaveLocationPicker, WpfSaveLocationPicker>();

        // SQLite のデータ設定。
        services.AddSingleton<SqliteDataOptions>(TarotAppPlatform.CreateDataOptions());
        // 暗号化バックアップ。
        services.AddSingleton<IApplicationBackupService>(provider =>
            new EncryptedBackupService(
                provider.GetRequiredService<SqliteDataOptions>().DatabasePath,
                TarotAppPlatform.BackupFormat));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, SqlitePracticeRepository>();
        services.AddTransient<RunFirstDiagnosticsUseCase>();
        services.AddTransient<CreateManualActivationRequestUseCase>();
        services.AddTransient<GetLicenseStatusUseCase>();
        services.AddTransient<ActivateLicenseUseCase>();
        services.AddTransient<GetSpreadsUseCase>();
        services.AddTransient<GetStartupRouteUseCase>();
        services.AddTransient<InitializeCustomerStoreUseCase>();
        services.AddTransient<SearchCustomersUseCase>();
        services.AddTransient<CreateCustomerUseCase>();
        services.AddTransient<UpdateCustomerUseCase>();
        services.AddTransient<CreateReadingSessionUseCase>();
        services.AddTransient<ListReadingSessionsUseCase>();
        services.AddTransient<ExecuteReadingUseCase>();
        services.AddTransient<ExportPdfReportUseCase>();
        services.AddTransient<CreateBackupUseCase>();
        services.AddTransient<RestoreBackupUseCase>();
        services.AddTransient<PolishReadingTextUseCase>();
        services.AddTransient<InitializePracticeStoreUseCase>();
        services.AddTransient<CreateAppointmentUseCase>();
        services.AddTransient<ListAppointmentsUseCase>();
        services.AddTransient<GetRevenueSummaryUseCase>();
        services.AddTransient<GetMonthlyRevenueUseCase>();

        // Both are singletons, which lets OnStartup and every command-line helper change one shell
        // and then render or show that same state.
        services.AddSingleton<ShellViewModel>();
        services.AddSingleton<MainWindow>();
    }

    /// <summary>--xxx AAA の AAA、または --xxx=AAA の AAA を取り出す。</summary>
    private static string? TryGetArgValue(string[] args, string key)
    {
        for (int i = 0; i < args.Length; i++)
        {
            // Arguments are scanned left to right and the first match wins. With ["--seed", "42"]
            // this returns "42"; key matching ignores case, a key that is the last argument gives
            // no value, and the space form returns the next argument whatever it is, even another
            // flag.
            if (args[i].Equals(key, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                return args[i + 1];
            }
            if (args[i].StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
            {
                // The slice starts just past the "=", so for key "--days" and argument "--days=7"
                // it starts at index 7 and yields "7"; surrounding double quotes are trimmed but
                // spaces are kept.
                return args[i][(key.Length + 1)..].Trim('"');
            }
        }
        // null means the key was absent or had no value; callers read it as "use the default" or
        // "mode not requested".
        return null;
    }

    /// <summary>
    /// テスト用: 鑑定条件を設定して占ったうえで、指定の画面を PNG に書き出す。
    /// </summary>
    private static void RenderUi(IServiceProvider provider, string path, string screen,
        string? spread, string? seedText, string? name, string? question, string? theme,
        string? dateText = null)
    {
        // Intake fields, spread and date are set on the shared shell before the reading is
        // recomputed, so the draw uses them; each blank or missing option leaves the shell's
        // current value in place.
        var shell = provider.GetRequiredService<ShellViewModel>();

        // サンプルの鑑定条件（依頼者名・質問・テーマ・スプレッド）を先に入れてから占う。
        if (!string.IsNullOrWhiteSpace(name))
        {
            shell.IntakeDisplayName = name.Trim();
        }
        if (!string.IsNullOrWhiteSpace(question))
        {
            shell.IntakeQuestion = question.Trim();
        }
        if (!string.IsNullOrWhiteSpace(theme))
        {
            shell.IntakeThemeText = theme.Trim();
        }
        if (!string.IsNullOrWhiteSpace(spread))
        {
            shell.SelectedSpreadId = spread.Trim();
        }
        if (!string.IsNullOrWhiteSpace(dateText))
        {
            shell.DailyCard.SelectedDateText = dateText.Trim();
        }

        // A numeric --seed gives a repeatable draw through RecomputeReadingWithSeed; a missing or
        // non-numeric seed such as "abc" falls back to RecomputeReading without a seed.
        if (long.TryParse(seedText, out var seed))
        {
            shell.RecomputeReadingWithSeed(seed);
        }
        else
        {
            shell.RecomputeReading();
        }

        // "group" implies one-to-one as well: the first three group members (fewer if the list is
        // shorter) are selected and the group command runs, then the one-to-one computation runs,
        // and the screen shown is "compatibility".
        bool group = screen.Equals("group", StringComparison.OrdinalIgnoreCase);
        bool oneToOne = screen.Equals("compatibility", StringComparison.OrdinalIgnoreCase) || group;
        if (group)
        {
            foreach (var member in shell.GroupMembers.Take(3))
            {
                member.IsSelected = true;
            }
            shell.ComputeGroupCompatibilityCommand.Execute(null);
        }
        if (oneToOne)
        {
            shell.ComputeOneToOneCompatibility();
        }
        // The first card is filled in only when no card is selected yet, so an existing selection
        // is kept.
        if (screen.Equals("encyclopedia", StringComparison.OrdinalIgnoreCase)
            && shell.SelectedEncyclopediaCard is null)
        {
            // 撮影用: 既定では最初のカードの解説を表示する。
            shell.SelectedEncyclopediaCard = shell.CardEncyclopedia.FirstOrDefault();
        }

        // allowUnlock is true here, so every screen except the two activation screens is rendered
        // as if the app were activated.
        ApplyScreen(shell, group ? "compatibility" : screen, allowUnlock: true);

        var window = provider.GetRequiredService<MainWindow>();
        // --render-height is read from Environment.GetCommandLineArgs, the process arguments, not
        // from a passed-in array; a missing or unparsable value gives 980.
        double height = double.TryParse(TryGetArgValue(Environment.GetCommandLineArgs(), "--render-height"), out var h) ? h : 980;
        window.RenderToPng(path, height);
    }

    private static void ExportSamplePdf(IServiceProvider provider, string outputDirectory, string? kindText, bool isTrial = false)
    {
        // The folder is made absolute and then created; CreateDirectory does nothing when the
        // folder already exists.
        var dir = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(dir);

        // Null becomes an empty key, which falls to the Update case. ASCII keys are lowercased, so
        // "Detail" matches "detail"; the Japanese keys pass through ToLowerInvariant unchanged.
        var kindKey = (kindText ?? "").Trim().ToLowerInvariant();
        // 出力種別（summary / detail / 相性 / complete、それ以外は更新版）。
        var kind = kindKey switch
        {
            "summary" or "digest" or "要約" or "要約版" => ReportExportKind.Summary,
            "detail" or "詳細" or "詳細版" => ReportExportKind.Detail,
            "相性" or "compatibility" => ReportExportKind.Compatibility,
            "premium" or "完全" or "complete" or "full" => ReportExportKind.Complete,
            _ => ReportExportKind.Update,
        };

        // サンプル鑑定を用意する。相性版は相性スプレッド、それ以外はケルト十字で引く。
        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IntakeDisplayName = "サンプル 花子";
        shell.IntakeQuestion = "転職を考えています。今後の仕事の流れはどうなりますか。";
        shell.IntakeThemeText = "仕事";
        // The compatibility kind uses the relationship spread; every other kind uses the Celtic
        // Cross.
        shell.SelectedSpreadId = kind == ReportExportKind.Compatibility
            ? "TAROT_RELATIONSHIP" : "TAROT_CELTIC_CROSS";
        // The fixed seed makes each sample export draw the same cards from run to run.
        shell.RecomputeReadingWithSeed(20260614L);
        // If the seeded draw left LastReading null, the export stops here with
        // InvalidOperationException.
        var reading = shell.LastReading ?? throw new InvalidOperationException("Reading draw failed for sample PDF.");
        // For the Complete kind a sample customer with a birth date is selected before the report
        // lines are built, so the instance method BuildCompleteReportLines runs with that customer
        // selected; the other kinds use the static BuildReportLines.
        if (kind == ReportExportKind.Complete)
        {
            // 完全版はカルテ情報（誕生日 → バースカード等）を含めて確認する。
            shell.SelectedCustomer = new TarotPro.Presentation.Models.CustomerListItem(
                "SAMPLE-COMPLETE-BIRTHCARD", reading.Subject.DisplayName, "", new DateOnly(1994, 4, 12), null, "女", "未実行");
        }

        var exporter = provider.GetRequiredService<IReadingReportExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        // The SVG layout is built only when the shell has a Presenter; otherwise null is passed in
        // the request.
        var svgLayout = shell.Presenter is null ? null : SpreadLayoutSvgBuilder.Build(shell.Presenter);
        var text = provider.GetRequiredService<IProfessionalReadingTextGenerator>().Generate(reading, shell.IntakeThemeText);
        var lines = kind == ReportExportKind.Complete
            ? shell.BuildCompleteReportLines(reading)
            : ShellViewModel.BuildReportLines(reading);

        // The async export is waited on synchronously with GetAwaiter().GetResult(), so an
        // exception surfaces directly, not wrapped in AggregateException, and the result JSON is
        // written only after the export completes.
        var result = exporter.ExportAsync(new ReportExportRequest(
            reading.Subject.DisplayName, shell.IntakeThemeText, shell.SelectedSpreadName,
            text, lines, dir, kind, profile, svgLayout, isTrial), default).GetAwaiter().GetResult();

        // The result file name follows the kind, for example sample-summary-pdf-result.json or
        // sample-update-pdf-result.json.
        var kindName = kind == ReportExportKind.Complete ? "complete" : kind.ToString().ToLowerInvariant();
        var json = Path.Combine(dir, $"sample-{kindName}-pdf-result.json");
        File.WriteAllText(json, JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }), System.Text.Encoding.UTF8);
    }

    /// <summary>SNS 紹介カード画像 PNG の書き出しモード。テンプレート（報告/今週の流れ/カードのことば）
    /// ×サイズ（正方形/縦長）×色（白地/紺地/生成り）の組み合わせで画像を書き出す。</summary>
    private static bool ExportSnsImages(
        IServiceProvider provider, string outputDirectory,
        string? dateText, string? templateText, string? sizeText, string? colorText,
        bool exportWeek)
    {
        var dir = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(dir);
        // Dates are parsed with the invariant culture; a missing or unparsable --date falls back
        // to today's local date.
        var date = DateOnly.TryParse(dateText, CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var d) ? d : DateOnly.FromDateTime(DateTime.Now);
        // The template accepts names or digits: "2" gives WeekFlow, "3" gives CardWords, and
        // anything else, including the default "1", gives TodayCard. Size and colour follow the
        // same rule, with Square and White as their fallbacks.
        var templateRaw = (templateText ?? "1").Trim().ToLowerInvariant();
        var template = templateRaw switch
        {
            "week" or "week-flow" or "今週の流れ" or "2" => SnsCardTemplateKind.WeekFlow,
            "words" or "card-words" or "カードのことば" or "3" => SnsCardTemplateKind.CardWords,
            _ => SnsCardTemplateKind.TodayCard,
        };
        var sizeRaw = (sizeText ?? "square").Trim().ToLowerInvariant();
        var size = sizeRaw switch
        {
            "portrait" or "tate" or "縦長" => SnsCardSizeKind.Portrait,
            _ => SnsCardSizeKind.Square,
        };
        var colorRaw = (colorText ?? "white").Trim().ToLowerInvariant();
        var colorTheme = colorRaw switch
        {
            "navy" or "紺" or "紺地" => SnsCardColorThemeKind.Navy,
            "kinari" or "生成り" => SnsCardColorThemeKind.Kinari,
            _ => SnsCardColorThemeKind.White,
        };
        // --week overrides whatever --template said, so a week export always uses the WeekFlow
        // template.
        if (exportWeek) template = SnsCardTemplateKind.WeekFlow;

        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var exporter = provider.GetRequiredService<ISnsCardImageExporter>();
        var req = new SnsCardExportRequest(template, date, size, colorTheme, profile, dir);
        bool ok;
        if (exportWeek)
        {
            IReadOnlyList<SnsCardExportResult> results = exporter.ExportWeek(req);
            // Success for a week export is judged from the first result only: there must be at
            // least one result, and it must have a non-empty OutputPath. Only that first result's
            // Message is printed on failure.
            ok = results.Count > 0 && !string.IsNullOrEmpty(results[0].OutputPath);
            File.WriteAllText(Path.Combine(dir, "sns-export-result.json"), JsonSerializer.Serialize(new
            {
                Mode = "week",
                Count = results.Count,
                Files = results
            }, new JsonSerializerOptions { WriteIndented = true }), System.Text.Encoding.UTF8);
            if (!ok && results.Count > 0) Console.Error.WriteLine(results[0].Message);
        }
        else
        {
            var result = exporter.Export(req);
            // An empty or null OutputPath is the failure signal; the JSON is written either way,
            // so the message is kept.
            ok = !string.IsNullOrEmpty(result.OutputPath);
            File.WriteAllText(Path.Combine(dir, "sns-export-result.json"), JsonSerializer.Serialize(new
            {
                Mode = "single",
                File = result
            }, new JsonSerializerOptions { WriteIndented = true }), System.Text.Encoding.UTF8);
            if (!ok) Console.Error.WriteLine(result.Message);
        }
        return ok;
    }

    /// <summary>画面 ID から表示する画面を切り替える。allowUnlock=true のときは、
    /// 認証画面以外なら有効化済みとして扱う。</summary>
    private static void ApplyScreen(ShellViewModel shell, string screen, bool allowUnlock)
    {
        // The id is lowercased but not trimmed, so "Dashboard" works while " dashboard" falls to
        // the default.
        var key = screen.ToLowerInvariant();
        // With allowUnlock the shell is marked activated for every id except the two activation
        // ids, and this happens before the screen is set.
        if (allowUnlock && key is not ("activation" or "manual-activation"))
        {
            shell.IsActivated = true;
        }
        // Several aliases map to each screen, and any unknown id, including an empty one, opens
        // the spread board.
        shell.SelectedScreen = key switch
        {
            "diagnostics" or "first-run" => AppScreen.FirstRunDiagnostics,
            "activation" or "manual-activation" => AppScreen.ManualActivation,
            "dashboard" => AppScreen.Dashboard,
            "dailycard" or "daily-card" or "daily" or "today" => AppScreen.DailyCard,
            "customers" or "customer" => AppScreen.CustomerManagement,
            "intake" => AppScreen.IntakeExecution,
            "spreadboard" or "board" or "spread" or "meiban" => AppScreen.SpreadBoard,
            "carddetails" or "cards" or "details" => AppScreen.CardDetails,
            "card-encyclopedia" or "cardbook" or "encyclopedia" or "cardencyclopedia" => AppScreen.CardEncyclopedia,
            "study" or "learning" or "gakushu" => AppScreen.Learning,
            "overall" or "message" or "overallmessage" => AppScreen.OverallMessage,
            "compatibility" => AppScreen.Compatibility,
            "editor" or "reading-editor" => AppScreen.ReadingTextEditor,
            "pdf" => AppScreen.PdfReport,
            "studio" or "report-studio" => AppScreen.ReportStudio,
            "bunko" or "library" or "library-viewer" => AppScreen.LibraryViewer,
            "cockpit" or "live-cockpit" or "live" => AppScreen.LiveCockpit,
            "mail-pack" or "mail-reading-pack" or "mail" => AppScreen.MailReadingPack,
            "ruleset-settings" or "spreadsettings" or "spread-settings" => AppScreen.SpreadSettings,
            "master-data" or "master" => AppScreen.MasterDataManagement,
            "practice" or "appointments" => AppScreen.Practice,
            "assistant" or "ai-assistant" or "chat" or "ai" => AppScreen.AiAssistant,
            "social-post" or "socialpost" or "social" or "sns" => AppScreen.SocialPost,
            "settings" => AppScreen.Settings,
            _ => AppScreen.SpreadBoard,
        };
    }

    /// <summary>占いを1件も走らせていない状態なら、ここで占ってから結果を返す。
    /// これにより CLI の書き出しモードでも鑑定結果を使える。</summary>
    private static TarotReading EnsureReadingComputed(ShellViewModel shell)
    {
        // A draw happens only when no reading exists, so an earlier seeded reading on the shared
        // shell is reused, not replaced.
        if (shell.LastReading is null)
        {
            shell.RecomputeReading();
        }
        return shell.LastReading ?? throw new InvalidOperationException("Reading draw failed for CLI export.");
    }

    /// <summary>メール鑑定パックの下書き書き出しモード。本文の下書きと PDF を書き出し、
    /// mail-draft-result.json に文字数や見出しなどの情報を残す。</summary>
    private static bool ExportMailDraft(IServiceProvider provider, string outputDirectory, string? charsText, string? themeText)
    {
        // --chars is clamped to 200..6000: "100" gives 200, "9000" gives 6000, and a missing or
        // non-numeric value gives 1600.
        int chars = int.TryParse(charsText, out var c) ? Math.Clamp(c, 200, 6000) : 1600;
        var dir = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(dir);
        // Non-premium editions still create the folder and write a result JSON with an empty
        // PdfOutputPath, then return false, so the process exits with 1.
        if (!AppEdition.IsPremium)
        {
            // プロプレミアム版限定の機能。
            Console.Error.WriteLine("メール鑑定パックはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。");
            File.WriteAllText(Path.Combine(dir, "mail-draft-result.json"), JsonSerializer.Serialize(new
            {
                PdfOutputPath = "",
                Message = "メール鑑定パックはプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。"
            }, new JsonSerializerOptions { WriteIndented = true }), System.Text.Encoding.UTF8);
            return false;
        }

        var shell = provider.GetRequiredService<ShellViewModel>();
        var reading = EnsureReadingComputed(shell);
        // The loose theme text is resolved to a mail category whose ReadingTheme, Id and Label
        // drive the body text, the draft length and the placeholders below.
        var category = MailDraftBuilder.ResolveCategoryFromLoose(themeText);
        var execute = provider.GetRequiredService<ExecuteReadingUseCase>();
        // The body is regenerated from the existing reading, keeping its cards and reversal
        // setting, with the category's reading theme in place of the intake theme.
        var bodyResult = execute.RegenerateText(reading, reading.Subject.DisplayName, reading.Subject.Question, category.ReadingTheme, reading.Reversal);
        var draft = MailDraftBuilder.Build(bodyResult.ReadingText, category.Id, chars);
        var templates = provider.GetRequiredService<IMailTemplateStore>().Load();
        // Fill replaces {customerName} and {category} in a template; a null template becomes an
        // empty string before the replacements.
        string Fill(string t) => (t ?? "").Replace("{customerName}", reading.Subject.DisplayName).Replace("{category}", category.Label);
        var exporter = provider.GetRequiredService<IMailReadingPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var result = exporter.Export(new MailReadingPdfRequest(
            reading.Subject.DisplayName, category.Label, chars, draft.Text,
            Fill(templates.Greeting), Fill(templates.Closing), Fill(templates.Disclaimer), dir, profile));
        // The length check is only reported in the JSON; the return value depends solely on
        // whether the PDF got an output path.
        bool lengthOk = draft.CharCount >= draft.LowerBound && draft.CharCount <= draft.UpperBound;
        var info = new
        {
            CategoryId = category.Id,
            CategoryLabel = category.Label,
            TargetChars = draft.TargetChars,
            CharCount = draft.CharCount,
            LowerBound = draft.LowerBound,
            UpperBound = draft.UpperBound,
            WithinBounds = lengthOk,
            UsedHeadingCount = draft.UsedHeadings.Count,
            UsedHeadings = draft.UsedHeadings,
            DraftText = draft.Text,
            PdfOutputPath = result.OutputPath,
            PdfPageCount = result.PageCount,
            PdfMessage = result.Message
        };
        File.WriteAllText(Path.Combine(dir, "mail-draft-result.json"), JsonSerializer.Serialize(info, new JsonSerializerOptions { WriteIndented = true }), System.Text.Encoding.UTF8);
        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }
        return true;
    }

    /// <summary>鑑定文の TXT/RTF（Word用）書き出しモード。
    /// 結果を text-export-result.json に残す。</summary>
    private static bool ExportTextReport(IServiceProvider provider, string outputDirectory, string? formatText)
    {
        var dir = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(dir);
        // Only "rtf" or "word" select RTF; anything else, including a missing --format, gives
        // plain text.
        var format = (formatText ?? "").Trim().ToLowerInvariant() switch
        {
            "rtf" or "word" => TextReportFormat.Rtf,
            _ => TextReportFormat.PlainText,
        };
        var shell = provider.GetRequiredService<ShellViewModel>();
        var reading = EnsureReadingComputed(shell);
        // The body comes from the editor text when it is not null, else from the preview text,
        // else it is an empty string.
        var editorText = shell.ReadingEditorText ?? shell.PreviewText ?? "";
        var lines = ShellViewModel.BuildReportLines(reading);
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var exporter = provider.GetRequiredService<ITextReportExporter>();
        var result = exporter.Export(new TextReportExportRequest(
            reading.Subject.DisplayName, shell.IntakeThemeText, shell.SelectedSpreadName,
            editorText, lines, dir, format, profile));
        var info = new
        {
            Format = format.ToString(),
            OutputPath = result.OutputPath,
            BytesWritten = result.BytesWritten,
            Message = result.Message
        };
        File.WriteAllText(Path.Combine(dir, "text-export-result.json"), JsonSerializer.Serialize(info, new JsonSerializerOptions { WriteIndented = true }), System.Text.Encoding.UTF8);
        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }
        return true;
    }

    /// <summary>予約の ICS 書き出しモード: --export-ics &lt;出力フォルダ&gt; [--from yyyy-MM-dd] [--days N]。</summary>
    private static bool ExportIcsCalendar(IServiceProvider provider, string outputDirectory, string? fromText, string? daysText)
    {
        var dir = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(dir);
        // --from falls back to today's local date. --days below 1 is raised to 1, so "0" or "-5"
        // gives 1, and a missing value gives 30.
        var from = DateOnly.TryParse(fromText, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            ? parsed : DateOnly.FromDateTime(DateTime.Now);
        int days = int.TryParse(daysText, out var parsedDays) ? Math.Max(parsedDays, 1) : 30;
        // The practice store is initialized before appointments are listed; up to 5000
        // appointments are read, and from and days travel to the exporter in the request.
        provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        var appointments = provider.GetRequiredService<ListAppointmentsUseCase>().ExecuteAsync(5000).GetAwaiter().GetResult();
        var exporter = provider.GetRequiredService<IIcsExporter>();
        var result = exporter.Export(new IcsExportRequest(appointments, from, days, dir));
        var json = Path.Combine(dir, "ics-export-result.json");
        File.WriteAllText(json, JsonSerializer.Serialize(new
        {
            FromDate = from.ToString("yyyy-MM-dd"),
            Days = days,
            EventCount = result.EventCount,
            OutputPath = result.OutputPath,
            Message = result.Message
        }, new JsonSerializerOptions { WriteIndented = true }), System.Text.Encoding.UTF8);
        if (!string.IsNullOrEmpty(result.OutputPath))
        {
            return true;
        }
        Console.Error.WriteLine(result.Message);
        return false;
    }

    /// <summary>事前準備シート（PDF）の書き出しモード: --export-prepsheet &lt;出力フォルダ&gt; [--date yyyy-MM-dd] [--theme id]。</summary>
    /// <param name="themeId">テーマ（--theme）。PDF 出力要求にそのまま渡す。</param>
    private static bool ExportPrepSheetPdf(IServiceProvider provider, string outputDirectory, string? dateText, string? themeId = null)
    {
        var dir = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(dir);
        var targetDate = DateOnly.TryParse(dateText, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            ? parsed : DateOnly.FromDateTime(DateTime.Now);
        // Both stores are initialized before reading. Up to 2000 appointments are read and kept
        // only when the local date of ScheduledAt equals the target date.
        provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        var appointments = provider.GetRequiredService<ListAppointmentsUseCase>().ExecuteAsync(2000).GetAwaiter().GetResult()
            .Where(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) == targetDate)
            .ToList();

        // Customers are fetched with an empty search text, a limit of 500 and offset 0, then
        // matched by name below.
        var customers = provider.GetRequiredService<SearchCustomersUseCase>()
            .ExecuteAsync(new CustomerSearchQuery("", 500, 0), default).GetAwaiter().GetResult();
        var listReadingSessions = provider.GetRequiredService<ListReadingSessionsUseCase>();
        var readingArchive = provider.GetRequiredService<IReadingArchiveStore>();
        var noteStore = provider.GetRequiredService<ICockpitNoteStore>();
        var engine = provider.GetRequiredService<ITarotEngine>();

        var inputs = appointments.Select(a =>
        {
            // A customer matches when its display name equals the appointment's trimmed name
            // exactly. One match gives a lookup; none or several leave the customer null, several
            // also set ambiguous, and session, archive and note lookups happen only for a single
            // match.
            var matched = customers.Where(c => c.DisplayName == a.CustomerName.Trim()).ToList();
            var customer = matched.Count == 1 ? matched[0] : null;
            bool ambiguous = matched.Count > 1;
            var lookup = customer is null
                ? null
                : new PrepSheetContentBuilder.CustomerLookup(customer.CustomerId, customer.DisplayName, customer.BirthDate);
            var latestSession = customer is null
                ? null
                : listReadingSessions.ExecuteAsync(customer.CustomerId, 1).GetAwaiter().GetResult().FirstOrDefault();
            var latestSnapshot = customer is null
                ? null
                : readingArchive.List(customer.CustomerId, 1).FirstOrDefault();
            // The latest note is the one with the most recent SavedAt.
            var latestNote = customer is null
                ? null
                : noteStore.Load(customer.CustomerId).OrderByDescending(n => n.SavedAt).FirstOrDefault();
            return PrepSheetContentBuilder.Build(engine, a, lookup, targetDate, latestSession, latestSnapshot, latestNote, ambiguous);
        }).ToList();

        var exporter = provider.GetRequiredService<IPrepSheetPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var result = exporter.Export(new PrepSheetPdfRequest(targetDate, inputs, dir, profile, false, themeId));
        var json = Path.Combine(dir, "prepsheet-result.json");
        File.WriteAllText(json, JsonSerializer.Serialize(new
        {
            TargetDate = targetDate.ToString("yyyy-MM-dd"),
            AppointmentCount = appointments.Count,
            OutputPath = result.OutputPath,
            PageCount = result.PageCount,
            Message = result.Message
        }, new JsonSerializerOptions { WriteIndented = true }), System.Text.Encoding.UTF8);
        if (!string.IsNullOrEmpty(result.OutputPath))
        {
            return true;
        }
        Console.Error.WriteLine(result.Message);
        return false;
    }

    /// <summary>
    /// AIチャットの自己検証モード。サンプル鑑定を用意したうえで AI チャット1往復を実行し、
    /// 質問・回答・経過時間・AI の利用可否を JSON に書き出す
    /// （--chat-test &lt;書き出し先JSON&gt; [--q 質問]）。
    /// </summary>
    private static void RunChatTest(IServiceProvider provider, string path, string question)
    {
        // The JSON file's parent folder is created before any other work.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);

        var shell = provider.GetRequiredService<ShellViewModel>();

        // 固定シードのサンプル鑑定を用意する。
        shell.IntakeDisplayName = "サンプル 花子";
        shell.IntakeThemeText = "総合";
        shell.SelectedSpreadId = "TAROT_CELTIC_CROSS";
        // The fixed seed gives the chat a repeatable sample reading to refer to.
        shell.RecomputeReadingWithSeed(20260614L);

        var sw = System.Diagnostics.Stopwatch.StartNew();
        // The async command runs on a thread-pool task and is waited on, so the stopwatch covers
        // the whole send; ChatInput is set just before the command runs.
        Task.Run(async () =>
        {
            shell.ChatInput = question;
            await shell.SendChatCommand.ExecuteAsync(null);
        }).GetAwaiter().GetResult();
        sw.Stop();

        // The answer is the last message that is neither the user's nor the welcome message; when
        // there is none, a fixed placeholder is written.
        var reply = shell.ChatMessages.LastOrDefault(m => !m.IsUser && !m.IsWelcome)?.Text ?? "(回答なし)";
        var result = new
        {
            Question = question,
            Answer = reply,
            ElapsedMs = sw.ElapsedMilliseconds,
            ReadingLoaded = shell.LastReading is not null,
            AiAvailable = provider.GetRequiredService<LlamaServerHost>().IsAvailable(),
        };
        File.WriteAllText(path, JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// SNS 投稿用文生成の自己検証モード。サンプル鑑定を用意したうえで、AIまたは
    /// オフライン文面構成から報告投稿文を生成し、依頼者名や質問文が含まれていないかを
    /// JSON に書き出す（--social-test &lt;書き出し先JSON&gt;）。
    /// </summary>
    private static void RunSocialPostTest(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);

        var shell = provider.GetRequiredService<ShellViewModel>();
        // 検証モードは認証済みとして動かす。
        shell.IsActivated = true;

        // 依頼者名と質問文に個人情報らしい語を入れ、投稿文に漏れないことを確かめる。
        shell.IntakeDisplayName = "サンプル 花子";
        // The name and question carry known strings, so the Contains checks below can look for
        // them in the draft.
        shell.IntakeQuestion = "転職するかどうか、山田花子個人の秘密の悩みについて教えてください。";
        shell.IntakeThemeText = "仕事";
        shell.SelectedSpreadId = "TAROT_CELTIC_CROSS";
        shell.RecomputeReadingWithSeed(20260614L);

        var sw = System.Diagnostics.Stopwatch.StartNew();
        Task.Run(async () =>
        {
            await shell.GenerateSocialPostCommand.ExecuteAsync(null);
        }).GetAwaiter().GetResult();
        sw.Stop();

        // A null draft counts as empty, so DraftLength is 0 and each Contains check is false.
        var text = shell.SocialPostDraftText ?? "";
        // Each Contains flag is an ordinal search for one of the sample strings set above; true
        // means that string reached the draft.
        var result = new
        {
            ReadingLoaded = shell.LastReading is not null,
            ElapsedMs = sw.ElapsedMilliseconds,
            AiAvailable = provider.GetRequiredService<LlamaServerHost>().IsAvailable(),
            SocialPostStatus = shell.SocialPostStatus,
            SocialPostDraftText = text,
            DraftLength = text.Length,
            DraftContainsSampleGivenName = text.Contains("花子", StringComparison.Ordinal),
            DraftContainsSampleSurname = text.Contains("サンプル", StringComparison.Ordinal),
            DraftContainsSampleQuestionPhrase = text.Contains("山田花子", StringComparison.Ordinal),
        };
        File.WriteAllText(path, JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }), System.Text.Encoding.UTF8);
    }

    private static void RunSelfTest(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        // Startup state is captured before StartWorkCommand and the sample intake change it, so
        // the JSON reports both the startup state and the state after the reading.
        var shell = provider.GetRequiredService<ShellViewModel>();
        var deckReport = provider.GetRequiredService<ITarotEngine>().VerifyDeck();
        var startupReading = shell.LastReading;
        var startupScreen = shell.CurrentScreenTitle;
        var startupIsLocked = shell.IsLocked;
        var startupNavEnabled = shell.IsNavigationEnabled;

        shell.StartWorkCommand.Execute(null);
        shell.IntakeDisplayName = "サンプル 花子";
        shell.IntakeQuestion = "今後の仕事の進め方について教えてください。";
        shell.IntakeThemeText = "仕事";
        shell.SelectedSpreadId = "TAROT_CELTIC_CROSS";

        // 同じシードで2回引き、引いた結果が一致することを確かめる。
        shell.RecomputeReadingWithSeed(20260614L);
        var firstReading = shell.LastReading;
        // Two draws with the same seed are compared by DrawSignature; both readings must exist and
        // their signatures match for drawDeterministic to be true.
        shell.RecomputeReadingWithSeed(20260614L);
        var secondReading = shell.LastReading;
        bool drawDeterministic = firstReading is not null && secondReading is not null
            && firstReading.DrawSignature == secondReading.DrawSignature;

        var reading = shell.LastReading;
        var preview = shell.PreviewText;
        // The trial probe runs after reading and preview are captured and puts the shell back
        // afterward, so the remaining fields read below reflect the state after the reading.
        var trial = ProbeTrialSpreadRestriction(shell);

        // PASS needs a valid deck, a deterministic draw, a reading and a non-empty preview; every
        // other field only informs. ReadingSectionCount counts '【' characters: "【A】x【B】y" splits
        // into three parts, giving 2. ReadingPreviewHead keeps the first 48 characters of a longer
        // preview.
        var results = new
        {
            Result = deckReport.IsValid && drawDeterministic && reading is not null && !string.IsNullOrEmpty(preview) ? "PASS" : "FAIL",
            IsTrialAtStartup = shell.IsTrial,
            TrialProductName = trial.ProductName,
            TrialIsLocked = trial.IsLocked,
            TrialNavCount = trial.NavCount,
            TrialNavScreens = trial.NavScreens,
            TrialSpreadCount = trial.SpreadCount,
            TrialSpreadIds = trial.SpreadIds,
            TrialRestrictsToOneOracle = trial.RestrictsToOneOracle,
            TrialResetsPriorSelectionToOneOracle = trial.ResetsPriorSelectionToOneOracle,
            FullEditionSpreadCount = trial.FullEditionSpreadCount,
            RestoresFullSpreadListAfterActivation = trial.RestoresFullSpreadListAfterActivation,
            ProductName = shell.ProductName,
            CurrentScreenTitle = shell.CurrentScreenTitle,
            RecommendedAiMode = shell.RecommendedAiMode,
            LicenseState = shell.LicenseState,
            NavCount = shell.NavItems.Count,
            SpreadCount = shell.SpreadItems.Count,
            CardEncyclopediaCount = shell.CardEncyclopedia.Count,
            CustomerCount = shell.Customers.Count,
            DiagnosticsCount = shell.DiagnosticsLines.Count,
            ProductNameHasOnlyPublicTitle = shell.ProductName == (AppEdition.IsPremium ? "タロット占いプロプレミアム鑑定ソフト" : "タロット占いプロ鑑定ソフト"),
            DeckValid = deckReport.IsValid,
            CardCount = deckReport.CardCount,
            MajorCount = deckReport.MajorCount,
            MinorCount = deckReport.MinorCount,
            DeckIssues = deckReport.Issues,
            StartupReadingComputed = startupReading is not null,
            StartupScreen = startupScreen,
            StartupIsLocked = startupIsLocked,
            StartupNavEnabled = startupNavEnabled,
            ScreenAfterReading = shell.CurrentScreenTitle,
            ReadingExecuted = reading is not null && !string.IsNullOrEmpty(preview),
            Spread = reading?.Spread.DisplayName,
            DrawnCardCount = reading?.Cards.Count ?? 0,
            ReversedCount = reading?.ReversedCount ?? 0,
            DrawnMajorCount = reading?.MajorCount ?? 0,
            Seed = reading?.Seed ?? 0L,
            DrawDeterministic = drawDeterministic,
            DrawSignature = reading?.DrawSignature,
            ReadingLength = (preview ?? string.Empty).Length,
            ReadingSectionCount = (preview ?? string.Empty).Split('【').Length - 1,
            ReadingPreviewHead = (preview ?? string.Empty).Length > 48 ? preview![..48] : preview,
        };
        File.WriteAllText(path, JsonSerializer.Serialize(results, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// 未認証（体験版）時のナビゲーションとスプレッド一覧の制限を調べる。
    /// 調べ終えたら認証状態・スプレッド選択・画面を元に戻す。
    /// </summary>
    private static TrialProbeResult ProbeTrialSpreadRestriction(ShellViewModel shell)
    {
        // Activation, spread id and screen are saved first so the finally block can put them back
        // even if a probe step throws.
        var wasActivated = shell.IsActivated;
        var previousSpreadId = shell.SelectedSpreadId;
        var previousScreen = shell.SelectedScreen;
        try
        {
            // The full list is counted while activated with the Celtic Cross selected, so the
            // later check can see whether deactivation moves that selection.
            shell.IsActivated = true;
            shell.SelectedSpreadId = "TAROT_CELTIC_CROSS";
            int fullSpreadCount = shell.SpreadItems.Count;

            // After deactivation the trial is expected to offer exactly one spread,
            // TAROT_ONE_ORACLE, and to have moved the selection to it; navigation items, product
            // name and lock state are recorded as they now stand.
            shell.IsActivated = false;
            int navCount = shell.NavItems.Count;
            string navScreens = string.Join("/", shell.NavItems.Select(n => n.Screen));
            int spreadCount = shell.SpreadItems.Count;
            string spreadIds = string.Join("/", shell.SpreadItems.Select(s => s.SpreadId));
            string productName = shell.ProductName;
            bool isLocked = shell.IsLocked;
            bool restrictsToOneOracle = spreadCount == 1 && spreadIds == "TAROT_ONE_ORACLE";
            bool resetsSelection = shell.SelectedSpreadId == "TAROT_ONE_ORACLE";

            // Reactivation must bring back as many spreads as the first count for restoresFullList
            // to be true.
            shell.IsActivated = true;
            bool restoresFullList = shell.SpreadItems.Count == fullSpreadCount;

            return new TrialProbeResult(productName, isLocked, navCount, navScreens, spreadCount, spreadIds,
                restrictsToOneOracle, resetsSelection, fullSpreadCount, restoresFullList);
        }
        finally
        {
            // On the normal path IsActivated is true at this point, so the old spread id is put
            // back before the old activation state, and the screen last.
            shell.SelectedSpreadId = previousSpreadId;
            shell.IsActivated = wasActivated;
            shell.SelectedScreen = previousScreen;
        }
    }

    /// <summary>
    /// 画面ロックの起動検証: 未認証ではダッシュボードを開こうとしても認証画面に留まり、
    /// --open-screen の経路ではロックが保たれ、--render-ui の経路ではロックが外れることを確認して JSON に書き出す。
    /// </summary>
    private static void RunVerifyLockFix(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();
        // The startup activation state is recorded only for the report; the checks below leave the
        // shell activated through the allowUnlock call.
        var wasActivated = shell.IsActivated;

        // ロック挙動の確認: 認証済みの端末でも検証できるよう一時的に未認証へ切替える。
        shell.IsActivated = false;
        // Setting Dashboard while unactivated is expected to leave the shell locked on
        // ManualActivation; redirected records whether that happened.
        shell.SelectedScreen = AppScreen.Dashboard;
        var redirected = shell.IsLocked && shell.SelectedScreen == AppScreen.ManualActivation;

        // --open-screen の経路（ロック解除なし）。
        ApplyScreen(shell, "dashboard", allowUnlock: false);
        var interactive = new { IsLocked = shell.IsLocked, SelectedScreen = shell.SelectedScreen };

        // --render-ui の経路（ロック解除あり）。
        ApplyScreen(shell, "dashboard", allowUnlock: true);
        var headless = new { IsLocked = shell.IsLocked, SelectedScreen = shell.SelectedScreen };

        // PASS needs the redirect, the no-unlock path staying locked on ManualActivation, and the
        // unlock path reaching Dashboard unlocked.
        var results = new
        {
            Result = redirected
                     && interactive.IsLocked && interactive.SelectedScreen == AppScreen.ManualActivation
                     && !headless.IsLocked && headless.SelectedScreen == AppScreen.Dashboard
                ? "PASS" : "FAIL",
            WasActivatedAtStartup = wasActivated,
            Note = wasActivated
                ? "起動時から認証済みでした（license.token あり）。この検証では IsActivated を一時的に false へ強制して確認しています。"
                : "起動時は未認証でした。",
            InteractiveOpenScreen_StaysLocked = interactive.IsLocked,
            InteractiveOpenScreen_Screen = interactive.SelectedScreen.ToString(),
            HeadlessRenderPath_Unlocks = !headless.IsLocked,
            HeadlessRenderPath_Screen = headless.SelectedScreen.ToString(),
        };
        File.WriteAllText(path, JsonSerializer.Serialize(results, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// 起動検証: 質問の書き換えでカードが変わらず本文だけ更新されること、手動入力では引き直しが
    /// 止められること、鑑定履歴が依頼者ごとに分かれること、相性鑑定とその PDF 出力、
    /// カードから図鑑へのジャンプで検索欄がクリアされることを確認して JSON に書き出す。
    /// </summary>
    private static void RunVerifyFixes(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();
        // The shell is activated so no screen change is sent to activation, and MainWindow is
        // resolved so the singleton window exists during the checks; the reference is not kept.
        shell.IsActivated = true;
        provider.GetRequiredService<MainWindow>();

        // ── 質問の書き換え ──
        shell.SelectedScreen = AppScreen.Compatibility;
        shell.DrawModeText = "デジタルシャッフル";
        shell.AllowReversed = true;
        shell.SelectedSpreadId = "TAROT_CELTIC_CROSS";
        shell.IntakeQuestion = "最初の質問です。";
        // Seed 555 with reversals allowed gives the baseline signature and preview text for the
        // question-edit check.
        shell.RecomputeReadingWithSeed(555L);
        var beforeSig = shell.LastReading?.DrawSignature;
        var beforeText = shell.PreviewText;

        // 質問を書き換えてもカードは変わらず、本文は新しい質問で更新される。
        shell.IntakeQuestion = "質問を書き換えました。今後の展開について知りたいです。";
        // No redraw is called here: changing the question alone must keep the DrawSignature and
        // produce a new preview containing the new question text.
        var afterSig = shell.LastReading?.DrawSignature;
        var afterText = shell.PreviewText;
        bool cardsUnchanged = beforeSig is not null && beforeSig == afterSig;
        bool textUpdated = afterText is not null && afterText != beforeText
                           && afterText.Contains("今後の展開について知りたいです", StringComparison.Ordinal);

        // ── 手動入力での引き直し: カードは変わらず、案内が出る ──
        shell.SelectedSpreadId = "TAROT_ONE_ORACLE";
        shell.DrawModeText = "手動入力";
        // Manual mode with one card entry is drawn first; RedrawCommand must then leave the
        // signature unchanged and set a status message that mentions redrawing.
        shell.ManualCardsText = "MAJ00,正";
        shell.RecomputeReading();
        var manualSig = shell.LastReading?.DrawSignature;
        var manualCardId = shell.LastReading?.Cards.FirstOrDefault()?.Card.CardId;
        shell.RedrawCommand.Execute(null);
        var redrawSig = shell.LastReading?.DrawSignature;
        var redrawStatus = shell.StatusMessage;
        bool redrawBlocked = manualSig is not null && manualSig == redrawSig
                             && (redrawStatus ?? "").Contains("引き直し", StringComparison.Ordinal);

        // ── 鑑定履歴の依頼者ごとの分離 ──
        shell.DrawModeText = "デジタルシャッフル";
        shell.SelectedSpreadId = "TAROT_THREE_PPF";
        var savedCustomers = shell.Customers.ToList();
        // The archive and compatibility checks need at least two saved customers; with fewer they
        // are skipped and count as passing in the final result.
        bool archiveChecked = savedCustomers.Count >= 2;
        bool otherCustomerReadingsHidden = false;
        string customerAName = "";
        string customerBName = "";
        int archiveCountForB = 0;
        if (archiveChecked)
        {
            var customerA = savedCustomers[0];
            var customerB = savedCustomers[1];
            customerAName = customerA.DisplayName;
            customerBName = customerB.DisplayName;
            shell.SelectedCustomer = customerA;
            shell.RecomputeReadingWithSeed(777L);
            // A reading is executed for customer A; selecting customer B afterwards must show an
            // empty reading archive.
            Task.Run(() => shell.ExecuteReadingCommand.ExecuteAsync(null)).GetAwaiter().GetResult();
            shell.SelectedCustomer = customerB;
            otherCustomerReadingsHidden = shell.ReadingArchive.Count == 0;
            archiveCountForB = shell.ReadingArchive.Count;
        }

        // ── 相性鑑定 ──
        bool compatibilityChecked = savedCustomers.Count >= 2;
        bool compatibilityWorked = false;
        string compatibilitySummary = "";
        int compatibilityThemeCount = 0;
        bool hasBirthCardTheme = false;
        AppScreen screenAfterCompatibility = AppScreen.Dashboard;
        if (compatibilityChecked)
        {
            shell.SelectedCustomer = savedCustomers[0];
            shell.SelectedCompatibilityCustomerB = savedCustomers[1];
            shell.SelectedScreen = AppScreen.Dashboard;
            shell.ExecuteCompatibilityCommand.Execute(null);
            compatibilitySummary = shell.CompatibilitySummary ?? "";
            compatibilityThemeCount = shell.CompatibilityThemes.Count;
            hasBirthCardTheme = shell.CompatibilityThemes.Any(t => t.Theme == "数秘（バースカード）");
            screenAfterCompatibility = shell.SelectedScreen;
            // Compatibility passes only with exactly six themes, one of them the birth-card
            // numerology theme, the screen moved from Dashboard to Compatibility, and no error
            // text in the summary.
            compatibilityWorked = compatibilityThemeCount == 6 && hasBirthCardTheme
                                  && screenAfterCompatibility == AppScreen.Compatibility
                                  && !compatibilitySummary.Contains("エラーが発生しました", StringComparison.Ordinal);
        }

        // ── 相性鑑定の PDF 出力 ──
        bool compatibilityPdfChecked = compatibilityChecked && compatibilityWorked;
        bool compatibilityPdfWorked = false;
        string compatibilityPdfStatus = "";
        if (compatibilityPdfChecked)
        {
            // The location prompt is turned off so the export runs without a dialog; success is
            // read from the status message, which must name both customers and contain no error
            // text.
            shell.AskPdfLocationEachTime = false;
            Task.Run(() => shell.ExportPdfReportCommand.ExecuteAsync("compatibility")).GetAwaiter().GetResult();
            compatibilityPdfStatus = shell.PdfStatusMessage ?? "";
            compatibilityPdfWorked = !compatibilityPdfStatus.Contains("エラー", StringComparison.Ordinal)
                                     && compatibilityPdfStatus.Contains(customerAName, StringComparison.Ordinal)
                                     && compatibilityPdfStatus.Contains(customerBName, StringComparison.Ordinal);
        }

        // ── カードクリックでの図鑑ジャンプ: 検索欄をクリアして該当カードを選ぶ ──
        shell.SelectedSpreadId = "TAROT_CELTIC_CROSS";
        shell.RecomputeReadingWithSeed(20260614L);
        var targetCard = shell.LastReading?.Cards.FirstOrDefault()?.Card;
        // A search text that matches nothing is set first, so the jump can be seen clearing it.
        shell.CardSearchText = "該当しない検索キーワードxyz";
        shell.ShowCardInEncyclopediaCommand.Execute(targetCard?.CardId);
        bool navigatedToEncyclopedia = shell.SelectedScreen == AppScreen.CardEncyclopedia;
        bool selectedCorrectCard = targetCard is not null && shell.SelectedEncyclopediaCard?.CardId == targetCard.CardId;
        bool filterCleared = shell.CardSearchText.Length == 0;
        bool cardJumpWorked = navigatedToEncyclopedia && selectedCorrectCard && filterCleared;

        // Skipped sections pass through the (!checked || worked) form; the question-edit, redraw
        // and card-jump checks always count.
        bool passed = cardsUnchanged && textUpdated && redrawBlocked
                      && (!archiveChecked || otherCustomerReadingsHidden)
                      && cardJumpWorked
                      && (!compatibilityChecked || compatibilityWorked)
                      && (!compatibilityPdfChecked || compatibilityPdfWorked);

        var results = new
        {
            Result = passed ? "PASS" : "FAIL",
            QuestionEdit_CardsUnchanged = cardsUnchanged,
            QuestionEdit_TextUpdated = textUpdated,
            SignatureBeforeQuestionEdit = beforeSig,
            SignatureAfterQuestionEdit = afterSig,
            ManualRedraw_Blocked = redrawBlocked,
            ManualCardBefore = manualCardId,
            ManualStatusMessage = redrawStatus,
            ArchiveIsolationChecked = archiveChecked,
            ArchiveIsolation_OtherCustomerReadingsHidden = otherCustomerReadingsHidden,
            ArchiveCustomerA = customerAName,
            ArchiveCustomerB = customerBName,
            ArchiveCountForCustomerB = archiveCountForB,
            CardClickJump_NavigatedToEncyclopedia = navigatedToEncyclopedia,
            CardClickJump_SelectedCorrectCard = selectedCorrectCard,
            CardClickJump_FilterCleared = filterCleared,
            CardClickJump_TargetCardId = targetCard?.CardId,
            CardClickJump_SelectedCardId = shell.SelectedEncyclopediaCard?.CardId,
            CardEncyclopediaTotalCount = shell.CardEncyclopedia.Count,
            CompatibilityChecked = compatibilityChecked,
            Compatibility_Worked = compatibilityWorked,
            Compatibility_ThemeCount = compatibilityThemeCount,
            Compatibility_HasBirthCardTheme = hasBirthCardTheme,
            Compatibility_ScreenAfter = screenAfterCompatibility.ToString(),
            Compatibility_Summary = compatibilitySummary,
            CompatibilityPdfChecked = compatibilityPdfChecked,
            CompatibilityPdf_Worked = compatibilityPdfWorked,
            CompatibilityPdf_Status = compatibilityPdfStatus,
        };
        File.WriteAllText(path, JsonSerializer.Serialize(results, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// Carries the readings from ProbeTrialSpreadRestriction into the self-test JSON.
    /// </summary>
    private sealed record TrialProbeResult(
        string ProductName,
        bool IsLocked,
        int NavCount,
        string NavScreens,
        int SpreadCount,
        string SpreadIds,
        bool RestrictsToOneOracle,
        bool ResetsPriorSelectionToOneOracle,
        int FullEditionSpreadCount,
        bool RestoresFullSpreadListAfterActivation);
}
