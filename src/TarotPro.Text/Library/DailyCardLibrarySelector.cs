/*
 * Picks the library entries shown for a day's card, taking one lookup path by card kind and
 * collecting whatever is found into a new list.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Text.Library;

/// <summary>
/// 本日のカード詳細で表示するライブラリ文章を、カードの種別（大アルカナ／
/// コート札／小アルカナ）に応じて適切に選び出す補助ロジック。
/// </summary>
public static class DailyCardLibrarySelector
{
    /// <summary>
    /// 指定したカードと向きに応じた深掘りライブラリ項目を返します。
    /// 大アルカナは世界観テーマ、コート札は人物性／状況エネルギー、
    /// 小アルカナはカード別の項目を選び、大アルカナが逆位置の場合は
    /// 逆位置ライブラリも加えます。一致する項目がない場合は空の
    /// 一覧を返します。
    /// </summary>
    public static IReadOnlyList<PremiumReadingEntry> ForCard(TarotCard card, Orientation orientation)
    {
        ArgumentNullException.ThrowIfNull(card);
        var list = new List<PremiumReadingEntry>();

        // IsMajor is tested before IsCourt, so a card flagged as both takes the major path.
        // Reversal text is added only for major cards, after the theme text.
        if (card.IsMajor)
        {
            Add(MajorThemeLibrary.Find(card.CardKey, "general"));
            if (orientation == Orientation.Reversed)
                Add(ReversalLibrary.FindReversed(card.CardKey));
        }
        else if (card.IsCourt)
        {
            Add(CourtLibrary.Find(card.CardKey, "person"));
            Add(CourtLibrary.Find(card.CardKey, "situation"));
        }
        else
        {
            Add(MinorCardLibrary.Find(card.CardKey));
        }

        return list;

        // Skips lookups that found nothing, so the result holds zero to two entries and never a
        // null element.
        void Add(PremiumReadingEntry? entry)
        {
            if (entry is not null) list.Add(entry);
        }
    }
}
