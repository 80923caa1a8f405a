/*
 * Keeps one user-designed spread as indented web-style JSON, stamping the fixed identifier and
 * display name on save and load so a file's own values never surface.
 */
using TarotPro.Core.Domain;
using System.Text.Json;

namespace TarotPro.Rulesets;

public interface IUserSpreadStore
{
    SpreadDefinition? Load();
    void Save(SpreadDefinition spread);
}

public sealed class JsonUserSpreadStore : IUserSpreadStore
{
    public const string SpreadId = "TAROT_USER_DEFINED";
    public const string DisplayName = "ユーザー定義スプレッド";
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;
    public JsonUserSpreadStore(string? path = null)
        => _path = path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"TarotPro","user-spread.json");
    public SpreadDefinition? Load()
    {
        // Any read or parse failure, such as malformed JSON, is swallowed and reported as null.
        try
        {
            if(!File.Exists(_path)) return null;
            var spread=JsonSerializer.Deserialize<SpreadDefinition>(File.ReadAllText(_path),Options);
            // A null result or a spread without positions counts as absent, so an empty positions
            // list yields null.
            return spread is { Positions.Count:>0 } ? spread with { SpreadId=SpreadId,DisplayName=DisplayName } : null;
        }
        catch { return null; }
    }
    public void Save(SpreadDefinition spread)
    {
        // The folder is created first because WriteAllText fails when the directory is missing.
        var s=spread with { SpreadId=SpreadId,DisplayName=DisplayName }; Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path,JsonSerializer.Serialize(s,Options));
    }
}
