/*
 * Single-method contract: an IcsExportRequest goes in, and an IcsExportResult describing the
 * written calendar file comes back.
 */
namespace TarotPro.Application.Operations;

/// <summary>
/// 次回鑑定日（pinned_at）を iCalendar（RFC 5545）の .ics ファイルへ書き出す抽象。
/// 外部カレンダーアプリ（Google / Outlook / Apple 標準）から「予定」として取り込める。
/// src/FortuneKit には決して逆参照しない。
/// </summary>
public interface IIcsExporter
{
    IcsExportResult Export(IcsExportRequest request);
}
