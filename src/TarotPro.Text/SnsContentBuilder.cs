/*
 * Turns tarot draws into the text records for three kinds of posts. Each builder rejects null
 * input first, then copies card fields and derives orientation flags, keyword labels or a
 * shortened meaning. The builders share no state, so they can be called in any order.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Text;

/// <summary>
/// SNS投稿用の表示データを組み立てる入口（機能仕様「5.3 SNSメッセージ」）。
/// 引いた結果のデータ（<see cref="DrawnCard"/>）から、SNSカードに載せる文章材料を作る。
/// </summary>
public static class SnsContentBuilder
{
    /// <summary>
    /// Counted in UTF-16 chars. A longer meaning keeps this many and gains "…", so a 100-char
    /// meaning becomes 81 chars.
    /// </summary>
    private const int MeaningExcerptMaxLength = 80;

    /// <summary>引いた1枚からSNSの「今日のカード」データを作る。drawn が null の場合は ArgumentNullException を投げる。</summary>
    public static SnsTodayCard BuildTodayCard(DateOnly date, DrawnCard drawn)
    {
        ArgumentNullException.ThrowIfNull(drawn);

        var card = drawn.Card;
        // IsReversed is true only for Reversed.
        return new SnsTodayCard(
            date,
            card.CardId,
            card.ImageFile,
            card.JapaneseName,
            card.EnglishName,
            drawn.OrientationLabel,
            IsReversed: drawn.Orientation == Orientation.Reversed,
            Keywords: TarotCardText.KeywordsLabel(card));
    }

    /// <summary>7日分の絵柄を「7日流れ」カードに並べたデータを作る。日付の昇順で並べ直す。</summary>
    public static SnsWeekFlowCard BuildWeekFlow(
        DateOnly weekStart,
        IReadOnlyList<(DateOnly Date, DrawnCard Drawn)> days)
    {
        ArgumentNullException.ThrowIfNull(days);

        // OrderBy is stable, so entries with equal dates keep their input order; an empty list
        // yields an empty array.
        var cards = days
            .OrderBy(d => d.Date)
            .Select(d => new SnsWeekDayCard(
                d.Date,
                d.Drawn.Card.JapaneseName,
                d.Drawn.OrientationLabel,
                IsReversed: d.Drawn.Orientation == Orientation.Reversed))
            .ToArray();

        return new SnsWeekFlowCard(weekStart, cards);
    }

    /// <summary>引いた1枚から「タロットの言葉」カード用の文章材料を作る。
    /// カード名＋キーワード＋意味の抜粋（最大80文字）で作る。</summary>
    public static SnsCardWords BuildCardWords(DateOnly date, DrawnCard drawn)
    {
        ArgumentNullException.ThrowIfNull(drawn);

        var card = drawn.Card;
        var fullText = card.Meaning(drawn.Orientation);
        // A meaning of exactly 80 chars is kept whole, with no ellipsis.
        var excerpt = fullText.Length > MeaningExcerptMaxLength
            ? fullText[..MeaningExcerptMaxLength] + "…"
            : fullText;

        return new SnsCardWords(
            date,
            card.CardId,
            card.ImageFile,
            card.JapaneseName,
            card.EnglishName,
            TarotCardText.KeywordsLabel(card),
            excerpt);
    }
}
