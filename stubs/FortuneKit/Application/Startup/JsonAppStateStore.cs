// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Text.Json;

namespace FortuneKit.Application.Startup;

/// <summary>アプリ状態を JSON ファイルに保存する。ファイルが無い・読めないときは既定値。</summary>
public sealed class JsonAppStateStore(string path) : IAppStateStore
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public AppState Load()
    {
        try
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<AppState>(File.ReadAllText(path), JsonOptions) ?? new AppState()
                : new AppState();
        }
        catch (JsonException)
        {
            return new AppState();
        }
    }

    public void Save(AppState state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(state, JsonOptions));
    }

    public void SetLastPdfFolder(string folder) => Save(Load() with { LastPdfFolder = folder });
}
