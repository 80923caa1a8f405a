using System;

namespace TarotPro.Application.Operations;

/// <summary>準備シート PDF 出力の結果。</summary>
public sealed record PrepSheetPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
