/*
 * Single-method contract: a PrepSheetPdfRequest goes in, and a PrepSheetPdfResult reports the
 * path, bytes written, page count, time and message.
 */
namespace TarotPro.Application.Operations;

/// <summary>
/// 当日の鑑定準備シート（鑑定師向けの主情報シート）を、顧客・予約・鑑定結果から組み立てて
/// 1〜2 ページの PDF へ書き出す抽象。
/// UI（src/App/ShellWindow）が顧客・予約・保存済み / ライブ鑑定を集めて渡す。
/// src/App には逆参照しない。
/// </summary>
public interface IPrepSheetPdfExporter
{
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}
