// Plain stand-in for the WPF-UI package's accent colour manager (the package is not served here),
// rewritten from this program's callers.
/*
 * アプリのアクセント色をブラシにしてアプリケーションリソースの AccentBrush に置く。
 * XAML からは DynamicResource で引ける。
 */
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

/// <summary>アプリの配色テーマ。</summary>
public enum ApplicationTheme
{
    Light
}

/// <summary>アクセント色の適用。</summary>
public static class ApplicationAccentColorManager
{
    /// <summary>アクセント色をアプリケーションリソースに置く。</summary>
    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme, bool systemGlassColor, bool updateAccents)
    {
        if (Application.Current is not { } app)
        {
            return;
        }
        var brush = new SolidColorBrush(systemAccent);
        brush.Freeze();
        app.Resources["AccentBrush"] = brush;
    }
}
