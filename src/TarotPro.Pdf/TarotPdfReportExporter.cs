/*
 * Turns a reading export request into a multi-page QuestPDF document. The document is either
 * written to a timestamped PDF file or rasterised page by page into PNG bytes for preview. Both
 * entry points validate the request, register the bundled fonts, build one PdfReportContext and
 * load the chapter layout, then hand off to a Build* method chosen by report kind. The standard
 * and complete editions list their chapters as keyed descriptors, whose order and on/off state
 * come from the saved layout. The other editions add their pages in a fixed sequence. Card pages
 * parse the request's summary lines by Group into card records, and card images are read from disk
 * once per exporter instance and then served from a cache.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using TarotPro.Application.Operations;

namespace TarotPro.Pdf;

/// <summary>
/// Export and preview both call LoadLayoutSettings and BuildDocument, so a preview shows the same
/// pages as the PDF. The only per-instance state is the optional layout store and the image cache,
/// so images read by one export are reused by later calls on the same instance.
/// </summary>
public sealed class TarotPdfReportExporter : IReadingReportExporter, IReadingReportPreviewer
{
    /// <summary>
    /// This one name is used both to register the font files and to build the context, so every
    /// page's text resolves to the bundled family; renaming it here keeps the two in step.
    /// </summary>
    private const string FontName = "TarotMincho";
    /// <summary>
    /// Summary lines are matched to these group names by exact ordinal comparison, both to pick
    /// card rows and to keep them out of the overview table, so the producer of the lines must use
    /// the same strings.
    /// </summary>
    private const string CardGroup = "カード";
    private const string BirthCardGroup = "バースカード";
    /// <summary>
    /// Rows in this group carry a packed Note (see PackedNoteSeparator) rather than an image file
    /// name, so they are parsed by ExtractCardFullExplainEntries, not ExtractCards.
    /// </summary>
    private const string CardFullExplainGroup = "カード完全解説";
    /// <summary>
    /// Heading passed to the closing page of every edition.
    /// </summary>
    private const string SummaryHeading = "総合メッセージ";

    private const bool IsPremiumBuild = true;

    /// <summary>
    /// Keyed by image file name, ignoring case, so "a.png" and "A.PNG" share one entry. A null
    /// value records a file that was missing or unreadable, so the disk is not probed for it again
    /// while this instance lives.
    /// </summary>
    private readonly Dictionary<string, byte[]?> _imageCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>詳細設定の章設定（null ならレポート種別の既定順）。</summary>
    private readonly IReportLayoutStore? _layoutStore;

    /// <summary>章レイアウトの保存先を受け取る。null の場合は既定順で出力する。</summary>
    public TarotPdfReportExporter(IReportLayoutStore? layoutStore = null)
    {
        // A null store is allowed; LoadLayoutSettings then yields null and both layout-driven
        // editions fall back to their default chapter order with no reader's message chapter.
        _layoutStore = layoutStore;
    }

    /// <summary>
    /// All work runs synchronously and the result is wrapped in a completed task. Cancellation is
    /// checked once, before any file or font work, so a token cancelled during generation does not
    /// stop it.
    /// </summary>
    public Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        // The customer name goes into the file name, the cover and the overview, so a blank or
        // whitespace-only name is rejected before any directory is created.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        // The preview path has no such check, since only export writes a file.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // This is the only cancellation point in the export path.
        cancellationToken.ThrowIfCancellationRequested();

        // Title is the full edition title used in the result message; FileLabel is the short label
        // used in the file name. Any kind not listed, Standard included, falls to the default arm,
        // which matches the default arm in BuildDocument.
        (string Title, string FileLabel) kind = request.Kind switch
        {
            ReportExportKind.Summary => ("要約版鑑定書", "要約版"),
            ReportExportKind.Detail => ("詳細版鑑定書", "詳細版"),
            ReportExportKind.Compatibility => ("相性鑑定書", "相性"),
            ReportExportKind.Complete => ("完全鑑定書", "完全版"),
            _ => ("標準鑑定書", "標準"),
        };

        // Does nothing if the directory already exists, and creates missing parent folders, so
        // GeneratePdf always has a folder to write into.
        Directory.CreateDirectory(request.OutputDirectory);

        // The name is built from customer, edition label and the local time to the second, then
        // passed through MakeSafeFileName. For example, a detail export for 山田 gives
        // "山田_タロット鑑定_詳細版_yyyyMMdd_HHmmss.pdf" with the time filled in. Two exports of the same
        // customer and kind within one second get the same name.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_タロット鑑定_{kind.FileLabel}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);

        var fontsDir = Path.Combine(AppContext.BaseDirectory, "resources", "fonts");
        // Fonts must be registered before GeneratePdf lays out text, because every style in the
        // context refers to the FontName family.
        PdfFonts.EnsureRegistered(FontName, fontsDir, BundledFontFiles);

        // When the request has no profile, the default branding profile is used. The two trailing
        // strings are the trial-sample texts given to the context alongside IsTrial.
        var ctx = new PdfReportContext(
            request.Profile ?? TarotBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ReportDesignThemes.Resolve(request.DesignThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");

        // The layout is read just before each export rather than in the constructor, so changes
        // saved in the settings take effect on the next export without recreating the exporter.
        var settings = LoadLayoutSettings();
        var document = BuildDocument(request, ctx, settings);

        // Document.Create only records the composition callback. The page lambdas, including the
        // card image reads, run here when the PDF is generated and written to outputPath.
        document.GeneratePdf(outputPath);

        // The byte size is read back from the written file so the result reports what is actually
        // on disk.
        var length = new FileInfo(outputPath).Length;
        return Task.FromResult(new ReportExportResultDto(outputPath, length, DateTimeOffset.Now, $"{kind.Title}（PDF）を作成しました。"));
    }

    /// <summary>
    /// Only the standard and complete editions receive the layout settings. Summary, detail and
    /// compatibility ignore chapter order, disabled chapters and the reader's message chapter.
    /// </summary>
    private Document BuildDocument(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        return request.Kind switch
        {
            ReportExportKind.Summary => BuildSummary(request, ctx),
            ReportExportKind.Detail => BuildDetail(request, ctx),
            ReportExportKind.Compatibility => BuildCompatibility(request, ctx),
            ReportExportKind.Complete => BuildComplete(request, ctx, layoutSettings),
            _ => BuildStandard(request, ctx, layoutSettings),
        };
    }

    /// <summary>詳細設定の章レイアウト（出力の直前に読み込む）。null は既定順で出力する。</summary>
    private ReportLayoutSettings? LoadLayoutSettings()
        => _layoutStore?.Load();

    /// <summary>
    /// Follows the same pipeline as ExportAsync but writes no file, so no output directory is
    /// needed. It returns one PNG byte array per page in document order.
    /// </summary>
    public Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        // This is the only cancellation point in the preview path.
        cancellationToken.ThrowIfCancellationRequested();

        var fontsDir = Path.Combine(AppContext.BaseDirectory, "resources", "fonts");
        PdfFonts.EnsureRegistered(FontName, fontsDir, BundledFontFiles);

        var ctx = new PdfReportContext(
            request.Profile ?? TarotBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ReportDesignThemes.Resolve(request.DesignThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");

        // Pages are rasterised at 150 DPI as high-quality PNG. Raising RasterDpi increases the
        // pixel count, and the memory held in the returned list, roughly with its square.
        var imageSettings = new ImageGenerationSettings
        {
            RasterDpi = 150,
            ImageFormat = ImageFormat.Png,
            ImageCompressionQuality = ImageCompressionQuality.High,
        };

        // The layout is loaded the same way as for export, so the preview shows the chapter order
        // and reader's message the PDF would have.
        var layoutSettings = LoadLayoutSettings();
        var document = BuildDocument(request, ctx, layoutSettings);
        // ToList renders every page into memory before returning, so a long complete edition holds
        // all its page images at once.
        var pages = document.GenerateImages(imageSettings).ToList();
        return Task.FromResult<IReadOnlyList<byte[]>>(pages);
    }

    /// <summary>章定義。Key は詳細設定の章キーと対応する。</summary>
    private sealed record ChapterDescriptor(string Key, Action<IDocumentContainer> Render);

    /// <summary>
    /// 詳細設定の章レイアウトを適用する。未登録章は末尾へ追加、OFF 章・重複行は除外。
    /// 設定が null または空なら既定順のまま返す。
    /// </summary>
    private static List<ChapterDescriptor> ApplyChapterLayout(
        List<ChapterDescriptor> defaults,
        IReadOnlyList<ReportChapterSetting>? settings)
    {
        // A null or empty setting list returns the defaults list itself, in default order.
        if (settings == null || settings.Count == 0)
        {
            return defaults;
        }

        // ToDictionary throws on a repeated key, so every descriptor in one edition's default list
        // must have a distinct Key.
        var defaultByKey = defaults.ToDictionary(d => d.Key, d => d);
        // Keys go into emitted whether the row is enabled or not, so a disabled chapter is already
        // marked when the second loop runs and is not re-added at the end.
        var emitted = new HashSet<string>();
        var ordered = new List<ChapterDescriptor>();

        // Trace with defaults overview, spread-cards, techniques, narrative and settings
        // [narrative on, overview off, narrative on, "x" on]. The first loop adds narrative, marks
        // overview without adding it, skips the repeated narrative, and marks "x", which has no
        // descriptor. The second loop appends spread-cards and techniques. The result is
        // narrative, spread-cards, techniques.
        foreach (var setting in settings)
        {
            // Because the key is recorded before Enabled is checked, the first row for a key
            // decides its fate. A later enabled copy cannot bring back a chapter an earlier row
            // turned off.
            if (!emitted.Add(setting.Key)) continue;            // 複製された行は章を重複させない
            if (!setting.Enabled) continue;                     // OFF にされた章は本文に出さない
            // Setting keys with no descriptor in this edition, for instance a complete-only key in
            // the standard list, are ignored.
            if (defaultByKey.TryGetValue(setting.Key, out var descriptor))
            {
                ordered.Add(descriptor);
            }
        }

        // Chapters the settings never mention are appended after the configured ones, keeping
        // their default relative order.
        foreach (var descriptor in defaults)
        {
            if (emitted.Add(descriptor.Key))
            {
                ordered.Add(descriptor);                        // 詳細設定に未登場の章は末尾へ
            }
        }

        return ordered;
    }

    /// <summary>鑑定士からのメッセージ章。章タイトルと本文の両方が入力されている場合のみ出力する。</summary>
    private static void AppendCustomChapterIfPresent(
        IDocumentContainer container,
        PdfReportContext ctx,
        ReportLayoutSettings? layoutSettings)
    {
        // With no settings at all, the reader's message chapter is never added.
        if (layoutSettings == null)
        {
            return;
        }

        // A null title or body counts as empty. Trimming means whitespace-only input also yields
        // no chapter.
        var title = (layoutSettings.CustomChapterTitle ?? "").Trim();
        var body = (layoutSettings.CustomChapterBody ?? "").Trim();
        if (title.Length == 0 || body.Length == 0)
        {
            return;
        }

        // Called after the ordered chapters and before the closing page, so the reader's message
        // always sits just before the final summary, whatever the layout.
        AddCustomChapterPage(container, ctx, title, body);
    }

    /// <summary>
    /// 鑑定士からの独自章。本文は改行ごとに段落として並べる。
    /// </summary>
    private static void AddCustomChapterPage(IDocumentContainer container, PdfReportContext ctx, string title, string body)
    {
        var palette = ctx.Palette;
        // The whole message goes into one page container. Text longer than a page continues onto
        // further pages, each with the same configuration and footer.
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The entered title becomes the main heading, and the fixed subheading labels it
                // as the reader's message.
                PdfReportComponents.AddHeading(column, ctx, title, "鑑定士からのメッセージ");

                // Windows line endings are first turned into "\n" so the split leaves no stray
                // "\r". Blank lines are dropped and each line is trimmed. For example, "A\r\n\r\n
                // B " gives ["A", "B"], each printed as its own paragraph with equal top spacing.
                var lines = body.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                // If splitting leaves no lines, the untouched body is printed as one block
                // instead.
                if (lines.Length == 0)
                {
                    column.Item().PaddingTop(14).Text(body).FontSize(10.2f).LineHeight(1.62f).FontColor(palette.Ink);
                }
                else
                {
                    foreach (var line in lines)
                    {
                        column.Item().PaddingTop(14).Text(line).FontSize(10.2f).LineHeight(1.62f).FontColor(palette.Ink);
                    }
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>標準版・完全版で共通の導入章（概要・スプレッド＋カード・占術技法）。</summary>
    private List<ChapterDescriptor> BuildSharedIntroChapterDescriptors(ReportExportRequest request, PdfReportContext ctx)
    {
        // Each lambda captures request and ctx and adds its page only when Render is invoked
        // inside the document callback. The three keys are shared by the standard and complete
        // layouts.
        return new List<ChapterDescriptor>
        {
            new("overview", c => AddOverviewPage(c, request, ctx)),
            new("spread-cards", c => AddSpreadAndCardsPage(c, request, ctx)),
            new("techniques", c => AddTechniquesPage(c, request, ctx)),
        };
    }

    /// <summary>鑑定文章章（標準版・完全版の共通仕上げ章）。</summary>
    private static ChapterDescriptor BuildNarrativeChapterDescriptor(ReportExportRequest request, PdfReportContext ctx)
    {
        // Both layout-driven editions use the same "narrative" key and headings, so one saved
        // position for the reading text applies to whichever edition uses it.
        return new ChapterDescriptor("narrative", c => PdfReportComponents.AddReadingNarrativePages(
            c, ctx, request.ReadingText, "鑑定本文", "スプレッドが照らす、あなたへの導き"));
    }

    /// <summary>標準版の章定義。</summary>
    private List<ChapterDescriptor> BuildStandardChapterDescriptors(ReportExportRequest request, PdfReportContext ctx)
    {
        // Default standard order: overview, spread-cards, techniques, narrative.
        var chapters = BuildSharedIntroChapterDescriptors(request, ctx);
        chapters.Add(BuildNarrativeChapterDescriptor(request, ctx));
        return chapters;
    }

    /// <summary>完全版の章定義（導入章＋カード完全解説・占術技法の深掘り・スプレッド読みの手引き・
    /// バースカード・鑑定文章）。</summary>
    private List<ChapterDescriptor> BuildCompleteChapterDescriptors(ReportExportRequest request, PdfReportContext ctx)
    {
        // Default complete order: the three intro chapters, then card-full-explain,
        // technique-deep-dive, spread-guide, birth-card and narrative. Each of the extra chapters
        // adds no page when its summary-line group is empty.
        var chapters = BuildSharedIntroChapterDescriptors(request, ctx);
        chapters.Add(new ChapterDescriptor("card-full-explain", c => AddCardFullExplainPage(c, request, ctx)));
        chapters.Add(new ChapterDescriptor("technique-deep-dive", c => AddTechniqueDeepDivePage(c, request, ctx)));
        chapters.Add(new ChapterDescriptor("spread-guide", c => AddSpreadGuidePage(c, request, ctx)));
        chapters.Add(new ChapterDescriptor("birth-card", c => AddBirthCardPage(c, request, ctx)));
        chapters.Add(BuildNarrativeChapterDescriptor(request, ctx));
        return chapters;
    }

    /// <summary>
    /// 標準鑑定書。表紙の後に章を詳細設定の章レイアウト順で並べ、
    /// 鑑定士からのメッセージと総合メッセージで締める。
    /// </summary>
    private Document BuildStandard(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        // Descriptors are built before Document.Create, so the layout is applied once and the
        // compose callback only iterates the result.
        var chapters = BuildStandardChapterDescriptors(request, ctx);
        // Only the standard list from the settings is consulted. A null settings object yields
        // null here and so the default order.
        var ordered = ApplyChapterLayout(chapters, layoutSettings?.StandardChapters);

        return Document.Create(container =>
        {
            // The cover is always first, and the reader's message and closing page always follow
            // the chapters, outside the layout's control.
            AddCoverPage(container, request, ctx, "標準鑑定書");
            foreach (var chapter in ordered)
            {
                chapter.Render(container);
            }
            AppendCustomChapterIfPresent(container, ctx, layoutSettings);
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, SummaryHeading);
        });
    }

    /// <summary>要約版（構成・カード・鑑定文。配置図や占術技法の詳細は含まない）。</summary>
    private Document BuildSummary(ReportExportRequest request, PdfReportContext ctx)
    {
        return Document.Create(container =>
        {
            // The summary edition has a fixed order: cover, spread and card gallery, reading text,
            // closing page. There is no overview or techniques page.
            AddCoverPage(container, request, ctx, "要約版鑑定書");
            AddSpreadAndCardsPage(container, request, ctx);
            // The word array is passed to AddReadingNarrativePages with the reading text. The
            // standard, complete and detail editions pass no such array.
            PdfReportComponents.AddReadingNarrativePages(
                container, ctx, request.ReadingText, "占いの要点", "いま大切にしたい視点",
                new[] { "総合", "全体", "結論", "まとめ", "アドバイス", "今後", "鍵となる" });
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, SummaryHeading);
        });
    }

    /// <summary>詳細版（概要・配置図／占術技法／カード意味一覧の後に鑑定本文の全文を載せる）。</summary>
    private Document BuildDetail(ReportExportRequest request, PdfReportContext ctx)
    {
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "詳細版鑑定書");
            // The detail edition is the only one that adds the card meanings table, and it always
            // lists the pages in this fixed order.
            AddOverviewPage(container, request, ctx);
            AddSpreadAndCardsPage(container, request, ctx);
            AddTechniquesPage(container, request, ctx);
            AddCardMeaningsPage(container, request, ctx);
            PdfReportComponents.AddReadingNarrativePages(
                container, ctx, request.ReadingText, "鑑定本文", "全カードを踏まえた詳しい読み解き");
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, SummaryHeading);
        });
    }

    /// <summary>相性鑑定書（概要・配置図・技法の後に、相性に焦点を合わせた鑑定文を載せる）。</summary>
    private Document BuildCompatibility(ReportExportRequest request, PdfReportContext ctx)
    {
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "相性鑑定書");
            AddOverviewPage(container, request, ctx);
            AddSpreadAndCardsPage(container, request, ctx);
            AddTechniquesPage(container, request, ctx);
            // The compatibility edition uses the same intro pages as the detail edition, then
            // passes its own headings and word list for the reading text.
            PdfReportComponents.AddReadingNarrativePages(
                container, ctx, request.ReadingText, "相性の読み解き", "二人の関係に流れるもの",
                new[] { "相性", "関係", "相手", "あなた", "二人", "距離", "結び", "総合", "アドバイス" });
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, SummaryHeading);
        });
    }

    /// <summary>完全版（導入章＋カード完全解説・占術技法の深掘り・スプレッド読みの手引き・バースカードの各章）。</summary>
    private Document BuildComplete(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        var chapters = BuildCompleteChapterDescriptors(request, ctx);
        // Uses the separate complete-edition list from the same settings object, so the standard
        // and complete editions can be ordered independently.
        var ordered = ApplyChapterLayout(chapters, layoutSettings?.CompleteChapters);

        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "完全鑑定書");
            foreach (var chapter in ordered)
            {
                chapter.Render(container);
            }
            AppendCustomChapterIfPresent(container, ctx, layoutSettings);
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, SummaryHeading);
        });
    }

    /// <summary>表紙。</summary>
    private static void AddCoverPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string subtitle)
    {
        // All editions share this cover. Only the subtitle differs, and customer name, theme and
        // spread name come straight from the request.
        PdfReportComponents.AddClassicCoverPage(container, ctx, request.CustomerName, request.Theme, request.RuleSetName, new PdfReportComponents.ClassicCoverContent(
            Title: "タ　ロ　ッ　ト　鑑　定　書",
            EmblemTitle: "―　引かれたカードが照らす、あなたへの導き　―",
            EmblemAstro: "タ",
            EmblemSubtitle: subtitle,
            ForYouText: "本書はタロットに基づく鑑定の参考資料です。"));
    }

    /// <summary>鑑定の概要（相談内容＋鑑定の前提テーブル）。</summary>
    private static void AddOverviewPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // The overview table lists every summary line whose group is not listed in
        // OverviewExcludedGroups. A null or empty SummaryLines gives an empty list, which triggers
        // the placeholder row below.
        var palette = ctx.Palette;
        // カード行や、他の章が担当する解説・統計の行は概要では重複させない。
        var factRows = (request.SummaryLines is { Count: > 0 } lines)
            ? lines.Where(l => !OverviewExcludedGroups.Contains(l.Group)).ToList()
            : new List<ReadingLineDto>();

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "鑑定の概要", "相談内容とスプレッドの構成");

                // Two-column key/value table with a fixed 120pt label column; the value column
                // takes the rest of the width.
                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(define =>
                    {
                        define.ConstantColumn(120);
                        define.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", $"{request.CustomerName} 様");
                    // A blank theme is shown as a fixed not-set placeholder rather than an empty
                    // cell.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定テーマ", string.IsNullOrWhiteSpace(request.Theme) ? "（未設定）" : request.Theme);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "スプレッド", request.RuleSetName);
                    // This is the local date when the pages are rendered, not a date taken from
                    // the reading.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });

                column.Item().PaddingTop(18).Text("鑑定の前提").FontSize(12).SemiBold().FontColor(palette.Navy);
                // Four fixed-order columns: group, label, value and note of each remaining summary
                // line.
                column.Item().PaddingTop(6).Table(table =>
                {
                    table.ColumnsDefinition(define =>
                    {
                        define.ConstantColumn(78);
                        define.ConstantColumn(120);
                        define.RelativeColumn();
                        define.RelativeColumn();
                    });

                    // A table header in QuestPDF is repeated at the top of each page the table
                    // continues onto.
                    table.Header(header =>
                    {
                        foreach (var title in new[] { "区分", "項目", "結果", "補足" })
                        {
                            header.Cell().Background(palette.Navy).Padding(5).Text(title).FontColor("#FFFFFF").FontSize(9.5f).SemiBold();
                        }
                    });

                    // A single cell spanning all four columns stands in for the rows when nothing
                    // remains after filtering.
                    if (factRows.Count == 0)
                    {
                        table.Cell().ColumnSpan(4).BorderBottom(1).BorderColor(palette.Line).Padding(6)
                            .Text("該当データなし（鑑定実行後に出力されます）").FontSize(9.5f);
                    }

                    // Table cells fill left to right, so each line must add exactly four cells;
                    // adding or removing one would shift every later row.
                    foreach (var row in factRows)
                    {
                        table.Cell().BorderBottom(1).BorderColor(palette.Line).Padding(5).Text(row.Group).FontSize(9.5f);
                        table.Cell().BorderBottom(1).BorderColor(palette.Line).Padding(5).Text(row.Label).FontSize(9.5f).SemiBold();
                        table.Cell().BorderBottom(1).BorderColor(palette.Line).Padding(5).Text(row.Value).FontSize(9.5f);
                        table.Cell().BorderBottom(1).BorderColor(palette.Line).Padding(5).Text(row.Note).FontSize(9f).FontColor(palette.Navy);
                    }
                });

                column.Item().PaddingTop(18).Background(palette.Washi).Border(1).BorderColor(palette.Line).Padding(12).Text(
                    "タロットは、引かれたカードの絵柄・位置（正位置／逆位置）・スプレッド上のポジションの組み合わせから、相談内容に対する状況と心の動きを読み解く占いです。本書では、占い師が場に展開した実際のカードをそのまま掲載し、ポジションごとの意味に沿って鑑定文を構成しています。")
                    .FontSize(10.5f).LineHeight(1.5f);

                // ChartSvgs is read by position. Index 0 is the spread diagram, index 2 is this
                // overview figure, and index 3 is the techniques diagram. The figure is drawn only
                // if the list has at least three entries and the third is not blank.
                var svgs = request.ChartSvgs;
                if (svgs is { Count: > 2 } && !string.IsNullOrWhiteSpace(svgs[2]))
                {
                    // ShowEntire keeps the framed figure in one piece; if it does not fit in the
                    // remaining space it moves to the next page.
                    column.Item().PaddingTop(18)
                        .ShowEntire()
                        .Background(palette.Washi).Border(1).BorderColor(palette.Line).Padding(10)
                        .AlignCenter()
                        .Width(440)
                        .Svg(svgs[2]);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>スプレッドとカードを「配置図＋カードギャラリー」の合成ページにまとめて表示する。</summary>
    private void AddSpreadAndCardsPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var palette = ctx.Palette;
        // Cards are parsed from the request once, before the page lambda, and the same list feeds
        // both the heading count and the gallery.
        var cards = ExtractCards(request);

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The subtitle shows the spread name and the number of parsed card rows. For
                // example, five card lines give "全5枚".
                PdfReportComponents.AddHeading(column, ctx, "スプレッド配置図と引かれたカード", $"{request.RuleSetName}　全{cards.Count}枚");

                // The diagram and its numbering note appear only when the first SVG exists and is
                // not blank. Without it the page starts straight with the gallery.
                if (request.ChartSvgs is { Count: > 0 } svgs && !string.IsNullOrWhiteSpace(svgs[0]))
                {
                    column.Item().PaddingTop(10)
                        .Background(palette.Washi).Border(1).BorderColor(palette.Line).Padding(10)
                        .AlignCenter()
                        .Width(420)
                        .Svg(svgs[0]);

                    column.Item().PaddingTop(6).AlignCenter().Text("※ 配置図の番号は、各ポジションの引き順に対応します。").FontSize(9).FontColor(palette.Navy);
                }

                column.Item().PaddingTop(16).Text("展開されたカード").FontSize(12).SemiBold().FontColor(palette.Navy);
                // The gallery is passed the page context so its empty-state box and card frames
                // use the same palette.
                column.Item().PaddingTop(8).Element(e => RenderCardGallery(e, ctx, cards));
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>引かれたカード一覧（3列）。逆位置カードは180°回転する。</summary>
    private void RenderCardGallery(IContainer container, PdfReportContext ctx, IReadOnlyList<CardEntry> cards)
    {
        // Used for both the spread cards and the birth cards. Cards are laid out three per row in
        // their parsed order.
        var palette = ctx.Palette;
        // With no cards, a single framed message replaces the grid.
        if (cards.Count == 0)
        {
            container.Background(palette.Washi).Border(1).BorderColor(palette.Line).Padding(12).Text("引かれたカード情報がありません（鑑定実行後に出力されます）。").FontSize(10);
            return;
        }

        container.Column(grid =>
        {
            // Rows step by three. For example, 7 cards give rows at start 0, 3 and 6, and the last
            // row holds one card plus two empty slots.
            for (var start = 0; start < cards.Count; start += 3)
            {
                // A copy is taken so each row's callback works from its own start index rather
                // than the shared loop variable.
                var first = start;
                // Only rows after the first get 12pt top spacing, so the grid lines up with the
                // heading above it.
                grid.Item().PaddingTop(first == 0 ? 0 : 12).Row(row =>
                {
                    for (var c = 0; c < 3; c++)
                    {
                        var idx = first + c;
                        if (idx >= cards.Count)
                        {
                            // An empty relative slot keeps the cards in a short last row at
                            // one-third width instead of stretching to fill the row.
                            row.RelativeItem();
                            continue;
                        }

                        var card = cards[idx];
                        // ShowEntire stops a card cell from being split across a page break; a
                        // cell that does not fit moves to the next page.
                        row.RelativeItem().PaddingHorizontal(5).ShowEntire().Element(e => RenderCardCell(e, ctx, card));
                    }
                });
            }
        });
    }

    /// <summary>カード1枚分（画像＋No.＋ポジション名＋カード名＋向き）。逆位置は180°回転する。</summary>
    private void RenderCardCell(IContainer container, PdfReportContext ctx, CardEntry card)
    {
        var palette = ctx.Palette;
        // Each cell has a white background and a border, and stacks a fixed-size image box with
        // two centred caption lines.
        container.Border(1).BorderColor(palette.Line).Background("#FFFFFF").Padding(6).Column(col =>
        {
            // The 108x189 box is the same for every card, so image and placeholder cells line up
            // across a row.
            col.Item().AlignCenter()
                .Width(108).Height(189)
                .Element(box =>
                {
                    // The bytes come from the instance cache, so a card image used in several
                    // chapters or exports is read from disk at most once.
                    var bytes = ResolveImageBytes(card.ImageFile);
                    if (bytes is { Length: > 0 })
                    {
                        // 逆位置は180°回転して、場に出たそのままの向きで載せる。
                        // 注意: QuestPDF の Rotate(180) は Border() 経由の固定サイズ(108x189)を
                        // Image().FitArea() まで正しく伝播せず、画像が空セル化＋隣接ページへ
                        // はみ出す不具合があるため、RotateRight() を2回連続適用して回避する。
                        if (card.IsReversed)
                            box.Border(0.6f).BorderColor(palette.Line).RotateRight().RotateRight().Image(bytes).FitArea();
                        else
                            box.Border(0.6f).BorderColor(palette.Line).Image(bytes).FitArea();
                    }
                    else
                    {
                        // 画像が見つからない場合は、カード名入りの代替枠を描く。
                        box.Border(0.8f).BorderColor(palette.Gold).Background(palette.Washi).Padding(6)
                            .AlignCenter().AlignMiddle()
                            .Text(card.CardName).FontSize(10).SemiBold().FontColor(palette.Navy);
                    }
                });
            // The number is the parsed index from the label, which may differ from the card's
            // position in the gallery.
            col.Item().PaddingTop(6).AlignCenter().Text($"{card.Index}. {card.PositionName}").FontSize(9.5f).SemiBold().FontColor(palette.Navy);
            // Reversed cards are captioned in the Enji colour and upright cards in Ink, matching
            // the rotated image.
            col.Item().PaddingTop(1).AlignCenter().Text($"{card.CardName}（{card.OrientationLabel}）").FontSize(9f).FontColor(card.IsReversed ? palette.Enji : palette.Ink);
        });
    }

    /// <summary>占術技法の図（4枚目の図版がある場合のみ出力）。</summary>
    private static void AddTechniquesPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // The techniques page depends entirely on the fourth SVG. Without it no page is added,
        // even when the chapter is enabled in the layout.
        var svgs = request.ChartSvgs;
        if (svgs is not { Count: > 3 } || string.IsNullOrWhiteSpace(svgs[3]))
        {
            return;
        }

        var palette = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "占術技法", "クインテッセンス・エレメンタルディグニティ・占星対応（ゴールデンドーン式）");
                column.Item().PaddingTop(12)
                    .Background(palette.Washi).Border(1).BorderColor(palette.Line).Padding(10)
                    .AlignCenter()
                    .Width(470)
                    .Svg(svgs[3]);
                // Fixed explanatory note; it does not depend on the request.
                column.Item().PaddingTop(10).Text("※ 元素の親和（火↔風／水↔地）・対立（火↔水／風↔地）で各カードの働きが強化・弱化します。占星対応・クインテッセンスは通説に基づく参考です。").FontSize(9).FontColor(palette.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>カード別の意味一覧（No・ポジション・カード・向き）。</summary>
    private void AddCardMeaningsPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // Card meanings come from the same parsed card rows as the gallery. With no cards, no page
        // is added.
        var palette = ctx.Palette;
        var cards = ExtractCards(request);
        if (cards.Count == 0)
        {
            return;
        }

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "カード別の意味", "各ポジションに置かれたカードと向きの示すもの");
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(define =>
                    {
                        define.ConstantColumn(34);
                        define.ConstantColumn(118);
                        define.ConstantColumn(140);
                        define.RelativeColumn();
                    });

                    table.Header(header =>
                    {
                        foreach (var title in new[] { "No", "ポジション", "カード（向き）", "向き" })
                        {
                            header.Cell().Background(palette.Navy).Padding(5).Text(title).FontColor("#FFFFFF").FontSize(9.5f).SemiBold();
                        }
                    });

                    // Four cells per card keep the row aligned with the four header columns:
                    // index, position, card name and orientation label.
                    foreach (var card in cards)
                    {
                        table.Cell().BorderBottom(1).BorderColor(palette.Line).Padding(5).Text(card.Index.ToString()).FontSize(9.5f);
                        table.Cell().BorderBottom(1).BorderColor(palette.Line).Padding(5).Text(card.PositionName).FontSize(9.5f).SemiBold();
                        table.Cell().BorderBottom(1).BorderColor(palette.Line).Padding(5).Text(card.CardName).FontSize(9.5f);
                        // The orientation colour follows the same rule as the gallery captions,
                        // with the Enji colour for reversed cards.
                        table.Cell().BorderBottom(1).BorderColor(palette.Line).Padding(5)
                            .Text(card.OrientationLabel).FontSize(9f).FontColor(card.IsReversed ? palette.Enji : palette.Navy);
                    }
                });
                column.Item().PaddingTop(10).Text("※ 各カードの詳しい解釈は、続く鑑定本文をご覧ください。").FontSize(9).FontColor(palette.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>カード別の完全解説（ポジション・カード・向き・キーワード・意味・占星対応／タイミング）。完全版のみ出力。</summary>
    private void AddCardFullExplainPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // With no rows in the full-explain group, no page is added, which drops this chapter from
        // the complete edition without affecting the others.
        var entries = ExtractCardFullExplainEntries(request);
        if (entries.Count == 0)
        {
            return;
        }

        var palette = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "カード別 完全解説", "引いた各カードの、キーワード・正逆の意味・占星対応（デカン含む）・タイミングヒントまで詳しく掲載します。");
                // Five columns in the header row. Each entry then takes two table rows: five fixed
                // cells, followed by one full-width meaning cell.
                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(define =>
                    {
                        // The three fixed widths total 228pt; the keyword and astrology/timing
                        // columns share the rest equally.
                        define.ConstantColumn(26);   // No
                        define.ConstantColumn(84);   // ポジション
                        define.ConstantColumn(118);  // カード（向き）
                        define.RelativeColumn(2);    // キーワード
                        define.RelativeColumn(2);    // 占星対応／タイミング
                    });

                    table.Header(header =>
                    {
                        foreach (var title in new[] { "No", "ポジション", "カード（向き）", "キーワード", "占星対応／タイミング" })
                        {
                            header.Cell().Background(palette.Navy).Padding(4).Text(title).FontColor("#FFFFFF").FontSize(9f).SemiBold();
                        }
                    });

                    foreach (var entry in entries)
                    {
                        // The SubInk colour is used only for the astrology/timing cell.
                        var astrologyColor = palette.SubInk;
                        table.Cell().BorderBottom(0.6f).BorderColor(palette.Line).Padding(4).Text(entry.Index.ToString()).FontSize(9f);
                        table.Cell().BorderBottom(0.6f).BorderColor(palette.Line).Padding(4).Text(entry.PositionName).FontSize(9f);
                        // The card name and orientation share one cell, coloured by orientation.
                        table.Cell().BorderBottom(0.6f).BorderColor(palette.Line).Padding(4)
                            .Text($"{entry.CardName}（{entry.OrientationLabel}）").FontSize(9f).SemiBold().FontColor(entry.IsReversed ? palette.Enji : palette.Navy);
                        table.Cell().BorderBottom(0.6f).BorderColor(palette.Line).Padding(4).Text(entry.Keywords).FontSize(8.6f);
                        // Astrology and timing are joined with a full-width slash even when either
                        // is empty. For example, two empty parts print just "／".
                        table.Cell().BorderBottom(0.6f).BorderColor(palette.Line).Padding(4).Text(entry.Astrology + "／" + entry.Timing).FontSize(8.2f).FontColor(astrologyColor);

                        // 意味は全列をまたぐセルに載せる
                        table.Cell().ColumnSpan(5).Background(palette.Washi).BorderBottom(1).BorderColor(palette.Line).Padding(6)
                            .Text(string.IsNullOrWhiteSpace(entry.Meaning) ? "（意味データなし）" : entry.Meaning).FontSize(9.3f).LineHeight(1.6f).FontColor(palette.Ink);
                    }
                });
                column.Item().PaddingTop(10).Text("※ 占星対応はゴールデンドーン式（Book T）の通説に基づく参考対応です。デカン（惑星×星座の10日区分）は小アルカナの2〜10のみ対応します。").FontSize(9).FontColor(palette.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>占術技法の深掘り（クインテッセンス算出過程・エレメンタル・ディグニティ全ペア・引きの分析統計）。完全版のみ出力。</summary>
    private static void AddTechniqueDeepDivePage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // Rows are picked by exact group name for each of the three sections, in their original
        // order.
        var lines = request.SummaryLines ?? [];
        var quintRows = lines.Where(l => l.Group == "クインテッセンス詳細").ToList();
        var dignityRows = lines.Where(l => l.Group == "ディグニティ詳細").ToList();
        var statsRows = lines.Where(l => l.Group == "引きの分析詳細").ToList();
        // The page is skipped only when all three groups are empty. Otherwise each section below
        // appears only if its own group has rows.
        if (quintRows.Count == 0 && dignityRows.Count == 0 && statsRows.Count == 0)
        {
            return;
        }

        var palette = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "占術技法の深掘り", "クインテッセンスの算出過程・エレメンタルディグニティの全ペア・引きの分析統計");

                if (quintRows.Count > 0)
                {
                    column.Item().Text("クインテッセンス（全体を象徴する一枚）の算出過程").FontSize(12).SemiBold().FontColor(palette.Navy);
                    // This table has no header row. Each row shows Label, Value and Note, with the
                    // note taking twice the width of the value.
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        table.ColumnsDefinition(define =>
                        {
                            define.ConstantColumn(150);
                            define.RelativeColumn();
                            define.RelativeColumn(2);
                        });
                        foreach (var row in quintRows)
                        {
                            table.Cell().BorderBottom(0.6f).BorderColor(palette.Line).Padding(5).Text(row.Label).FontSize(9.3f).SemiBold().FontColor(palette.Navy);
                            table.Cell().BorderBottom(0.6f).BorderColor(palette.Line).Padding(5).Text(row.Value).FontSize(9.6f);
                            table.Cell().BorderBottom(0.6f).BorderColor(palette.Line).Padding(5).Text(row.Note).FontSize(8.8f).FontColor(palette.SubInk);
                        }
                    });
                }

                if (dignityRows.Count > 0)
                {
                    column.Item().PaddingTop(18).Text("エレメンタル・ディグニティ（隣接ペア全展開）").FontSize(12).SemiBold().FontColor(palette.Navy);
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        table.ColumnsDefinition(define =>
                        {
                            define.ConstantColumn(140);
                            define.RelativeColumn(3);
                        });
                        table.Header(header =>
                        {
                            foreach (var title in new[] { "カード（元素・判定）", "隣接ペアとの相性" })
                            {
                                header.Cell().Background(palette.Navy).Padding(5).Text(title).FontColor("#FFFFFF").FontSize(9).SemiBold();
                            }
                        });
                        // Dignity rows show Value in the first column and Note in the second; the
                        // row's Label is not printed.
                        foreach (var row in dignityRows)
                        {
                            table.Cell().BorderBottom(0.6f).BorderColor(palette.Line).Padding(5).Text(row.Value).FontSize(9.3f).SemiBold().FontColor(palette.Navy);
                            table.Cell().BorderBottom(0.6f).BorderColor(palette.Line).Padding(5).Text(row.Note).FontSize(9f).FontColor(palette.Ink);
                        }
                    });
                }

                if (statsRows.Count > 0)
                {
                    column.Item().PaddingTop(18).Text("引きの分析（スート比・大小比・正逆比）").FontSize(12).SemiBold().FontColor(palette.Navy);
                    // Statistics are not a table: each row is a label/value pair, with the label
                    // in a fixed 140pt item.
                    foreach (var row in statsRows)
                    {
                        column.Item().PaddingTop(8).Row(r =>
                        {
                            r.ConstantItem(140).Text(row.Label).FontSize(9.5f).FontColor(palette.SubInk);
                            r.RelativeItem().Text(row.Value).FontSize(10.5f).SemiBold().FontColor(palette.Navy);
                        });
                    }
                }

                column.Item().PaddingTop(14).Text("※ クインテッセンス・エレメンタル・ディグニティはゴールデンドーン式の通説に基づく参考計算です。").FontSize(9).FontColor(palette.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>スプレッド読みの手引き（専用ページで出力）。</summary>
    private static void AddSpreadGuidePage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // Only rows in the spread-guide group are used; each becomes a heading line (Label)
        // followed by a paragraph (Value).
        var rows = (request.SummaryLines ?? []).Where(l => l.Group == "スプレッド読みの手引き").ToList();
        if (rows.Count == 0)
        {
            return;
        }

        var palette = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The spread name from the request is put into the subheading.
                PdfReportComponents.AddHeading(column, ctx, "スプレッド読みの手引き", $"{request.RuleSetName}の構成と、各ポジションの読み進め方");
                foreach (var row in rows)
                {
                    column.Item().PaddingTop(12).Text(row.Label).FontSize(11).SemiBold().FontColor(palette.Navy);
                    column.Item().PaddingTop(3).Text(row.Value).FontSize(10).LineHeight(1.6f).FontColor(palette.Ink);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>バースカード（完全版のみ）。カード一覧＋各カードの意味。</summary>
    private void AddBirthCardPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        // Uses the same parser as the spread cards, so birth-card rows follow the same label,
        // value and "file|R/U" note formats and share the image cache.
        var cards = ExtractCards(request, BirthCardGroup);
        if (cards.Count == 0)
        {
            return;
        }

        var palette = ctx.Palette;
        // The explanation rows are optional. Without them the page shows only the gallery and the
        // closing note.
        var explainRows = request.SummaryLines.Where(l => l.Group == "バースカード解説").ToList();

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "タロット数秘（バースカード）", "生年月日から導く、ソウルカード・パーソナリティカード・今年のイヤーカード");
                column.Item().PaddingTop(10).Element(e => RenderCardGallery(e, ctx, cards));

                if (explainRows.Count > 0)
                {
                    column.Item().PaddingTop(18).Text("各カードの意味").FontSize(12).SemiBold().FontColor(palette.Navy);
                    foreach (var row in explainRows)
                    {
                        column.Item().PaddingTop(10).Text(row.Label).FontSize(10.5f).SemiBold().FontColor(palette.Navy);
                        // Each explanation shows its Value and Note joined by a full-width colon
                        // under the row's Label.
                        column.Item().PaddingTop(2).Text($"{row.Value}：{row.Note}").FontSize(9.8f).LineHeight(1.6f).FontColor(palette.Ink);
                    }
                }

                column.Item().PaddingTop(14).Text("※ タロット数秘（バースカード）は Mary Greer 式の通説による生年月日からの算出です。ソウルカード＝魂のテーマ、パーソナリティカード＝今世で現れる姿、イヤーカード＝今年の年運テーマを示します。").FontSize(9).FontColor(palette.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Without a group argument, the spread-card group is used.
    /// </summary>
    private static IReadOnlyList<CardEntry> ExtractCards(ReportExportRequest request) => ExtractCards(request, CardGroup);

    private static IReadOnlyList<CardEntry> ExtractCards(ReportExportRequest request, string group)
    {
        // A null or empty SummaryLines gives an empty list, which every caller treats as "no page"
        // or shows as the empty-gallery message.
        if (request.SummaryLines is not { Count: > 0 })
        {
            return Array.Empty<CardEntry>();
        }

        var cards = new List<CardEntry>();
        foreach (var line in request.SummaryLines)
        {
            if (!string.Equals(line.Group, group, StringComparison.Ordinal))
            {
                continue;
            }

            // The fallback index is one more than the number of cards matched so far. For example,
            // the third matching row with label "過去" becomes (3, "過去").
            var (index, position) = ParseLabel(line.Label, cards.Count + 1);
            var (cardName, isReversed) = ParseCardValue(line.Value);
            // An explicit R/U flag in the note overrides the orientation read from the value text.
            // For example, value "塔" with note "tower.png|R" gives a reversed card.
            var (imageFile, explicitReversed) = ParseNote(line.Note);

            // A blank card name is shown as a fixed unknown-card placeholder, so the gallery cell
            // and the table cell never print an empty name.
            cards.Add(new CardEntry(index, position, string.IsNullOrWhiteSpace(cardName) ? "（カード名不明）" : cardName, imageFile, explicitReversed ?? isReversed));
        }

        return cards;
    }

    /// <summary>カード完全解説グループの行（完全版のみ）から表示用の1行分を取り出す。</summary>
    private static IReadOnlyList<CardFullExplainEntry> ExtractCardFullExplainEntries(ReportExportRequest request)
    {
        // The same null or empty rule as ExtractCards applies: an empty result means no
        // full-explain page.
        if (request.SummaryLines is not { Count: > 0 })
        {
            return Array.Empty<CardFullExplainEntry>();
        }

        var entries = new List<CardFullExplainEntry>();
        foreach (var line in request.SummaryLines)
        {
            if (!string.Equals(line.Group, CardFullExplainGroup, StringComparison.Ordinal))
            {
                continue;
            }

            // Numbering falls back to the count of full-explain rows matched so far, independently
            // of the spread-card numbering.
            var (index, position) = ParseLabel(line.Label, entries.Count + 1);
            var (cardName, isReversed) = ParseCardValue(line.Value);
            // Note はキーワード・意味・占星対応・タイミングを PackedNoteSeparator で結合したもの。
            var noteParts = (line.Note ?? "").Split(PackedNoteSeparator, StringSplitOptions.None);

            entries.Add(new CardFullExplainEntry(
                Index: index,
                PositionName: position,
                CardName: string.IsNullOrWhiteSpace(cardName) ? "（カード名不明）" : cardName,
                OrientationLabel: isReversed ? "逆位置" : "正位置",
                IsReversed: isReversed,
                Keywords: noteParts.Length > 0 ? noteParts[0] : "",
                Meaning: noteParts.Length > 1 ? noteParts[1] : "",
                Astrology: noteParts.Length > 2 ? noteParts[2] : "",
                Timing: noteParts.Length > 3 ? noteParts[3] : ""));
        }

        return entries;
    }

    /// <summary>
    /// Splits "n. position" labels. "1. 現在" gives (1, "現在") and "2." gives (2, "ポジション2"). "現在" or
    /// "A. 現在" has no leading integer before the dot and gives (fallback, the trimmed label). A
    /// label starting with a dot also uses the fallback, because the dot must be past position 0.
    /// </summary>
    private static (int index, string position) ParseLabel(string? label, int fallbackIndex)
    {
        // A blank label gets both a fallback number and a generated position name built from it.
        if (string.IsNullOrWhiteSpace(label))
        {
            return (fallbackIndex, $"ポジション{fallbackIndex}");
        }

        var dot = label.IndexOf('.');
        // Only the text before the first dot is parsed, so "1. A.B" gives (1, "A.B").
        if (dot > 0 && int.TryParse(label[..dot].Trim(), out var idx))
        {
            var pos = label[(dot + 1)..].Trim();
            return (idx, string.IsNullOrWhiteSpace(pos) ? $"ポジション{idx}" : pos);
        }

        return (fallbackIndex, label.Trim());
    }

    /// <summary>
    /// Returns the card name and whether the text marks it reversed. A blank value gives ("",
    /// false), which callers show as the unknown-card placeholder.
    /// </summary>
    private static (string cardName, bool isReversed) ParseCardValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return ("", false);
        }

        var trimmed = value.Trim();
        // Any "逆" anywhere in the trimmed value, including inside the name, marks the card
        // reversed.
        var isReversed = trimmed.Contains("逆", StringComparison.Ordinal);

        // A full-width parenthesis is looked for first and the ASCII one second. The name is the
        // text before it, so "塔（逆位置）" gives ("塔", true). A parenthesis at position 0 leaves the
        // whole trimmed value as the name.
        var paren = trimmed.IndexOf('（');
        if (paren < 0)
        {
            paren = trimmed.IndexOf('(');
        }

        var name = paren > 0 ? trimmed[..paren].Trim() : trimmed;
        return (name, isReversed);
    }

    /// <summary>note 列の「画像ファイル名|R/U」を、(画像ファイル名, 明示〔R=true/U=false/なし=null〕) に分解する。</summary>
    private static (string imageFile, bool? isReversedExplicit) ParseNote(string? note)
    {
        if (string.IsNullOrWhiteSpace(note))
        {
            return ("", null);
        }

        // Only the first two parts are used, and the file name is trimmed. For example, "
        // tower.png | r " gives ("tower.png", true), since the flag is compared ignoring case. Any
        // flag other than R or U, or a missing flag, leaves the orientation to the value text.
        var parts = note.Split('|');
        var name = parts[0].Trim();
        bool? reversed = null;
        if (parts.Length > 1)
        {
            var flag = parts[1].Trim();
            if (flag.Equals("R", StringComparison.OrdinalIgnoreCase))
            {
                reversed = true;
            }
            else if (flag.Equals("U", StringComparison.OrdinalIgnoreCase))
            {
                reversed = false;
            }
        }

        return (name, reversed);
    }

    /// <summary>
    /// Returns null for a blank name, so the cell draws the named placeholder frame instead of an
    /// image.
    /// </summary>
    private byte[]? ResolveImageBytes(string? imageFile)
    {
        if (string.IsNullOrWhiteSpace(imageFile))
        {
            return null;
        }

        // Cached nulls are returned too, so a file missing on first use stays missing for this
        // instance even if it is added later.
        if (_imageCache.TryGetValue(imageFile, out var cached))
        {
            return cached;
        }

        byte[]? bytes = null;
        // Any exception while reading is treated the same as a missing file: the result is null
        // and is cached, and the card falls back to its placeholder.
        try
        {
            var path = Path.Combine(CardsDirectory, imageFile);
            if (File.Exists(path))
            {
                bytes = File.ReadAllBytes(path);
            }
        }
        catch
        {
            bytes = null;
        }

        // Both hits and misses are stored, so each distinct name (ignoring case) touches the disk
        // at most once.
        _imageCache[imageFile] = bytes;
        return bytes;
    }

    /// <summary>QuestPDF 向けの1枚分の描画用データ。</summary>
    private sealed record CardEntry(int Index, string PositionName, string CardName, string? ImageFile, bool IsReversed)
    {
        /// <summary>
        /// The label is derived from IsReversed, so the table, the captions and the image rotation
        /// always agree.
        /// </summary>
        public string OrientationLabel => IsReversed ? "逆位置" : "正位置";
    }

    /// <summary>カード完全解説行から取り出した1枚分の対応情報（完全版のみ）。</summary>
    private sealed record CardFullExplainEntry(int Index, string PositionName, string CardName, string OrientationLabel, bool IsReversed, string Keywords, string Meaning, string Astrology, string Timing);

    // 鑑定書用フォント。resources/fonts から FontName のファミリーとして登録する。
    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    };

    // カード完全解説行の Note を分解する区切り（ASCII US、0x1F）。
    private static readonly char PackedNoteSeparator = '\u001F';

    /// <summary>
    /// Resolved once from the application base directory. Card image names in the summary notes are
    /// relative to this folder.
    /// </summary>
    private static readonly string CardsDirectory = Path.Combine(AppContext.BaseDirectory, "assets", "cards");

    /// <summary>概要の「鑑定の前提」テーブルに載せないグループ（カード行や他章が担当する解説・統計の行）。</summary>
    private static readonly HashSet<string> OverviewExcludedGroups = new(StringComparer.Ordinal)
    {
        CardGroup,
        BirthCardGroup,
        CardFullExplainGroup,
        "クインテッセンス詳細",
        "ディグニティ詳細",
        "引きの分析詳細",
        "スプレッド読みの手引き",
        "バースカード解説",
    };
}
