/*
 * Drives the daily-card screen: typed date text is parsed, and a valid date is passed with the
 * engine and spread catalog to DailyCardService.Compute. The result is flattened into one
 * DailyCardDisplay record plus a list of premium reading entries. SelectedDateText is the single
 * entry point: setting it, by typing or through GoToToday, triggers parsing and recomputation
 * through the generated change hook. Invalid text only sets DateInputStatus, so the previous date
 * and card stay on screen.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TarotPro.Application.Operations;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Presentation.Models;
using TarotPro.Rulesets;
using TarotPro.Text.Library;

namespace TarotPro.Presentation.ViewModels;

/// <summary>今日の一枚（再現性保証）。氏名・生年月日を用いない日付のみのシードで、
/// 同一日付なら誰がいつ実行しても同一カードが再現される。</summary>
public sealed partial class DailyCardViewModel : ObservableObject
{
    private readonly ITarotEngine _engine;
    private readonly ISpreadCatalog _spreadCatalog;

    [ObservableProperty] private DateOnly _selectedDate;
    [ObservableProperty] private string _selectedDateText;
    [ObservableProperty] private string _dateInputStatus = "";
    [ObservableProperty] private DailyCardDisplay? _today;

    public ObservableCollection<PremiumReadingEntry> LibraryEntries { get; } = new();

    public DailyCardViewModel(ITarotEngine engine, ISpreadCatalog spreadCatalog)
    {
        _engine = engine;
        _spreadCatalog = spreadCatalog;

        var today = DateOnly.FromDateTime(DateTime.Now);
        // The backing fields are assigned directly, so the generated change hook does not run
        // during construction. Recompute is then called once, after _engine and _spreadCatalog are
        // set, so Today is filled when construction finishes.
        _selectedDate = today;
        _selectedDateText = Format(today);
        Recompute();
    }

    public bool HasLibraryEntries => LibraryEntries.Count > 0;

    public bool LibraryEnabled => PremiumReadingLibrary.Enabled;

    [RelayCommand]
    private void GoToToday() => SelectedDateText = Format(DateOnly.FromDateTime(DateTime.Now));

    partial void OnSelectedDateTextChanged(string value)
    {
        var parsed = TryParseDate(value);
        if (parsed is null)
        {
            DateInputStatus = "日付は yyyy-MM-dd または yyyy/MM/dd の形式で入力してください。";
            return;
        }

        DateInputStatus = "";
        SelectedDate = parsed.Value;
        Recompute();
    }

    private void Recompute()
    {
        var result = DailyCardService.Compute(_engine, _spreadCatalog, SelectedDate);
        var drawn = result.Drawn;
        var card = drawn.Card;

        Today = new DailyCardDisplay(
            Date: result.Date,
            Seed: result.Seed,
            CardId: card.CardId,
            ImageFile: card.ImageFile,
            JapaneseName: card.JapaneseName,
            EnglishName: card.EnglishName,
            ArcanaLabel: TarotCodes.Label(card.Arcana),
            SuitLabel: card.IsMajor ? "" : TarotCodes.JapaneseName(card.Suit),
            RankLabel: TarotCardText.RankLabel(card),
            OrientationLabel: drawn.OrientationLabel,
            IsReversed: drawn.Orientation == Orientation.Reversed,
            KeywordsText: TarotCardText.KeywordsLabel(card),
            Meaning: card.Meaning(drawn.Orientation));

        // The list is cleared every time, so when the library is disabled it stays empty instead
        // of keeping the previous card's entries.
        LibraryEntries.Clear();
        if (PremiumReadingLibrary.Enabled)
        {
            foreach (var entry in DailyCardLibrarySelector.ForCard(card, drawn.Orientation))
                LibraryEntries.Add(entry);
        }
        // HasLibraryEntries is computed from the collection and has no generated notification, so
        // it is raised by hand after the list is rebuilt.
        OnPropertyChanged(nameof(HasLibraryEntries));
        OnPropertyChanged(nameof(LibraryEnabled));
    }

    private static readonly string[] AcceptedDateFormats = { "yyyy-MM-dd", "yyyy/MM/dd" };

    private static DateOnly? TryParseDate(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        // Under the invariant culture, the '/' in the second format matches a literal slash
        // whatever the user's locale is. Surrounding spaces are trimmed first, and null, empty or
        // whitespace-only text gives null.
        return DateOnly.TryParseExact(
            text.Trim(),
            AcceptedDateFormats,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out var date) ? date : null;
    }

    /// <summary>
    /// This writes the first accepted format, so text produced here always parses back to the same
    /// date.
    /// </summary>
    private static string Format(DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>「再現性」の説明（画面用）。日付のみのシードのため、氏名・生年月日で
    /// 結果が変わることはなく、誰がいつ開いても同じ日付＝同じカードになります。</summary>
    public string ReproducibilityNotice =>
        "「今日の一枚」は日付だけをもとにしたシードでカードを引きます。氏名や生年月日は使わないため、" +
        "同じ日付であれば、いつ・誰が開いても必ず同じカードが表示されます（引き直しはできません）。";
}
