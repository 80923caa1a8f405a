// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * アプリ共通の見た目（ブラシと既定スタイル）を Themes/FortuneSkin.xaml から読み込み、
 * アプリケーションリソースへ統合する。
 */
using System.Windows;

namespace FortuneKit.Wpf;

/// <summary>アプリ共通スキン。</summary>
public static class FortuneSkin
{
    private static readonly Uri SkinUri = new("pack://application:,,,/FortuneKit.Wpf;component/Themes/FortuneSkin.xaml", UriKind.Absolute);

    /// <summary>スキンが適用済みか。</summary>
    public static bool IsActive { get; private set; }

    /// <summary>スキンのリソース辞書をアプリケーションリソースへ統合する。2回目以降は何もしない。</summary>
    public static void Apply(System.Windows.Application application)
    {
        if (IsActive)
        {
            return;
        }
        application.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = SkinUri });
        IsActive = true;
    }
}
