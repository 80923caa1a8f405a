// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * Page sizes in points.
 */
namespace QuestPDF.Helpers;

/// <summary>ページの幅と高さ（ポイント）。</summary>
public sealed record PageSize(float Width, float Height);

/// <summary>用紙サイズ。</summary>
public static class PageSizes
{
    /// <summary>A4（210 × 297 mm）。</summary>
    public static PageSize A4 { get; } = new(595.28f, 841.89f);
}
