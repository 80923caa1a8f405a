/*
 * Contract for keeping note entries per customer id. Entries can be loaded as a list, appended,
 * updated, deleted one at a time by entry id, or all cleared for one customer.
 */
using System.Collections.Generic;

namespace TarotPro.Application.Operations;

/// <summary>
/// 顧客ごとの鑑定メモ（落とし穴・除外ルールの記録）を永続化する抽象。
/// UI から src/App のストアへの逆参照を避け、Application 層契約として切り出した。
/// </summary>
public interface ICockpitNoteStore
{
    IReadOnlyList<CockpitNoteEntry> Load(string customerId);
    void Append(string customerId, CockpitNoteEntry entry);
    void Update(string customerId, CockpitNoteEntry entry);
    void Delete(string customerId, string entryId);
    void DeleteAll(string customerId);
}
