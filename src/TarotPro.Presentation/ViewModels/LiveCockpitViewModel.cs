/*
 * Drives a live reading screen. SetReading takes a reading, a customer id and already generated
 * text. It fills the header lines, card rows and themed text sections, and it loads that
 * customer's saved notes. Switching themes rebuilds the sections, regenerating text through the
 * use case where needed. A Stopwatch measures session time; the UI must call Tick periodically to
 * refresh ElapsedLabel. Editing a note takes two steps: BeginEditSelectedNote sets EditingEntryId,
 * then UpdateSelectedNote writes it. Every successful save, update or delete reloads NoteHistory.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.Services;
using TarotPro.Application.Operations;
using TarotPro.Application.Readings;
using TarotPro.Core.Domain;
using TarotPro.Text;

namespace TarotPro.Presentation.ViewModels;

/// <summary>
/// ライブ鑑定コックピット用ViewModel。
/// 鑑定結果の要約、三種テーマ文面の切替表示、鑑定メモ＋経過時間タイマー、
/// 顧客別鑑定メモ履歴の読み込み/保存を担う。
/// </summary>
public sealed partial class LiveCockpitViewModel : ObservableObject
{
    private readonly ExecuteReadingUseCase _executeReading;
    private readonly ICockpitNoteStore _noteStore;
    private readonly IConfirmationDialog? _confirmationDialog;
    private TarotReading? _reading;
    private string _readingText = "";
    private string _customerId = "";
    /// <summary>
    /// Keeps running across repeated readings for the same customer. Only a customer change in
    /// SetReading, ResetTimer or a successful save clears it.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();

    public IReadOnlyList<string> ThemeLabels { get; } = ReadingMaster.KnownThemes;

    [ObservableProperty] private bool _hasReading;
    [ObservableProperty] private string _subjectName = "";
    [ObservableProperty] private string _questionLine = "";
    [ObservableProperty] private string _spreadLine = "";
    [ObservableProperty] private string _summaryLine = "対象者を選び、鑑定を実行すると要約が表示されます。";
    /// <summary>
    /// Every change rebuilds Sections through OnSelectedThemeChanged, whether it comes from the
    /// command, from editing a note or from the view.
    /// </summary>
    [ObservableProperty] private string _selectedTheme;
    [ObservableProperty] private string _noteText = "";
    [ObservableProperty] private string _noteStatus = "鑑定メモを入力し、「メモを履歴に保存」で保存できます。";
    [ObservableProperty] private CockpitNoteListItem? _selectedNote;
    /// <summary>
    /// Non-empty only while a history note is being edited. UpdateSelectedNote matches its target
    /// by this id.
    /// </summary>
    [ObservableProperty] private string _editingEntryId = "";
    [ObservableProperty] private bool _isTimerRunning;
    [ObservableProperty] private string _elapsedLabel = "00:00";

    public ObservableCollection<CockpitReadingSection> Sections { get; }
    public ObservableCollection<CockpitCardRow> Cards { get; }
    public ObservableCollection<CockpitNoteListItem> NoteHistory { get; }

    public LiveCockpitViewModel(ExecuteReadingUseCase executeReading, ICockpitNoteStore noteStore,
        IConfirmationDialog? confirmationDialog = null)
    {
        _executeReading = executeReading;
        _noteStore = noteStore;
        _confirmationDialog = confirmationDialog;
        Sections = new ObservableCollection<CockpitReadingSection>();
        Cards = new ObservableCollection<CockpitCardRow>();
        NoteHistory = new ObservableCollection<CockpitNoteListItem>();
        // Setting the backing field raises no change callback, which is fine because there is no
        // reading to build yet. An empty KnownThemes list would throw here.
        _selectedTheme = ThemeLabels[0];
    }

    /// <summary>鑑定実行の結果を反映する。鑑定対象顧客が変わったら
    /// 経過時間タイマーとメモ入力欄をリセットする。</summary>
    public void SetReading(TarotReading? reading, string customerId, string? readingText)
    {
        // The ordinal comparison is made against the previous customer before _customerId is
        // overwritten. Re-running a reading for the same id keeps the timer and the note being
        // typed.
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
        {
            ResetTimer();
            NoteText = "";
            EditingEntryId = "";
            SelectedNote = null;
        }

        _reading = reading;
        _customerId = customerId;
        _readingText = readingText ?? "";
        HasReading = reading is not null;
        // Without premium the header and lists are cleared even when a reading exists, while
        // HasReading still becomes true.
        if (reading is null || !Navigation.AppEdition.IsPremium)
        {
            SubjectName = "";
            QuestionLine = "";
            SpreadLine = "";
            SummaryLine = "対象者を選び、鑑定を実行すると要約が表示されます。";
            Cards.Clear();
            Sections.Clear();
        }
        else
        {
            SubjectName = reading.Subject.DisplayName;
            QuestionLine = string.IsNullOrWhiteSpace(reading.Subject.Question)
                ? "（ご相談内容の指定なし）"
                : "ご相談：" + reading.Subject.Question;
            // For example, a spread named S with 3 cards gives "S（全3枚）・テーマ：" followed by the
            // subject's theme.
            SpreadLine = $"{reading.Spread.DisplayName}（全{reading.Cards.Count}枚）・テーマ：{reading.Subject.Theme}";
            SummaryLine = SubjectName + " 様　" + SpreadLine;
            RefreshCards();
            RefreshSections();
        }
        // Runs in both branches, so the history and NoteStatus follow the new customer even when
        // the reading is null.
        RefreshNoteHistory();
    }

    [RelayCommand]
    private void SelectTheme(string theme) => SelectedTheme = theme;

    partial void OnSelectedThemeChanged(string value) => RefreshSections();

    /// <summary>引いたカードを位置順に一覧へ反映する。</summary>
    private void RefreshCards()
    {
        Cards.Clear();
        if (_reading is null) return;
        // Sorting by position index keeps the rows in spread order whatever order the reading
        // stores its cards in.
        foreach (var card in _reading.Cards.OrderBy(c => c.Position.Index))
        {
            Cards.Add(new CockpitCardRow(
                card.Position.Index,
                card.Position.Name,
                card.Card.JapaneseName,
                TarotCodes.Label(card.Orientation)));
        }
    }

    private void RefreshSections()
    {
        Sections.Clear();
        if (_reading is null || !Navigation.AppEdition.IsPremium) return;
        var text = ResolveSectionText(SelectedTheme);
        // Blank text leaves Sections empty instead of adding empty entries.
        if (string.IsNullOrWhiteSpace(text)) return;

        foreach (var (title, body) in ReadingTextSections.Split(text))
        {
            // Sections whose body is blank are dropped, so a title is never shown alone.
            if (string.IsNullOrWhiteSpace(body)) continue;
            Sections.Add(new CockpitReadingSection(title, body));
        }
    }

    private string ResolveSectionText(string themeLabel)
    {
        if (_reading is null) return "";
        // The supplied readingText is reused only when the label matches the reading's resolved
        // theme, which avoids a regeneration for the default theme.
        var defaultKey = ReadingMaster.ResolveTheme(_reading.Subject.Theme);
        if (string.Equals(themeLabel, defaultKey, StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(_readingText))
            return _readingText;
        // Other labels are regenerated from the same cards, subject, question and reversal
        // setting. On any exception the original text is returned, so the sections then show the
        // default theme's text under the other label.
        try
        {
            return _executeReading.RegenerateText(_reading, _reading.Subject.DisplayName, _reading.Subject.Question,
                themeLabel, _reading.Reversal).ReadingText;
        }
        catch
        {
            return _readingText;
        }
    }

    private void RefreshNoteHistory()
    {
        NoteHistory.Clear();
        if (!Navigation.AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "顧客を選ぶと、その方の鑑定メモ履歴を表示します。";
            return;
        }
        try
        {
            var entries = _noteStore.Load(_customerId);
            // Newest first by SavedAt.
            foreach (var e in entries.OrderByDescending(e => e.SavedAt))
            {
                // The last argument is the display text: local timestamp, theme and elapsed time,
                // then a newline and the body. For example, theme T with 125 seconds shows
                // "（T・02:05）".
                NoteHistory.Add(new CockpitNoteListItem(
                    e.EntryId,
                    e.SavedAt,
                    e.Theme,
                    e.ElapsedSeconds,
                    e.Text,
                    $"{e.SavedAt.ToLocalTime():yyyy/MM/dd HH:mm}（{e.Theme}・{FormatElapsed(e.ElapsedSeconds)}）\n{e.Text}"));
            }
            NoteStatus = NoteHistory.Count == 0
                ? "この方の鑑定メモ履歴はまだありません。"
                : $"この方の鑑定メモ履歴 {NoteHistory.Count} 件。";
        }
        catch
        {
            // NoteHistory was already cleared, so a load failure leaves the list empty.
            NoteStatus = "鑑定メモ履歴を読み込めませんでした。";
        }
    }

    [RelayCommand]
    private void StartTimer()
    {
        // A second start is ignored so it cannot disturb the running measurement.
        if (_stopwatch.IsRunning) return;
        _stopwatch.Start();
        IsTimerRunning = true;
        // Updates the label at once instead of waiting for the UI's next tick.
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        _stopwatch.Stop();
        IsTimerRunning = false;
        // Stop keeps the accumulated time, so a later StartTimer resumes from it.
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        ElapsedLabel = FormatElapsed(0);
    }

    /// <summary>表示上のタイマー経過時間を更新する（UI側のタイマーから定期的に呼ぶ）。</summary>
    public void Tick()
    {
        // Skips the update when stopped at zero; ResetTimer sets the label itself. The cast
        // truncates, so 59.9 s shows 00:59.
        if (_stopwatch.IsRunning || _stopwatch.Elapsed > TimeSpan.Zero)
            ElapsedLabel = FormatElapsed(Math.Max(0, (int)_stopwatch.Elapsed.TotalSeconds));
    }

    [RelayCommand]
    private void SaveNoteToHistory()
    {
        if (!Navigation.AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "メモを保存する顧客が選択されていません。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "保存するメモを入力してください。";
            return;
        }
        try
        {
            var entry = new CockpitNoteEntry(
                DateTimeOffset.Now,
                SelectedTheme,
                (int)_stopwatch.Elapsed.TotalSeconds,
                NoteText.Trim(),
                $"N-{Guid.NewGuid():N}");
            _noteStore.Append(_customerId, entry);
            NoteText = "";
            EditingEntryId = "";
            // Resetting starts the next note from zero. RefreshNoteHistory overwrites NoteStatus,
            // so the success message must be set after it.
            ResetTimer();
            RefreshNoteHistory();
            NoteStatus = $"{SubjectName} 様の鑑定メモを履歴に保存しました（{DateTime.Now:HH:mm}）。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの保存に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void BeginEditSelectedNote()
    {
        if (SelectedNote is null)
        {
            NoteStatus = "編集するメモを履歴から選択してください。";
            return;
        }
        EditingEntryId = SelectedNote.EntryId;
        // Setting the theme also rebuilds Sections for that theme through the change hook.
        SelectedTheme = SelectedNote.Theme;
        NoteText = SelectedNote.Text;
        NoteStatus = "選択したメモを編集中です。修正後に「変更を保存」を押してください。";
    }

    [RelayCommand]
    private void UpdateSelectedNote()
    {
        if (!Navigation.AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId) || string.IsNullOrWhiteSpace(EditingEntryId))
        {
            NoteStatus = "先に履歴から編集するメモを選択してください。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "メモ本文を空にはできません。";
            return;
        }
        // Looked up in the loaded list so the original SavedAt and ElapsedSeconds are kept; only
        // the theme and text change.
        var target = NoteHistory.FirstOrDefault(x => x.EntryId == EditingEntryId);
        if (target is null)
        {
            NoteStatus = "更新対象のメモが見つかりません。履歴を再読み込みしてください。";
            return;
        }
        try
        {
            // Reuses the same EntryId so the store can match the existing entry.
            _noteStore.Update(_customerId, new CockpitNoteEntry(
                target.SavedAt,
                SelectedTheme,
                target.ElapsedSeconds,
                NoteText.Trim(),
                target.EntryId));
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "鑑定メモの変更を保存しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの更新に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void DeleteSelectedNote()
    {
        if (!Navigation.AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (SelectedNote is null)
        {
            NoteStatus = "削除するメモを履歴から選択してください。";
            return;
        }
        // Without a dialog the delete proceeds unasked. A declined confirmation returns and leaves
        // NoteStatus unchanged.
        if (_confirmationDialog is not null &&
            !_confirmationDialog.Confirm("鑑定メモの削除", "選択した鑑定メモを削除します。元に戻せません。"))
        {
            return;
        }
        try
        {
            // Clears any edit in progress even if it belonged to another note; the timer is left
            // untouched.
            _noteStore.Delete(_customerId, SelectedNote.EntryId);
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "選択した鑑定メモを削除しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの削除に失敗しました: " + ex.Message;
        }
    }

    private static string FormatElapsed(int totalSeconds)
    {
        var ts = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        // Hours appear only from one hour up: 3725 s gives "1:02:05" and 125 s gives "02:05".
        // Negative input is clamped to "00:00".
        return ts.Hours > 0 ? ts.ToString(@"h\:mm\:ss") : ts.ToString(@"mm\:ss");
    }
}
