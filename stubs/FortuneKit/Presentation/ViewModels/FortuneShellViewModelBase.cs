// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * Base of an app's main-window view model: licence and trial state, start-up diagnostics and
 * routing, PDF folder and design-theme settings, practitioner branding, backup, the AI assistant
 * chat and SNS post drafts. The constructor only stores its dependencies; the derived shell runs
 * LoadBranding, RunDiagnostics, RefreshLicense, LoadPdfSettings and RouteToStartScreen itself once
 * its own state exists. Without activation the app is locked on the activation screen until
 * StartWork starts the trial (when the app allows one). Setting IsActivated notifies every
 * licence-dependent property and lets the shell rebuild its trial restrictions.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Models;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Presentation.ViewModels;

/// <summary>メインシェル ViewModel の共通基底（ライセンス・体験版・診断・設定・AIアシスタント・SNS投稿）。</summary>
public abstract partial class FortuneShellViewModelBase : ObservableObject
{
    private readonly RunFirstDiagnosticsUseCase _runDiagnostics;
    private readonly GetStartupRouteUseCase _getStartupRoute;
    private readonly CreateManualActivationRequestUseCase _createManualActivation;
    private readonly GetLicenseStatusUseCase _getLicenseStatus;
    private readonly ActivateLicenseUseCase _activateLicense;
    private readonly AskAiAssistantUseCase _askAiAssistant;
    private readonly CreateBackupUseCase _createBackup;
    private readonly IPractitionerProfileStore _profileStore;
    private readonly GenerateSocialPostUseCase _generateSocialPost;

    private bool _isActivated;
    private bool _trialStarted;
    private bool _askPdfLocationEachTime;
    private string _licenseDetail = "";
    private PractitionerProfile? _profile;

    protected FortuneShellViewModelBase(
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
        GenerateSocialPostUseCase generateSocialPost)
    {
        _runDiagnostics = runDiagnostics;
        _getStartupRoute = getStartupRoute;
        AppState = appState;
        _createManualActivation = createManualActivation;
        _getLicenseStatus = getLicenseStatus;
        _activateLicense = activateLicense;
        SaveLocationPicker = saveLocationPicker;
        _askAiAssistant = askAiAssistant;
        _createBackup = createBackup;
        _profileStore = profileStore;
        _generateSocialPost = generateSocialPost;
    }

    protected IAppStateStore AppState { get; }

    protected ISaveLocationPicker SaveLocationPicker { get; }

    // ---- アプリごとに差し替える項目 ----

    public virtual string ProductName => "鑑定ソフト";

    /// <summary>ドキュメント配下のアプリ用フォルダ名（PDF・バックアップの既定保存先）。</summary>
    protected virtual string DocumentsFolderName => "FortuneKit";

    protected virtual PractitionerProfile DefaultProfile => new("", "", "", "#333333");

    public virtual string AssistantIntroText => "アプリの使い方や用語についてお答えします。";

    public virtual string AssistantInputPlaceholder => "質問を入力";

    /// <summary>未認証でも体験版として使わせるか。</summary>
    protected virtual bool AllowTrialUsage => false;

    protected virtual bool IsAiEnabledForUser => IsActivated;

    protected virtual IReadOnlyList<string> SocialPostHashtagSeeds { get; } = [];

    /// <summary>投稿文に出してはならない語（お客様の氏名など）。</summary>
    protected virtual IReadOnlyList<string>? SocialPostForbiddenTerms => null;

    protected abstract void NavigateToActivation();

    protected abstract void NavigateToDashboard();

    protected abstract void NavigateToDiagnostics();

    protected virtual void OnActivationStateChanged()
    {
    }

    protected virtual void OnDesignThemeChanged()
    {
    }

    protected virtual string BuildAssistantSystemPrompt(string question) =>
        "あなたはこのアプリに組み込まれた日本語アシスタントです。質問に簡潔に敬体で答えてください。";

    /// <summary>投稿文の材料（個人情報を含まない鑑定の要約）。鑑定が無ければ null。</summary>
    protected virtual string? BuildSocialPostTopicSummary() => null;

    // ---- ライセンス・体験版 ----

    public bool IsActivated
    {
        get => _isActivated;
        set
        {
            if (!SetProperty(ref _isActivated, value))
            {
                return;
            }
            RaiseLicenseStateChanged();
            OnActivationStateChanged();
        }
    }

    /// <summary>未認証のまま体験版として動いているか。</summary>
    public bool IsTrial => AllowTrialUsage && !IsActivated;

    /// <summary>未認証で、体験版も始めていない（認証画面に留める）。</summary>
    public bool IsLocked => !IsActivated && !_trialStarted;

    public bool IsNavigationEnabled => !IsLocked;

    public string LicenseState => IsActivated
        ? "ライセンス認証済み"
        : _trialStarted ? "体験版でご利用中（ライセンス未認証）" : "ライセンス未認証";

    /// <summary>ライセンス状態の詳しい説明。</summary>
    public string LicenseDetail => _licenseDetail;

    public string WindowTitle => ProductName;

    [ObservableProperty]
    private string _statusMessage = "";

    /// <summary>手動認証の申請に使うライセンスキー。</summary>
    [ObservableProperty]
    private string _licenseKeyText = "";

    /// <summary>販売者へ送る申請コード。</summary>
    [ObservableProperty]
    private string _activationRequestCode = "";

    /// <summary>販売者から届いた認証キー（貼り付け欄）。</summary>
    [ObservableProperty]
    private string _activationTokenText = "";

    [ObservableProperty]
    private string _activationStatus = "";

    private void RaiseLicenseStateChanged()
    {
        OnPropertyChanged(nameof(IsTrial));
        OnPropertyChanged(nameof(IsLocked));
        OnPropertyChanged(nameof(IsNavigationEnabled));
        OnPropertyChanged(nameof(LicenseState));
        OnPropertyChanged(nameof(LicenseDetail));
        OnPropertyChanged(nameof(ProductName));
        OnPropertyChanged(nameof(WindowTitle));
    }

    /// <summary>保存済みの認証キーから認証状態を読み直す。</summary>
    protected void RefreshLicense()
    {
        try
        {
            var status = _getLicenseStatus.Execute();
            _licenseDetail = status.Detail;
            IsActivated = status.IsActivated;
        }
        catch (Exception ex)
        {
            _licenseDetail = "ライセンス状態を確認できませんでした: " + ex.Message;
            IsActivated = false;
        }
        RaiseLicenseStateChanged();
    }

    /// <summary>起動時の画面を選ぶ（未認証で体験版も始めていなければ認証画面）。</summary>
    protected void RouteToStartScreen()
    {
        if (IsLocked)
        {
            NavigateToActivation();
            return;
        }
        switch (_getStartupRoute.Execute())
        {
            case StartupRoute.Diagnostics:
                NavigateToDiagnostics();
                break;
            case StartupRoute.Activation:
                NavigateToActivation();
                break;
            default:
                NavigateToDashboard();
                break;
        }
    }

    /// <summary>作業開始：初回起動を済ませ、未認証なら体験版を始めてダッシュボードへ。</summary>
    [RelayCommand]
    private void StartWork()
    {
        AppState.Save(AppState.Load() with { FirstRunCompleted = true });
        if (!IsActivated)
        {
            if (!AllowTrialUsage)
            {
                NavigateToActivation();
                return;
            }
            _trialStarted = true;
            RaiseLicenseStateChanged();
        }
        NavigateToDashboard();
    }

    /// <summary>貼り付けた認証キーで認証する。</summary>
    [RelayCommand]
    private void Activate()
    {
        try
        {
            var result = _activateLicense.Execute(ActivationTokenText.Trim());
            _licenseDetail = result.Detail;
            if (!result.IsActivated)
            {
                ActivationStatus = "認証できませんでした: " + result.Detail;
                RaiseLicenseStateChanged();
                return;
            }
            IsActivated = true;
            ActivationTokenText = "";
            ActivationStatus = "ライセンスを認証しました。" + result.Detail;
            StatusMessage = ActivationStatus;
            NavigateToDashboard();
        }
        catch (Exception ex)
        {
            ActivationStatus = "認証でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>ライセンスキーとこの PC から手動認証の申請コードを作る。</summary>
    [RelayCommand]
    private void CreateActivationRequest()
    {
        if (string.IsNullOrWhiteSpace(LicenseKeyText))
        {
            ActivationStatus = "ライセンスキーを入力してください。";
            return;
        }
        ActivationRequestCode = _createManualActivation.Execute(LicenseKeyText.Trim(), MachineFingerprint.CurrentMachineInfo).RequestCode;
        ActivationStatus = "申請コードを作成しました。販売者へお送りください。";
    }

    // ---- 初回診断 ----

    public ObservableCollection<string> DiagnosticsLines { get; } = new();

    [ObservableProperty]
    private string _recommendedAiMode = "";

    protected void RunDiagnostics()
    {
        DiagnosticsLines.Clear();
        try
        {
            var report = _runDiagnostics.Execute();
            foreach (var line in report.Lines)
            {
                DiagnosticsLines.Add(line);
            }
            RecommendedAiMode = report.RecommendedAiMode;
        }
        catch (Exception ex)
        {
            DiagnosticsLines.Add("診断を実行できませんでした: " + ex.Message);
        }
    }

    // ---- PDF 保存先・デザイン ----

    /// <summary>鑑定書のデザインテーマ（PDF 出力側の識別子と同じ）。</summary>
    public IReadOnlyList<ReportDesignThemeInfo> DesignThemeOptions { get; } =
    [
        new("standard", "標準（生成りと墨）"),
        new("sakura", "桜（やわらかな薄紅）"),
        new("ai", "藍（落ち着いた藍色）"),
    ];

    [ObservableProperty]
    private string? _selectedDesignThemeId = "standard";

    partial void OnSelectedDesignThemeIdChanged(string? value) => OnDesignThemeChanged();

    [ObservableProperty]
    private string? _pdfStatusMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PdfSaveFolderDisplay))]
    private string _pdfSaveFolder = "";

    /// <summary>PDF の保存先（未設定ならドキュメント配下の既定フォルダ）。</summary>
    public string PdfSaveFolderDisplay => string.IsNullOrWhiteSpace(PdfSaveFolder) ? DefaultPdfFolder : PdfSaveFolder;

    private string DefaultPdfFolder => Path.Combine(DocumentsRoot, "PDF");

    private string DocumentsRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DocumentsFolderName);

    /// <summary>PDF 作成のたびに保存先を選ぶか（アプリ状態に保存）。</summary>
    public bool AskPdfLocationEachTime
    {
        get => _askPdfLocationEachTime;
        set
        {
            if (SetProperty(ref _askPdfLocationEachTime, value))
            {
                AppState.Save(AppState.Load() with { AskPdfLocationEachTime = value });
            }
        }
    }

    protected void LoadPdfSettings()
    {
        var state = AppState.Load();
        PdfSaveFolder = string.IsNullOrWhiteSpace(state.LastPdfFolder) ? DefaultPdfFolder : state.LastPdfFolder;
        SetProperty(ref _askPdfLocationEachTime, state.AskPdfLocationEachTime, nameof(AskPdfLocationEachTime));
    }

    /// <summary>PDF の既定の保存先を選び直す。</summary>
    [RelayCommand]
    private void ChangePdfFolder()
    {
        var picked = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", PdfSaveFolderDisplay);
        if (picked is null)
        {
            return;
        }
        PdfSaveFolder = picked;
        AppState.SetLastPdfFolder(picked);
        PdfStatusMessage = "PDFの保存先を変更しました: " + picked;
    }

    // ---- 鑑定師のブランド ----

    [ObservableProperty]
    private string _brandName = "";

    [ObservableProperty]
    private string _practitionerName = "";

    [ObservableProperty]
    private string _practitionerContact = "";

    protected void LoadBranding()
    {
        try
        {
            _profile = _profileStore.Load();
        }
        catch (Exception)
        {
            _profile = DefaultProfile;
        }
        BrandName = _profile.Brand;
        PractitionerName = _profile.PractitionerName;
        PractitionerContact = _profile.Contact;
    }

    /// <summary>鑑定書などに載せる鑑定師プロフィール。</summary>
    public PractitionerProfile CurrentProfile() => _profile ?? DefaultProfile;

    [RelayCommand]
    private void SaveBranding()
    {
        var profile = CurrentProfile() with
        {
            Brand = BrandName.Trim(),
            PractitionerName = PractitionerName.Trim(),
            Contact = PractitionerContact.Trim(),
        };
        try
        {
            _profileStore.Save(profile);
            _profile = profile;
            StatusMessage = "鑑定師プロフィールを保存しました。";
        }
        catch (Exception ex)
        {
            StatusMessage = "プロフィールの保存に失敗しました: " + ex.Message;
        }
    }

    // ---- バックアップ ----

    [ObservableProperty]
    private string _backupStatus = "";

    /// <summary>保存先を選んで暗号化バックアップを作る（初期表示はドキュメント配下の Backups）。</summary>
    [RelayCommand]
    private void CreateBackup()
    {
        var folder = SaveLocationPicker.PickFolder("バックアップの保存先を選択", Path.Combine(DocumentsRoot, "Backups"));
        if (folder is null)
        {
            BackupStatus = "バックアップをキャンセルしました。";
            return;
        }
        try
        {
            var result = _createBackup.Execute(folder);
            BackupStatus = result.Message;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            BackupStatus = "バックアップに失敗しました: " + ex.Message;
        }
    }

    // ---- AIアシスタント ----

    public ObservableCollection<ChatBubble> ChatMessages { get; } = new();

    [ObservableProperty]
    private string _chatInput = "";

    [RelayCommand]
    private async Task SendChatAsync()
    {
        var question = (ChatInput ?? "").Trim();
        if (question.Length == 0)
        {
            return;
        }
        ChatMessages.Add(new ChatBubble { IsUser = true, Text = question });
        ChatInput = "";
        if (!IsAiEnabledForUser)
        {
            ChatMessages.Add(new ChatBubble { Text = "AIアシスタントは製品版（ライセンス認証後）でご利用いただけます。" });
            return;
        }
        try
        {
            var answer = await _askAiAssistant.ExecuteAsync(BuildAssistantSystemPrompt(question), question);
            ChatMessages.Add(new ChatBubble { Text = answer });
        }
        catch (Exception ex)
        {
            ChatMessages.Add(new ChatBubble { Text = "回答できませんでした: " + ex.Message });
        }
    }

    // ---- SNS 投稿下書き ----

    [ObservableProperty]
    private string _socialPostDraftText = "";

    [ObservableProperty]
    private string _socialPostStatus = "鑑定を実行してから「投稿文を作成」を押してください。";

    [RelayCommand]
    private async Task GenerateSocialPostAsync()
    {
        var summary = BuildSocialPostTopicSummary();
        if (string.IsNullOrWhiteSpace(summary))
        {
            SocialPostStatus = "投稿文は鑑定を実行してから作成できます。";
            return;
        }
        try
        {
            var draft = await _generateSocialPost.ExecuteAsync(
                new SocialPostRequest(summary, SocialPostHashtagSeeds, SocialPostForbiddenTerms));
            SocialPostDraftText = draft.Text;
            SocialPostStatus = draft.Mode;
        }
        catch (Exception ex)
        {
            SocialPostStatus = "投稿文を作成できませんでした: " + ex.Message;
        }
    }
}
