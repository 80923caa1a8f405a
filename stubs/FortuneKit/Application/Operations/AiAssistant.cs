// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * The in-app assistant: the chat contract the local AI helper fulfils and the use case that
 * asks one question with the app's system prompt.
 */
namespace FortuneKit.Application.Operations;

/// <summary>軽量AIとの1問1答。</summary>
public interface ILocalAiChat
{
    /// <summary>システム指示と質問から回答を返す。AI が使えないときは案内文を返す。</summary>
    Task<string> AskAsync(string systemPrompt, string question, CancellationToken cancellationToken = default);
}

/// <summary>AIアシスタントへの質問。</summary>
public sealed class AskAiAssistantUseCase(ILocalAiChat chat)
{
    public Task<string> ExecuteAsync(string systemPrompt, string question, CancellationToken cancellationToken = default)
        => chat.AskAsync(systemPrompt, question, cancellationToken);
}
