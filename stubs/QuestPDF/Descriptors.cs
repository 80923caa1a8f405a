// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * The descriptors handed to the callers' lambdas: column, row, table, text, image, line and page.
 * Each one only records what the caller asks for into the element it wraps.
 */
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>縦に並べる項目を足す。</summary>
public sealed class ColumnDescriptor
{
    private readonly Column _column;

    internal ColumnDescriptor(Column column) => _column = column;

    /// <summary>次の項目の入れ物。</summary>
    public IContainer Item()
    {
        var item = new ContainerElement();
        _column.Items.Add(item);
        return item;
    }
}

/// <summary>横に並べる項目を足す。</summary>
public sealed class RowDescriptor
{
    private readonly Row _row;

    internal RowDescriptor(Row row) => _row = row;

    /// <summary>
    /// ConstantItem and RelativeItem both add their item through here; RelativeItem takes no size
    /// argument in this stub, unlike QuestPDF's RelativeItem(size), where each relative item's
    /// share of the leftover width is weighted by its size.
    /// </summary>
    private IContainer Add(Row.Item item)
    {
        _row.Items.Add(item);
        return item;
    }

    /// <summary>幅 width の項目。</summary>
    public IContainer ConstantItem(float width) => Add(new Row.Item { Constant = width });

    /// <summary>固定幅を引いた残りを、ほかの RelativeItem と等分する項目。</summary>
    public IContainer RelativeItem() => Add(new Row.Item());
}

/// <summary>表の列とセルを足す。</summary>
public sealed class TableDescriptor
{
    private readonly Table _table;

    internal TableDescriptor(Table table) => _table = table;

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(_table));

    /// <summary>次のセル（左から右へ、行が埋まれば次の行へ）。</summary>
    public ITableCellContainer Cell() => new TableCellDescriptor(_table.Cells).Cell();

    /// <summary>見出し行のセル。表が続くページごとに上に繰り返す。</summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(_table.HeaderCells));
}

/// <summary>表の列の幅。</summary>
public sealed class TableColumnsDefinitionDescriptor
{
    private readonly Table _table;

    internal TableColumnsDefinitionDescriptor(Table table) => _table = table;

    /// <summary>幅 width の列。</summary>
    public void ConstantColumn(float width) => _table.Columns.Add((width, 0));

    /// <summary>固定列の残りを size の比で分ける列。</summary>
    public void RelativeColumn(float size = 1) => _table.Columns.Add((null, size));
}

/// <summary>見出し行のセルを足す。</summary>
public sealed class TableCellDescriptor
{
    private readonly List<Table.Cell> _cells;

    internal TableCellDescriptor(List<Table.Cell> cells) => _cells = cells;

    public ITableCellContainer Cell()
    {
        var cell = new Table.Cell();
        _cells.Add(cell);
        return cell;
    }
}

/// <summary>段落に文字列やページ番号を足す。</summary>
public sealed class TextDescriptor
{
    private readonly TextBlock _block;

    internal TextDescriptor(TextBlock block) => _block = block;

    private TextSpanDescriptor Add(TextBlock.Span span)
    {
        _block.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }

    /// <summary>文字列。null は空の文字列として扱う。</summary>
    public TextSpanDescriptor Span(string? text) => Add(new TextBlock.Span { Text = text ?? "" });

    /// <summary>そのページの番号（1 から）。</summary>
    public TextSpanDescriptor CurrentPageNumber() => Add(new TextBlock.Span { Kind = TextBlock.SpanKind.PageNumber });

    /// <summary>文書の総ページ数。</summary>
    public TextSpanDescriptor TotalPages() => Add(new TextBlock.Span { Kind = TextBlock.SpanKind.TotalPages });

    /// <summary>段落を右寄せにする。</summary>
    public void AlignRight() => _block.Align = 1;
}

/// <summary>文字列 1 つ分の体裁。どの順に連ねてもよい。</summary>
public sealed class TextSpanDescriptor
{
    private readonly TextBlock.Span _span;

    internal TextSpanDescriptor(TextBlock.Span span) => _span = span;

    private TextSpanDescriptor With(Func<TextStyle, TextStyle> change)
    {
        _span.Style = change(_span.Style);
        return this;
    }

    public TextSpanDescriptor FontSize(float size) => With(s => s.FontSize(size));
    public TextSpanDescriptor FontColor(string color) => With(s => s.FontColor(color));
    /// <summary>行の高さ（文字サイズの倍率）。</summary>
    public TextSpanDescriptor LineHeight(float factor) => With(s => s with { LineHeightFactor = factor });
    public TextSpanDescriptor SemiBold() => With(s => s with { Weight = 600 });
    public TextSpanDescriptor Bold() => With(s => s with { Weight = 700 });
}

/// <summary>画像の収め方。</summary>
public sealed class ImageDescriptor
{
    private readonly ImageElement _image;

    internal ImageDescriptor(ImageElement image) => _image = image;

    /// <summary>縦横比を保って、幅と高さの両方に収める。</summary>
    public ImageDescriptor FitArea()
    {
        _image.FitArea = true;
        return this;
    }
}

/// <summary>横線の色。</summary>
public sealed class LineDescriptor
{
    private readonly Line _line;

    internal LineDescriptor(Line line) => _line = line;

    public LineDescriptor LineColor(string color)
    {
        _line.Color = color;
        return this;
    }
}

/// <summary>1 つのページ記述：用紙・余白・既定の文字・各層の中身。中身は何ページにも流れる。</summary>
public sealed class PageDescriptor
{
    internal float PageWidth { get; private set; } = PageSizes.A4.Width;
    internal float PageHeight { get; private set; } = PageSizes.A4.Height;
    internal float MarginLeftValue, MarginTopValue, MarginRightValue, MarginBottomValue;
    internal string? Color;
    internal TextStyle TextStyle { get; private set; } = TextStyle.Default;
    internal ContainerElement ContentSlot { get; } = new();
    internal ContainerElement FooterSlot { get; } = new();
    internal ContainerElement ForegroundSlot { get; } = new();

    public void Size(PageSize size)
    {
        PageWidth = size.Width;
        PageHeight = size.Height;
    }

    public void MarginHorizontal(float value) => MarginLeftValue = MarginRightValue = value;
    public void MarginTop(float value) => MarginTopValue = value;
    public void MarginBottom(float value) => MarginBottomValue = value;

    /// <summary>用紙の地の色。</summary>
    public void PageColor(string color) => Color = color;

    /// <summary>このページ記述の中の文字の既定。</summary>
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => TextStyle = handler(TextStyle);

    /// <summary>足の上を流れる本文。</summary>
    public IContainer Content() => ContentSlot;

    /// <summary>各ページの下端（余白の内側）。</summary>
    public IContainer Footer() => FooterSlot;

    /// <summary>各ページの全面（余白を含む）、本文の上に描く層（透かしなど）。</summary>
    public IContainer Foreground() => ForegroundSlot;
}

/// <summary>Document.Create に渡す入れ物。</summary>
internal sealed class DocumentContainer : IDocumentContainer
{
    public List<PageDescriptor> Pages { get; } = [];
}

/// <summary>文書にページ記述を足す。</summary>
public static class DocumentContainerExtensions
{
    public static void Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((DocumentContainer)container).Pages.Add(page);
    }
}
