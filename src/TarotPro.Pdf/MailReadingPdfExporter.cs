/*
 * Writes a mail reading (the letter a practitioner sends by mail) as a PDF: a heading with the
 * customer's name and category, the greeting, the body with its 【…】 headings drawn as section
 * titles, the closing and the disclaimer. The pages share the report helpers' font, palette and
 * footer. A missing output folder is reported in the result with an empty path instead of
 * throwing, as the callers check the path.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using TarotPro.Application.Operations;

namespace TarotPro.Pdf;

/// <summary>メール鑑定書 PDF の書き出し。</summary>
public sealed class MailReadingPdfExporter : IMailReadingPdfExporter
{
    /// <summary>
    /// The bundled Mincho fonts are registered under this family name, and the report context hands
    /// the same name on, so every text block on the page is drawn with them.
    /// </summary>
    private const string FontName = "TarotMincho";

    private static readonly string[] BundledFontFiles =
        ["ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf"];

    /// <summary>
    /// The character count is taken from the raw body, so 【…】 headings and line breaks are counted
    /// too. A blank output folder returns early with an empty path and zero size and pages, before
    /// any folder, font or page work.
    /// </summary>
    public MailReadingPdfResult Export(MailReadingPdfRequest request)
    {
        var charCount = request.BodyText.Length;
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            return new MailReadingPdfResult("", 0, 0, charCount, DateTimeOffset.Now, "PDF の保存先フォルダが指定されていません。");
        }

        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        var ctx = new PdfReportContext(request.Profile, false, FontName,
            ReportDesignThemes.Resolve(null), watermarkText: "", watermarkPrefix: "");
        var p = ctx.Palette;

        var doc = Document.Create(container => container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "メール鑑定書", $"{request.CustomerName} 様　{request.CategoryLabel}の鑑定");
                AddParagraphs(column, ctx, request.Greeting, 14);
                // The body is split on line feeds after CRLF is folded to LF. Each line is
                // trimmed, and blank lines are dropped, so spacing comes only from the padding. A
                // line such as "【恋愛運】" becomes the section title "恋愛運" with its brackets cut off.
                foreach (var raw in request.BodyText.Replace("\r\n", "\n").Split('\n'))
                {
                    var line = raw.Trim();
                    if (line.StartsWith('【') && line.EndsWith('】'))
                    {
                        // Each section title is a row of three parts: a 4pt accent bar, an 8pt
                        // gap, then the title in the same accent colour.
                        column.Item().PaddingTop(16).Row(row =>
                        {
                            row.ConstantItem(4).Background(p.Enji);
                            row.ConstantItem(8);
                            row.RelativeItem().Text(line[1..^1]).FontSize(12).Bold().FontColor(p.Enji);
                        });
                    }
                    else if (line.Length > 0)
                    {
                        column.Item().PaddingTop(6).Text(line).FontSize(10.5f).LineHeight(1.75f).FontColor(p.Ink);
                    }
                }

                // The closing is set off from the body by 18pt, where the greeting has 14pt below
                // the heading.
                AddParagraphs(column, ctx, request.Closing, 18);
                // A blank disclaimer leaves out the boxed note entirely, rather than drawing an
                // empty frame.
                if (!string.IsNullOrWhiteSpace(request.Disclaimer))
                {
                    column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                        .Text(request.Disclaimer.Trim()).FontSize(8.8f).LineHeight(1.5f).FontColor(p.SubInk);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        }));

        // The file name joins the customer name with a timestamp to the second. Two exports for
        // the same name within one second get the same path.
        var path = Path.Combine(request.OutputDirectory,
            PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_メール鑑定_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"));
        doc.GeneratePdf(path);
        // The page count is read back from the written file, not taken from the layout.
        var pageCount = PdfPageCounter.Count(path);
        return new MailReadingPdfResult(path, new FileInfo(path).Length, pageCount, charCount, DateTimeOffset.Now,
            $"メール鑑定書（PDF）を作成しました（本文 {charCount} 文字・{pageCount}頁）。");
    }

    /// <summary>挨拶・結びの文を、改行ごとの段落として並べる。</summary>
    private static void AddParagraphs(ColumnDescriptor column, PdfReportContext ctx, string? text, float top)
    {
        // A null text adds nothing. Empty lines are removed and each line is trimmed, so
        // "a\r\n\r\nb" gives two paragraphs. The first paragraph gets the caller's top gap and
        // each later one gets 4pt.
        var lines = (text ?? "").Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        for (var i = 0; i < lines.Length; i++)
        {
            column.Item().PaddingTop(i == 0 ? top : 4).Text(lines[i]).FontSize(10.5f).LineHeight(1.75f).FontColor(ctx.Palette.Ink);
        }
    }
}
