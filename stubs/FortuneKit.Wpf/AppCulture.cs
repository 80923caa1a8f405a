// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * 表示カルチャを日本語（ja-JP）・西暦（グレゴリオ暦）にそろえる。Windows の地域設定で和暦が選ばれていても、
 * 日付の表示と入力の解釈はスレッド・WPF の Language ともに西暦になる。
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace FortuneKit.Wpf;

/// <summary>アプリの表示カルチャ。</summary>
public static class AppCulture
{
    private static bool _languageApplied;

    /// <summary>現在のスレッドと以後のスレッド、WPF の要素の既定 Language を西暦の ja-JP にする。</summary>
    public static void EnsureGregorianCalendar()
    {
        var culture = (CultureInfo)CultureInfo.GetCultureInfo("ja-JP").Clone();
        culture.DateTimeFormat.Calendar = new GregorianCalendar();

        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;

        // メタデータの上書きはプロセスで1回しかできない。
        if (!_languageApplied)
        {
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
            _languageApplied = true;
        }
    }
}
