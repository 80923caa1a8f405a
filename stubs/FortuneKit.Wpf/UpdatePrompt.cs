// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
// Plain stand-in: the maker's update service can't be had, so this checks nothing and shows nothing.
/*
 * アップデート確認の入口。更新サービスが無いため、確認は行わない。
 */
using System.Windows;

namespace FortuneKit.Wpf;

/// <summary>アップデート確認（スタンドイン：何も確認しない）。</summary>
public static class UpdatePrompt
{
    /// <summary>バックグラウンドでの更新確認を始める。更新サービスが無いため何もしない。</summary>
    public static void StartBackgroundCheck(Window owner, string appId, bool silentWhenCurrent)
    {
    }
}
