/*
 * Contract that loads and saves one ReportLayoutSettings object as a whole. Load returns null
 * when nothing has been saved.
 */
namespace TarotPro.Application.Operations;

/// <summary>
/// 鑑定結果レポート（テキスト出力）の挿絵・表紙と、最終閲覧日の表示方法を永続化する抽象。
/// </summary>
public interface IReportLayoutStore
{
    ReportLayoutSettings? Load();

    void Save(ReportLayoutSettings settings);
}
