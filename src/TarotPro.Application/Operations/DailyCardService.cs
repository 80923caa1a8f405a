/*
 * The card of the day. The seed is derived from the date alone (yyyyMMdd as a number), never from
 * a name, a birth date or the clock, so the same date gives the same card and orientation for
 * anyone at any time, as long as the deck order stays the same. The card is drawn through the
 * engine's seeded digital draw on the one-card oracle spread, with reversals allowed.
 */
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Rulesets;

namespace TarotPro.Application.Operations;

/// <summary>今日の一枚の結果。</summary>
/// <param name="Date">対象日。</param>
/// <param name="Seed">対象日から求めたシード。</param>
/// <param name="Drawn">引いたカードと正逆。</param>
public sealed record DailyCardResult(DateOnly Date, long Seed, DrawnCard Drawn);

/// <summary>日付だけをシードにした今日の一枚。</summary>
public static class DailyCardService
{
    private const string OracleSpreadId = "TAROT_ONE_ORACLE";

    public static DailyCardResult Compute(ITarotEngine engine, ISpreadCatalog spreadCatalog, DateOnly date)
    {
        long seed = date.Year * 10000L + date.Month * 100 + date.Day;
        var spread = spreadCatalog.GetRequired(OracleSpreadId).Spread;
        var reading = engine.DrawDigital(new ReadingSubject("今日の一枚", "", "総合"), spread, new DrawOptions(), seed);
        return new DailyCardResult(date, seed, reading.Cards[0]);
    }
}
