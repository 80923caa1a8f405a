/*
 * Sums the values of all drawn cards, with every card contributing its Number. It folds that sum
 * by digit sums into 0–21 and returns the major arcana with that number from the deck.
 * ReduceToMajor, DigitSum and ResolveMajor are also reused by TarotNumerology.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Core.Services;

/// <summary>
/// クインテッセンス（リーディング全体を 1枚に集約したカード）を算出します。
/// 各カードの値（大アルカナ=番号、小アルカナ=ランク）の合計を、21 以下になるまで
/// 各桁の和で折り畳み（例：25 → 7）、その番号の大アルカナをクインテッセンスとします。
/// </summary>
public static class QuintessenceCalculator
{
    public static QuintessenceResult Compute(TarotReading reading, TarotDeck deck)
    {
        var total = reading.Cards.Sum(c => CardValue(c.Card));
        var number = ReduceToMajor(total);
        var major = ResolveMajor(deck, number);

        return new QuintessenceResult(
            total, number, major.CardId, major.JapaneseName, major.ImageFile, major.UprightMeaning);
    }

    /// <summary>
    /// 各カードを数値化します。大アルカナは番号（0=愚者 … 21=世界）、
    /// 小アルカナはランク（ペイジ=11, ナイト=12, クイーン=13, キング=14, 数字=番号）。
    /// </summary>
    private static int CardValue(TarotCard card)
    {
        if (card.IsMajor)
        {
            return card.Number; // 0〜21
        }

        // 小アルカナ Number は PAGE=11 / KNIGHT=12 / QUEEN=13 / KING=14 / 数字=1〜10
        return card.Number;
    }

    /// <summary>0〜21 の大アルカナ番号に、21 以下になるまで折り畳みます（25 → 7）。</summary>
    public static int ReduceToMajor(int total)
    {
        var n = Math.Abs(total);
        // A total of 22 becomes 4 here, unlike TarotNumerology, which maps 22 to 0. A total of 99
        // folds to 18.
        while (n > 21)
        {
            n = DigitSum(n);
        }
        return n;
    }

    internal static int DigitSum(int n)
    {
        var sum = 0;
        foreach (var d in n.ToString())
        {
            sum += d - '0';
        }
        return sum;
    }

    /// <summary>指定番号（0〜21）の大アルカナをデッキから取得します。</summary>
    internal static TarotCard ResolveMajor(TarotDeck deck, int number)
    {
        // Throws InvalidOperationException when the deck holds no major card with the clamped
        // number. The clamp only matters for callers that pass values outside 0–21.
        return deck.Cards.First(c => c.IsMajor && c.Number == Math.Clamp(number, 0, 21));
    }
}
