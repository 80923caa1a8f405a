/*
 * Loads the whole premium article set once, or an empty list when the edition is not premium, and
 * derives the header totals and per-category counts from it. The view binds to Entries, which
 * RefreshEntries rebuilds whenever the category, search text or related-only flag changes, and on
 * each SetReading call. SetReading works out the related set once from the reading, so later
 * filter changes only test membership in that set. RefreshEntries applies the category, related
 * and keyword filters in that order and keeps the selection on an item that is still visible.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TarotPro.Core.Domain;
using TarotPro.Presentation.Navigation;
using TarotPro.Text;
using TarotPro.Text.Library;

namespace TarotPro.Presentation.ViewModels;

/// <summary>
/// 有料文章庫の独立ウィンドウ（ビューア）のViewModel。
/// 占い結果に含まれるカード群から「あなたに関係する記事」を導く。
/// </summary>
public sealed partial class LibraryViewerViewModel : ObservableObject
{
    /// <summary>
    /// Sentinel category key: RefreshEntries skips the category test for it, and it never matches a
    /// real category.
    /// </summary>
    public const string AllCategoryKey = "__ALL__";

    /// <summary>
    /// Only under this spread id do drawn cards add position articles keyed by their position
    /// index.
    /// </summary>
    private static readonly string CelticCrossSpreadId = "TAROT_CELTIC_CROSS";

    // TarotReading.Subject.Theme の表記（日本語）→ MajorThemeLibrary のキー（英字）
    private static readonly Dictionary<string, string> ThemeKeyMap = new(StringComparer.Ordinal)
    {
        ["総合"] = "general",
        ["恋愛"] = "love",
        ["仕事"] = "work",
        ["金運"] = "money",
        ["健康"] = "health",
        ["対人"] = "social",
    };

    /// <summary>
    /// Fixed after construction; every filter pass starts from it, so the totals and category
    /// counts never change.
    /// </summary>
    private readonly IReadOnlyList<PremiumReadingEntry> _allEntries;
    /// <summary>
    /// Null when there is no reading or the edition is not premium; RelatedOnly then filters
    /// nothing.
    /// </summary>
    private HashSet<PremiumReadingEntry>? _relatedEntries;

    public LibraryViewerViewModel()
    {
        _allEntries = AppEdition.IsPremium ? PremiumReadingLibrary.AllEntries().ToList() : [];

        TotalCount = _allEntries.Count;
        // Counts string Length, so the figure is UTF-16 code units.
        TotalCharCount = _allEntries.Sum(e => e.Body.Length);
        // N0 adds culture-dependent group separators, e.g. 12345 shows as 12,345.
        HeaderStats = $"収録：全{TotalCount}本・{TotalCharCount:N0}字";

        // The "all" item always comes first with the grand total; real categories follow in
        // CategoryOrder, and any name not listed there sorts last.
        var categories = new List<LibraryCategoryItem> { new(AllCategoryKey, "すべて", TotalCount) };
        categories.AddRange(_allEntries
            .GroupBy(e => e.Category, StringComparer.Ordinal)
            .Select(g => new LibraryCategoryItem(g.Key, DisplayName(g.Key), g.Count()))
            .OrderBy(c => CategoryIndex(c.Name)));
        Categories = categories;

        Entries = new ObservableCollection<PremiumReadingEntry>();
        // Sets the backing field directly, so OnSelectedCategoryChanged does not fire here; the
        // one explicit RefreshEntries builds the list.
        _selectedCategory = Categories[0];
        RefreshEntries();
    }

    public int TotalCount { get; }

    public int TotalCharCount { get; }

    public string HeaderStats { get; }

    public IReadOnlyList<LibraryCategoryItem> Categories { get; }

    public ObservableCollection<PremiumReadingEntry> Entries { get; }

    [ObservableProperty]
    private LibraryCategoryItem? _selectedCategory;

    [ObservableProperty]
    private string _searchText = "";

    [ObservableProperty]
    private PremiumReadingEntry? _selectedEntry;

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private bool _relatedOnly;

    [ObservableProperty]
    private int _relatedCount;

    [ObservableProperty]
    private int _hitCount;

    /// <summary>占い結果を渡す（null＝未占い）。関係記事はこの時点で解決する。</summary>
    public void SetReading(TarotReading? reading)
    {
        HasChart = reading is not null;
        // With a reading in a non-premium edition, HasChart is true but the set stays null and
        // RelatedCount is 0.
        _relatedEntries = reading is null || !AppEdition.IsPremium ? null : BuildRelatedEntries(reading);
        RelatedCount = _relatedEntries?.Count ?? 0;
        // With no reading there is no related set, so the flag is cleared; if it was on,
        // OnRelatedOnlyChanged has already refreshed once before the call below.
        if (!HasChart) RelatedOnly = false;
        RefreshEntries();
    }

    partial void OnSelectedCategoryChanged(LibraryCategoryItem? value) => RefreshEntries();

    partial void OnSearchTextChanged(string value) => RefreshEntries();

    partial void OnRelatedOnlyChanged(bool value) => RefreshEntries();

    private void RefreshEntries()
    {
        IEnumerable<PremiumReadingEntry> filtered = _allEntries;

        if (SelectedCategory is not null && SelectedCategory.Name != AllCategoryKey)
            filtered = filtered.Where(e => e.Category == SelectedCategory.Name);

        // When no related set exists, RelatedOnly is ignored and every entry passes.
        if (RelatedOnly && _relatedEntries is not null)
            filtered = filtered.Where(e => _relatedEntries.Contains(e));

        // A blank or whitespace-only keyword applies no filter; otherwise title or body must
        // contain it, ignoring case.
        var keyword = SearchText?.Trim() ?? "";
        if (keyword.Length > 0)
            filtered = filtered.Where(e =>
                e.Title.Contains(keyword, StringComparison.OrdinalIgnoreCase)
                || e.Body.Contains(keyword, StringComparison.OrdinalIgnoreCase));

        // The Where chain is lazy, so it is run once here and the list feeds both Entries and the
        // selection check.
        var list = filtered.ToList();
        Entries.Clear();
        foreach (var e in list) Entries.Add(e);

        HitCount = list.Count;

        // 表示集合が変わったら、選択は先頭へ寄せる。
        if (SelectedEntry is null || !list.Contains(SelectedEntry))
            SelectedEntry = list.FirstOrDefault();
    }

    /// <summary>
    /// A category with no mapping shows its raw name.
    /// </summary>
    private static string DisplayName(string category)
        => CategoryDisplayNames.TryGetValue(category, out var name) ? name : category;

    private static int CategoryIndex(string category)
    {
        // Names not in CategoryOrder get int.MaxValue so they sort after all listed categories.
        var index = Array.IndexOf(CategoryOrder, category);
        return index >= 0 ? index : int.MaxValue;
    }

    // ------------------------------------------------------------------
    // "あなたに関係する記事"の引き方
    // ------------------------------------------------------------------

    /// <summary>結果に現れた要素から、深掘り・深読み・組み合わせ・占星対応・スプレッドの関係記事を引き当てる。</summary>
    private static HashSet<PremiumReadingEntry> BuildRelatedEntries(TarotReading reading)
    {
        // The set keeps an entry once even when several cards or rules reach it; Add drops null
        // lookups.
        var set = new HashSet<PremiumReadingEntry>();
        void Add(PremiumReadingEntry? entry) { if (entry is not null) set.Add(entry); }

        var themeKey = ResolveThemeKey(reading.Subject?.Theme);
        var isCelticCross = string.Equals(reading.Spread.SpreadId, CelticCrossSpreadId, StringComparison.Ordinal);

        foreach (var drawn in reading.Cards)
        {
            var card = drawn.Card;
            // Each card takes exactly one branch: major, court, or numbered minor (aces included).
            if (card.IsMajor)
            {
                Add(MajorThemeLibrary.Find(card.CardKey, themeKey));
                if (drawn.Orientation == Orientation.Reversed)
                    Add(ReversalLibrary.FindReversed(card.CardKey));
                Add(DecanAstroLibrary.FindMajor(card.Number));
                if (isCelticCross)
                    Add(PositionLibrary.Find(drawn.Position.Index, "major"));
            }
            else if (card.IsCourt)
            {
                Add(CourtLibrary.Find(card.CardKey, "person"));
                Add(CourtLibrary.Find(card.CardKey, "situation"));
                if (isCelticCross)
                    Add(PositionLibrary.Find(drawn.Position.Index, "court"));
            }
            else
            {
                Add(MinorCardLibrary.Find(card.CardKey));
                // Only pips 2 to 10 get a decan lookup, so aces never do.
                if (card.Number is >= 2 and <= 10)
                    Add(DecanAstroLibrary.FindDecan(card.CardKey));
                if (card.IsAce && isCelticCross)
                    Add(PositionLibrary.Find(drawn.Position.Index, "ace"));
            }
        }

        var cards = reading.Cards.Select(c => c.Card).ToList();
        var total = cards.Count;
        var majorCount = reading.MajorCount;
        var aceCount = cards.Count(c => c.IsAce);
        var courtCount = cards.Count(c => c.IsCourt);
        var fireCount = cards.Count(c => c.Suit is Suit.Wands);
        var waterCount = cards.Count(c => c.Suit is Suit.Cups);
        var airCount = cards.Count(c => c.Suit is Suit.Swords);
        var earthCount = cards.Count(c => c.Suit is Suit.Pentacles);

        // A suit that appears twice or more adds its same-element pair; the loop below adds each
        // distinct pair where both suits reach two. For example, 3 Wands and 2 Cups give
        // fire-fire, water-water and fire-water.
        var elementCounts = new (string Key, int Count)[]
        {
            ("fire", fireCount), ("water", waterCount), ("air", airCount), ("earth", earthCount),
        };
        foreach (var (key, count) in elementCounts)
            if (count >= 2)
                Add(CombinationLibrary.FindElementPair(key, key));

        for (var i = 0; i < elementCounts.Length; i++)
            for (var j = i + 1; j < elementCounts.Length; j++)
                if (elementCounts[i].Count >= 2 && elementCounts[j].Count >= 2)
                    Add(CombinationLibrary.FindElementPair(elementCounts[i].Key, elementCounts[j].Key));

        // Takes the largest group of numbered minors sharing a number. For example, two 3s and
        // three 7s pick 7; on a tie the number whose group came first wins, because the sort is
        // stable.
        var sameNumberGroup = cards
            .Where(c => !c.IsMajor && !c.IsCourt && c.Number is >= 1 and <= 10)
            .GroupBy(c => c.Number)
            .Where(g => g.Count() >= 2)
            .OrderByDescending(g => g.Count())
            .FirstOrDefault();
        if (sameNumberGroup is not null)
            Add(CombinationLibrary.FindSameNumber(sameNumberGroup.Key));

        // No aces adds nothing; five or more also add nothing.
        if (aceCount is >= 1 and <= 4)
            Add(CombinationLibrary.FindAceCount(aceCount));

        if (total > 0)
        {
            // The total > 0 guard prevents division by zero. For example, with 10 cards, 5 majors
            // gives 0.5, which is "high"; 3 majors is "mid"; 0 majors is "low".
            var ratioKey = majorCount == 0 ? "low" : majorCount / (double)total >= 0.5 ? "high" : "mid";
            Add(CombinationLibrary.FindMajorRatio(ratioKey));
        }

        if (courtCount >= 2)
        {
            // 2 maps to "2", 3 to "3", and 5 or more to "4plus".
            var key = courtCount switch { 2 => "2", 3 => "3", _ => "4plus" };
            Add(CombinationLibrary.FindCourtCount(key));
        }

        // The spread guides are added whatever cards were drawn.
        Add(SpreadGuideLibrary.Find(reading.Spread.SpreadId, "flow"));
        Add(SpreadGuideLibrary.Find(reading.Spread.SpreadId, "combination"));
        Add(SpreadGuideLibrary.Find(reading.Spread.SpreadId, "suited"));
        return set;
    }

    /// <summary>
    /// The theme goes through ReadingMaster.ResolveTheme first; a resolved value missing from
    /// ThemeKeyMap falls back to "general".
    /// </summary>
    private static string ResolveThemeKey(string? theme)
        => ThemeKeyMap.TryGetValue(ReadingMaster.ResolveTheme(theme), out var key) ? key : "general";

    /// <summary>
    /// Every listed name maps to identical text, so display names currently equal the category
    /// names.
    /// </summary>
    private static readonly Dictionary<string, string> CategoryDisplayNames = new(StringComparer.Ordinal)
    {
        ["大アルカナ×テーマ"] = "大アルカナ×テーマ",
        ["小アルカナ数札の深掘り"] = "小アルカナ数札の深掘り",
        ["コート札の深掘り"] = "コート札の深掘り",
        ["逆位置の深読み"] = "逆位置の深読み",
        ["ケルト十字ポジションの深読み"] = "ケルト十字ポジションの深読み",
        ["複数枚の組み合わせの深読み"] = "複数枚の組み合わせの深読み",
        ["スプレッド活用ガイド"] = "スプレッド活用ガイド",
        ["占星対応の深読み"] = "占星対応の深読み",
        ["バースカードの深読み"] = "バースカードの深読み",
    };

    /// <summary>
    /// Display order for the category list; the "all" item is placed before these.
    /// </summary>
    private static readonly string[] CategoryOrder =
    [
        "大アルカナ×テーマ",
        "小アルカナ数札の深掘り",
        "コート札の深掘り",
        "逆位置の深読み",
        "ケルト十字ポジションの深読み",
        "複数枚の組み合わせの深読み",
        "スプレッド活用ガイド",
        "占星対応の深読み",
        "バースカードの深読み",
    ];
}
