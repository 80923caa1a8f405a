/*
 * The PDF exports through their own classes: reading reports of every kind for a seeded reading,
 * the trial watermark, the page preview, the day's prep sheet and the mail reading. The text is
 * read back from the written PDF with PdfPig.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using TarotPro.Application.Operations;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Pdf;
using UglyToad.PdfPig;

namespace TarotPro.Tests.Pdf;

public sealed class PdfExportTests : IDisposable
{
    /// <summary>
    /// One engine shared by every test; the readings depend only on the seed.
    /// </summary>
    private static readonly TarotEngine Engine = new();
    /// <summary>
    /// xUnit creates a new instance for each test, so each test writes into its own temp folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("tarot-pdf-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>Each page's text, with the spaces PdfPig puts between glyphs removed.</summary>
    private static List<string> PageTexts(string path)
    {
        using var pdf = PdfDocument.Open(path);
        // Glyphs are joined in page order and spaces dropped, so "山田 花子" reads as "山田花子" in the
        // assertions.
        return pdf.GetPages().Select(p => string.Concat(p.Letters.Select(l => l.Value)).Replace(" ", "")).ToList();
    }

    private static TarotReading SeededReading()
    {
        var spread = new SpreadDefinition("TEST_THREE", "過去・現在・未来", "基本", "", 1.5,
        [
            new(1, "過去", "Past", "", 0.2, 0.5),
            new(2, "現在", "Present", "", 0.5, 0.5),
            new(3, "未来", "Future", "", 0.8, 0.5),
        ]);
        // A fixed seed gives the same three cards on every run.
        return Engine.DrawDigital(new ReadingSubject("山田 花子", "仕事の流れは？", "仕事"), spread, new DrawOptions(), 20260614L);
    }

    /// <summary>The card and overview rows as the shell's BuildReportLines writes them.</summary>
    private static List<ReadingLineDto> ReportLines(TarotReading reading) =>
    [
        new("概要", "テーマ", reading.Subject.Theme, ""),
        .. reading.Cards.OrderBy(c => c.Position.Index).Select(c => new ReadingLineDto("カード",
            $"{c.Position.Index}. {c.Position.Name}", $"{c.Card.JapaneseName}（{c.OrientationLabel}）",
            $"{c.Card.ImageFile}|{(c.Orientation == Orientation.Reversed ? "R" : "U")}")),
    ];

    /// <summary>
    /// Headings are in 【】 brackets, as in the shell's reading text.
    /// </summary>
    private const string ReadingText = "【鑑定の概要（仕事）】\n流れは穏やかに変わります。\n【総合メッセージ（仕事）】\n焦らず一歩ずつ進みましょう。";

    private ReportExportRequest Request(TarotReading reading, ReportExportKind kind, bool trial = false) =>
        new(reading.Subject.DisplayName, "仕事", reading.Spread.DisplayName, ReadingText, ReportLines(reading), _dir, kind,
            IsTrial: trial);

    [Theory]
    [InlineData(ReportExportKind.Summary, false, "要約版")]
    [InlineData(ReportExportKind.Detail, false, "詳細版")]
    [InlineData(ReportExportKind.Compatibility, false, "相性")]
    [InlineData(ReportExportKind.Standard, false, "標準")]
    [InlineData(ReportExportKind.Update, true, "標準")]
    public async Task Report_holds_customer_and_drawn_cards_and_the_watermark_only_on_trial(ReportExportKind kind, bool trial, string label)
    {
        var reading = SeededReading();
        var result = await new ExportPdfReportUseCase(new TarotPdfReportExporter()).ExecuteAsync(Request(reading, kind, trial));

        // Update exports use the same 標準 label as Standard.
        Assert.StartsWith($"山田 花子_タロット鑑定_{label}_", Path.GetFileName(result.OutputPath));
        // BytesWritten must equal the size of the file on disk.
        Assert.Equal(new FileInfo(result.OutputPath).Length, result.BytesWritten);
        var text = string.Concat(PageTexts(result.OutputPath));
        Assert.Contains("山田花子様", text);
        // Card names lose their spaces to match the text from PageTexts.
        Assert.All(reading.Cards, c => Assert.Contains(c.Card.JapaneseName.Replace(" ", ""), text));
        // The 体験版 watermark appears exactly when the request is a trial.
        Assert.Equal(trial, text.Contains("体験版"));
    }

    [Fact]
    public async Task Complete_report_follows_the_saved_chapter_order_and_adds_the_own_chapter()
    {
        var store = new JsonReportLayoutStore(Path.Combine(_dir, "layout.json"));
        // No standard chapters; complete chapters are narrative, overview switched off, then
        // spread cards, followed by an own chapter title and body.
        store.Save(new ReportLayoutSettings([],
            [new("narrative", true), new("overview", false), new("spread-cards", true)],
            "鑑定士より", "いつでもご相談ください。"));
        var reading = SeededReading();

        // The exporter is handed the store, so it lays out chapters from the saved settings.
        var result = await new TarotPdfReportExporter(store).ExportAsync(Request(reading, ReportExportKind.Premium));

        Assert.Contains("_完全版_", result.OutputPath);
        var pages = PageTexts(result.OutputPath);
        int PageOf(string heading) => pages.FindIndex(p => p.Contains(heading));
        Assert.Contains("山田花子様", pages[0]);
        // Narrative comes before the spread chapter, as the saved order says.
        Assert.True(PageOf("鑑定本文") < PageOf("スプレッド配置図と引かれたカード"));
        // The overview chapter is switched off, so its heading, here with spaces removed, appears
        // on no page.
        Assert.Equal(-1, PageOf("鑑定の概要相談内容"));
        // The own chapter's body comes before the closing chapter.
        Assert.True(PageOf("いつでもご相談ください。") < PageOf("鑑定のむすびに"));
        Assert.All(reading.Cards, c => Assert.Contains(c.Card.JapaneseName.Replace(" ", ""), string.Concat(pages)));
    }

    [Fact]
    public async Task Complete_report_without_summary_lines_skips_their_chapters()
    {
        // null! forces a null into the list; the export must still write the narrative chapter.
        var request = Request(SeededReading(), ReportExportKind.Complete) with { SummaryLines = null! };

        var result = await new TarotPdfReportExporter().ExportAsync(request);

        Assert.Contains("鑑定本文", string.Concat(PageTexts(result.OutputPath)));
    }

    [Fact]
    public async Task Preview_renders_one_png_per_pdf_page()
    {
        var exporter = new TarotPdfReportExporter();
        var request = Request(SeededReading(), ReportExportKind.Detail);

        // Rendered before the PDF is exported, then compared with the exported page count.
        var images = await exporter.RenderPagesAsync(request);

        var exported = await exporter.ExportAsync(request);
        Assert.Equal(PdfPageCounter.Count(exported.OutputPath), images.Count);
        // Every image starts with the PNG signature bytes 0x89 'P' 'N' 'G'.
        Assert.All(images, png => Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], png[..4]));
    }

    [Fact]
    public void Prep_sheet_has_one_page_per_appointment_in_time_order_or_one_notice_page()
    {
        var day = new DateOnly(2026, 6, 14);
        // Builds times on the sheet's day at +9 hours.
        var at = (int hour) => new DateTimeOffset(2026, 6, 14, hour, 0, 0, TimeSpan.FromHours(9));
        var exporter = new PrepSheetPdfExporter();

        // Appointments are given at 15:00 then 10:00; pages must come in time order, so 山田 at
        // 10:00 is first.
        var result = exporter.Export(new PrepSheetPdfRequest(day,
        [
            new("佐藤 次郎", at(15), "恋愛", "予約", null, null, null, null, null!, "顧客登録がありません。"),
            new("山田 花子", at(10), "仕事", "予約", "初回", "前回は転職の相談", "塔（正位置）", null,
                TarotNumerology.BirthCards(new DateOnly(1994, 4, 12), 2026, Engine.Deck)),
        ], _dir));
        // No appointments, and a folder that does not exist yet; the export still writes one page
        // with a notice.
        var empty = exporter.Export(new PrepSheetPdfRequest(day.AddDays(1), [], Path.Combine(_dir, "none")));

        Assert.Equal(2, result.PageCount);
        var pages = PageTexts(result.OutputPath);
        Assert.Contains("山田花子様", pages[0]);
        Assert.Contains("ソウルカード", pages[0]);
        Assert.Contains("佐藤次郎様", pages[1]);
        Assert.Contains("顧客登録がありません。", pages[1]);
        Assert.Equal(1, empty.PageCount);
        Assert.Contains("本日の鑑定予定はありません。", PageTexts(empty.OutputPath)[0]);
    }

    [Fact]
    public void Mail_reading_pdf_holds_greeting_headed_body_and_closing()
    {
        var request = new MailReadingPdfRequest("山田 花子", "仕事", 800,
            "【鑑定の概要】\n流れは穏やかに変わります。\n\n【アドバイス】\n焦らず進みましょう。",
            "山田花子様、この度はご依頼ありがとうございます。", "またのご相談をお待ちしております。", "本鑑定は参考情報です。",
            _dir, TarotBranding.DefaultProfile);

        var result = new MailReadingPdfExporter().Export(request);

        Assert.Equal(1, result.PageCount);
        // CharCount counts the body as given, including heading brackets and line breaks.
        Assert.Equal(request.BodyText.Length, result.CharCount);
        var text = PageTexts(result.OutputPath)[0];
        Assert.Contains("この度はご依頼ありがとうございます。", text);
        Assert.True(text.IndexOf("鑑定の概要", StringComparison.Ordinal) < text.IndexOf("焦らず進みましょう。", StringComparison.Ordinal));
        // The 【】 brackets are stripped while the heading text stays.
        Assert.DoesNotContain("【", text);
        Assert.Contains("またのご相談をお待ちしております。", text);
        Assert.Contains("本鑑定は参考情報です。", text);
    }

    [Fact]
    public void Mail_reading_pdf_without_output_folder_reports_it_in_the_result()
    {
        // The output folder is whitespace only; the result reports the problem instead of
        // throwing.
        var request = new MailReadingPdfRequest("山田 花子", "仕事", 800, "本文", "", "", "", " ", TarotBranding.DefaultProfile);

        var result = new MailReadingPdfExporter().Export(request);

        Assert.Equal("", result.OutputPath);
        Assert.Contains("保存先", result.Message);
    }
}
