/*
 * Live-cockpit notes kept per customer id in one local JSON file, as an object that maps each
 * customer id to that customer's list of notes. Every call reloads the file; writes rewrite it
 * whole under a lock, so notes added from several threads of the process are not lost.
 */
using System.Text.Json;

namespace TarotPro.Application.Operations;

/// <summary>鑑定メモ1件。</summary>
/// <param name="SavedAt">保存日時。</param>
/// <param name="Theme">メモ時点の鑑定テーマ。</param>
/// <param name="ElapsedSeconds">保存時点のタイマー経過秒。</param>
/// <param name="Text">メモ本文。</param>
/// <param name="EntryId">更新・削除の照合に使う識別子。</param>
public sealed record CockpitNoteEntry(
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string EntryId);

/// <summary>鑑定メモのローカル JSON 保存。</summary>
public sealed class JsonCockpitNoteStore : ICockpitNoteStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;
    private readonly object _gate = new();

    public JsonCockpitNoteStore(string path) => _path = path;

    public IReadOnlyList<CockpitNoteEntry> Load(string customerId) =>
        LoadAll().TryGetValue(customerId, out var entries) ? entries : [];

    public void Append(string customerId, CockpitNoteEntry entry) =>
        Change(customerId, list => list.Add(entry));

    /// <summary>
    /// Replaces the note with the same EntryId; an unknown id changes nothing.
    /// </summary>
    public void Update(string customerId, CockpitNoteEntry entry) =>
        Change(customerId, list =>
        {
            var index = list.FindIndex(e => e.EntryId == entry.EntryId);
            if (index >= 0) list[index] = entry;
        });

    public void Delete(string customerId, string entryId) =>
        Change(customerId, list => list.RemoveAll(e => e.EntryId == entryId));

    public void DeleteAll(string customerId) =>
        Change(customerId, list => list.Clear());

    /// <summary>
    /// A customer whose list becomes empty is removed from the file.
    /// </summary>
    private void Change(string customerId, Action<List<CockpitNoteEntry>> change)
    {
        lock (_gate)
        {
            var all = LoadAll(throwOnError: true);
            var list = all.TryGetValue(customerId, out var entries) ? entries : [];
            change(list);
            if (list.Count > 0) all[customerId] = list; else all.Remove(customerId);
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonSerializer.Serialize(all, Options));
        }
    }

    /// <summary>
    /// A missing file, a read error or bad JSON all give no notes, except for Change, which throws
    /// rather than overwrite a file it could not read.
    /// </summary>
    private Dictionary<string, List<CockpitNoteEntry>> LoadAll(bool throwOnError = false)
    {
        try
        {
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<Dictionary<string, List<CockpitNoteEntry>>>(File.ReadAllText(_path), Options) ?? []
                : [];
        }
        catch when (!throwOnError)
        {
            return [];
        }
    }
}
