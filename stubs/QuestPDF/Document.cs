// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * A document: the composition callback is kept and run each time the document is generated. The
 * pages of each page descriptor are laid out first (content flows from page to page above the
 * footer), so the total page count is known when the pages are drawn with PDFsharp. Page images
 * are rendered from the finished PDF by PDFtoImage (PDFium) and encoded as PNG.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

/// <summary>PDF 文書。</summary>
public sealed class Document
{
    /// <summary>PDFsharp's drawing and font state is shared, so one document is generated at a time.</summary>
    private static readonly object GenerationGate = new();

    /// <summary>A safety stop for content that never finishes flowing.</summary>
    private const int MaxPages = 5000;

    private readonly Action<IDocumentContainer> _compose;

    private Document(Action<IDocumentContainer> compose) => _compose = compose;

    /// <summary>ページの組み立て方を受け取る（実行は出力のとき）。</summary>
    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    /// <summary>PDF ファイルを書き出す。</summary>
    public void GeneratePdf(string filePath) => File.WriteAllBytes(filePath, Render());

    /// <summary>各ページを PNG 画像にする（1 ページ 1 つのバイト列）。</summary>
    public IEnumerable<byte[]> GenerateImages(ImageGenerationSettings settings)
    {
        var pdf = Render();
        var options = new PDFtoImage.RenderOptions(Dpi: settings.RasterDpi, BackgroundColor: SKColors.White);
        // PDFtoImage carries PDFium for Windows, Linux and macOS, the platforms this program runs on.
#pragma warning disable CA1416
        foreach (var bitmap in PDFtoImage.Conversion.ToImages(pdf, null, options))
#pragma warning restore CA1416
        {
            using (bitmap)
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 80)) // ImageCompressionQuality.High
            {
                yield return data.ToArray();
            }
        }
    }

    private sealed record PlannedPage(PageDescriptor Descriptor, Element Content, double FooterHeight);

    private byte[] Render()
    {
        lock (GenerationGate)
        {
            var container = new DocumentContainer();
            _compose(container);
            var planned = container.Pages.SelectMany(Flow).ToList();

            using var pdf = new PdfDocument();
            for (var i = 0; i < planned.Count; i++)
            {
                var plan = planned[i];
                var d = plan.Descriptor;
                var page = pdf.AddPage();
                page.Width = XUnit.FromPoint(d.PageWidth);
                page.Height = XUnit.FromPoint(d.PageHeight);
                using var g = XGraphics.FromPdfPage(page);
                var ctx = new PageContext(g, i + 1, planned.Count);
                var full = new XRect(0, 0, d.PageWidth, d.PageHeight);
                var inner = new XRect(d.MarginLeftValue, d.MarginTopValue,
                    d.PageWidth - d.MarginLeftValue - d.MarginRightValue, d.PageHeight - d.MarginTopValue - d.MarginBottomValue);
                if (d.Color is not null)
                {
                    g.DrawRectangle(Colors.Brush(d.Color), full);
                }

                plan.Content.Draw(ctx, new XRect(inner.X, inner.Y, inner.Width, inner.Height - plan.FooterHeight));
                d.FooterSlot.Draw(ctx, new XRect(inner.X, inner.Bottom - plan.FooterHeight, inner.Width, plan.FooterHeight));
                d.ForegroundSlot.Draw(ctx, full);
            }

            using var stream = new MemoryStream();
            pdf.Save(stream, false);
            return stream.ToArray();
        }
    }

    /// <summary>One page descriptor's content cut into the pages it fills.</summary>
    private static IEnumerable<PlannedPage> Flow(PageDescriptor d)
    {
        foreach (var slot in new[] { d.ContentSlot, d.FooterSlot, d.ForegroundSlot })
        {
            slot.ApplyDefaultStyle(d.TextStyle);
        }

        var width = d.PageWidth - d.MarginLeftValue - d.MarginRightValue;
        var footer = d.FooterSlot.Measure(width, double.PositiveInfinity).Height;
        var height = Math.Max(0, d.PageHeight - d.MarginTopValue - d.MarginBottomValue - footer);

        Element? rest = d.ContentSlot;
        for (var count = 0; rest is not null && count < MaxPages; count++)
        {
            var (head, tail) = rest.Split(width, height, true);
            yield return new PlannedPage(d, head ?? rest, footer);
            rest = head is null || ReferenceEquals(tail, rest) ? null : tail;
        }
    }
}
