/*
 * Edits the chapter layout of two report kinds, standard and complete, and saves it through an
 * injected layout store. On construction it loads the saved settings and rebuilds both chapter
 * lists. Each list has a fixed cover row first, a fixed closing row last, and the catalog chapters
 * in between. The selected target index decides which list the move commands act on, and Save
 * writes both lists plus the custom chapter text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TarotPro.Application.Operations;

namespace TarotPro.Presentation.ViewModels;

/// <summary>鑑定書の章立てカスタマイズの1章を表す編集行。
/// 表紙と結びは固定章として行を出し、並べ替え・無効化はできない。</summary>
public sealed partial class ReportChapterItem : ObservableObject
{
    public ReportChapterItem(string key, string displayName, string description,
        bool isEnabled, bool isFixed = false)
    {
        Key = key;
        DisplayName = displayName;
        Description = description;
        // Sets the backing field directly, so no change notification is raised while the row is
        // being built.
        _isEnabled = isEnabled;
        IsFixed = isFixed;
    }

    public string Key { get; }
    public string DisplayName { get; }
    public string Description { get; }
    public bool IsFixed { get; }
    public bool CanEdit => !IsFixed;

    /// <summary>固定章は薄く見せる。</summary>
    public double RowOpacity => IsFixed ? 0.6 : 1.0;

    [ObservableProperty]
    private bool _isEnabled;
}

/// <summary>
/// 鑑定書スタジオ（プロプレミアム版専用）= 鑑定書の章立てエディタ。
/// </summary>
public sealed partial class ReportStudioViewModel : ObservableObject
{
    /// <summary>
    /// Keys for the two fixed rows; these rows exist only in the edit lists and are never written
    /// to the store.
    /// </summary>
    private const string CoverKey = "__cover__";
    private const string ClosingKey = "__closing__";
    private readonly IReportLayoutStore _store;

    public ReportStudioViewModel(IReportLayoutStore store)
    {
        _store = store;
        StandardChapters = new ObservableCollection<ReportChapterItem>();
        CompleteChapters = new ObservableCollection<ReportChapterItem>();
        Load();
    }

    public ObservableCollection<ReportChapterItem> StandardChapters { get; }
    public ObservableCollection<ReportChapterItem> CompleteChapters { get; }

    /// <summary>
    /// Zero selects the standard report and any other value selects the complete one; the dependent
    /// properties are announced again so that bound lists switch along with it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsStandardTarget))]
    [NotifyPropertyChangedFor(nameof(ActiveChapters))]
    [NotifyPropertyChangedFor(nameof(ActiveTargetLabel))]
    private int _selectedTargetIndex;

    public bool IsStandardTarget => SelectedTargetIndex == 0;

    public ObservableCollection<ReportChapterItem> ActiveChapters =>
        IsStandardTarget ? StandardChapters : CompleteChapters;

    public string ActiveTargetLabel => IsStandardTarget ? "標準鑑定書" : "完全鑑定書";

    [ObservableProperty]
    private string _customChapterTitle = "";

    [ObservableProperty]
    private string _customChapterBody = "";

    [ObservableProperty]
    private string _statusMessage;

    /// <summary>
    /// The store may return null, in which case both lists follow catalog order with every chapter
    /// enabled, and the custom texts become empty.
    /// </summary>
    private void Load()
    {
        var settings = _store.Load();
        Populate(StandardChapters, ReportLayoutCatalog.StandardChapters,
            settings?.StandardChapters);
        Populate(CompleteChapters, ReportLayoutCatalog.CompleteChapters,
            settings?.CompleteChapters);
        CustomChapterTitle = settings?.CustomChapterTitle ?? "";
        CustomChapterBody = settings?.CustomChapterBody ?? "";
    }

    private static void Populate(ObservableCollection<ReportChapterItem> target,
        IReadOnlyList<ReportChapterInfo> catalog,
        IReadOnlyList<ReportChapterSetting>? saved)
    {
        target.Clear();
        target.Add(new ReportChapterItem(CoverKey, "表紙", "商品名・お客様名・作成日（常に先頭・無効化不可）",
            isEnabled: true, isFixed: true));
        var order = new List<string>();
        var byKey = new Dictionary<string, bool>();
        if (saved != null && saved.Count > 0)
        {
            foreach (var setting in saved)
            {
                if (order.Contains(setting.Key)) continue;
                // Only keys that exist in the catalog are kept, so saved keys that are no longer in
                // the catalog are dropped.
                if (catalog.Any(c => c.Key == setting.Key)) // 本章キー
                {
                    order.Add(setting.Key);
                    byKey[setting.Key] = setting.Enabled;
                }
            }
        }
        // Catalog chapters missing from the saved data are appended in catalog order and default
        // to enabled. For example, catalog A, B, C with saved C off, X, C, A gives the order C, A,
        // B. The rows are then cover, C disabled, A, B enabled, closing.
        foreach (var key in catalog.Select(c => c.Key))
        {
            if (!order.Contains(key)) order.Add(key);
        }
        foreach (var key in order)
        {
            var info = catalog.First(c => c.Key == key);
            var enabled = byKey.TryGetValue(key, out var e) ? e : true;
            target.Add(new ReportChapterItem(key, info.DisplayName, info.Description, enabled));
        }
        target.Add(new ReportChapterItem(ClosingKey, "結び・免責", "免責文を含む結びのページ（常に末尾・無効化不可）",
            isEnabled: true, isFixed: true));
    }

    [RelayCommand]
    private void MoveChapterUp(ReportChapterItem item) => Move(item, -1);

    [RelayCommand]
    private void MoveChapterDown(ReportChapterItem item) => Move(item, 1);

    private void Move(ReportChapterItem? item, int delta)
    {
        if (item == null || item.IsFixed) return;
        var target = ActiveChapters;
        var index = target.IndexOf(item);
        // Returns when the row is not in the active list, such as a row that belongs to the other
        // report kind.
        if (index < 0) return;
        var next = index + delta;
        // The new index must stay between the cover and the closing row. With five rows, moving
        // index 1 up gives 0, and moving index 3 down gives 4; both moves are ignored.
        if (next <= 0 || next >= target.Count - 1) return; // 固定章は動かさない
        target.Move(index, next);
    }

    [RelayCommand]
    private void Save()
    {
        // If the build is not premium, only a status message is set and nothing is saved.
        if (!Navigation.AppEdition.IsPremium)
        {
            StatusMessage = "鑑定書スタジオはプロプレミアム版限定の機能です。";
            return;
        }
        // Null custom texts become empty strings, and surrounding whitespace is trimmed.
        var settings = new ReportLayoutSettings(
            ToSettings(StandardChapters), ToSettings(CompleteChapters),
            (CustomChapterTitle ?? "").Trim(), (CustomChapterBody ?? "").Trim());
        _store.Save(settings);
        StatusMessage = "鑑定書スタジオの設定を保存しました。次回のPDF出力から反映されます。";
    }

    /// <summary>
    /// Keeps the on-screen order and each enabled flag, skipping the fixed rows, which is the shape
    /// Populate reads back.
    /// </summary>
    private static IReadOnlyList<ReportChapterSetting> ToSettings(
        ObservableCollection<ReportChapterItem> items) =>
        items.Where(i => !i.IsFixed)
             .Select(i => new ReportChapterSetting(i.Key, i.IsEnabled))
             .ToList();
}
