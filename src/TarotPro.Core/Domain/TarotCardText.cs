/*
 * Builds short display strings for a card: a keyword label and a rank label chosen by its major,
 * ace and court flags.
 */
using System.Linq;
namespace TarotPro.Core.Domain
{
    /// <summary>カードの表示用テキスト整形。</summary>
    public static class TarotCardText
    {
        /// <summary>キーワード上位3つを「・」区切りに整形する。</summary>
        public static string KeywordsLabel(this TarotCard card)
        {
            // Blanks are filtered after taking three, so a blank among them shortens the label;
            // null keywords give an empty string.
            var ks = card.Keywords?.Take(3).Where(k => !string.IsNullOrWhiteSpace(k)).ToList()
                     ?? new List<string>();
            return ks.Count == 0 ? "" : string.Join("・", ks);
        }

        /// <summary>大アルカナは番号、小アルカナはエース/ナイト/ペイジ等のランクを返す。</summary>
        public static string RankLabel(this TarotCard card)
        {
            if (card.IsMajor) return card.Number.ToString();
            if (card.IsAce) return "エース";
            if (card.IsCourt) return TarotCodes.Label(card.Court);
            return card.Number.ToString();
        }
    }
}
