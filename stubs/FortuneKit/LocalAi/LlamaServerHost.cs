// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * Plain stand-in for the maker's llama.cpp helper host. The original starts and drives a bundled
 * llama.cpp server program, which can't be had here. This stand-in starts nothing: it reports the
 * helper available only when the model file is present and the disable variable is unset, and it
 * then sends prompts to a llama.cpp-compatible server already listening on the loopback address
 * (port from FORTUNEKIT_LLAMA_PORT, default 8080) through its OpenAI-style chat endpoint. Any
 * failure gives null, so callers fall back to their offline paths.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace FortuneKit.LocalAi;

/// <summary>軽量AI（llama.cpp 互換サーバー）への窓口。</summary>
public sealed class LlamaServerHost(LocalAiOptions options)
{
    /// <summary>サーバーのポートを指定する環境変数。</summary>
    public const string PortEnvironmentVariable = "FORTUNEKIT_LLAMA_PORT";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(3) };

    public LocalAiOptions Options { get; } = options;

    /// <summary>無効化されておらず、モデルファイルがあるときだけ利用できる。</summary>
    public bool IsAvailable() => !Options.IsDisabled && File.Exists(Options.ModelPath);

    /// <summary>システム指示と本文を送り、生成文を返す。利用できない・失敗したときは null。</summary>
    public async Task<string?> CompleteAsync(string systemPrompt, string userText, CancellationToken cancellationToken = default)
    {
        if (!IsAvailable())
        {
            return null;
        }
        int port = int.TryParse(Environment.GetEnvironmentVariable(PortEnvironmentVariable), out int p) && p is > 0 and < 65536 ? p : 8080;
        var body = new
        {
            messages = new[]
            {
                new { role = "system", content = systemPrompt },
                new { role = "user", content = userText },
            },
            temperature = 0.3,
            stream = false,
        };
        try
        {
            using var response = await Http.PostAsJsonAsync($"http://127.0.0.1:{port}/v1/chat/completions", body, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
            string? text = json.RootElement.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString();
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or KeyNotFoundException or InvalidOperationException or IndexOutOfRangeException)
        {
            return null;
        }
    }
}
