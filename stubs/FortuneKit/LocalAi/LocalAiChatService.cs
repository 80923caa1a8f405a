// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * The assistant's chat over the local AI helper. Without the helper, or when it gives nothing,
 * the answer is the app's own guidance message.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>軽量AIによるチャット。使えないときは案内文を返す。</summary>
public sealed class LocalAiChatService(LlamaServerHost host, string unavailableMessage) : ILocalAiChat
{
    public async Task<string> AskAsync(string systemPrompt, string question, CancellationToken cancellationToken = default)
        => await host.CompleteAsync(systemPrompt, question, cancellationToken).ConfigureAwait(false) ?? unavailableMessage;
}
