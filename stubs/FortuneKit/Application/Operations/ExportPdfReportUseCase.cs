// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書 PDF を出力するユースケース。出力は登録された exporter に任せる。</summary>
public sealed class ExportPdfReportUseCase(IReadingReportExporter exporter)
{
    public Task<ReportExportResultDto> ExecuteAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
        => exporter.ExportAsync(request, cancellationToken);
}
