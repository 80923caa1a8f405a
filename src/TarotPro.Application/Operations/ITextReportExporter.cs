/*
 * Single-method contract: a TextReportExportRequest goes in, and a TextReportExportResult comes
 * back to the caller.
 */
namespace TarotPro.Application.Operations;

/// <summary>
/// 鑑定結果をテキスト・ドキュメントへ書き出す抽象。
/// UI は当日の鑑定結果・参照資料（経歴／資格／ヒストリー）の生ベース値を渡し、
/// 本実装が「保存」「印刷用レイアウト」の 2 版を出力する。
/// src/App には逆参照しない。
/// </summary>
public interface ITextReportExporter
{
    TextReportExportResult Export(TextReportExportRequest request);
}
