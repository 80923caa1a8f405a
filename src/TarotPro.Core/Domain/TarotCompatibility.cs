using System.Collections.Generic;
namespace TarotPro.Core.Domain
{
    /// <summary>カード上の「2人の関係」のテーマ別相性。</summary>
    public sealed record CompatibilityTheme(string Theme, int Score, string Grade, string Comment);

    /// <summary>2人のカードによる相性診断結果。</summary>
    public sealed record TarotCompatibilityResult(
        string NameA, string NameB,
        DrawnCard CardA, DrawnCard CardB,
        int OverallScore,
        string Headline,
        IReadOnlyList<CompatibilityTheme> Themes,
        IReadOnlyList<string> Notes);
}
