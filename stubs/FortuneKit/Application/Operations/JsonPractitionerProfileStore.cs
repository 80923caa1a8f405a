// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using System.Text.Json;

namespace FortuneKit.Application.Operations;

/// <summary>鑑定師プロフィールを JSON ファイルに保存する。保存が無い・読めないときは既定値を返す。</summary>
public sealed class JsonPractitionerProfileStore(string path, PractitionerProfile defaults) : IPractitionerProfileStore
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public PractitionerProfile Load()
    {
        try
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<PractitionerProfile>(File.ReadAllText(path), JsonOptions) ?? defaults
                : defaults;
        }
        catch (JsonException)
        {
            return defaults;
        }
    }

    public void Save(PractitionerProfile profile)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(profile, JsonOptions));
    }
}
