// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Presentation.Services;

/// <summary>保存先フォルダの選択。</summary>
public interface ISaveLocationPicker
{
    /// <summary>フォルダを選ばせる。キャンセルなら null。</summary>
    string? PickFolder(string title, string? initialDirectory);
}
