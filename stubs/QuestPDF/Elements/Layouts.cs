// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * The three list-like elements. A column stacks items and breaks between them (an item that does
 * not fit is split or moved to the next page). A row puts items side by side: constant widths,
 * and equal shares of what is left for the relative items; every item is drawn at the row's full
 * height. A table fills its cells left to right into rows by column span, breaks
 * between rows and repeats its header rows at the top of every page it continues onto.
 */
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>縦に並べる。</summary>
internal sealed class Column : Element
{
    public List<Element> Items { get; init; } = [];

    public override XSize Measure(double width, double height)
    {
        double used = 0, widest = 0;
        foreach (var item in Items)
        {
            var size = item.Measure(width, Math.Max(0, height - used));
            used += size.Height;
            widest = Math.Max(widest, size.Width);
        }

        return new XSize(widest, used);
    }

    public override (Element? Head, Element? Tail) Split(double width, double height, bool top)
    {
        double used = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var rest = Math.Max(0, height - used);
            var size = Items[i].Measure(width, rest);
            if (size.Height <= rest + Epsilon)
            {
                used += size.Height;
                continue;
            }

            // Only an item with nothing above it at the top of a page must be placed even when it
            // does not fit.
            var (head, tail) = Items[i].Split(width, rest, top && used <= Epsilon);
            var headItems = Items.Take(i).ToList();
            if (head is not null)
            {
                headItems.Add(head);
            }

            if (headItems.Count == 0)
            {
                return (null, this);
            }

            var tailItems = Items.Skip(i + 1).ToList();
            if (tail is not null)
            {
                tailItems.Insert(0, tail);
            }

            return (new Column { Items = headItems }, tailItems.Count == 0 ? null : new Column { Items = tailItems });
        }

        return (this, null);
    }

    public override void Draw(PageContext page, XRect box)
    {
        var y = box.Y;
        foreach (var item in Items)
        {
            var size = item.Measure(box.Width, Math.Max(0, box.Bottom - y));
            item.Draw(page, new XRect(box.X, y, box.Width, size.Height));
            y += size.Height;
        }
    }

    public override void ApplyDefaultStyle(TextStyle style) => Items.ForEach(i => i.ApplyDefaultStyle(style));
}

/// <summary>横に並べる。</summary>
internal sealed class Row : Element
{
    /// <summary>行の 1 項目：固定幅（Constant）か、残りの幅の等分（null）。</summary>
    public sealed class Item : ContainerElement
    {
        public double? Constant;
    }

    public List<Item> Items { get; init; } = [];

    private double[] Widths(double width)
    {
        var widths = Items.Select(i => i.Constant ?? 0).ToArray();
        var relative = Items.Count(i => i.Constant is null);
        var rest = Math.Max(0, width - widths.Sum());
        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i].Constant is null)
            {
                widths[i] = rest / relative;
            }
        }

        return widths;
    }

    public override XSize Measure(double width, double height)
    {
        var widths = Widths(width);
        var tallest = Items.Select((item, i) => item.Measure(widths[i], height).Height).DefaultIfEmpty(0).Max();
        return new XSize(widths.Sum(), tallest);
    }

    /// <summary>All items split at the same height; an item that cannot start here moves the whole row.</summary>
    public override (Element? Head, Element? Tail) Split(double width, double height, bool top)
    {
        if (Measure(width, height).Height <= height + Epsilon)
        {
            return (this, null);
        }

        var widths = Widths(width);
        var heads = new List<Item>();
        var tails = new List<Item>();
        for (var i = 0; i < Items.Count; i++)
        {
            var (head, tail) = Items[i].Child.Split(widths[i], height, top);
            if (head is null)
            {
                return (null, this);
            }

            heads.Add((Item)Items[i].WithChild(head));
            tails.Add((Item)Items[i].WithChild(tail ?? Empty.Instance));
        }

        return (new Row { Items = heads }, new Row { Items = tails });
    }

    public override void Draw(PageContext page, XRect box)
    {
        var widths = Widths(box.Width);
        var x = box.X;
        for (var i = 0; i < Items.Count; i++)
        {
            Items[i].Draw(page, new XRect(x, box.Y, widths[i], box.Height));
            x += widths[i];
        }
    }

    public override void ApplyDefaultStyle(TextStyle style) => Items.ForEach(i => i.ApplyDefaultStyle(style));
}

/// <summary>表。</summary>
internal sealed class Table : Element
{
    /// <summary>表のセル。Column は行の中の開始列。</summary>
    public sealed class Cell : ContainerElement, ITableCellContainer
    {
        public int Span = 1;
        public int Column;
    }

    public List<(double? Constant, double Relative)> Columns { get; init; } = [];
    public List<Cell> HeaderCells { get; } = [];
    public List<Cell> Cells { get; } = [];

    private List<List<Cell>>? _headerRows;
    private List<List<Cell>>? _rows;

    private List<List<Cell>> HeaderRows => _headerRows ??= PlaceCells(HeaderCells);
    private List<List<Cell>> Rows => _rows ??= PlaceCells(Cells);

    /// <summary>Cells fill a row left to right; one whose span does not fit in the rest of the row starts the next row.</summary>
    private List<List<Cell>> PlaceCells(List<Cell> cells)
    {
        var rows = new List<List<Cell>>();
        var row = new List<Cell>();
        var column = 0;
        foreach (var cell in cells)
        {
            cell.Span = Math.Clamp(cell.Span, 1, Math.Max(1, Columns.Count));
            if (column + cell.Span > Columns.Count && row.Count > 0)
            {
                rows.Add(row);
                row = [];
                column = 0;
            }

            cell.Column = column;
            column += cell.Span;
            row.Add(cell);
        }

        if (row.Count > 0)
        {
            rows.Add(row);
        }

        return rows;
    }

    private double[] Widths(double width)
    {
        var weight = Columns.Sum(c => c.Constant is null ? c.Relative : 0);
        var rest = Math.Max(0, width - Columns.Sum(c => c.Constant ?? 0));
        return Columns.Select(c => c.Constant ?? (weight > 0 ? rest * c.Relative / weight : 0)).ToArray();
    }

    private static double CellWidth(Cell cell, double[] widths) => widths.Skip(cell.Column).Take(cell.Span).Sum();

    private static double RowHeight(List<Cell> row, double[] widths) =>
        row.Select(c => c.Measure(CellWidth(c, widths), double.PositiveInfinity).Height).DefaultIfEmpty(0).Max();

    public override XSize Measure(double width, double height)
    {
        var widths = Widths(width);
        return new XSize(width, HeaderRows.Concat(Rows).Sum(r => RowHeight(r, widths)));
    }

    /// <summary>Breaks between rows; only a first row at the top of a page that is taller than the page is cut through.</summary>
    public override (Element? Head, Element? Tail) Split(double width, double height, bool top)
    {
        var widths = Widths(width);
        var used = HeaderRows.Sum(r => RowHeight(r, widths));
        for (var r = 0; r < Rows.Count; r++)
        {
            var rowHeight = RowHeight(Rows[r], widths);
            if (used + rowHeight <= height + Epsilon)
            {
                used += rowHeight;
                continue;
            }

            var headRows = Rows.Take(r).ToList();
            var tailRows = Rows.Skip(r).ToList();
            if (r == 0)
            {
                if (!top)
                {
                    return (null, this);
                }

                var cut = Rows[0].Select(c => (c, Parts: c.Child.Split(CellWidth(c, widths), Math.Max(0, height - used), true))).ToList();
                headRows = [cut.Select(x => (Cell)x.c.WithChild(x.Parts.Head ?? Empty.Instance)).ToList()];
                tailRows[0] = cut.Select(x => (Cell)x.c.WithChild(x.Parts.Tail ?? Empty.Instance)).ToList();
            }

            return (Fragment(headRows), Fragment(tailRows));
        }

        return (this, null);
    }

    private Table Fragment(List<List<Cell>> rows) => new() { Columns = Columns, _headerRows = HeaderRows, _rows = rows };

    public override void Draw(PageContext page, XRect box)
    {
        var widths = Widths(box.Width);
        var y = box.Y;
        foreach (var row in HeaderRows.Concat(Rows))
        {
            var rowHeight = RowHeight(row, widths);
            foreach (var cell in row)
            {
                cell.Draw(page, new XRect(box.X + widths.Take(cell.Column).Sum(), y, CellWidth(cell, widths), rowHeight));
            }

            y += rowHeight;
        }
    }

    public override void ApplyDefaultStyle(TextStyle style)
    {
        foreach (var cell in HeaderCells.Concat(Cells))
        {
            cell.ApplyDefaultStyle(style);
        }
    }
}
