/*
 * Pairs draw options with Japanese labels so combo boxes can show labels and map selections back
 * to values, falling back to the first entry when nothing matches.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Presentation.Models;

/// <summary>ドロー画面の選択肢（ドロー方式・正逆）と日本語ラベルの対応。</summary>
public static class DrawOptionLabels
{
    public static readonly (string Label, DrawMode Value)[] DrawModes =
    {
        ("デジタルシャッフル（乱数・シード再現）", DrawMode.DigitalShuffle),
        ("手動入力（実物デッキで引いたカード）", DrawMode.Manual)
    };

    public static readonly (string Label, bool Value)[] Reversed =
    {
        ("正逆あり（逆位置を使う）", true),
        ("正位置のみ（逆位置を使わない）", false)
    };

    /// <summary>ラベルを並び順のまま取り出す（コンボボックスの項目一覧に渡す）。</summary>
    public static IReadOnlyList<string> Labels<T>((string Label, T Value)[] axis) =>
        axis.Select(a => a.Label).ToArray();

    /// <summary>値から対応する表示文字列を返す。値が選択肢にない場合は先頭のラベルを使う。</summary>
    public static string LabelOf<T>((string Label, T Value)[] axis, T value) =>
        axis.FirstOrDefault(a => a.Value!.Equals(value)).Label ?? axis[0].Label;

    /// <summary>ラベルに対応する値を返す。ラベルに対応する選択肢が無い場合は先頭の値を使う。</summary>
    public static T Parse<T>((string Label, T Value)[] axis, string label)
    {
        var match = axis.FirstOrDefault(a => a.Label == label);
        // FirstOrDefault on a tuple array returns a default tuple whose Label is null, which marks
        // no match; Parse(Reversed, "x") thus returns true. An empty axis throws at axis[0].
        return match.Label is null ? axis[0].Value : match.Value;
    }
}
