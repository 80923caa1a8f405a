// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * Request, kind, result and contracts of the reading-report PDF export and its page preview, plus
 * the design-theme entry that the settings screen lists.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の種別。画面の Premium は完全版（Complete）、Update は標準版と同じ扱い。</summary>
public enum ReportExportKind
{
    Standard,
    Summary,
    Detail,
    Compatibility,
    Complete,
    Business,
    Premium = Complete,
    Update = Standard,
}

/// <summary>鑑定書 PDF 出力の依頼（相談者・テーマ・スプレッド・本文・表の行・出力先・種別）。</summary>
public sealed record ReportExportRequest(
    string CustomerName,
    string Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    ReportExportKind Kind,
    PractitionerProfile? Profile = null,
    IReadOnlyList<string>? ChartSvgs = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>鑑定書 PDF 出力の結果。</summary>
public sealed record ReportExportResultDto(string OutputPath, long BytesWritten, DateTimeOffset CreatedAt, string Message);

/// <summary>PDF 鑑定書のデザインテーマ（識別子と表示名）。</summary>
public sealed record ReportDesignThemeInfo(string Id, string DisplayName);

/// <summary>鑑定書を PDF ファイルへ書き出す。</summary>
public interface IReadingReportExporter
{
    Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>鑑定書をファイルにせず、ページごとの PNG 画像にする（プレビュー用）。</summary>
public interface IReadingReportPreviewer
{
    Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}
