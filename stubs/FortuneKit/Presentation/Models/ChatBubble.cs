// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Presentation.Models;

/// <summary>AIアシスタント画面の吹き出し1件（利用者の質問・回答・最初の挨拶）。</summary>
public sealed class ChatBubble
{
    public bool IsUser { get; init; }
    public bool IsWelcome { get; init; }
    public string Text { get; init; } = "";
}
