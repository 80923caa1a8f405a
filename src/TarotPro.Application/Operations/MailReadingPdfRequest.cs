using FortuneKit.Application.Operations;

namespace TarotPro.Application.Operations;

/// <summary>メール鑑定 PDF の出力要求。</summary>
/// <param name="CustomerName">宛名。</param>
/// <param name="CategoryLabel">鑑定カテゴリの表示名。</param>
/// <param name="TargetChars">本文の目標文字数。</param>
/// <param name="BodyText">本文（【…】見出しを含む）。</param>
/// <param name="Greeting">冒頭の挨拶。</param>
/// <param name="Closing">結び。</param>
/// <param name="Disclaimer">免責文。</param>
/// <param name="OutputDirectory">出力先ディレクトリ。</param>
/// <param name="Profile">施術者プロフィール。</param>
public sealed record MailReadingPdfRequest(
    string CustomerName,
    string CategoryLabel,
    int TargetChars,
    string BodyText,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile Profile);
