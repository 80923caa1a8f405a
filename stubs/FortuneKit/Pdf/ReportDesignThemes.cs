// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * The colour themes of the PDF reports. Each theme carries one palette of hex colours that every
 * page builder reads through PdfReportContext.Palette. The three default themes are the ones the
 * settings screen lists; the two premium themes use the ids of TarotPremiumDesignThemeCatalog.
 * An unknown or empty id gives the standard theme.
 */
namespace FortuneKit.Pdf;

/// <summary>鑑定書の配色（#RRGGBB）。</summary>
/// <param name="Washi">地の色（枠・表見出しの背景）。</param>
/// <param name="Line">罫線。</param>
/// <param name="SubInk">補足文字。</param>
/// <param name="Ink">本文。</param>
/// <param name="Enji">強調（見出し・逆位置）。</param>
/// <param name="Navy">見出し・表の頭。</param>
/// <param name="Gold">飾り罫。</param>
public sealed record ReportPalette(string Washi, string Line, string SubInk, string Ink, string Enji, string Navy, string Gold);

/// <summary>鑑定書のデザインテーマ。</summary>
public sealed record ReportDesignTheme(string Id, string DisplayName, ReportPalette Palette);

/// <summary>デザインテーマの一覧と、識別子からの解決。</summary>
public static class ReportDesignThemes
{
    public static ReportDesignTheme Standard { get; } = new("standard", "標準（生成りと墨）",
        new("#F7F1E3", "#D8CCB2", "#5E544A", "#2B2622", "#8E2F3C", "#243B5E", "#B08D3C"));

    private static readonly ReportDesignTheme[] Themes =
    [
        Standard,
        new("sakura", "桜（やわらかな薄紅）",
            new("#FBF0F1", "#E8C9CE", "#6A5358", "#3A2B2E", "#B0485E", "#5B4A6E", "#C49A6C")),
        new("ai", "藍（落ち着いた藍色）",
            new("#EEF2F7", "#C5D0DE", "#4C5868", "#1F2833", "#8A3B3B", "#1E3A66", "#A88B4A")),
        new("yoru-navy", "夜紺（星空の紺紫・プレミアム限定）",
            new("#ECEAF4", "#C4BEDB", "#4F4A66", "#211D33", "#7A3560", "#2E2A5C", "#B89B52")),
        new("tsuki-gold", "月金（月明かりの金・プレミアム限定）",
            new("#FAF5E6", "#E3D4A6", "#5F5640", "#2E2A1F", "#8C4A2F", "#3A3550", "#B8912F")),
    ];

    /// <summary>識別子（大文字小文字を区別しない）のテーマ。未指定・未知の識別子は標準テーマ。</summary>
    public static ReportDesignTheme Resolve(string? id) =>
        Themes.FirstOrDefault(t => string.Equals(t.Id, id?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? Standard;
}
