/*
 * Builds a practitioner's preparation PDF for one day's appointments and writes it to the
 * requested folder. Export checks the request, registers the bundled fonts, builds a shared report
 * context, then lays out either one notice page or one page per appointment in time order. The
 * page builders share the context's palette and font through the helper methods at the bottom.
 * After the file is written, it is read back for its page count and size, which are returned with
 * a summary message.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using TarotPro.Application.Operations;

namespace TarotPro.Pdf;

/// <summary>
/// 鑑定準備シート（予約表 × 最近の記録 × バースカード）— QuestPDF プラグイン。
/// </summary>
public sealed class PrepSheetPdfExporter : IPrepSheetPdfExporter
{
    /// <summary>
    /// Family name under which the bundled files are registered and that the report context uses
    /// for text.
    /// </summary>
    private const string FontName = "TarotMincho";

    /// <summary>
    /// Looked up under resources/fonts next to the application's base directory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
        ["ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf"];

#pragma warning disable CS0162
    private const bool IsPremiumBuild = true;
#pragma warning restore CS0162

    public PrepSheetPdfResult Export(PrepSheetPdfRequest request)
    {
        // Whitespace-only paths are rejected before anything touches the disk.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // Creates the folder if it is missing and does nothing if it already exists; GeneratePdf
        // needs it to exist.
        Directory.CreateDirectory(request.OutputDirectory);
        // Runs before the document is composed because the context refers to this font by name.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A missing profile falls back to the default branding.
        var profile = request.Profile ?? TarotBranding.DefaultProfile;
        var ctx = new PdfReportContext(
            profile,
            request.IsTrial,
            FontName,
            TarotPremiumDesignThemes.Resolve(request.DesignThemeId),
            watermarkText: "体験版　SAMPLE",
            watermarkPrefix: "【体験版・SAMPLE】 ");

        var doc = Document.Create(container =>
        {
            // With no bookings the document still gets exactly one page, and the return skips the
            // loop.
            if (request.Appointments.Count == 0)
            {
                AddEmptyDayPage(container, ctx, request.TargetDate);
                return;
            }
            // Sorting by ScheduledAt puts the pages in the day's order, whatever order the request
            // lists them in.
            foreach (var appointment in request.Appointments.OrderBy(a => a.ScheduledAt))
            {
                AddAppointmentPage(container, ctx, request.TargetDate, appointment);
            }
        });

        // The time of export is added to the target date, so exporting the same day twice produces
        // two files unless both exports happen in the same second; the whole name goes through
        // MakeSafeFileName.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.TargetDate:yyyyMMdd}_{DateTime.Now:HHmmss}_鑑定準備シート.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        doc.GeneratePdf(path);

        // Counted from the written file because one appointment's content can flow onto more than
        // one physical page. For example, three bookings may give four pages.
        var pageCount = PdfPageCounter.Count(path);
        var size = new FileInfo(path).Length;
        return new PrepSheetPdfResult(path, size, pageCount, DateTimeOffset.Now,
            $"{request.TargetDate:yyyy年M月d日}の鑑定準備シートを作成しました（予約 {request.Appointments.Count} 件・{pageCount}頁）。");
    }

    private static void AddEmptyDayPage(IDocumentContainer container, PdfReportContext ctx, DateOnly targetDate)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The ddd format adds the abbreviated weekday in the current culture.
                PdfReportComponents.AddHeading(column, ctx, "鑑定準備シート", targetDate.ToString("yyyy年M月d日（ddd）"));
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line)
                    .Padding(14).Text("本日の鑑定予定はありません。")
                    .FontSize(11)
                    .LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddAppointmentPage(IDocumentContainer container, PdfReportContext ctx, DateOnly targetDate, PrepSheetAppointmentInput appointment)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // ScheduledAt is converted to local time, so the heading shows the machine's local
                // clock time.
                PdfReportComponents.AddHeading(column, ctx, "鑑定準備シート",
                    $"{targetDate:yyyy年M月d日（ddd）}　{appointment.ScheduledAt.LocalDateTime:HH:mm}〜");

                // The 90-point label column is fixed and the value column takes the rest of the
                // width. The birth-card table uses the same layout.
                column.Item().PaddingTop(8).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(90);
                        c.RelativeColumn();
                    });
                    AddCompactRow(table, ctx, "お名前", $"{appointment.CustomerName} 様");
                    AddCompactRow(table, ctx, "時刻", $"{appointment.ScheduledAt.LocalDateTime:HH:mm}");
                    // A blank or whitespace-only menu or memo is shown as a dash, so the row is
                    // never empty.
                    AddCompactRow(table, ctx, "メニュー", string.IsNullOrWhiteSpace(appointment.Theme) ? "—" : appointment.Theme);
                    AddCompactRow(table, ctx, "予約メモ", string.IsNullOrWhiteSpace(appointment.Memo) ? "—" : appointment.Memo);
                });

                // When all three of these are null, the client is treated as unmatched and only
                // the booking rows plus a reason are shown. LastReadingCardsSummary is not part of
                // this check.
                if (appointment.LastReadingSummary is null && appointment.LastCockpitNoteSummary is null && appointment.BirthCards is null)
                {
                    column.Item().PaddingTop(12).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                        .Text(appointment.UnmatchedReason ?? "この方は顧客登録が未確認（顧客DBに氏名が一致する登録がありません）のため、予約情報のみを表示しています。")
                        .FontSize(9.8f)
                        .LineHeight(1.5f)
                        .FontColor(p.SubInk);
                }
                else
                {
                    // Once any of the three is present, both sections render, and placeholder text
                    // fills in for whichever parts are missing.
                    column.Item().PaddingTop(10).Element(e => SectionTitle(e, ctx, "前回鑑定の要点"));
                    column.Item().PaddingTop(4).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8).Column(inner =>
                    {
                        inner.Item().Text(appointment.LastReadingSummary is null
                            ? "前回の鑑定履歴は見つかりませんでした（初回の可能性があります）。"
                            : "前回鑑定：" + appointment.LastReadingSummary).FontSize(9.4f).FontColor(p.Ink);
                        inner.Item().PaddingTop(3).Text(appointment.LastReadingCardsSummary is null
                            ? "引いたカードの記録は見つかりませんでした。"
                            : "引いたカード：" + appointment.LastReadingCardsSummary).FontSize(9).FontColor(p.SubInk).LineHeight(1.4f);
                        // Unlike the two lines above, this line is left out entirely when null
                        // rather than showing placeholder text.
                        if (appointment.LastCockpitNoteSummary is not null)
                        {
                            inner.Item().PaddingTop(3).Text("直近の鑑定メモ：" + appointment.LastCockpitNoteSummary)
                                .FontSize(9).FontColor(p.SubInk).LineHeight(1.4f);
                        }
                    });

                    column.Item().PaddingTop(10).Element(e => SectionTitle(e, ctx, "タロット数秘（バースカード）"));
                    if (appointment.BirthCards is null)
                    {
                        column.Item().PaddingTop(4).Text("生年月日が未登録のため、バースカードは算出していません。").FontSize(9.4f).FontColor(p.SubInk);
                    }
                    else
                    {
                        var birthCards = appointment.BirthCards;
                        column.Item().PaddingTop(4).Table(table =>
                        {
                            table.ColumnsDefinition(c =>
                            {
                                c.ConstantColumn(90);
                                c.RelativeColumn();
                            });
                            AddCompactRow(table, ctx, "ソウルカード", $"{birthCards.SoulCardName}（数 {birthCards.SoulNumber}）");
                            AddCompactRow(table, ctx, "パーソナリティ", $"{birthCards.PersonalityCardName}（数 {birthCards.PersonalityNumber}）");
                            // The row label includes birthCards.Year, so it names the year the card
                            // belongs to.
                            AddCompactRow(table, ctx, $"{birthCards.Year}年のカード", $"{birthCards.YearCardName}（数 {birthCards.YearNumber}）");
                        });
                    }
                }

                // An empty box with a fixed height of 110 is always drawn, as space for writing
                // notes by hand.
                column.Item().PaddingTop(10).Element(e => SectionTitle(e, ctx, "当日の話題メモ"));
                column.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Height(110).Padding(8).Text(string.Empty).FontSize(10);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Each call adds two cells, key then value, which fills exactly one row of a two-column table.
    /// Calling it in any other pairing would shift every later row.
    /// </summary>
    private static void AddCompactRow(TableDescriptor table, PdfReportContext ctx, string key, string value)
    {
        table.Cell().Background(ctx.Palette.Washi).BorderBottom(1).BorderColor(ctx.Palette.Line).Padding(4)
            .Text(key).FontSize(9.4f).SemiBold();
        table.Cell().BorderBottom(1).BorderColor(ctx.Palette.Line).Padding(4)
            .Text(value).FontSize(9.4f);
    }

    /// <summary>
    /// Draws a 4-wide accent bar, an 8-wide gap and the bold title, then a thin rule underneath.
    /// </summary>
    private static void SectionTitle(IContainer container, PdfReportContext ctx, string title)
    {
        container.Column(col =>
        {
            col.Item().Row(row =>
            {
                row.ConstantItem(4).Background(ctx.Palette.Enji);
                row.ConstantItem(8);
                row.RelativeItem().Text(title).FontSize(11).Bold().FontColor(ctx.Palette.Enji);
            });
            col.Item().PaddingTop(3).LineHorizontal(0.6f).LineColor(ctx.Palette.Line);
        });
    }
}
