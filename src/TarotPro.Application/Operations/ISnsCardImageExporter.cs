/*
 * Two entry points share one request type: Export yields a single card result, while ExportWeek
 * yields a list of results.
 */
using System.Collections.Generic;

namespace TarotPro.Application.Operations;

/// <summary>
/// 日めくり Today や週間フローの画像投稿カードを PNG で書き出す抽象。
/// UI は日めくり Today（DateOnly + カードindex 決定論で再現）を描画リクエストに用意して渡す。
/// src/App には逆参照しない。
/// </summary>
public interface ISnsCardImageExporter
{
    SnsCardExportResult Export(SnsCardExportRequest request);
    IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request);
}
