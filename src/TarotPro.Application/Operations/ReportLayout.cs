/*
 * Chapter layout of the standard and complete PDF reports: the chapters each edition offers, the
 * saved order and on/off state of each, and the practitioner's own chapter. The layout is kept in
 * one local JSON file; Load returns null when nothing has been saved, and the PDF exporter then
 * uses its default order.
 */
using System.Text.Json;

namespace TarotPro.Application.Operations;

/// <summary>鑑定書スタジオで保存する章レイアウト。</summary>
/// <param name="StandardChapters">標準鑑定書の章の並びと表示可否。</param>
/// <param name="CompleteChapters">完全鑑定書の章の並びと表示可否。</param>
/// <param name="CustomChapterTitle">鑑定士からのメッセージ章の題。</param>
/// <param name="CustomChapterBody">鑑定士からのメッセージ章の本文。</param>
public sealed record ReportLayoutSettings(
    IReadOnlyList<ReportChapterSetting> StandardChapters,
    IReadOnlyList<ReportChapterSetting> CompleteChapters,
    string CustomChapterTitle,
    string CustomChapterBody);

/// <summary>並べ替えできる章1つの案内。</summary>
public sealed record ReportChapterInfo(string Key, string DisplayName, string Description);

/// <summary>
/// 標準版・完全版で並べ替えできる章の一覧。キーは PDF 出力側の章キーと一致させる。
/// </summary>
public static class ReportLayoutCatalog
{
    private static readonly ReportChapterInfo Overview = new("overview", "鑑定の概要", "ご相談者・テーマ・スプレッドなど鑑定の基本情報");
    private static readonly ReportChapterInfo SpreadCards = new("spread-cards", "スプレッドとカード", "配置図と引いたカードの一覧");
    private static readonly ReportChapterInfo Techniques = new("techniques", "占術技法", "エレメンタル・ディグニティやクインテッセンスなどの読み解き");
    private static readonly ReportChapterInfo Narrative = new("narrative", "鑑定本文", "スプレッド全体を踏まえた鑑定文");

    /// <summary>標準鑑定書の章（既定順）。</summary>
    public static IReadOnlyList<ReportChapterInfo> StandardChapters { get; } =
        [Overview, SpreadCards, Techniques, Narrative];

    /// <summary>完全鑑定書の章（既定順）。</summary>
    public static IReadOnlyList<ReportChapterInfo> CompleteChapters { get; } =
    [
        Overview, SpreadCards, Techniques,
        new("card-full-explain", "カード完全解説", "引いた各カードの象徴・正逆の意味を詳しく解説"),
        new("technique-deep-dive", "占術技法の深掘り", "占術技法の結果をさらに掘り下げた解説"),
        new("spread-guide", "スプレッド読みの手引き", "このスプレッドの流れと読み方の手引き"),
        new("birth-card", "バースカード", "生年月日から導くバースカードの解説"),
        Narrative,
    ];
}

/// <summary>章レイアウトのローカル JSON 保存。</summary>
public sealed class JsonReportLayoutStore : IReportLayoutStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;

    public JsonReportLayoutStore(string path) => _path = path;

    /// <summary>
    /// A missing file, a read error or bad JSON all return null, the same as nothing saved.
    /// </summary>
    public ReportLayoutSettings? Load()
    {
        try
        {
            return File.Exists(_path) ? JsonSerializer.Deserialize<ReportLayoutSettings>(File.ReadAllText(_path), Options) : null;
        }
        catch
        {
            return null;
        }
    }

    public void Save(ReportLayoutSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(settings, Options));
    }
}
