/*
 * Holds every screen of the main window and decides which one is visible and which navigation tabs
 * and spreads the current edition may use. Nav tabs and the spread list are rebuilt by
 * ApplyTrialRestrictions whenever activation state changes; the trial edition gets four tabs and
 * one spread. A reading flows from the intake fields into a request, through _executeReading, into
 * LastReading, whose setter refreshes the presenter and library, while the generated text gets the
 * trial footer and feeds the preview and editor. _readingSubjectKey is shared by the reading paths
 * so that a recompute for the same subject keeps the user's edited text.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Presentation.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.Services;
using TarotPro.Application.Readings;
using TarotPro.Application.RuleSets;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Presentation.Models;
using TarotPro.Presentation.Navigation;
using TarotPro.Rulesets;

namespace TarotPro.Presentation.ViewModels;

/// <summary>
/// メインシェル（全画面を保持し <see cref="SelectedScreen"/> で表示切替）。
/// <c>ExecuteReadingUseCase</c>・<c>GetSpreadsUseCase</c>・<c>ITarotEngine</c> を呼ぶ。
/// </summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    public ObservableCollection<AppointmentDto> Appointments { get; }

    /// <summary>互換属性名（<c>SelectedRuleSetId</c>）。</summary>
    public string SelectedRuleSetId
    {
        // Both accessors go straight to SelectedSpreadId, so binding either name reads and changes
        // the same selection.
        get => SelectedSpreadId;
        set => SelectedSpreadId = value;
    }

    /// <summary>
    /// The non-trial tab list; ApplyTrialRestrictions copies it into NavItems when the edition is
    /// not a trial.
    /// </summary>
    private IReadOnlyList<NavItem> EditionNavItems { get; }

    /// <summary>
    /// 完成版エディション時のナビゲーション項目リストを構築します。
    /// プレミアム版の場合は今日の一枚・鑑定書スタジオ・解説文庫・ライブ鑑定・メール鑑定パックを
    /// 適切な位置に挿入します。
    /// </summary>
    private static IReadOnlyList<NavItem> BuildEditionNavItems()
    {
        // Any edition kind other than Premium gets the standard list.
        return AppEdition.Kind == FortuneEditionKind.Premium
            ? BuildPremiumNavItems()
            : BuildStandardNavItems();
    }

    /// <summary>
    /// プレミアム版のナビゲーション項目リストを構築します。
    /// 標準版の項目にプレミアム機能のタブを挿入します。
    /// </summary>
    private static List<NavItem> BuildPremiumNavItems()
    {
        // Premium starts from the full standard list, including the learning tab when that is
        // enabled, and only adds tabs to it.
        var items = BuildStandardNavItems();

        // プレミアム画面を各アンカー項目の直後に挿入する（直前に挿入した項目を次のアンカーにして並び順を保つ）。
        var dailyIndex = items.FindIndex(i => i.Screen == AppScreen.Dashboard);
        // Dashboard is always the first standard item, so the daily card becomes the second tab.
        items.Insert(dailyIndex + 1, new NavItem(AppScreen.DailyCard, "今日の一枚", "☀"));

        var pdfIndex = items.FindIndex(i => i.Screen == AppScreen.PdfReport);
        // PdfReport is always in the standard list, so the report studio lands right after it.
        items.Insert(pdfIndex + 1, new NavItem(AppScreen.ReportStudio, "鑑定書スタジオ", "📄"));

        // Each lookup uses the item inserted just before it, giving the run PdfReport,
        // ReportStudio, LibraryViewer, LiveCockpit, MailReadingPack, all still ahead of Practice.
        var reportStudioIndex = items.FindIndex(i => i.Screen == AppScreen.ReportStudio);
        items.Insert(reportStudioIndex + 1, new NavItem(AppScreen.LibraryViewer, "解説文庫", "📖"));

        var libraryIndex = items.FindIndex(i => i.Screen == AppScreen.LibraryViewer);
        items.Insert(libraryIndex + 1, new NavItem(AppScreen.LiveCockpit, "ライブ鑑定", "🧭"));

        var liveIndex = items.FindIndex(i => i.Screen == AppScreen.LiveCockpit);
        items.Insert(liveIndex + 1, new NavItem(AppScreen.MailReadingPack, "メール鑑定パック", "✉"));

        return items;
    }

    /// <summary>
    /// 標準版のナビゲーション項目リストを構築します。
    /// </summary>
    private static List<NavItem> BuildStandardNavItems()
    {
        var items = new List<NavItem>
        {
            new(AppScreen.Dashboard, "ダッシュボード", "⌂"),
            new(AppScreen.CustomerManagement, "顧客管理", "👤"),
            new(AppScreen.IntakeExecution, "鑑定実行", "✧"),
            new(AppScreen.SpreadBoard, "スプレッド盤面", "▦"),
            new(AppScreen.CardDetails, "個別カード鑑定", "🂠"),
            new(AppScreen.CardEncyclopedia, "カード事典", "🂠"),
        };
        // 学習モードは「必ず入れる」対象ではないので、有効化時のみ導線を出す。
        if (LearningEdition.Enabled)
        {
            items.Add(new NavItem(AppScreen.Learning, "学習（基礎・練習）", "🎓"));
        }
        // The remaining tabs follow the optional learning tab in a fixed order, with Settings
        // always last.
        items.AddRange(new NavItem[]
        {
            new(AppScreen.OverallMessage, "総合メッセージ", "✎"),
            new(AppScreen.Compatibility, "相性鑑定", "♡"),
            new(AppScreen.ReadingTextEditor, "鑑定文", "✍"),
            new(AppScreen.PdfReport, "PDF出力", "⬇"),
            new(AppScreen.Practice, "予約・売上", "📅"),
            new(AppScreen.SpreadSettings, "スプレッド設定", "⚙"),
            new(AppScreen.AiAssistant, "AIアシスタント", "🤖"),
            new(AppScreen.SocialPost, "SNS投稿下書き", "✦"),
            new(AppScreen.Settings, "設定", "☰"),
        });
        return items;
    }

    /// <summary>体験版のナビゲーション項目リスト（鑑定実行・盤面・鑑定文・設定）。</summary>
    private static IReadOnlyList<NavItem> TrialNavItems =>
        new NavItem[]
        {
            new(AppScreen.IntakeExecution, "鑑定実行", "✧"),
            new(AppScreen.SpreadBoard, "スプレッド盤面", "▦"),
            new(AppScreen.ReadingTextEditor, "鑑定文", "✍"),
            new(AppScreen.Settings, "設定", "☰"),
        };

    /// <summary>
    /// Rebuilds both NavItems and SpreadItems from scratch, so it can run any number of times
    /// without piling up duplicates.
    /// </summary>
    private void ApplyTrialRestrictions()
    {
        // Read once so the tab list and the spread filter always agree on the edition.
        var trial = IsTrial;

        NavItems.Clear();
        foreach (var item in trial ? TrialNavItems : EditionNavItems)
        {
            NavItems.Add(item);
        }

        // Null means no filtering; the trial allows only this one spread id.
        IReadOnlyCollection<string>? allowedSpreadIds =
            trial ? new[] { "TAROT_ONE_ORACLE" } : null;
        // The full spread list is fetched anew on every call, so edits to spreads show up after
        // the next activation change.
        IReadOnlyList<SpreadDescriptor> spreads = _getSpreads.Execute();
        if (allowedSpreadIds is not null)
        {
            spreads = spreads.Where(x => allowedSpreadIds.Contains(x.SpreadId)).ToArray();
        }

        SpreadItems.Clear();
        foreach (var spread in spreads)
        {
            SpreadItems.Add(new SpreadViewItem(
                spread.SpreadId,
                spread.DisplayName,
                spread.Description,
                spread.Editable));
        }

        // If the current selection vanished, for example a multi-card spread when the trial turns
        // on, the first allowed spread is chosen; an empty list leaves the selection as it was.
        if (SpreadItems.Count > 0 && !SpreadItems.Any(s => s.SpreadId == SelectedSpreadId))
        {
            SelectedSpreadId = SpreadItems[0].SpreadId;
        }

        // These properties depend on the edition, so bindings are told to re-read them after the
        // edition-dependent lists are rebuilt.
        OnPropertyChanged(nameof(ProductName));
        OnPropertyChanged(nameof(WindowTitle));
        OnPropertyChanged(nameof(EditionTagline));
        OnPropertyChanged(nameof(IsTrialEdition));
        OnPropertyChanged(nameof(TrialNotice));
    }

    protected override void OnActivationStateChanged()
    {
        ApplyTrialRestrictions();
    }

    private void RefreshCardEncyclopedia()
    {
        // A null search box counts as empty; the keyword is trimmed and lowercased with invariant
        // rules, and matching is an ordinal substring test, so a row matches only if
        // SearchHaystack holds that same lowercase text.
        var keyword = (CardSearchText ?? "").Trim().ToLowerInvariant();
        // An empty keyword shows every row without copying the list.
        IReadOnlyList<CardEncyclopediaRow> filtered = keyword.Length == 0
            ? _allEncyclopediaRows
            : _allEncyclopediaRows.Where(r => r.SearchHaystack.Contains(keyword, StringComparison.Ordinal)).ToList();
        CardEncyclopedia.Clear();
        foreach (var r in filtered)
        {
            CardEncyclopedia.Add(r);
        }

        // Only a selection that has been filtered out is replaced, by the first visible row or
        // null when nothing matches; no selection stays unselected.
        if (SelectedEncyclopediaCard is not null && !CardEncyclopedia.Contains(SelectedEncyclopediaCard))
        {
            SelectedEncyclopediaCard = CardEncyclopedia.FirstOrDefault();
        }
    }

    [RelayCommand]
    private void ShowCardInEncyclopedia(string? cardId)
    {
        if (string.IsNullOrWhiteSpace(cardId))
        {
            return;
        }

        // The search box is emptied first because the lookup below sees only rows in
        // CardEncyclopedia, the filtered collection.
        if (CardSearchText.Length > 0)
        {
            CardSearchText = "";
        }

        // When no row has that id the current selection is kept, but the encyclopedia screen still
        // opens.
        var row = CardEncyclopedia.FirstOrDefault(r => r.CardId == cardId);
        if (row is not null)
        {
            SelectedEncyclopediaCard = row;
        }

        SelectedScreen = AppScreen.CardEncyclopedia;
    }

    /// <summary>
    /// Majors come first in card-number order, then minors grouped by the numeric value of their
    /// suit and ordered by number within each suit; majors get an empty suit label.
    /// </summary>
    private static IReadOnlyList<CardEncyclopediaRow> BuildCardEncyclopediaRows(
        IReadOnlyList<TarotCard> cards) =>
        cards
            .OrderBy(c => c.IsMajor ? 0 : 1)
            .ThenBy(c => c.IsMajor ? c.Number : (int)c.Suit)
            .ThenBy(c => c.IsMajor ? 0 : c.Number)
            .Select(c => new CardEncyclopediaRow(
                c.CardId,
                c.ImageFile,
                c.JapaneseName,
                c.EnglishName,
                TarotCodes.Label(c.Arcana),
                c.IsMajor ? "" : TarotCodes.JapaneseName(c.Suit),
                TarotCardText.RankLabel(c),
                TarotCardText.KeywordsLabel(c),
                c.UprightMeaning,
                c.ReversedMeaning))
            .ToArray();

    public TarotReading? LastReading
    {
        get => _lastReading;
        private set
        {
            // SetProperty returns true only on a real change, so the presenter and library are
            // rebuilt once per new reading, and assigning null clears them.
            if (SetProperty(ref _lastReading, value))
            {
                RefreshPresenter();
            }
        }
    }

    public TarotCompatibilityResult? LastCompatibility
    {
        get => _lastCompatibility;
        private set => SetProperty(ref _lastCompatibility, value);
    }

    /// <summary>選択中スプレッドの表示名（画面タイトル・サブ見出し用）。一覧がまだ空なら既定文言。</summary>
    public string SelectedSpreadName =>
        SpreadItems.FirstOrDefault(s => s.SpreadId == SelectedSpreadId)?.DisplayName ?? "スプレッド";

    /// <summary>画面タイトル（現在の画面に合わせて変わる）。</summary>
    public string CurrentScreenTitle => SelectedScreen switch
    {
        AppScreen.FirstRunDiagnostics => "初回起動・自動診断",
        AppScreen.ManualActivation => "手動認証（オフライン認証）",
        AppScreen.Dashboard => "ダッシュボード",
        AppScreen.DailyCard => "今日の一枚",
        AppScreen.CustomerManagement => "顧客管理",
        AppScreen.IntakeExecution => "鑑定入力・鑑定実行",
        AppScreen.SpreadBoard => "スプレッド盤面（カード配置）",
        AppScreen.CardDetails => "個別カード鑑定",
        AppScreen.CardEncyclopedia => "カード事典（全78枚）",
        AppScreen.OverallMessage => "総合メッセージ",
        AppScreen.Compatibility => "相性鑑定",
        AppScreen.ReadingTextEditor => "鑑定文エディタ",
        AppScreen.PdfReport => "PDF鑑定書作成",
        AppScreen.ReportStudio => "鑑定書スタジオ",
        AppScreen.LibraryViewer => "解説文庫ビューア",
        AppScreen.LiveCockpit => "ライブ鑑定コックピット",
        AppScreen.MailReadingPack => "メール鑑定パック",
        AppScreen.SpreadSettings => "スプレッド設定（ユーザー定義）",
        AppScreen.MasterDataManagement => "用語辞典・マスタ",
        AppScreen.Practice => "予約・売上",
        AppScreen.AiAssistant => "AIアシスタント（使い方・用語の案内）",
        AppScreen.SocialPost => "SNS投稿下書き",
        AppScreen.Settings => "設定・バックアップ・ライセンス",
        _ => ProductName,
    };

    private void SyncNavSelection()
    {
        // The trial tab list has no dashboard, so its start screen is the intake screen.
        var startFallback = IsTrial ? AppScreen.IntakeExecution : AppScreen.Dashboard;
        // Screens without their own tab map onto a tab that exists: the startup and activation
        // screens go to the start tab, and master data shares the spread-settings tab.
        var target = SelectedScreen switch
        {
            AppScreen.FirstRunDiagnostics or AppScreen.ManualActivation =>
                startFallback,
            AppScreen.CardDetails => AppScreen.CardDetails,
            // 用語辞典・マスタは別タブを置いていないので、Rail 上ではスプレッド設定でまとめる。
            AppScreen.MasterDataManagement => AppScreen.SpreadSettings,
            _ => SelectedScreen,
        };

        // The flag is raised only while SelectedNavItem is assigned here and cleared in finally
        // even if the assignment throws.
        _isSyncingNav = true;
        try
        {
            // Falls back from the target tab to the start tab to the first tab, and to null when
            // NavItems is empty; a premium screen such as DailyCard in the trial therefore selects
            // the intake tab.
            SelectedNavItem = NavItems.FirstOrDefault(n => n.Screen == target)
                ?? NavItems.FirstOrDefault(n => n.Screen == startFallback)
                ?? NavItems.FirstOrDefault();
        }
        finally
        {
            _isSyncingNav = false;
        }
    }

    private void RefreshPresenter()
    {
        // The presenter pairs the reading with the engine's deck; without a reading it is null.
        Presenter = _lastReading is null ? null : new SpreadPresenter(_lastReading, _engine.Deck);
        Library.SetReading(_lastReading);
    }

    private void RefreshCockpit()
    {
        // The cockpit gets the editor text, or the preview text when the editor text is null, and
        // an empty customer id when no customer is selected.
        LiveCockpit.SetReading(LastReading, SelectedCustomer?.CustomerId ?? "", ReadingEditorText ?? PreviewText);
        MailReadingPack.SetReading(LastReading, SelectedCustomer?.CustomerId ?? "");
    }

    /// <summary>顧客のバースカード3枚を算出して <see cref="BirthCards"/> を更新する。</summary>
    private void RefreshBirthCards()
    {
        // Cleared first so rows from a previous customer never linger.
        BirthCards.Clear();
        if (SelectedCustomer is null)
        {
            BirthCardSummary = "顧客を選ぶと、その方の生年月日からバースカードを算出します。";
            return;
        }
        try
        {
            // The year card is for the current calendar year. If this or a later step throws, rows
            // added before the failure stay in the list and only the summary changes to the
            // failure text.
            var set = TarotNumerology.BirthCards(SelectedCustomer.BirthDate, DateTime.Now.Year, _engine.Deck);
            BirthCards.Add(new BirthCardRow("ソウルカード", set.SoulCardName, $"魂のテーマ（数 {set.SoulNumber}）"));
            BirthCards.Add(new BirthCardRow("パーソナリティカード", set.PersonalityCardName, $"今世で現れる姿（数 {set.PersonalityNumber}）"));
            BirthCards.Add(new BirthCardRow($"{set.Year}年のカード",
                set.YearCardName, $"今年の年運テーマ（数 {set.YearNumber}）"));
            BirthCardSummary = $"{SelectedCustomer.DisplayName} 様（{SelectedCustomer.BirthDate:yyyy/MM/dd}）のバースカード";
        }
        catch
        {
            BirthCardSummary = "バースカードを算出できませんでした。";
        }
    }

    public bool CanDeleteSelectedCustomer => SelectedCustomer is not null;

    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        // Taken into a local so the confirmation, removal and message all refer to the same
        // customer even if the selection changes meanwhile.
        var customer = SelectedCustomer;
        if (customer is null)
        {
            return;
        }

        var confirmed = _confirmationDialog.Confirm(
            "顧客の削除",
            $"顧客「{customer.DisplayName}」を削除します。\n" +
            "この顧客の鑑定履歴もすべて削除され、元に戻せません。\n\n" +
            "削除してよろしいですか？");
        // Declining leaves both the data and the list untouched.
        if (!confirmed)
        {
            return;
        }

        try
        {
            // The async delete is waited on synchronously; on failure the message shows the
            // exception text and the customer stays in the list.
            _deleteCustomer.ExecuteAsync(customer.CustomerId).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客の削除に失敗しました: " + ex.Message;
            return;
        }

        // The local lists are updated only after the store delete succeeded; the selection then
        // moves to the first remaining customer, or null when none is left.
        Customers.Remove(customer);
        GroupMembers.Remove(GroupMembers.FirstOrDefault(m => m.Customer == customer)!);
        SelectedCustomer = Customers.FirstOrDefault();
        StatusMessage = $"顧客「{customer.DisplayName}」を削除しました。";
    }

    [RelayCommand]
    private void Navigate(AppScreen screen)
    {
        SelectedScreen = screen;
    }

    /// <summary>
    /// 鑑定実行ボタン：鑑定入力から鑑定を実行し、結果と鑑定文を反映して盤面へ移る。
    /// 顧客選択中なら鑑定履歴も追加する。
    /// </summary>
    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        // A null request means the intake cannot be run, and blockedMessage then carries the
        // reason shown to the user.
        var request = BuildReadingRequestFromIntake(out var blockedMessage);
        if (request is null)
        {
            StatusMessage = blockedMessage!;
            return;
        }

        try
        {
            // The engine runs on a worker thread, and the assignments after the await update the
            // view model properties.
            var output = await Task.Run(() => _executeReading.Execute(request));
            LastReading = output.Reading;
            // Preview and editor both receive the same capped text, so an edited editor text
            // always starts from the text with the footer.
            var cappedText = ApplyTrialTextCap(output.ReadingText);
            PreviewText = cappedText;
            ReadingEditorText = cappedText;
            // Records which subject this text belongs to, so later recomputes know whether the
            // user's edits can be kept.
            _readingSubjectKey = MakeReadingSubjectKey(request);
            Seed = output.Reading.Seed;
            SaveReadingSnapshot();

            // History is written only with a selected customer, and after the snapshot, so a
            // failed history write cannot undo the reading.
            if (SelectedCustomer is not null)
            {
                try
                {
                    await _createReadingSession.ExecuteAsync(new CreateReadingSessionRequest(
                        SelectedCustomer.CustomerId,
                        SelectedSpreadId,
                        IntakeThemeText));
                }
                catch
                {
                    // 履歴追加に失敗しても鑑定実行は成功扱い。
                }
            }

            // Runs after LastReading and the editor text are set, so the cockpit and mail pack see
            // the new reading and text.
            RefreshCockpit();
            StatusMessage = "鑑定を実行しました。";
            SelectedScreen = AppScreen.SpreadBoard;
        }
        catch (Exception ex)
        {
            StatusMessage = "鑑定実行でエラーが発生しました: " + ex.Message;
        }
    }

    private static string MakeReadingSubjectKey(ReadingRequest request) =>
        MakeReadingSubjectKey(request.DisplayName, request.Question, request.SpreadId, request.Theme);

    /// <summary>
    /// Joins the four fields with "|"; for example name "A", question "Q", spread TAROT_ONE_ORACLE
    /// and theme "T" give "A|Q|TAROT_ONE_ORACLE|T".
    /// </summary>
    private static string MakeReadingSubjectKey(string displayName, string question, string spreadId, string theme) =>
        $"{displayName}|{question}|{spreadId}|{theme}";

    /// <summary>体験版では鑑定文の末尾に製品版の案内（<see cref="TrialTextFooterNotice"/>）を付ける。</summary>
    private string ApplyTrialTextCap(string text)
    {
        // Non-trial editions and empty text get no footer, so an empty reading text stays empty.
        if (!IsTrial || string.IsNullOrEmpty(text))
        {
            return text;
        }

        return text + TrialTextFooterNotice;
    }

    /// <summary>鑑定入力から鑑定を再計算する。</summary>
    public void RecomputeReading()
    {
        // A blocked intake is ignored silently here, unlike the reading command, which shows the
        // reason.
        var request = BuildReadingRequestFromIntake(out _);
        if (request is null)
        {
            return;
        }

        try
        {
            // Runs synchronously on the caller's thread, unlike ExecuteReadingAsync.
            var output = _executeReading.Execute(request);
            LastReading = output.Reading;
            PreviewText = ApplyTrialTextCap(output.ReadingText);
            Seed = output.Reading.Seed;

            // 利用者が鑑定文を編集し終えた後で鑑定入力欄だけを修正したときは、
            // 同じ鑑定対象の再計算に限り編集を残す（消えると気付きにくいため）。
            var newSubject = MakeReadingSubjectKey(request);
            if (string.IsNullOrEmpty(ReadingEditorText)
                || newSubject != _readingSubjectKey)
            {
                // 初回（編集欄が空）か、申請者・質問・スプレッド・テーマが変わったときだけ置き換える。
                ReadingEditorText = ApplyTrialTextCap(output.ReadingText);
            }

            // Updated even when the edit is kept, so the next comparison is against the latest
            // subject.
            _readingSubjectKey = newSubject;
            RefreshCockpit();
        }
        catch
        {
            // 再計算の失敗は無視する。
        }
    }

    /// <summary>現在の鑑定結果から鑑定文だけを再生成する。鑑定結果がなければ再計算する。</summary>
    private void RegenerateReadingText()
    {
        // With no reading yet there is nothing to reword, so a full recompute runs instead.
        if (_lastReading is null)
        {
            RecomputeReading();
            return;
        }

        try
        {
            // Keeps the existing cards and asks only for new text built from the current intake
            // name, question, theme and reversal method.
            var output = _executeReading.RegenerateText(
                _lastReading,
                IntakeDisplayName,
                IntakeQuestion,
                IntakeThemeText,
                ParseReversalMethod(SelectedReversalMethod));
            LastReading = output.Reading;
            PreviewText = ApplyTrialTextCap(output.ReadingText);

            // Built from the same four fields in the same order as the request-based key, so keys
            // from both paths compare equal for the same subject.
            var newSubject = MakeReadingSubjectKey(IntakeDisplayName, IntakeQuestion, SelectedSpreadId, IntakeThemeText);
            if (string.IsNullOrEmpty(ReadingEditorText)
                || newSubject != _readingSubjectKey)
            {
                ReadingEditorText = ApplyTrialTextCap(output.ReadingText);
            }

            _readingSubjectKey = newSubject;
            RefreshCockpit();
        }
        catch
        {
        }
    }

    /// <summary><see cref="RecomputeReading"/> と同じ処理を行う互換用の名前。</summary>
    public void RecomputeChart()
    {
        RecomputeReading();
    }

    /// <summary>特定のシードで鑑定を再実行する（「引き直し」比較用）。</summary>
    public void RecomputeReadingWithSeed(long seed)
    {
        // The intake request is reused and only its seed is replaced, so the same question drawn
        // with another seed can be compared.
        var intakeRequest = BuildReadingRequestFromIntake(out _);
        if (intakeRequest is null)
        {
            return;
        }

        try
        {
            var request = intakeRequest with { Seed = seed };
            var output = _executeReading.Execute(request);
            LastReading = output.Reading;
            PreviewText = ApplyTrialTextCap(output.ReadingText);
            // Unlike a plain recompute, the editor is always overwritten, because a different seed
            // means different cards.
            ReadingEditorText = ApplyTrialTextCap(output.ReadingText);
            _readingSubjectKey = MakeReadingSubjectKey(request);
            Seed = output.Reading.Seed;
            RefreshCockpit();
        }
        catch
        {
        }
    }

    /// <summary>
    /// 引き直し：<see cref="ITarotEngine.Redraw"/> で現在の鑑定を新しいシードで引き直し、
    /// 鑑定文もそのシードで作り直す。鑑定結果がなければ初回の鑑定を行う。
    /// </summary>
    [RelayCommand]
    private void Redraw()
    {
        // With no reading the draw falls back to a recompute; as that swallows errors, success is
        // judged by whether a reading now exists.
        if (_lastReading is null)
        {
            RecomputeReading();
            if (_lastReading is not null)
            {
                StatusMessage = "カードを引きました。";
                SelectedScreen = AppScreen.SpreadBoard;
            }

            return;
        }

        // Manual draw mode is recognised by the text in DrawModeText, and in that mode no redraw
        // is attempted.
        if (DrawModeText.Contains("手動", StringComparison.Ordinal))
        {
            StatusMessage = "手動入力モードでは「引き直し」は使えません。" +
                            "手動入力欄を書き換えて「この内容でカードを引く」を押してください。";
            return;
        }

        try
        {
            // The engine produces the new draw and seed from the last reading; the seed shown and
            // stored is taken from the result.
            var redrawn = _engine.Redraw(_lastReading);
            LastReading = redrawn;
            Seed = redrawn.Seed;

            // 鑑定文は鑑定入力と新しいシードから作り直し、テキストだけを使う。
            var intakeRequest = BuildReadingRequestFromIntake(out _);
            // The intake request is run again with the new seed only to get the text, and the
            // reading it returns is discarded, so LastReading stays the engine's redraw. A blocked
            // intake leaves the old text in place.
            var regenerated = intakeRequest is null
                ? null
                : ApplyTrialTextCap(_executeReading.Execute(intakeRequest with { Seed = redrawn.Seed }).ReadingText);
            if (regenerated is not null)
            {
                PreviewText = regenerated;
                ReadingEditorText = regenerated;
            }

            SaveReadingSnapshot();
            RefreshCockpit();
            StatusMessage = $"新しいシード（{redrawn.Seed}）で引き直しました。";
            SelectedScreen = AppScreen.SpreadBoard;
        }
        catch (Exception ex)
        {
            StatusMessage = "引き直しでエラーが発生しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void ExecuteCompatibility()
    {
        // The compatibility screen opens only when the calculation reports success, so a failed
        // run stays on the current screen.
        if (ComputeOneToOneCompatibility())
        {
            SelectedScreen = AppScreen.Compatibility;
        }
    }

}
