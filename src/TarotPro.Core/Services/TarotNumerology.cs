/*
 * Derives three major arcana from a birth date and a chosen year. The spirit number comes from the
 * digit sums of month, day and birth year, and the birth number folds that to one digit. The
 * yearly number uses month, day and the given year. Digit summing and card lookup are delegated to
 * QuintessenceCalculator.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Core.Services;

/// <summary>
/// タロット数秘術（生誕札）の算出。
/// ・生誕数（0〜9）= 精神数を1桁まで折り畳み
/// ・精神数（0〜21）= 月+日+生誕年（各桁の和）を22以下まで折り畳み（22は愚者の0）
/// ・本年数（0〜21）= 月+日+その年（各桁の和）を22以下まで折り畳み（22は愚者の0）
/// 0 は愚者（大アルカナ第0番）を引きます。
/// </summary>
public static class TarotNumerology
{
    public static BirthCardSet BirthCards(DateOnly birth, int year, TarotDeck deck)
    {
        // Example: month 12 gives 3, day 29 gives 11, and a year whose digits sum to 23 brings the
        // total to 37. That folds to 10, so the birth number is 1.
        var spirit = ReduceTo22(AllDigits(birth.Month) + AllDigits(birth.Day) + AllDigits(birth.Year));
        var birthDigit = ReduceToSingleDigit(spirit);
        var yearNumber = ReduceTo22(AllDigits(birth.Month) + AllDigits(birth.Day) + AllDigits(year));

        var birthCard = Major(deck, birthDigit);
        var spiritCard = Major(deck, spirit);
        var yearCard = Major(deck, yearNumber);

        return new BirthCardSet(
            birthDigit, birthCard.JapaneseName, birthCard.CardId,
            spirit, spiritCard.JapaneseName, spiritCard.CardId,
            yearNumber, yearCard.JapaneseName, yearCard.CardId, year);
    }

    /// <summary>22以下まで折り畳み（22 は愚者の0に丸める）。</summary>
    private static int ReduceTo22(int total)
    {
        var n = Math.Abs(total);
        while (n > 22)
        {
            n = QuintessenceCalculator.DigitSum(n);
        }
        return n == 22 ? 0 : n;
    }

    /// <summary>各桁の和を取る（1999 → 28）。月・日・年を足し合わせるための値。</summary>
    private static int AllDigits(int n) => QuintessenceCalculator.DigitSum(Math.Abs(n));

    /// <summary>0〜9 の1桁まで折り畳む（0は0のまま＝愚者）。生誕数。</summary>
    private static int ReduceToSingleDigit(int n)
    {
        while (n > 9)
        {
            n = QuintessenceCalculator.DigitSum(n);
        }
        return n;
    }

    private static TarotCard Major(TarotDeck deck, int number)
        => QuintessenceCalculator.ResolveMajor(deck, number);
}
