// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * Page builders shared by the PDF reports: page setup (A4, margins, the report font, and on a trial
 * export a watermark over every page), headings (prefixed on a trial export), the footer with the
 * brand and page numbers, key/value table rows, the classic cover, the reading-text pages and the
 * closing page. A reading text is read as sections: a line that is a 【…】 heading starts a
 * section, and every other non-blank line is a paragraph.
 */
using FortuneKit.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace FortuneKit.Pdf;

/// <summary>鑑定書 PDF の共通部品。</summary>
public static class PdfReportComponents
{
    /// <summary>表紙の文言（題・飾り枠の題・飾り文字・副題・表紙の添え書き）。</summary>
    public sealed record ClassicCoverContent(string Title, string EmblemTitle, string EmblemAstro, string EmblemSubtitle, string ForYouText);

    private static readonly char[] InvalidFileNameChars = ['\\', '/', ':', '*', '?', '"', '<', '>', '|'];

    /// <summary>Windows・Linux のどちらでもファイル名に使えない文字を「_」に置き換える。</summary>
    public static string MakeSafeFileName(string name)
    {
        var chars = name.Trim().Select(c => char.IsControl(c) || InvalidFileNameChars.Contains(c) ? '_' : c).ToArray();
        return new string(chars);
    }

    /// <summary>A4・余白・既定の書体。体験版では全ページに透かしを重ねる。</summary>
    public static void ConfigurePage(PageDescriptor page, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        page.Size(PageSizes.A4);
        page.MarginHorizontal(50);
        page.MarginTop(46);
        page.MarginBottom(34);
        page.PageColor("#FFFFFF");
        page.DefaultTextStyle(s => s.FontFamily(ctx.FontFamily).FontSize(10).FontColor(p.Ink));
        if (ctx.IsTrial)
        {
            page.Foreground().AlignCenter().AlignMiddle().Rotate(-35)
                .Text(ctx.WatermarkText).FontSize(62).Bold().FontColor("#38" + p.Enji.TrimStart('#'));
        }
    }

    /// <summary>章の見出し（題・副題・金の罫）。体験版では題の前に接頭辞を付ける。</summary>
    public static void AddHeading(ColumnDescriptor column, PdfReportContext ctx, string title, string subtitle)
    {
        var p = ctx.Palette;
        column.Item().Text(TitleOf(ctx, title)).FontSize(18).Bold().FontColor(p.Navy);
        if (!string.IsNullOrWhiteSpace(subtitle))
        {
            column.Item().PaddingTop(3).Text(subtitle).FontSize(10.5f).FontColor(p.SubInk);
        }

        column.Item().PaddingTop(6).LineHorizontal(1.2f).LineColor(p.Gold);
    }

    /// <summary>ページ下端：屋号・鑑定師名と「ページ / 総ページ」。</summary>
    public static void AddFooter(PageDescriptor page, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        page.Footer().PaddingTop(8).BorderTop(0.6f).BorderColor(p.Line).PaddingTop(4).Row(row =>
        {
            row.RelativeItem().Text(BrandLine(ctx.Profile)).FontSize(8).FontColor(p.SubInk);
            row.ConstantItem(90).Text(t =>
            {
                t.AlignRight();
                t.CurrentPageNumber().FontSize(8).FontColor(p.SubInk);
                t.Span(" / ").FontSize(8).FontColor(p.SubInk);
                t.TotalPages().FontSize(8).FontColor(p.SubInk);
            });
        });
    }

    /// <summary>2 列の表に、項目名と値の 1 行を足す。</summary>
    public static void AddKeyValueRow(TableDescriptor table, PdfReportContext ctx, string key, string value)
    {
        var p = ctx.Palette;
        table.Cell().Background(p.Washi).BorderBottom(1).BorderColor(p.Line).Padding(6)
            .Text(key).FontSize(10).SemiBold().FontColor(p.Navy);
        table.Cell().BorderBottom(1).BorderColor(p.Line).Padding(6)
            .Text(value).FontSize(10).FontColor(p.Ink);
    }

    /// <summary>表紙（題・飾り・種別・お名前・テーマ・スプレッド・作成日・鑑定師）。</summary>
    public static void AddClassicCoverPage(
        IDocumentContainer container, PdfReportContext ctx, string customerName, string theme, string ruleSetName, ClassicCoverContent content)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.PageColor(p.Washi);
            page.Content().Border(1.4f).BorderColor(p.Gold).Padding(4).Border(0.5f).BorderColor(p.Gold)
                .PaddingHorizontal(36).PaddingVertical(40).Column(column =>
                {
                    column.Item().AlignCenter().Text(ctx.Profile.Brand).FontSize(10).FontColor(p.SubInk);
                    column.Item().PaddingTop(48).AlignCenter().Text(content.Title).FontSize(26).Bold().FontColor(p.Navy);
                    column.Item().PaddingTop(10).AlignCenter().Text(content.EmblemTitle).FontSize(10.5f).FontColor(p.SubInk);
                    column.Item().PaddingTop(36).AlignCenter().Width(104).Height(104).Border(1.5f).BorderColor(p.Gold)
                        .Padding(3).Border(0.5f).BorderColor(p.Gold).Background("#FFFFFF")
                        .AlignCenter().AlignMiddle().Text(content.EmblemAstro).FontSize(46).Bold().FontColor(p.Enji);
                    column.Item().PaddingTop(18).AlignCenter().Text(TitleOf(ctx, content.EmblemSubtitle)).FontSize(16).SemiBold().FontColor(p.Enji);
                    column.Item().PaddingTop(44).AlignCenter().Text($"{customerName} 様").FontSize(22).Bold().FontColor(p.Ink);
                    column.Item().PaddingTop(6).AlignCenter().Width(260).LineHorizontal(1).LineColor(p.Gold);
                    column.Item().PaddingTop(22).AlignCenter().Width(320).Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            c.ConstantColumn(96);
                            c.RelativeColumn();
                        });
                        AddKeyValueRow(table, ctx, "鑑定テーマ", string.IsNullOrWhiteSpace(theme) ? "（未設定）" : theme);
                        AddKeyValueRow(table, ctx, "スプレッド", ruleSetName);
                        AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                    });
                    column.Item().PaddingTop(30).AlignCenter().Text(content.ForYouText).FontSize(9.5f).FontColor(p.SubInk);
                    column.Item().PaddingTop(36).AlignCenter().Text(BrandLine(ctx.Profile)).FontSize(11).SemiBold().FontColor(p.Navy);
                    if (!string.IsNullOrWhiteSpace(ctx.Profile.Contact))
                    {
                        column.Item().PaddingTop(3).AlignCenter().Text(ctx.Profile.Contact).FontSize(9).FontColor(p.SubInk);
                    }
                });
        });
    }

    /// <summary>
    /// 鑑定本文のページ（ページをまたいで続く）。focusWords があれば、そのどれかを見出しに含む節だけを載せる
    /// （1 つも当たらなければ全文）。
    /// </summary>
    public static void AddReadingNarrativePages(
        IDocumentContainer container, PdfReportContext ctx, string readingText, string title, string subtitle, string[]? focusWords = null)
    {
        var p = ctx.Palette;
        var sections = SplitSections(readingText);
        if (focusWords is { Length: > 0 })
        {
            var focused = sections.Where(s => s.Heading is { } h && focusWords.Any(w => h.Contains(w, StringComparison.Ordinal))).ToList();
            if (focused.Count > 0)
            {
                sections = focused;
            }
        }

        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, title, subtitle);
                if (sections.Count == 0)
                {
                    column.Item().PaddingTop(14).Text("鑑定本文はまだありません（鑑定実行後に出力されます）。").FontSize(10.5f).FontColor(p.SubInk);
                }

                foreach (var section in sections)
                {
                    if (section.Heading is { } heading)
                    {
                        column.Item().PaddingTop(16).Row(row =>
                        {
                            row.ConstantItem(4).Background(p.Enji);
                            row.ConstantItem(8);
                            row.RelativeItem().Text(heading).FontSize(12).Bold().FontColor(p.Enji);
                        });
                    }

                    foreach (var paragraph in section.Paragraphs)
                    {
                        column.Item().PaddingTop(6).Text(paragraph).FontSize(10.3f).LineHeight(1.7f).FontColor(p.Ink);
                    }
                }
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// 結びのページ。本文のうち heading を見出しに含む節（無ければ最後の段落）を枠に載せ、鑑定師の署名で締める。
    /// </summary>
    public static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string readingText, string heading)
    {
        var p = ctx.Palette;
        var sections = SplitSections(readingText);
        var message = sections.FirstOrDefault(s => s.Heading?.Contains(heading, StringComparison.Ordinal) == true)?.Paragraphs
            ?? sections.SelectMany(s => s.Paragraphs).TakeLast(1).ToList();

        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, heading, "鑑定のむすびに");
                if (message.Count > 0)
                {
                    column.Item().PaddingTop(18).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(16).Column(box =>
                    {
                        foreach (var paragraph in message)
                        {
                            box.Item().PaddingTop(4).Text(paragraph).FontSize(10.8f).LineHeight(1.75f).FontColor(p.Ink);
                        }
                    });
                }

                column.Item().PaddingTop(28).AlignCenter().Text("本書が、これからの歩みを照らす一助となりますように。").FontSize(11).FontColor(p.Navy);
                column.Item().PaddingTop(36).AlignRight().Text(BrandLine(ctx.Profile)).FontSize(11).SemiBold().FontColor(p.Navy);
                if (!string.IsNullOrWhiteSpace(ctx.Profile.Contact))
                {
                    column.Item().PaddingTop(3).AlignRight().Text(ctx.Profile.Contact).FontSize(9).FontColor(p.SubInk);
                }
            });
            AddFooter(page, ctx);
        });
    }

    private static string TitleOf(PdfReportContext ctx, string title) => ctx.IsTrial ? ctx.WatermarkPrefix + title : title;

    private static string BrandLine(PractitionerProfile profile) =>
        string.IsNullOrWhiteSpace(profile.PractitionerName) ? profile.Brand : $"{profile.Brand}　{profile.PractitionerName}";

    private sealed record Section(string? Heading, List<string> Paragraphs);

    /// <summary>【…】の行で節に分ける。最初の見出しより前の段落は見出しなしの節になる。</summary>
    private static List<Section> SplitSections(string? text)
    {
        var sections = new List<Section>();
        foreach (var raw in (text ?? "").Replace("\r\n", "\n").Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0)
            {
                continue;
            }

            if (line.StartsWith('【') && line.EndsWith('】'))
            {
                sections.Add(new Section(line[1..^1], []));
                continue;
            }

            if (sections.Count == 0)
            {
                sections.Add(new Section(null, []));
            }

            sections[^1].Paragraphs.Add(line);
        }

        return sections;
    }
}
