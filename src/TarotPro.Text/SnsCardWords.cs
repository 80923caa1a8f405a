namespace TarotPro.Text;

/// <summary>
/// SNS「タロットの言葉」カード1枚分の文章材料（機能仕様「5.3 SNSメッセージ」）。
/// カード名＋キーワード＋意味の抜粋で作る。
/// </summary>
public sealed record SnsCardWords(
    DateOnly Date,
    string CardId,
    string ImageFile,
    string CardName,
    string EnglishName,
    string Keywords,
    string MeaningExcerpt);
