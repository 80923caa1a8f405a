/*
 * Enables the learning corner only if resources/edition/learning.on exists under the app's base
 * directory. The check runs once, so adding the file later needs a restart.
 */
namespace TarotPro.Presentation.ViewModels;

/// <summary>学習コーナー（No./式 形式の学習ステップ＋学習クイズ）の EDITION 封入スイッチ。
/// 実行フォルダ内の resources/edition/learning.on が同梱されている場合にのみ有効になる。</summary>
public static class LearningEdition
{
    public static bool Enabled { get; } =
        File.Exists(Path.Combine(AppContext.BaseDirectory, "resources", "edition", "learning.on"));
}
