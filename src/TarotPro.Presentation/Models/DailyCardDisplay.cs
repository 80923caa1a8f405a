namespace TarotPro.Presentation.Models;

/// <summary>
/// 本日のカード画面に表示する行。
/// </summary>
public sealed record DailyCardDisplay(
    DateOnly Date,
    long Seed,
    string CardId,
    string ImageFile,
    string JapaneseName,
    string EnglishName,
    string ArcanaLabel,
    string SuitLabel,
    string RankLabel,
    string OrientationLabel,
    bool IsReversed,
    string KeywordsText,
    string Meaning);
