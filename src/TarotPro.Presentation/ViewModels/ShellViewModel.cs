/*
 * Holds the state behind the main window: injected use cases and stores, the screen selection, the
 * reading inputs, and the collections that the customer, practice, archive, reference and learning
 * screens bind to. The constructor stores its dependencies and passes several of them on to child
 * view models, so those children share the same instances. It then runs a fixed startup sequence:
 * diagnostics, license, trial restrictions, user spread, PDF settings, customers and intake, the
 * first reading, practice data, alerts and archive, and finally routing to the start screen.
 * Checks on edition kind and trial state shape the product name, the tagline, the PDF theme list
 * and where dashboard navigation lands.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using TarotPro.Application.Operations;
using TarotPro.Application.Readings;
using TarotPro.Application.RuleSets;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Presentation.Models;
using TarotPro.Presentation.Navigation;
using TarotPro.Rulesets;
using TarotPro.Text;
using FortuneKit.Presentation.ViewModels;

namespace TarotPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    // 体験版：顧客管理の登録上限。
    public const int TrialCustomerLimit = 5;

    /// <summary>
    /// Readonly dependencies assigned once in the constructor. The reading use case, engine, spread
    /// catalog and confirmation dialog are also handed to child view models, so both sides work
    /// with the same objects.
    /// </summary>
    private readonly ExecuteReadingUseCase _executeReading;
    private readonly GetSpreadsUseCase _getSpreads;
    private readonly ITarotEngine _engine;
    private readonly ISpreadCatalog _spreadCatalog;
    private readonly IUserSpreadStore _userSpreadStore;
    private readonly ExportPdfReportUseCase _exportPdf;
    private readonly IReadingReportPreviewer _previewer;
    private readonly DeleteCustomerUseCase _deleteCustomer;
    private readonly IConfirmationDialog _confirmationDialog;
    private readonly PolishReadingTextUseCase _polishText;
    private readonly InitializeCustomerStoreUseCase _initializeCustomerStore;
    private readonly SearchCustomersUseCase _searchCustomers;
    private readonly CreateCustomerUseCase _createCustomer;
    private readonly CreateReadingSessionUseCase _createReadingSession;
    private readonly ListReadingSessionsUseCase _listReadingSessions;
    private readonly InitializePracticeStoreUseCase _initializePractice;
    private readonly CreateAppointmentUseCase _createAppointment;
    private readonly ListAppointmentsUseCase _listAppointments;
    private readonly GetRevenueSummaryUseCase _getRevenue;
    private readonly GetMonthlyRevenueUseCase _getMonthlyRevenue;
    private readonly IReadingArchiveStore _readingArchive;
    private readonly ITextReportExporter _textReportExporter;
    private readonly IIcsExporter _icsExporter;

    /// <summary>
    /// Nullable results with no initial value, so they stay null until a reading or compatibility
    /// result is assigned.
    /// </summary>
    private TarotReading? _lastReading;
    private TarotCompatibilityResult? _lastCompatibility;

    /// <summary>
    /// Set by the NavigateTo overrides near the end of the class, which choose between activation,
    /// diagnostics, reading and dashboard screens.
    /// </summary>
    [ObservableProperty]
    private AppScreen _selectedScreen;
    [ObservableProperty]
    private CustomerListItem? _selectedCustomer;
    [ObservableProperty]
    private CustomerListItem? _selectedCompatibilityCustomerB;
    /// <summary>
    /// Changing the spread id also raises change notifications for SelectedSpreadName and
    /// SelectedRuleSetId, so views bound to those names refresh with it. The constructor assigns
    /// the backing field directly, and that first value raises no notification.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedSpreadName), nameof(SelectedRuleSetId))]
    private string _selectedSpreadId;
    [ObservableProperty]
    private long _seed = 0;
    [ObservableProperty]
    private string? _previewText;
    [ObservableProperty]
    private string? _readingEditorText;
    [ObservableProperty]
    private SpreadPresenter? _presenter;
    [ObservableProperty]
    private NavItem? _selectedNavItem;

    [ObservableProperty]
    private string? _mailDraftText;

    [ObservableProperty]
    private string? _jsonExportStatus;

    /// <summary>
    /// Private flag with no initial value, so it starts false.
    /// </summary>
    private bool _isSyncingNav;
    /// <summary>
    /// Nullable key with no initial value, so it starts null.
    /// </summary>
    private string? _readingSubjectKey;

    /// <summary>
    /// Starts with two line breaks and a rule line so it can be appended below the body of a
    /// reading text. It lists which functions are reserved for the full product.
    /// </summary>
    private const string TrialTextFooterNotice = "\n\n────────\n※体験版では、ワンオラクル（1枚引き）のカードドローと鑑定文の閲覧までをお試しいただけます。PDF鑑定書・ケルト十字などその他のスプレッド・相性鑑定・顧客管理は製品版の機能です。";

    [ObservableProperty]
    private bool _isPreviewBusy;
    [ObservableProperty]
    private string? _previewStatus;

    /// <summary>
    /// Fixed label used for the rule set in one-to-one compatibility readings, which use a
    /// representative card rather than a chosen spread.
    /// </summary>
    private const string CompatibilityRuleSetLabel = "代表カード（1対1相性鑑定）";

    [ObservableProperty]
    private string? _officeTextExportStatus;
    [ObservableProperty]
    private string? _icsExportStatus;

    /// <summary>
    /// Created in the constructor from injected stores and use cases. They are get-only, so each
    /// child instance lasts as long as the shell.
    /// </summary>
    public ReportStudioViewModel ReportStudio { get; }
    public DailyCardViewModel DailyCard { get; }
    public LiveCockpitViewModel LiveCockpit { get; }
    public MailReadingPackViewModel MailReadingPack { get; }
    /// <summary>
    /// Library and Learning need no dependencies, so they are constructed inline with the object.
    /// </summary>
    public LibraryViewerViewModel Library { get; } = new LibraryViewerViewModel();
    /// <summary>
    /// The collections are get-only and created once. Views bound to them therefore keep the same
    /// instance for the shell's whole lifetime.
    /// </summary>
    public ObservableCollection<CustomerListItem> Customers { get; } = new();
    public ObservableCollection<SelectableMember> GroupMembers { get; } = new();
    public ObservableCollection<GroupPairRow> GroupPairs { get; } = new();
    public ObservableCollection<MonthlyRevenueDto> MonthlyRevenue { get; } = new();
    public ObservableCollection<CustomerAlert> BirthdayAlerts { get; } = new();
    public ObservableCollection<ReadingHistoryRow> ReadingHistory { get; } = new();
    public ObservableCollection<BatchReadingRow> BatchResults { get; } = new();
    public ObservableCollection<CompatibilityThemeRow> CompatibilityThemes { get; } = new();
    public ObservableCollection<ReadingArchiveRow> ReadingArchive { get; } = new();
    public ObservableCollection<EditablePosition> UserSpreadPositions { get; } = new();

    /// <summary>
    /// Sample intake values shown until ApplyCustomerToIntake runs in the constructor with the
    /// first customer. That customer is null when the list is empty.
    /// </summary>
    [ObservableProperty]
    private string _intakeDisplayName = "佐藤 太郎";
    [ObservableProperty]
    private string _intakeQuestion = "今後の仕事の進め方について、どうすればよいでしょうか。";
    [ObservableProperty]
    private string _intakeThemeText = "総合";
    [ObservableProperty]
    private string _drawModeText = "デジタルシャッフル";
    [ObservableProperty]
    private bool _allowReversed = true;
    [ObservableProperty]
    private string _manualCardsText = "";

    [ObservableProperty]
    private string _newAppointmentName = "";
    /// <summary>
    /// Captured once at construction in local time as "yyyy/MM/dd HH:mm", so 2:05 pm becomes
    /// "…14:05". The fee is kept as text, not as a number.
    /// </summary>
    [ObservableProperty]
    private string _newAppointmentDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
    [ObservableProperty]
    private string _newAppointmentFee = "5000";
    [ObservableProperty]
    private string _newAppointmentTheme = "総合";
    /// <summary>
    /// Placeholder summary that stays in place until practice data is loaded.
    /// </summary>
    [ObservableProperty]
    private string _revenueSummaryText = "予約 0 件 / 今月売上 0 円";
    [ObservableProperty]
    private string _groupSummary = "メンバーを2名以上選び「グループ相性を計算」を押してください。";
    [ObservableProperty]
    private string _compatibilitySummary = "ご本人＝鑑定入力、相手を顧客から選び「相性鑑定」を押してください。";
    [ObservableProperty]
    private string _readingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。";
    [ObservableProperty]
    private string _batchCsvPath = "";
    [ObservableProperty]
    private string _batchStatus = "氏名,質問 形式（または氏名のみ）のCSVのパスを入れて「一括鑑定」を押してください。1名につき代表カード1枚を引きます。";
    [ObservableProperty]
    private string _alertSummary = "顧客の誕生日が近い方を表示します。";

    /// <summary>
    /// Fixed choice lists exposed as read-only so that views cannot change them.
    /// </summary>
    public IReadOnlyList<string> GenderOptions { get; } = new[] { "男", "女", "不明" };
    public IReadOnlyList<string> ReadingThemeOptions { get; } = new[] { "総合", "恋愛", "仕事", "金運", "健康", "対人", "結婚", "転職" };
    public IReadOnlyList<string> DrawModeOptions { get; } = new[] { "デジタルシャッフル", "手動入力" };

    // 法則検証モード：リバースの計算方式を検証ごとに差し替えるための選択肢。
    public IReadOnlyList<string> ReversalMethodOptions { get; } = new[]
    {
        "従来（master準拠）",
        "弱化",
        "ブロック",
        "内面化",
        "対極",
        "過剰",
    };
    /// <summary>
    /// The default equals the first entry of ReversalMethodOptions, so the selector starts on an
    /// existing item.
    /// </summary>
    [ObservableProperty]
    private string _selectedReversalMethod = "従来（master準拠）";

    // ---- バースカード（生年月日→バースカード算出）----
    public ObservableCollection<BirthCardRow> BirthCards { get; } = new();
    [ObservableProperty]
    private string _birthCardSummary = "顧客を選ぶと、その方の生年月日からバースカードを算出します。";

    // ---- 参照ビューア ----
    public IReadOnlyList<MasterRow> MasterRows { get; } = MasterCatalog.BuildMasterRows();
    public IReadOnlyList<GlossaryEntry> GlossaryRows { get; } = MasterCatalog.Glossary;

    public LearningViewModel Learning { get; } = new LearningViewModel();

    // ---- 78枚カード図鑑 ----
    public ObservableCollection<CardEncyclopediaRow> CardEncyclopedia { get; } = new();
    [ObservableProperty]
    private string _cardSearchText = "";
    [ObservableProperty]
    private CardEncyclopediaRow? _selectedEncyclopediaCard;

    /// <summary>
    /// Readonly and assigned only in the constructor from the engine's deck, before
    /// RefreshCardEncyclopedia fills the bound CardEncyclopedia collection.
    /// </summary>
    private readonly IReadOnlyList<CardEncyclopediaRow> _allEncyclopediaRows;

    // ---- ユーザー定義スプレッド ----
    [ObservableProperty]
    private string _userSpreadName = "ユーザー定義スプレッド";
    [ObservableProperty]
    private string _userSpreadDescription = "ポジションを自由に編集できるユーザー定義スプレッドです。";
    /// <summary>
    /// Kept as text for editing, like the positions below.
    /// </summary>
    [ObservableProperty]
    private string _userSpreadAspectText = "1.95";
    /// <summary>
    /// Each line defines one position as five fields separated by '|': a name, a placeholder
    /// description and three numbers. The default defines three positions.
    /// </summary>
    [ObservableProperty]
    private string _userSpreadPositionsText = "ポジション1|（編集してください）|0.20|0.50|0\nポジション2|（編集してください）|0.50|0.50|0\nポジション3|（編集してください）|0.80|0.50|0";
    [ObservableProperty]
    private string _userSpreadStatus = "各ポジションを編集して「ユーザー定義スプレッドを保存」を押してください。鑑定で『ユーザー定義スプレッド』を選ぶと反映されます。";

    /// <summary>
    /// Preview pages are held as raw byte arrays. The preview kind starts as "standard".
    /// </summary>
    public ObservableCollection<byte[]> PreviewPages { get; } = new();
    private string _previewKind = "standard";
    private bool _previewRerunPending;

    /// <summary>
    /// Hashtag seeds supplied to the base class's social post generation.
    /// </summary>
    protected override IReadOnlyList<string> SocialPostHashtagSeeds { get; } = new[] { "#占い", "#タロット占い", "#タロットカード" };

    [ObservableProperty]
    private string _intakeBirthDateText = "1985/06/15";
    [ObservableProperty]
    private string _intakeGenderText = "男";
    /// <summary>
    /// The calendar export starts from today's date in local time, formatted as "yyyy/MM/dd", and
    /// covers a default span of "30" days kept as text.
    /// </summary>
    [ObservableProperty]
    private string _icsFromDateText = DateTime.Now.ToString("yyyy/MM/dd");
    [ObservableProperty]
    private string _icsDaysText = "30";

    public ShellViewModel(
        RunFirstDiagnosticsUseCase runDiagnostics,
        GetStartupRouteUseCase getStartupRoute,
        IAppStateStore appState,
        CreateManualActivationRequestUseCase createManualActivation,
        GetLicenseStatusUseCase getLicenseStatus,
        ActivateLicenseUseCase activateLicense,
        ISaveLocationPicker saveLocationPicker,
        AskAiAssistantUseCase askAiAssistant,
        CreateBackupUseCase createBackup,
        IPractitionerProfileStore profileStore,
        GenerateSocialPostUseCase generateSocialPost,
        ExecuteReadingUseCase executeReading,
        GetSpreadsUseCase getSpreads,
        ITarotEngine engine,
        ISpreadCatalog spreadCatalog,
        IUserSpreadStore userSpreadStore,
        ExportPdfReportUseCase exportPdf,
        IReadingReportPreviewer previewer,
        DeleteCustomerUseCase deleteCustomer,
        IConfirmationDialog confirmationDialog,
        PolishReadingTextUseCase polishText,
        InitializeCustomerStoreUseCase initializeCustomerStore,
        SearchCustomersUseCase searchCustomers,
        CreateCustomerUseCase createCustomer,
        CreateReadingSessionUseCase createReadingSession,
        ListReadingSessionsUseCase listReadingSessions,
        InitializePracticeStoreUseCase initializePractice,
        CreateAppointmentUseCase createAppointment,
        ListAppointmentsUseCase listAppointments,
        GetRevenueSummaryUseCase getRevenue,
        GetMonthlyRevenueUseCase getMonthlyRevenue,
        IReadingArchiveStore readingArchive,
        IReportLayoutStore reportLayoutStore,
        ICockpitNoteStore cockpitNoteStore,
        IMailTemplateStore mailTemplateStore,
        IMailReadingPdfExporter mailReadingPdfExporter,
        ITextReportExporter textReportExporter,
        IIcsExporter icsExporter)
        : base(runDiagnostics, getStartupRoute, appState, createManualActivation, getLicenseStatus, activateLicense, saveLocationPicker, askAiAssistant, createBackup, profileStore, generateSocialPost)
    {
        // All injected services are stored before any load method runs, so every call in the
        // startup sequence below finds its dependencies assigned.
        _executeReading = executeReading;
        _getSpreads = getSpreads;
        _engine = engine;
        _spreadCatalog = spreadCatalog;
        _userSpreadStore = userSpreadStore;
        _exportPdf = exportPdf;
        _previewer = previewer;
        _deleteCustomer = deleteCustomer;
        _confirmationDialog = confirmationDialog;
        _polishText = polishText;
        _initializeCustomerStore = initializeCustomerStore;
        _searchCustomers = searchCustomers;
        _createCustomer = createCustomer;
        _createReadingSession = createReadingSession;
        _listReadingSessions = listReadingSessions;
        _initializePractice = initializePractice;
        _createAppointment = createAppointment;
        _listAppointments = listAppointments;
        _getRevenue = getRevenue;
        _getMonthlyRevenue = getMonthlyRevenue;
        _readingArchive = readingArchive;
        _textReportExporter = textReportExporter;
        _icsExporter = icsExporter;
        // Each child receives only the stores and use cases it uses. The profile store and
        // confirmation dialog go to both the shell and the children.
        ReportStudio = new ReportStudioViewModel(reportLayoutStore);
        DailyCard = new DailyCardViewModel(engine, spreadCatalog);
        LiveCockpit = new LiveCockpitViewModel(executeReading, cockpitNoteStore, confirmationDialog);
        MailReadingPack = new MailReadingPackViewModel(executeReading, mailTemplateStore, mailReadingPdfExporter, profileStore);
        LoadBranding();
        NavItems = new ObservableCollection<NavItem>();
        EditionNavItems = BuildEditionNavItems();
        SpreadItems = new ObservableCollection<SpreadViewItem>();
        // The spread id is non-nullable, so it must be assigned here. Writing the field directly
        // skips change notification during construction.
        _selectedSpreadId = "TAROT_ONE_ORACLE";
        Appointments = new ObservableCollection<AppointmentDto>();
        // Encyclopedia rows are built from the engine's deck before the refresh, so the refresh
        // has the full card list to work from.
        _allEncyclopediaRows = BuildCardEncyclopediaRows(_engine.Deck.Cards);
        RefreshCardEncyclopedia();
        RunDiagnostics();
        RefreshLicense();
        // Runs after RefreshLicense, so the restrictions are applied after the license status has
        // been refreshed.
        ApplyTrialRestrictions();
        LoadUserSpread();
        LoadPdfSettings();
        LoadCustomers();
        // FirstOrDefault yields null when no customers are loaded. The intake then receives null
        // instead of a customer.
        SelectedCustomer = Customers.FirstOrDefault();
        ApplyCustomerToIntake(SelectedCustomer);
        // The first reading is computed only after the intake fields are filled from the selected
        // customer.
        RecomputeReading();
        LoadPractice();
        RefreshCustomerAlerts();
        LoadReadingArchive();
        // A single welcome bubble, marked with IsWelcome, is added once at construction.
        ChatMessages.Add(new FortuneKit.Presentation.Models.ChatBubble
        {
            IsUser = false,
            IsWelcome = true,
            Text = "こんにちは。このソフトの使い方や、タロットの用語"
                 + "（大アルカナ・小アルカナ・スート・正位置/逆位置・スプレッドなど）についてお答えします。"
                 + "鑑定を実行すると、表示中の引いたカードについてもご質問いただけます。\n"
                 + "例：「PDFの保存先を変えたい」「逆位置って何？」「このスプレッドの3枚目の意味は？」"
        });
        // Routing happens last, after all data has loaded. SyncNavSelection then follows so the
        // navigation list reflects the screen just chosen.
        RouteToStartScreen();
        SyncNavSelection();
    }

    /// <summary>
    /// Four names result from edition kind and trial state. For example, Premium with trial gives
    /// the premium trial name.
    /// </summary>
    public override string ProductName => AppEdition.Kind == FortuneEditionKind.Premium
        ? (IsTrial ? "タロット占いプロプレミアム鑑定ソフト 体験版" : "タロット占いプロプレミアム鑑定ソフト")
        : (IsTrial ? "タロット占いプロ鑑定ソフト 体験版" : "タロット占いプロ鑑定ソフト");

    protected override string DocumentsFolderName => "TarotPro";

    protected override PractitionerProfile DefaultProfile => TarotBranding.DefaultProfile;

    public override string AssistantIntroText => "アプリの使い方や、タロットの用語、表示中の引いたカードについてお答えします。回答はこのPC内のAIが生成し、外部送信はありません。占いの最終的な判断は引いたカード（鑑定結果）が正です。";

    public override string AssistantInputPlaceholder => "質問を入力（例：逆位置って何？／PDFの保存先を変えたい）";

    protected override bool AllowTrialUsage => true;

    /// <summary>
    /// The assistant is enabled only for activated installations, whatever the edition.
    /// </summary>
    protected override bool IsAiEnabledForUser => IsActivated;

    public bool IsTrialEdition => IsTrial;

    public bool IsPremiumEdition => AppEdition.IsPremium;

    // プレミアム限定の鑑定書テーマは、プレミアム版のときだけ出す。
    public IReadOnlyList<ReportDesignThemeInfo> PdfDesignThemeOptions =>
        AppEdition.IsPremium
            ? [.. DesignThemeOptions,
               new ReportDesignThemeInfo("yoru-navy", "夜紺（星空の紺紫・プレミアム限定）"),
               new ReportDesignThemeInfo("tsuki-gold", "月金（月明かりの金・プレミアム限定）")]
            : DesignThemeOptions;

    /// <summary>
    /// Trial is checked first, so a Premium edition running as a trial still shows "Trial Edition".
    /// </summary>
    public string EditionTagline => IsTrial ? "Trial Edition" : (AppEdition.Kind == FortuneEditionKind.Premium ? "Professional Premium Edition" : "Professional Edition");

    public string TrialNotice => "体験版：ワンオラクル（1枚引き）のカードドローと鑑定文の閲覧のみご利用いただけます。ケルト十字などその他のスプレッド・PDF出力・相性鑑定・顧客管理・AIアシスタントは製品版の機能です。";

    protected override void NavigateToActivation() => SelectedScreen = AppScreen.ManualActivation;

    /// <summary>
    /// Trial users land on the Reading screen instead of the dashboard.
    /// </summary>
    protected override void NavigateToDashboard() => SelectedScreen = IsTrial ? AppScreen.IntakeExecution : AppScreen.Dashboard;

    protected override void NavigateToDiagnostics() => SelectedScreen = AppScreen.FirstRunDiagnostics;

    /// <summary>
    /// Assigned in the constructor before BuildEditionNavItems runs.
    /// </summary>
    public ObservableCollection<NavItem> NavItems { get; }

    public ObservableCollection<SpreadViewItem> SpreadItems { get; }
}
