// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * Reading-text polishers. The offline one tidies the layout (line endings, trailing spaces, runs
 * of blank lines) without touching a word, and closes the text with the app's trailer once. The
 * llama.cpp one asks the local AI with the app's instructions and falls back to the offline one
 * when the helper is unavailable or gives nothing.
 */
using System.Text.RegularExpressions;
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>AI を使わない整形（体裁の調整と注意書きの付与）。</summary>
public sealed partial class OfflineTextPolisher(string trailer) : ILocalTextPolisher
{
    public const string Mode = "オフライン整形で鑑定文を整えました（軽量AIは使用していません）。";

    public Task<PolishedTextDto> PolishAsync(string text, CancellationToken cancellationToken = default)
        => Task.FromResult(new PolishedTextDto(Polish(text), Mode));

    /// <summary>体裁を整え、末尾に注意書きが無ければ付ける。</summary>
    public string Polish(string text)
    {
        var lines = (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').Select(l => l.TrimEnd());
        string body = BlankRuns().Replace(string.Join("\n", lines), "\n\n").Trim();
        if (string.IsNullOrWhiteSpace(trailer) || body.EndsWith(trailer.Trim(), StringComparison.Ordinal))
        {
            return body;
        }
        return body.Length == 0 ? trailer.Trim() : body + "\n\n" + trailer.Trim();
    }

    [GeneratedRegex(@"\n{3,}")]
    private static partial Regex BlankRuns();
}

/// <summary>軽量AIで整え、使えないときはオフライン整形に任せる。</summary>
public sealed class LlamaServerTextPolisher(LlamaServerHost host, string instructions, OfflineTextPolisher fallback) : ILocalTextPolisher
{
    public const string Mode = "軽量AIで鑑定文を整えました（このPC内で処理）。";

    public async Task<PolishedTextDto> PolishAsync(string text, CancellationToken cancellationToken = default)
    {
        string? polished = await host.CompleteAsync(instructions, text, cancellationToken).ConfigureAwait(false);
        return polished is null
            ? await fallback.PolishAsync(text, cancellationToken).ConfigureAwait(false)
            : new PolishedTextDto(polished, Mode);
    }
}
