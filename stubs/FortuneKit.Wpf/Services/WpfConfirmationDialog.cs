// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * 確認ダイアログ（はい／いいえ）を WPF の MessageBox で出す。
 */
using System.Windows;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Wpf.Services;

/// <summary>MessageBox による確認ダイアログ。</summary>
public sealed class WpfConfirmationDialog : IConfirmationDialog
{
    /// <summary>「はい」が選ばれたら true。</summary>
    public bool Confirm(string title, string message)
    {
        Window? owner = System.Windows.Application.Current?.MainWindow;
        MessageBoxResult result = owner is { IsVisible: true }
            ? MessageBox.Show(owner, message, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
            : MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        return result == MessageBoxResult.Yes;
    }
}
