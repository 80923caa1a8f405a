namespace TarotPro.Application.Operations;

/// <summary>
/// メール用の読解 PDF を生成した結果。出力先、書き込みバイト数、ページ数、文字数、作成日時とメッセージを保持する。
/// </summary>
public sealed record MailReadingPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int CharCount,
    DateTimeOffset CreatedAt,
    string Message
);
