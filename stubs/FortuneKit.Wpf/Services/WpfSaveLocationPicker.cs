// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * 保存先フォルダを Windows のフォルダ選択ダイアログ（Microsoft.Win32.OpenFolderDialog）で選ばせる。
 */
using System.IO;
using System.Windows;
using FortuneKit.Presentation.Services;
using Microsoft.Win32;

namespace FortuneKit.Wpf.Services;

/// <summary>フォルダ選択ダイアログによる保存先の選択。</summary>
public sealed class WpfSaveLocationPicker : ISaveLocationPicker
{
    /// <summary>選ばれたフォルダ。取り消されたら null。</summary>
    public string? PickFolder(string title, string? initialDirectory)
    {
        var dialog = new OpenFolderDialog { Title = title };
        if (!string.IsNullOrWhiteSpace(initialDirectory) && Directory.Exists(initialDirectory))
        {
            dialog.InitialDirectory = initialDirectory;
        }
        Window? owner = System.Windows.Application.Current?.MainWindow;
        bool? picked = owner is { IsVisible: true } ? dialog.ShowDialog(owner) : dialog.ShowDialog();
        return picked == true ? dialog.FolderName : null;
    }
}
