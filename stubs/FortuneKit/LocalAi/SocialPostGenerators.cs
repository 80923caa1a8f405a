// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * SNS post drafts. The offline composer builds the post from the topic summary the app gives
 * (its first line and any line marked 注目, or else the first listed item) and the hashtag seeds.
 * The llama.cpp generator asks the local AI to write the post from the same material and falls
 * back to the offline composer when the helper is unavailable or gives nothing.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>AI を使わない投稿文の構成。</summary>
public sealed class OfflineSocialPostComposer : ISocialPostGenerator
{
    public const string Mode = "オフライン構成で投稿文を作成しました（軽量AIは使用していません）。";

    public Task<SocialPostDraft> GenerateAsync(SocialPostRequest request, CancellationToken cancellationToken = default)
        => Task.FromResult(new SocialPostDraft(Compose(request), Mode));

    /// <summary>要約の見出し行と注目行、結びの一文、ハッシュタグで投稿文を組む。</summary>
    public string Compose(SocialPostRequest request)
    {
        var lines = (request.TopicSummary ?? "").Replace("\r\n", "\n").Split('\n')
            .Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        var highlights = lines.Skip(1).Where(l => l.StartsWith("注目", StringComparison.Ordinal)).ToList();
        if (highlights.Count == 0 && lines.FirstOrDefault(l => l.StartsWith('・')) is { } firstItem)
        {
            highlights.Add(firstItem.TrimStart('・'));
        }

        var post = new List<string> { "本日の鑑定のご報告です。" };
        if (lines.Count > 0)
        {
            post.Add(lines[0].Replace("／", "、"));
        }
        post.AddRange(highlights);
        post.Add("ご相談くださった方の一歩を、そっと照らすメッセージが届きました。ご縁に感謝いたします。");
        var tags = request.HashtagSeeds.Where(t => !string.IsNullOrWhiteSpace(t))
            .Select(t => t.Trim().StartsWith('#') ? t.Trim() : "#" + t.Trim());
        return string.Join("\n", post) + "\n\n" + string.Join(" ", tags);
    }
}

/// <summary>軽量AIで投稿文を作り、使えないときはオフライン構成に任せる。</summary>
public sealed class LlamaServerSocialPostGenerator(LlamaServerHost host, OfflineSocialPostComposer offline) : ISocialPostGenerator
{
    public const string Mode = "軽量AIで投稿文を作成しました（このPC内で処理）。";

    private const string Instructions =
        "あなたは占い師のSNS投稿を手伝う日本語の編集者です。渡された鑑定の要約から、鑑定のご報告の投稿文を"
        + "200字程度の敬体で書いてください。相談者の氏名・質問内容・個人を特定できる情報は書かないこと。"
        + "要約に無いカードや予言・断定を加えないこと。最後の行に渡されたハッシュタグを並べること。"
        + "出力は投稿文の本文のみとすること。";

    public async Task<SocialPostDraft> GenerateAsync(SocialPostRequest request, CancellationToken cancellationToken = default)
    {
        string material = request.TopicSummary + "\nハッシュタグ: " + string.Join(" ", request.HashtagSeeds);
        string? text = await host.CompleteAsync(Instructions, material, cancellationToken).ConfigureAwait(false);
        return text is null
            ? await offline.GenerateAsync(request, cancellationToken).ConfigureAwait(false)
            : new SocialPostDraft(text, Mode);
    }
}
