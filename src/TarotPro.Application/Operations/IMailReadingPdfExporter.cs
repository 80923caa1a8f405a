/*
 * Single-method contract that turns a MailReadingPdfRequest carrying page images into a PDF, and
 * reports the outcome as a MailReadingPdfResult.
 */
namespace TarotPro.Application.Operations;

/// <summary>
/// メール用（郵送）鑑定書を、整えた PDF へ書き出す抽象。
/// UI が全画面ペインの描画を ExportPage で PNG 化したものを PageImages に詰めて渡す。
/// src/App には逆参照しない。
/// </summary>
public interface IMailReadingPdfExporter
{
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}
