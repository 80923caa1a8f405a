/*
 * Extension methods that turn suit, arcana, orientation, court-rank and draw-mode values into
 * Japanese display text. Suit and rank switches return an empty string for values they do not
 * list. The two-way labels test a single value and put every other value in the second branch.
 */
namespace TarotPro.Core.Domain;

/// <summary>組札・向き・コート・引き方の表示名。</summary>
public static class TarotCodes
{
    public static string JapaneseName(this Suit suit) => suit switch
    {
        Suit.Wands => "ワンド",
        Suit.Cups => "カップ",
        Suit.Swords => "ソード",
        Suit.Pentacles => "ペンタクル",
        _ => ""
    };

    /// <summary>
    /// Same suit-to-element mapping as SuitElement in TarotCorrespondences, but as text; changing
    /// one without the other makes displayed and computed elements disagree.
    /// </summary>
    public static string Element(this Suit suit) => suit switch
    {
        Suit.Wands => "火",
        Suit.Cups => "水",
        Suit.Swords => "風",
        Suit.Pentacles => "地",
        _ => ""
    };

    public static string Domain(this Suit suit) => suit switch
    {
        Suit.Wands => "意欲・行動・情熱",
        Suit.Cups => "感情・愛情・関係",
        Suit.Swords => "思考・判断・課題",
        Suit.Pentacles => "現実・仕事・財",
        _ => ""
    };

    /// <summary>
    /// Any value other than Major is labelled minor, including unlisted values.
    /// </summary>
    public static string Label(this Arcana arcana) =>
        arcana == Arcana.Major ? "大アルカナ" : "小アルカナ";

    public static string Label(this Orientation orientation) =>
        orientation == Orientation.Upright ? "正位置" : "逆位置";

    public static string ShortLabel(this Orientation orientation) =>
        orientation == Orientation.Upright ? "正" : "逆";

    public static string Label(this CourtRank rank) => rank switch
    {
        CourtRank.Page => "ペイジ",
        CourtRank.Knight => "ナイト",
        CourtRank.Queen => "クイーン",
        CourtRank.King => "キング",
        _ => ""
    };

    /// <summary>
    /// Only DigitalShuffle gets its own label; every other mode is shown as manual input.
    /// </summary>
    public static string Label(this DrawMode mode) =>
        mode == DrawMode.DigitalShuffle ? "デジタルシャッフル" : "手動入力";
}
