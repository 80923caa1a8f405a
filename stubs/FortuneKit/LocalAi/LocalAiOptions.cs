// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * 軽量AI（ローカル LLM）の設定。モデルの置き場所は環境変数で上書きでき、
 * 無ければ LocalApplicationData/AppName/models/ModelFileName になる。
 */
namespace FortuneKit.LocalAi;

/// <summary>軽量AIの設定（アプリ名・無効化/モデル指定の環境変数名・モデルファイル・入手元・SHA-256・サイズ）。</summary>
public sealed record LocalAiOptions(
    string AppName,
    string DisableEnvironmentVariable,
    string ModelEnvironmentVariable,
    string ModelFileName,
    string DownloadUrl,
    string Sha256,
    long SizeBytes)
{
    /// <summary>モデルファイルの場所。モデル指定の環境変数があればそれを使う。</summary>
    public string ModelPath
    {
        get
        {
            string? overridePath = Environment.GetEnvironmentVariable(ModelEnvironmentVariable);
            return string.IsNullOrWhiteSpace(overridePath)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppName, "models", ModelFileName)
                : overridePath.Trim();
        }
    }

    /// <summary>無効化の環境変数が設定されているか。</summary>
    public bool IsDisabled => !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(DisableEnvironmentVariable));
}
