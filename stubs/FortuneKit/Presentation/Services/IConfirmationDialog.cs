// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Presentation.Services;

/// <summary>はい／いいえの確認ダイアログ。</summary>
public interface IConfirmationDialog
{
    /// <summary>確認を求め、了承されたら true。</summary>
    bool Confirm(string title, string message);
}
