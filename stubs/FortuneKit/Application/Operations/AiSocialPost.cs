// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * SNS post drafts: the request (a topic summary without personal data, hashtag seeds and the
 * terms that must never appear), the generator contract, and the use case. The use case removes
 * every forbidden term, and each whitespace-separated part of it, from whatever the generator
 * wrote, so a client's full name, family name or given name never reaches the draft.
 */
namespace FortuneKit.Application.Operations;

/// <summary>投稿文の依頼（話題の要約・ハッシュタグの種・使ってはならない語）。</summary>
public sealed record SocialPostRequest(
    string TopicSummary,
    IReadOnlyList<string> HashtagSeeds,
    IReadOnlyList<string>? ForbiddenTerms);

/// <summary>投稿文の下書きと、どの方式で作ったかの案内。</summary>
public sealed record SocialPostDraft(string Text, string Mode);

/// <summary>投稿文を作る（軽量AI、またはオフライン構成）。</summary>
public interface ISocialPostGenerator
{
    Task<SocialPostDraft> GenerateAsync(SocialPostRequest request, CancellationToken cancellationToken = default);
}

/// <summary>SNS 投稿用の報告投稿文を作る。禁止語は下書きから必ず取り除く。</summary>
public sealed class GenerateSocialPostUseCase(ISocialPostGenerator generator)
{
    public async Task<SocialPostDraft> ExecuteAsync(SocialPostRequest request, CancellationToken cancellationToken = default)
    {
        var draft = await generator.GenerateAsync(request, cancellationToken).ConfigureAwait(false);
        return draft with { Text = Scrub(draft.Text, request.ForbiddenTerms) };
    }

    /// <summary>禁止語とその空白区切りの各部分を、長いものから順に消す（消して新たにできた並びも消えるまで繰り返す）。</summary>
    private static string Scrub(string text, IReadOnlyList<string>? forbiddenTerms)
    {
        var terms = (forbiddenTerms ?? [])
            .SelectMany(t => new[] { t.Trim() }.Concat(t.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)))
            .Where(t => t.Length > 0)
            .Distinct(StringComparer.Ordinal)
            .OrderByDescending(t => t.Length)
            .ToList();
        while (terms.FirstOrDefault(t => text.Contains(t, StringComparison.Ordinal)) is { } hit)
        {
            text = text.Replace(hit, "", StringComparison.Ordinal);
        }
        return text;
    }
}
