// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * Polishing of a finished reading text: the contract the local AI helper and its offline
 * fallback fulfil, and the use case the shell calls.
 */
namespace FortuneKit.Application.Operations;

/// <summary>整えた文章と、どの方式で整えたかの案内。</summary>
public sealed record PolishedTextDto(string Text, string Mode);

/// <summary>鑑定文を整える（軽量AI、またはオフライン整形）。</summary>
public interface ILocalTextPolisher
{
    Task<PolishedTextDto> PolishAsync(string text, CancellationToken cancellationToken = default);
}

/// <summary>鑑定文の仕上げ。</summary>
public sealed class PolishReadingTextUseCase(ILocalTextPolisher polisher)
{
    public Task<PolishedTextDto> ExecuteAsync(string text, CancellationToken cancellationToken = default)
        => polisher.PolishAsync(text, cancellationToken);
}
