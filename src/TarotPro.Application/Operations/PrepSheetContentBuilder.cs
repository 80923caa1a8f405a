/*
 * Turns the appointment, the matched customer and past records held by the UI into a
 * PrepSheetAppointmentInput for the prep sheet PDF. Appointment fields are always copied through
 * unchanged. The history labels, the note excerpt and the birth cards are filled only when a
 * customer was matched. With no customer, every derived field stays null, and a resolution note is
 * added only for an ambiguous name match. Birth cards come from TarotNumerology, using the
 * engine's deck and the year of the target date.
 */
using System;
using System.Linq;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;

namespace TarotPro.Application.Operations;

/// <summary>
/// 準備シート PDF の入力（<see cref="PrepSheetAppointmentInput"/>）を、UI が保持している
/// 顧客・予約・鑑定結果状態から組み立てる Application 側ビルダー。
/// <para>
/// 予約は顧客名しか持たないため、UI 側の顧客検索結果を <see cref="CustomerLookup"/> として受け取り、
/// 顧客を特定できなかった場合はその理由を添える。
/// </para>
/// </summary>
public static class PrepSheetContentBuilder
{
    /// <summary>UI 側の顧客検索結果を運ぶ入力。</summary>
    public sealed record CustomerLookup(string CustomerId, string DisplayName, DateOnly BirthDate);

    /// <summary>準備シート PDF 出力の入力を組み立てます。</summary>
    /// <param name="engine">BirthCards の算出に使う鑑定エンジン（カードデータの読み込み源）。</param>
    /// <param name="appointment">出力対象の予約。</param>
    /// <param name="customer">予約顧客名に一致した顧客。見つからなかった場合・特定できなかった場合は null。</param>
    /// <param name="targetDate">予約日（当年の誕生数字カードを引くのに使う）。</param>
    /// <param name="lastSession">直前の鑑定記録 1 件。顧客が特定できない場合・鑑定記録が無い場合は null。</param>
    /// <param name="lastArchivedReading">直前の保存済み鑑定結果（完成結果サマリ）。未保存の場合は null。</param>
    /// <param name="lastNote">直前の鑑定メモ 1 件。未保存の場合は null。</param>
    /// <param name="isAmbiguousMatch">同姓同名の顧客が複数おり、自動突合を見送った場合は true。</param>
    public static PrepSheetAppointmentInput Build(
        ITarotEngine engine,
        AppointmentDto appointment,
        CustomerLookup? customer,
        DateOnly targetDate,
        ReadingSessionDto? lastSession,
        ReadingSnapshot? lastArchivedReading,
        CockpitNoteEntry? lastNote,
        bool isAmbiguousMatch = false)
    {
        // Without a matched customer, lastSession, lastArchivedReading and lastNote are ignored
        // even if they were passed in.
        if (customer is null)
        {
            return new PrepSheetAppointmentInput(
                CustomerName: appointment.CustomerName,
                ScheduledAt: appointment.ScheduledAt,
                Theme: appointment.Theme,
                Status: appointment.Status,
                Memo: appointment.Memo,
                LastReadingSummary: null,
                LastReadingCardsSummary: null,
                LastCockpitNoteSummary: null,
                BirthCards: null,
                UnmatchedReason: isAmbiguousMatch
                    ? "同姓同名の顧客が複数登録されているため、自動での顧客突合を見送りました。顧客管理から対象者を確認し、必要であれば手動で鑑定を実行してください。"
                    : null);
        }

        // ToLocalTime runs before formatting, so the date shown follows the machine's time zone.
        // The label is the "yyyy/MM/dd" date, then a space, then the session theme.
        string? lastSessionLabel = lastSession is null
            ? null
            : $"{lastSession.CreatedAt.ToLocalTime():yyyy/MM/dd} {lastSession.Theme}";

        // An empty card list is treated the same as having no archive. Sorting by Index makes the
        // label follow spread order; for example, cards stored as index 2 then index 1 render
        // index 1 first, joined by the Japanese comma.
        string? lastArchivedLabel = lastArchivedReading is null || lastArchivedReading.Cards.Count == 0
            ? null
            : string.Join("、", lastArchivedReading.Cards.OrderBy(c => c.Index).Select(c => $"{c.CardName}（{c.Orientation}）"));

        BirthCardSet? birthCards = null;
        // A default DateOnly is taken as an unknown birth date, so birth cards are skipped and
        // stay null.
        if (customer.BirthDate != default)
        {
            // Any exception from the calculation leaves birthCards null, so the sheet is still
            // built, just without birth cards.
            try
            {
                birthCards = TarotNumerology.BirthCards(customer.BirthDate, targetDate.Year, engine.Deck);
            }
            catch
            {
                birthCards = null;
            }
        }

        // The last note is shown as an excerpt: trimmed and capped at 220 characters.
        string? lastNoteSummary = lastNote is null ? null : Truncate(lastNote.Text, 220);

        return new PrepSheetAppointmentInput(
            CustomerName: appointment.CustomerName,
            ScheduledAt: appointment.ScheduledAt,
            Theme: appointment.Theme,
            Status: appointment.Status,
            Memo: appointment.Memo,
            LastReadingSummary: lastSessionLabel,
            LastReadingCardsSummary: lastArchivedLabel,
            LastCockpitNoteSummary: lastNoteSummary,
            BirthCards: birthCards,
            UnmatchedReason: null);
    }

    /// <summary>
    /// Trimming happens first, so surrounding whitespace does not count toward the limit. For
    /// example, 230 trimmed characters become the first 220 plus "…", 221 in all. Text at or under
    /// the limit is returned trimmed only.
    /// </summary>
    private static string Truncate(string text, int maxLength)
    {
        string trimmed = text.Trim();
        return trimmed.Length > maxLength
            ? trimmed[..maxLength] + "…"
            : trimmed;
    }
}
