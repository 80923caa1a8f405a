// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * The fluent calls on a container. Each call puts one element into the container and returns the
 * new element as the container for the next call, so a chain reads outside-in:
 * Padding(8).Border(1).Text("…") pads a bordered text.
 *
 * What the stand-in supports (lengths are points, 1/72 inch; colours are "#RRGGBB" or "#AARRGGBB"):
 *   Document   Document.Create(c => …), c.Page(page => …) (any number of page descriptors, each
 *              flowing onto as many pages as its content needs), GeneratePdf(path),
 *              GenerateImages(new ImageGenerationSettings { RasterDpi, ImageFormat = Png,
 *              ImageCompressionQuality = High }) → one PNG byte[] per page (rendered by PDFtoImage).
 *   Page       Size(PageSizes.A4), MarginHorizontal/MarginTop/MarginBottom(float), PageColor(hex),
 *              DefaultTextStyle(s => s.FontFamily(..).FontSize(..).FontColor(..)), Content(), Footer()
 *              (the footer is drawn on every page, the content flows above it), Foreground() (the
 *              whole page, margins included, over everything else, on every page).
 *   Layout     Column(c => c.Item()…), Row(r => { r.ConstantItem(w)…; r.RelativeItem()…; }) (relative
 *              items share what the constant ones leave), Table(t => { t.ColumnsDefinition(d => {
 *              d.ConstantColumn(w); d.RelativeColumn(n = 1); }); t.Header(h => h.Cell()…);
 *              t.Cell().ColumnSpan(n)… }), Element(c => …).
 *   Decoration Padding, PaddingTop/Horizontal/Vertical, Border, BorderTop/Bottom, BorderColor (after
 *              a Border* call), Background, Width, Height, AlignCenter/AlignRight, AlignMiddle,
 *              ShowEntire, RotateRight (twice = 180°), Rotate(degrees, clockwise, about the centre of
 *              its box).
 *   Content    Text(string?) → span; Text(t => { t.Span(s)…; t.CurrentPageNumber(); t.TotalPages();
 *              t.AlignRight(); }); a span chains FontSize, FontColor, LineHeight (factor of the font
 *              size), SemiBold and Bold.
 *              Image(byte[]) (fits the width) with .FitArea(); Svg(markup);
 *              LineHorizontal(thickness).LineColor(hex).
 * Paging: a column breaks between items, a table between rows (its header rows repeat on every
 * page), a text between lines, a row splits all its items at the same height; ShowEntire moves its
 * content whole to the next page. Something that cannot be split and is taller than a whole page
 * is placed at the top of a page anyway and runs past its end.
 * Fonts: QuestPDF.Drawing.FontManager.RegisterFontWithCustomName(family, stream) registers a
 * TrueType file under a family name (its weight is read from the file; call it once per file
 * before generating). A text with a family nobody registered uses the first registered
 * family, else an installed Mincho (IPA Mincho, Yu Mincho). Do not set PDFsharp's
 * GlobalFontSettings.FontResolver elsewhere: the stand-in installs its own.
 */
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>入れ物に要素を置く Fluent 呼び出し。</summary>
public static class ContainerExtensions
{
    private static T Put<T>(this IContainer container, T element) where T : Element =>
        ((ContainerElement)container).Set(element);

    private static IContainer Pad(IContainer container, float left, float top, float right, float bottom) =>
        container.Put(new Padding { Left = left, Top = top, Right = right, Bottom = bottom });

    public static IContainer Padding(this IContainer container, float value) => Pad(container, value, value, value, value);
    public static IContainer PaddingTop(this IContainer container, float value) => Pad(container, 0, value, 0, 0);
    public static IContainer PaddingHorizontal(this IContainer container, float value) => Pad(container, value, 0, value, 0);
    public static IContainer PaddingVertical(this IContainer container, float value) => Pad(container, 0, value, 0, value);

    private static IContainer Edge(IContainer container, float left, float top, float right, float bottom) =>
        container.Put(new Border { Left = left, Top = top, Right = right, Bottom = bottom });

    public static IContainer Border(this IContainer container, float value) => Edge(container, value, value, value, value);
    public static IContainer BorderTop(this IContainer container, float value) => Edge(container, 0, value, 0, 0);
    public static IContainer BorderBottom(this IContainer container, float value) => Edge(container, 0, 0, 0, value);

    /// <summary>直前の Border* の線の色。</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        if (container is Border border)
        {
            border.Color = color;
            return border;
        }

        return container.Put(new Border { Color = color });
    }

    public static IContainer Background(this IContainer container, string color) => container.Put(new Background { Color = color });

    public static IContainer Width(this IContainer container, float value) => container.Put(new Constrained { Width = value });
    public static IContainer Height(this IContainer container, float value) => container.Put(new Constrained { Height = value });

    public static IContainer AlignCenter(this IContainer container) => container.Put(new Alignment { Horizontal = 0.5 });
    public static IContainer AlignRight(this IContainer container) => container.Put(new Alignment { Horizontal = 1 });
    public static IContainer AlignMiddle(this IContainer container) => container.Put(new Alignment { Vertical = 0.5 });

    /// <summary>中身をページ途中で切らない。収まらなければ次ページへ送る。</summary>
    public static IContainer ShowEntire(this IContainer container) => container.Put(new ShowEntire());

    /// <summary>右へ 90 度回す（2 回で 180 度）。</summary>
    public static IContainer RotateRight(this IContainer container)
    {
        if (container is QuarterTurn turn)
        {
            turn.Turns++;
            return turn;
        }

        return container.Put(new QuarterTurn { Turns = 1 });
    }

    /// <summary>箱の中心を軸に時計回りに degrees 度回して描く。</summary>
    public static IContainer Rotate(this IContainer container, float degrees) => container.Put(new Rotate { Degrees = degrees });

    /// <summary>入れ物を別のメソッドに渡して中身を作らせる。</summary>
    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler) =>
        handler(new ColumnDescriptor(container.Put(new Column())));

    public static void Row(this IContainer container, Action<RowDescriptor> handler) =>
        handler(new RowDescriptor(container.Put(new Row())));

    public static void Table(this IContainer container, Action<TableDescriptor> handler) =>
        handler(new TableDescriptor(container.Put(new Table())));

    /// <summary>画像（PNG・JPEG）。既定は幅いっぱい。</summary>
    public static ImageDescriptor Image(this IContainer container, byte[] imageData) =>
        new(container.Put(new ImageElement(imageData)));

    /// <summary>SVG の文字列を図として描く（幅いっぱい、縦横比を保つ）。</summary>
    public static void Svg(this IContainer container, string svgMarkup) => container.Put(new SvgElement(svgMarkup));

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness) =>
        new(container.Put(new Line { Thickness = thickness }));

    /// <summary>1 つのスタイルの文字列。null は空の文字列として扱う。</summary>
    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var span = new TextBlock.Span { Text = text ?? "" };
        container.Put(new TextBlock { Spans = [span] });
        return new TextSpanDescriptor(span);
    }

    /// <summary>スタイル違いの文字列やページ番号を並べた段落。</summary>
    public static void Text(this IContainer container, Action<TextDescriptor> content) =>
        content(new TextDescriptor(container.Put(new TextBlock())));

    /// <summary>表のセルが横にまたぐ列数。</summary>
    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, int columns)
    {
        ((Table.Cell)cell).Span = columns;
        return cell;
    }
}
