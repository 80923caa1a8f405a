// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Diagnostics;

/// <summary>診断結果：表示用の行と推奨 AI モード。</summary>
public sealed record DiagnosticsReport(IReadOnlyList<string> Lines, string RecommendedAiMode);

/// <summary>環境診断。</summary>
public interface IDiagnosticsService
{
    DiagnosticsReport Run();
}

/// <summary>
/// 環境を調べて表示行にまとめる。軽量 AI（ローカル実行）はメモリ 8GB 以上・4 コア以上・
/// ベクトル命令（AVX2 / NEON）があるときに推奨し、それ以外はオフライン整形を推奨する。
/// </summary>
public sealed class DiagnosticsService(IEnvironmentProbe probe) : IDiagnosticsService
{
    public const string LocalAiMode = "軽量AI（このPCで実行）";
    public const string OfflineMode = "オフライン整形（AIなし）";
    private const long RecommendedMemoryBytes = 8L * 1024 * 1024 * 1024;

    public DiagnosticsReport Run()
    {
        EnvironmentSnapshot env = probe.Probe();
        bool aiCapable = env.TotalMemoryBytes >= RecommendedMemoryBytes && env.ProcessorCount >= 4 && env.VectorInstructionsSupported;
        var lines = new List<string>
        {
            $"OS: {env.OsDescription}（{env.Architecture}）",
            $"メモリ: {env.TotalMemoryBytes / (1024.0 * 1024 * 1024):F1} GB",
            $"CPU: {env.ProcessorCount} コア / ベクトル命令 {(env.VectorInstructionsSupported ? "あり" : "なし")}",
            env.DataFolderWritable
                ? $"データフォルダ: 書き込み可（{env.DataFolder}）"
                : $"データフォルダ: 書き込み不可（{env.DataFolder}）",
            aiCapable
                ? "軽量AI: このPCのCPUで実行できます。"
                : "軽量AI: 推奨環境（メモリ8GB・4コア・AVX2/NEON）に届かないため、オフライン整形を使います。",
        };
        return new DiagnosticsReport(lines, aiCapable ? LocalAiMode : OfflineMode);
    }
}
