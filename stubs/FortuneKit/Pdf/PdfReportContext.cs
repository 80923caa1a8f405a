// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * What every page builder of one document shares: the practitioner's branding, the trial flag
 * with its watermark and title prefix, the font family and the design theme's palette.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.Pdf;

/// <summary>1 冊の PDF を組む間、各ページが共有する設定。</summary>
public sealed class PdfReportContext(
    PractitionerProfile profile,
    bool isTrial,
    string fontFamily,
    ReportDesignTheme theme,
    string watermarkText,
    string watermarkPrefix)
{
    public PractitionerProfile Profile { get; } = profile;

    /// <summary>体験版の出力なら、各ページに透かしを入れ、見出しに接頭辞を付ける。</summary>
    public bool IsTrial { get; } = isTrial;

    public string FontFamily { get; } = fontFamily;

    public ReportDesignTheme Theme { get; } = theme;

    public ReportPalette Palette => Theme.Palette;

    /// <summary>体験版の透かし文字。</summary>
    public string WatermarkText { get; } = watermarkText;

    /// <summary>体験版で見出しの前に付ける文字。</summary>
    public string WatermarkPrefix { get; } = watermarkPrefix;
}
