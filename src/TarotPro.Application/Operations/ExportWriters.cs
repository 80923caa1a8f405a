/*
 * File writers behind the text-report and calendar export contracts. TextReportExporter builds the
 * report through PlainTextReportBuilder or RtfReportBuilder and writes a .txt (UTF-8 with BOM, so
 * Notepad reads the Japanese) or an .rtf (pure ASCII, since the RTF builder escapes every other
 * character). IcsExporter builds the calendar through IcsCalendarBuilder and writes a UTF-8 .ics.
 * Both create the output folder when it is missing and report the size read back from the file.
 */
using System.Text;

namespace TarotPro.Application.Operations;

/// <summary>鑑定書のテキスト（.txt）／リッチテキスト（.rtf）書き出し。</summary>
public sealed class TextReportExporter : ITextReportExporter
{
    public TextReportExportResult Export(TextReportExportRequest request)
    {
        bool rtf = request.Format == TextReportFormat.Rtf;
        var content = rtf ? RtfReportBuilder.Build(request) : PlainTextReportBuilder.Build(request);
        var now = DateTimeOffset.Now;
        Directory.CreateDirectory(request.OutputDirectory);
        var path = Path.Combine(request.OutputDirectory,
            $"{ExportFileNames.Safe(request.CustomerName)}_鑑定書_{now:yyyyMMdd_HHmmss}{(rtf ? ".rtf" : ".txt")}");
        File.WriteAllText(path, content, rtf ? Encoding.ASCII : new UTF8Encoding(true));
        return new TextReportExportResult(path, new FileInfo(path).Length, now,
            rtf ? "鑑定書をリッチテキスト（.rtf）で書き出しました。" : "鑑定書をテキスト（.txt）で書き出しました。");
    }
}

/// <summary>予約のカレンダー（.ics）書き出し。</summary>
public sealed class IcsExporter : IIcsExporter
{
    public IcsExportResult Export(IcsExportRequest request)
    {
        var built = IcsCalendarBuilder.Build(request.Appointments, request.FromDate, request.Days);
        var now = DateTimeOffset.Now;
        Directory.CreateDirectory(request.OutputDirectory);
        var path = Path.Combine(request.OutputDirectory, $"tarotpro-appointments_{request.FromDate:yyyyMMdd}_{Math.Max(request.Days, 0)}d.ics");
        File.WriteAllText(path, built.Content, new UTF8Encoding(false));
        return new IcsExportResult(path, new FileInfo(path).Length, built.EventCount, now,
            $"{built.EventCount} 件の予約をカレンダー（.ics）に書き出しました。");
    }
}

/// <summary>書き出しファイル名の組み立て。</summary>
internal static class ExportFileNames
{
    /// <summary>
    /// Characters that a file name cannot hold become "_", and a blank name becomes "鑑定".
    /// </summary>
    public static string Safe(string name)
    {
        var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToHashSet();
        var safe = new string((name ?? "").Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        return safe.Length == 0 ? "鑑定" : safe;
    }
}
