/*
 * Contract for saving reading snapshots, listing them and fetching one by id. The nullable return
 * of Get allows for an unknown id.
 */
using System.Collections.Generic;

namespace TarotPro.Application.Operations;

/// <summary>
/// 完成済みの鑑定結果サマリを永続化する抽象。
/// 顧客の発言履歴（FortuneKit 側 sessions.json）は変更せず、こちら側でアプリ内だけのアーカイブとして残す。
/// </summary>
public interface IReadingArchiveStore
{
    void Save(ReadingSnapshot snapshot);

    /// <summary>
    /// Both parameters are optional: the customer id defaults to null and the result cap to 200
    /// entries.
    /// </summary>
    IReadOnlyList<ReadingSnapshot> List(string? customerId = null, int limit = 200);

    ReadingSnapshot? Get(string id);
}
