/*
 * Builds the desktop app's services as App.ConfigureServices does, on a temporary data folder: a
 * confirmation dialog that always agrees and a folder picker that returns the harness folder
 * stand in for the WPF ones. The local AI helper is disabled, and the licence manager gets the
 * app's embedded public key, so nothing activates. Customers are added before the shell is built.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Domain;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using Microsoft.Extensions.DependencyInjection;
using TarotPro.Application.Operations;
using TarotPro.Application.Readings;
using TarotPro.Application.RuleSets;
using TarotPro.Core.Services;
using TarotPro.Desktop;
using TarotPro.Pdf;
using TarotPro.Presentation.ViewModels;
using TarotPro.Rulesets;
using TarotPro.Text;

namespace TarotPro.Tests.Presentation;

/// <summary>
/// Each instance owns a new temporary folder and its own ServiceProvider, and Dispose releases
/// both, so every test wraps the harness in a using declaration and no files or singletons carry
/// over to another test.
/// </summary>
internal sealed class ShellHarness : IDisposable
{
    /// <summary>
    /// The constructor registers every service, builds the provider and then seeds state in a fixed
    /// order: the last PDF folder, then the customer store, then one customer per name in argument
    /// order. Customer i gets year 1980+i, month 1+i and day 10+i, so the third name (i = 2) gets
    /// year 1982, month 3, day 12. Because the month grows with i, a thirteenth name would ask
    /// DateOnly for month 13 and throw.
    /// </summary>
    public ShellHarness(params string[] customerNames)
    {
        // The variable is set for the whole process before anything is built, and Dispose leaves
        // it set.
        Environment.SetEnvironmentVariable(TarotAppPlatform.LocalAi.DisableEnvironmentVariable, "1");
        // CreateTempSubdirectory returns a new, uniquely named folder with this prefix, so
        // harnesses in tests that run in parallel never share files.
        Root = Directory.CreateTempSubdirectory("tarot-shell-").FullName;
        // Every file-backed store below gets its path from this helper, which puts all persisted
        // state under Root and lets Dispose remove it in one delete.
        string P(string name) => Path.Combine(Root, name);

        var services = new ServiceCollection();
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe("TarotPro"));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        // The token file lies under Root. ShellStartTests checks that a rejected activation leaves
        // no file at this path.
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
            sp.GetRequiredService<ILicenseService>(), TarotAppPlatform.LicensePublicKeyPem, P("license.token")));
        services.AddSingleton<IUserSpreadStore>(_ => new JsonUserSpreadStore(P("user-spread.json")));
        services.AddSingleton<ISpreadCatalog>(sp => new DefaultSpreadCatalog(sp.GetRequiredService<IUserSpreadStore>()));
        services.AddSingleton<IDeckProvider, CsvDeckProvider>();
        services.AddSingleton<ITarotEngine, TarotEngine>();
        services.AddSingleton<IReadingArchiveStore>(_ => new JsonReadingArchiveStore(P("reading-archive.json")));
        services.AddSingleton<IProfessionalReadingTextGenerator, ProfessionalReadingTextGenerator>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(P("report-layout.json")));
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(P("cockpit-notes.json")));
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(P("mail-templates.json")));
        services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
        services.AddSingleton<ITextReportExporter, TextReportExporter>();
        services.AddSingleton<IIcsExporter, IcsExporter>();
        services.AddSingleton<IReadingReportExporter, TarotPdfReportExporter>();
        // The previewer resolves to the exporter singleton itself through a cast. If
        // TarotPdfReportExporter did not implement IReadingReportPreviewer, resolving the
        // previewer would throw InvalidCastException.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        // This is registered as an instance, so every confirmation returns true and delete
        // commands proceed without a prompt.
        services.AddSingleton<IConfirmationDialog>(new AlwaysYes());
        services.AddTransient<DeleteCustomerUseCase>();
        // One LlamaServerHost singleton is shared by the polisher, the chat service and the social
        // post generator.
        services.AddSingleton(_ => new LlamaServerHost(TarotAppPlatform.LocalAi));
        // The offline polisher and its trailer are what
        // PolishWithoutAiTidiesTheTextAndAddsTheTrailer expects to see in the edited text.
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(sp.GetRequiredService<LlamaServerHost>(),
            TarotAppPlatform.PolisherSystemPrompt, new OfflineTextPolisher(TarotAppPlatform.OfflinePolisherTrailer)));
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(sp.GetRequiredService<LlamaServerHost>(), TarotAppPlatform.ChatUnavailableGuidance));
        services.AddTransient<AskAiAssistantUseCase>();
        services.AddSingleton<OfflineSocialPostComposer>();
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
            sp.GetRequiredService<LlamaServerHost>(), sp.GetRequiredService<OfflineSocialPostComposer>()));
        services.AddTransient<GenerateSocialPostUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(P("profile.json"), TarotBranding.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(P("app-state.json")));
        // The picker ignores the title and the initial directory. It always returns the "picked"
        // subfolder of Root and does not create that folder.
        services.AddSingleton<ISaveLocationPicker>(new FixedFolder(P("picked")));
        services.AddSingleton(new SqliteDataOptions(P("data/tarot-pro.db"), "test-key"));
        // The backup service reads the database path from the same SqliteDataOptions singleton, so
        // backup and repositories point at one file.
        services.AddSingleton<IApplicationBackupService>(sp => new EncryptedBackupService(
            sp.GetRequiredService<SqliteDataOptions>().DatabasePath, TarotAppPlatform.BackupFormat));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, SqlitePracticeRepository>();
        // Each use case is registered by its Type as a transient service. A type left out of this
        // list cannot be resolved through Get, and neither can anything that depends on it.
        foreach (var useCase in new[]
        {
            typeof(RunFirstDiagnosticsUseCase), typeof(CreateManualActivationRequestUseCase), typeof(GetLicenseStatusUseCase),
            typeof(ActivateLicenseUseCase), typeof(GetSpreadsUseCase), typeof(GetStartupRouteUseCase),
            typeof(InitializeCustomerStoreUseCase), typeof(SearchCustomersUseCase), typeof(CreateCustomerUseCase),
            typeof(UpdateCustomerUseCase), typeof(CreateReadingSessionUseCase), typeof(ListReadingSessionsUseCase),
            typeof(ExecuteReadingUseCase), typeof(ExportPdfReportUseCase), typeof(CreateBackupUseCase),
            typeof(RestoreBackupUseCase), typeof(PolishReadingTextUseCase), typeof(InitializePracticeStoreUseCase),
            typeof(CreateAppointmentUseCase), typeof(ListAppointmentsUseCase), typeof(GetRevenueSummaryUseCase),
            typeof(GetMonthlyRevenueUseCase),
        })
        {
            services.AddTransient(useCase);
        }
        // As a singleton, the shell is one instance per harness, so StartTrial and a direct
        // Get<ShellViewModel>() in the same test return the same object.
        services.AddSingleton<ShellViewModel>();
        // Registrations made after this point would not reach the provider.
        Provider = services.BuildServiceProvider();

        // The PDF folder is set before the shell is first resolved. The PDF export test expects
        // its file under Root/pdf.
        Get<IAppStateStore>().SetLastPdfFolder(P("pdf"));
        // The customer store is initialised before any customer is created.
        // GetAwaiter().GetResult() blocks on each async call because a constructor cannot await.
        Get<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        for (int i = 0; i < customerNames.Length; i++)
        {
            Get<CreateCustomerUseCase>().ExecuteAsync(new(customerNames[i], "", new DateOnly(1980 + i, 1 + i, 10 + i), null,
                Gender.Female, "", "")).GetAwaiter().GetResult();
        }
    }

    public string Root { get; }

    public ServiceProvider Provider { get; }

    /// <summary>
    /// GetRequiredService throws InvalidOperationException when T has no registration.
    /// </summary>
    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    /// <summary>新しい利用者として起動し、作業開始で体験版を始めたシェル。</summary>
    public ShellViewModel StartTrial()
    {
        // The singleton shell starts locked on the activation screen, and Execute runs StartWork
        // synchronously before the shell is returned.
        var shell = Get<ShellViewModel>();
        shell.StartWorkCommand.Execute(null);
        return shell;
    }

    public void Dispose()
    {
        // The provider is disposed first so that disposable singletons release their file handles
        // before the folder is removed.
        Provider.Dispose();
        try
        {
            // The recursive delete swallows only IOException, so a file still in use leaves the
            // folder behind without failing the test. Other exceptions still propagate.
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
        }
    }

    private sealed class AlwaysYes : IConfirmationDialog
    {
        public bool Confirm(string title, string message) => true;
    }

    private sealed class FixedFolder(string folder) : ISaveLocationPicker
    {
        public string? PickFolder(string title, string? initialDirectory) => folder;
    }
}
