/*
 * Saves tarot readings as snapshots in one local JSON file and reads them back. FromReading copies
 * a reading's cards in position order, and Save reads the whole list, puts the new entry first,
 * trims it and rewrites the file. List and Get reload the file on every call, and ToManualEntries
 * turns a stored snapshot back into card entries for a manual redraw.
 */
using System.Text.Json;
using TarotPro.Core.Domain;

namespace TarotPro.Application.Operations;

/// <summary>
/// カードの順序・位置・正逆を保存時点の値で含む履歴スナップショット。
/// 後から画面の現在状態を参照しないため、占い結果は後日再計算せずそのまま保持できる。
/// </summary>
public sealed record ReadingSnapshotCard(int Index, string PositionName, string CardId, string CardName, string Orientation);
public sealed record ReadingSnapshot(string Id, DateTimeOffset SavedAt, string CustomerId, string DisplayName, string SpreadId, string SpreadName, string Theme, string Question, long Seed, string Mode, bool AllowReversed, string Signature, IReadOnlyList<ReadingSnapshotCard> Cards)
{
    public bool IsManual => string.Equals(Mode, "Manual", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The Id comes from the local clock to the millisecond at save time, while SavedAt keeps the
    /// reading's DrawnAt.
    /// </summary>
    public static ReadingSnapshot FromReading(TarotReading reading, string customerId) =>
        new($"R-{DateTime.Now:yyyyMMddHHmmssfff}", reading.DrawnAt, customerId, reading.Subject.DisplayName, reading.Spread.SpreadId, reading.Spread.DisplayName, reading.Subject.Theme, reading.Subject.Question, reading.Seed, reading.Mode.ToString(), reading.AllowReversed, reading.DrawSignature, reading.Cards.OrderBy(c => c.Position.Index).Select(c => new ReadingSnapshotCard(c.Position.Index, c.Position.Name, c.Card.CardId, c.Card.JapaneseName, c.OrientationLabel)).ToArray());

    /// <summary>
    /// Only the exact label "逆位置" becomes Reversed, and every other label becomes Upright.
    /// </summary>
    public IReadOnlyList<ManualCardEntry> ToManualEntries() =>
        Cards.OrderBy(c => c.Index).Select(c => new ManualCardEntry(c.CardId, c.Orientation == "逆位置" ? Orientation.Reversed : Orientation.Upright)).ToArray();
}

/// <summary>ローカルJSON履歴。</summary>
public sealed class JsonReadingArchiveStore : IReadingArchiveStore
{
    /// <summary>
    /// Save inserts at index 0 before trimming, so past 1000 entries the oldest are dropped.
    /// </summary>
    private readonly string _path; private readonly object _gate = new(); private const int MaxEntries = 1000;
    public JsonReadingArchiveStore(string? path = null) => _path = path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TarotPro", "reading-archive.json");
    // 同一プロセス内の複数スレッドから追記されても JSON 全体が壊れないよう、ファイル書き込みを直列化する。
    public void Save(ReadingSnapshot snapshot) { lock (_gate) { var all = LoadAll(throwOnError: true); all.Insert(0, snapshot); if (all.Count > MaxEntries) all = all.Take(MaxEntries).ToList(); Directory.CreateDirectory(Path.GetDirectoryName(_path)!); File.WriteAllText(_path, JsonSerializer.Serialize(all, Options)); } }
    /// <summary>
    /// A null or empty customerId lists every customer; otherwise ids must match exactly. The limit
    /// applies after filtering.
    /// </summary>
    public IReadOnlyList<ReadingSnapshot> List(string? customerId = null, int limit = 200) { var all = LoadAll().OrderByDescending(s => s.SavedAt).AsEnumerable(); if (!string.IsNullOrEmpty(customerId)) all = all.Where(s => s.CustomerId == customerId); return all.Take(limit).ToArray(); }
    public ReadingSnapshot? Get(string id) => LoadAll().FirstOrDefault(s => s.Id == id);
    /// <summary>
    /// A missing file, a read error or bad JSON all return an empty list, except for Save, which
    /// throws rather than overwrite a file it could not read.
    /// </summary>
    private List<ReadingSnapshot> LoadAll(bool throwOnError = false) { try { return File.Exists(_path) ? JsonSerializer.Deserialize<List<ReadingSnapshot>>(File.ReadAllText(_path), Options) ?? [] : []; } catch when (!throwOnError) { return []; } }
    /// <summary>
    /// Web defaults write camelCase names and read property names without regard to case.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
}
