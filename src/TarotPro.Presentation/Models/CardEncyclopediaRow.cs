/*
 * Holds one encyclopedia list row and precomputes a lowercase text from its names, arcana, suit
 * and keywords.
 */
namespace TarotPro.Presentation.Models;

/// <summary>
/// カード図鑑一覧に表示する行。
/// </summary>
public sealed record CardEncyclopediaRow(
    string CardId,
    string ImageFile,
    string JapaneseName,
    string EnglishName,
    string ArcanaLabel,
    string SuitLabel,
    string RankLabel,
    string KeywordsText,
    string UprightMeaning,
    string ReversedMeaning)
{
    /// <summary>
    /// Set once at construction and copied unchanged by with-expressions; rank and meanings are not
    /// included.
    /// </summary>
    public string SearchHaystack { get; } =
        $"{JapaneseName} {EnglishName} {ArcanaLabel} {SuitLabel} {KeywordsText}".ToLowerInvariant();
}
