/*
 * Produces one PNG post image per request. It computes the day's card, or each card of a seven-day
 * span, through the daily card service and turns the draw into post text with the content builder.
 * That text goes to the element builder, and the resulting element is laid out off-screen and
 * encoded. The template picks the layout, the size picks a square or story canvas, and the file
 * name comes from template, date, size and theme.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FortuneKit.Application.Operations;
using TarotPro.Application.Operations;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Desktop.Controls;
using TarotPro.Rulesets;
using TarotPro.Text;

namespace TarotPro.Desktop.Rendering;

/// <summary>
/// SNS投稿素材（1080x1080 または 1080x1920 の PNG）をWPFから生成する。
/// カード画像は <see cref="CardImageCache"/>（assets/cards から読み込み）を使う。
/// </summary>
public sealed class SnsCardImageExporter : ISnsCardImageExporter
{
    private const bool IsPremiumBuild = true;

    private readonly ITarotEngine _engine;
    private readonly ISpreadCatalog _spreadCatalog;

    public SnsCardImageExporter(ITarotEngine engine, ISpreadCatalog spreadCatalog)
    {
        _engine = engine;
        _spreadCatalog = spreadCatalog;
    }

    /// <summary>
    /// The output folder is created first, so a missing directory is not an error; the reported
    /// size is read back from the file just written.
    /// </summary>
    public SnsCardExportResult Export(SnsCardExportRequest request)
    {
        Directory.CreateDirectory(request.OutputDirectory);
        var (width, height) = SizeOf(request.Size);

        var element = BuildElement(request, width, height);
        // The name depends only on template, date, size and theme, so exporting the same
        // combination again targets the same path, and File.Create replaces the earlier file.
        var fileName = SnsCardFileNaming.BuildFileName(request.Template, request.Date, request.Size, request.ColorTheme);
        var outputPath = Path.Combine(request.OutputDirectory, fileName);

        RenderElementToPng(element, outputPath, width, height);

        var info = new FileInfo(outputPath);
        return new SnsCardExportResult(
            OutputPath: outputPath,
            Width: width,
            Height: height,
            FileSizeBytes: info.Length,
            Message: "SNS投稿素材を作成しました。"
        );
    }

    public IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request)
        => [Export(request)];

    /// <summary>
    /// Any template other than WeekFlow and CardWords falls back to the single-card layout.
    /// </summary>
    private FrameworkElement BuildElement(SnsCardExportRequest request, int width, int height)
        => request.Template switch
        {
            SnsCardTemplateKind.WeekFlow => BuildWeekFlow(request, width, height),
            SnsCardTemplateKind.CardWords => BuildCardWords(request, width, height),
            _ => BuildTodayCard(request, width, height),
        };

    private FrameworkElement BuildWeekFlow(SnsCardExportRequest request, int width, int height)
    {
        // The request date is the first day, and the dates run from it through six days later;
        // each day's card is computed separately from its own date.
        var days = Enumerable.Range(0, 7)
            .Select(i => request.Date.AddDays(i))
            .Select(date =>
            {
                var draw = DailyCardService.Compute(_engine, _spreadCatalog, date);
                return (Date: date, Drawn: draw.Drawn);
            })
            .ToArray();
        var weekCard = SnsContentBuilder.BuildWeekFlow(request.Date, days);
        return SnsCardElementBuilder.BuildWeekFlow(weekCard, request.ColorTheme, request.Profile, width, height);
    }

    private FrameworkElement BuildCardWords(SnsCardExportRequest request, int width, int height)
    {
        var draw = DailyCardService.Compute(_engine, _spreadCatalog, request.Date);
        var wordsCard = SnsContentBuilder.BuildCardWords(request.Date, draw.Drawn);
        return SnsCardElementBuilder.BuildCardWords(wordsCard, request.ColorTheme, request.Profile, width, height);
    }

    private FrameworkElement BuildTodayCard(SnsCardExportRequest request, int width, int height)
    {
        var draw = DailyCardService.Compute(_engine, _spreadCatalog, request.Date);
        var todayCard = SnsContentBuilder.BuildTodayCard(request.Date, draw.Drawn);
        return SnsCardElementBuilder.BuildTodayCard(todayCard, request.ColorTheme, request.Profile, width, height);
    }

    /// <summary>
    /// Only the portrait size gives 1080x1920; every other value gives the 1080x1080 square.
    /// </summary>
    private static (int Width, int Height) SizeOf(SnsCardSizeKind size)
        => size == SnsCardSizeKind.Portrait ? (1080, 1920) : (1080, 1080);

    private static void RenderElementToPng(FrameworkElement element, string outputPath, int width, int height)
    {
        // The element is never placed in a window, so layout has to be forced here; without
        // Measure and Arrange it has no size and the bitmap would be blank.
        element.Measure(new Size(width, height));
        element.Arrange(new Rect(0, 0, width, height));
        element.UpdateLayout();

        // At 96 DPI one device-independent unit equals one pixel, so the 1080-wide layout becomes
        // exactly 1080 pixels.
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(element);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(outputPath);
        encoder.Save(stream);
    }
}
