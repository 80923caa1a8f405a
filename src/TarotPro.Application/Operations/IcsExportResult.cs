/*
 * Immutable summary of one calendar export: file path, size, event count, creation time and
 * optional message.
 */
namespace TarotPro.Application.Operations;

public sealed record IcsExportResult(
    string OutputPath,
    long BytesWritten,
    int EventCount,
    DateTimeOffset CreatedAt,
    string? Message = null);
