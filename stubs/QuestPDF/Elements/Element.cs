// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * The element tree the fluent calls build, and its layout. Each element measures itself for an
 * available width (and the height left on the page), splits itself into the part that fits and
 * the part that moves to the next page, and draws itself into the box its parent gives it; the box
 * may be larger than the measured size (table cells and row items stretch to the row's height).
 * Decorators that wrap one child live here; lists, tables, text, images and SVG have files of
 * their own.
 */
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>描画中のページ：PDFsharp の描画先とページ番号。</summary>
internal sealed record PageContext(XGraphics Graphics, int PageNumber, int TotalPages);

/// <summary>要素ツリーの節。</summary>
internal abstract class Element
{
    /// <summary>Slack that keeps rounding from pushing an element that exactly fits onto the next page.</summary>
    public const double Epsilon = 0.01;

    /// <summary>幅 width・残り高さ height のときに要る大きさ。height は無限大のこともある。</summary>
    public abstract XSize Measure(double width, double height);

    /// <summary>box へ描く。</summary>
    public abstract void Draw(PageContext page, XRect box);

    /// <summary>
    /// 残り高さ height に収まる前半と次ページへ送る後半に分ける。収まれば (this, null)、何も置けなければ (null, this)。
    /// top はページ先頭で、収まらなくても何かを置かねばならないことを示す。既定は分割しない要素。
    /// </summary>
    public virtual (Element? Head, Element? Tail) Split(double width, double height, bool top) =>
        top || Measure(width, height).Height <= height + Epsilon ? (this, null) : (null, this);

    /// <summary>外側の既定の文字スタイルを子へ伝える。</summary>
    public virtual void ApplyDefaultStyle(TextStyle style)
    {
    }
}

/// <summary>中身のない要素（大きさ 0）。</summary>
internal sealed class Empty : Element
{
    public static readonly Empty Instance = new();

    public override XSize Measure(double width, double height) => new(0, 0);

    public override void Draw(PageContext page, XRect box)
    {
    }
}

/// <summary>子を 1 つ持つ要素。そのままでは子をそのまま通す入れ物になる。</summary>
internal class ContainerElement : Element, IContainer
{
    public Element Child { get; set; } = Empty.Instance;

    /// <summary>子へ渡す広さ。</summary>
    protected virtual XSize Inner(double width, double height) => new(width, height);

    /// <summary>子の大きさから自分の大きさを出す。</summary>
    protected virtual XSize Outer(XSize child, double width, double height) => child;

    /// <summary>子を描く箱。</summary>
    protected virtual XRect ChildBox(XRect box) => box;

    public override XSize Measure(double width, double height)
    {
        var inner = Inner(width, height);
        return Outer(Child.Measure(inner.Width, inner.Height), width, height);
    }

    public override void Draw(PageContext page, XRect box) => Child.Draw(page, ChildBox(box));

    /// <summary>Both parts keep this decoration (padding, border, background...) around their share of the child.</summary>
    public override (Element? Head, Element? Tail) Split(double width, double height, bool top)
    {
        var inner = Inner(width, height);
        var (head, tail) = Child.Split(inner.Width, inner.Height, top);
        if (head is null)
        {
            return (null, this);
        }

        return tail is null ? (this, null) : (WithChild(head), WithChild(tail));
    }

    public override void ApplyDefaultStyle(TextStyle style) => Child.ApplyDefaultStyle(style);

    /// <summary>同じ飾りで子だけ替えた複製。</summary>
    public ContainerElement WithChild(Element child)
    {
        var copy = (ContainerElement)MemberwiseClone();
        copy.Child = child;
        return copy;
    }

    /// <summary>子として element を置き、それを返す（Fluent の連鎖の一歩）。</summary>
    public T Set<T>(T element) where T : Element
    {
        Child = element;
        return element;
    }
}

/// <summary>余白。</summary>
internal sealed class Padding : ContainerElement
{
    public double Left, Top, Right, Bottom;

    protected override XSize Inner(double width, double height) =>
        new(Math.Max(0, width - Left - Right), Math.Max(0, height - Top - Bottom));

    protected override XSize Outer(XSize child, double width, double height) =>
        new(child.Width + Left + Right, child.Height + Top + Bottom);

    protected override XRect ChildBox(XRect box) =>
        new(box.X + Left, box.Y + Top, Math.Max(0, box.Width - Left - Right), Math.Max(0, box.Height - Top - Bottom));
}

/// <summary>背景色。</summary>
internal sealed class Background : ContainerElement
{
    public string Color = "#FFFFFF";

    public override void Draw(PageContext page, XRect box)
    {
        page.Graphics.DrawRectangle(Colors.Brush(Color), box);
        base.Draw(page, box);
    }
}

/// <summary>枠線（辺ごとの太さと色）。線は箱の内側の縁に描き、場所を取らない。</summary>
internal sealed class Border : ContainerElement
{
    public double Left, Top, Right, Bottom;
    public string Color = "#000000";

    public override void Draw(PageContext page, XRect box)
    {
        base.Draw(page, box);
        var g = page.Graphics;
        var brush = Colors.Brush(Color);
        if (Top > 0) g.DrawRectangle(brush, box.X, box.Y, box.Width, Top);
        if (Bottom > 0) g.DrawRectangle(brush, box.X, box.Bottom - Bottom, box.Width, Bottom);
        if (Left > 0) g.DrawRectangle(brush, box.X, box.Y, Left, box.Height);
        if (Right > 0) g.DrawRectangle(brush, box.Right - Right, box.Y, Right, box.Height);
    }
}

/// <summary>幅・高さの固定。</summary>
internal sealed class Constrained : ContainerElement
{
    public double? Width, Height;

    protected override XSize Inner(double width, double height) =>
        new(Math.Min(Width ?? width, width), Height ?? height);

    protected override XSize Outer(XSize child, double width, double height) =>
        new(Width is { } w ? Math.Min(w, width) : child.Width, Height ?? child.Height);

    protected override XRect ChildBox(XRect box) =>
        new(box.X, box.Y, Width is { } w ? Math.Min(w, box.Width) : box.Width, Height ?? box.Height);

    /// <summary>A fixed height is never split; a box with only a width splits like its child.</summary>
    public override (Element? Head, Element? Tail) Split(double width, double height, bool top) =>
        Height is null ? base.Split(width, height, top)
            : top || Height <= height + Epsilon ? (this, null) : (null, this);
}

/// <summary>子を自分の大きさのまま、箱の中で左右・上下に寄せる。</summary>
internal sealed class Alignment : ContainerElement
{
    /// <summary>0 = 左（上）、0.5 = 中央、1 = 右（下）。null はその向きに伸ばす。</summary>
    public double? Horizontal, Vertical;

    protected override XRect ChildBox(XRect box)
    {
        var size = Child.Measure(box.Width, box.Height);
        var w = Horizontal is null ? box.Width : Math.Min(size.Width, box.Width);
        var h = Vertical is null ? box.Height : Math.Min(size.Height, box.Height);
        return new XRect(box.X + (box.Width - w) * (Horizontal ?? 0), box.Y + (box.Height - h) * (Vertical ?? 0), w, h);
    }
}

/// <summary>ページ途中で切らず、収まらなければ丸ごと次ページへ送る。</summary>
internal sealed class ShowEntire : ContainerElement
{
    /// <summary>Only content taller than a whole page is split, at the top of a page, as its child would be.</summary>
    public override (Element? Head, Element? Tail) Split(double width, double height, bool top)
    {
        if (Measure(width, height).Height <= height + Epsilon)
        {
            return (this, null);
        }

        return top ? Child.Split(width, height, true) : (null, this);
    }
}

/// <summary>90 度単位の回転（RotateRight 2 回で 180 度）。</summary>
internal sealed class QuarterTurn : ContainerElement
{
    public int Turns;

    private bool Sideways => Turns % 2 == 1;

    protected override XSize Inner(double width, double height) =>
        Sideways ? new XSize(double.IsFinite(height) ? height : width, width) : new XSize(width, height);

    protected override XSize Outer(XSize child, double width, double height) =>
        Sideways ? new XSize(child.Height, child.Width) : child;

    public override (Element? Head, Element? Tail) Split(double width, double height, bool top) =>
        top || Measure(width, height).Height <= height + Epsilon ? (this, null) : (null, this);

    public override void Draw(PageContext page, XRect box)
    {
        var g = page.Graphics;
        var state = g.Save();
        g.TranslateTransform(box.X + box.Width / 2, box.Y + box.Height / 2);
        g.RotateTransform(90 * (Turns % 4));
        var (w, h) = Sideways ? (box.Height, box.Width) : (box.Width, box.Height);
        Child.Draw(page, new XRect(-w / 2, -h / 2, w, h));
        g.Restore(state);
    }
}

/// <summary>任意角度の回転。大きさは回転前のまま、箱の中心を軸に描く（透かし向け）。</summary>
internal sealed class Rotate : ContainerElement
{
    public double Degrees;

    public override void Draw(PageContext page, XRect box)
    {
        var g = page.Graphics;
        var state = g.Save();
        g.RotateAtTransform(Degrees, new XPoint(box.X + box.Width / 2, box.Y + box.Height / 2));
        base.Draw(page, box);
        g.Restore(state);
    }
}

/// <summary>横線。</summary>
internal sealed class Line : Element
{
    public double Thickness;
    public string Color = "#000000";

    public override XSize Measure(double width, double height) => new(width, Thickness);

    public override void Draw(PageContext page, XRect box) =>
        page.Graphics.DrawRectangle(Colors.Brush(Color), box.X, box.Y, box.Width, Thickness);
}

/// <summary>"#RRGGBB" / "#AARRGGBB" / "#RGB" の色。</summary>
internal static class Colors
{
    public static XColor Parse(string hex)
    {
        var s = hex.Trim().TrimStart('#');
        if (s.Length == 3)
        {
            s = string.Concat(s.Select(c => $"{c}{c}"));
        }

        var v = Convert.ToUInt32(s, 16);
        return s.Length == 8
            ? XColor.FromArgb((int)(v >> 24), (int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255)
            : XColor.FromArgb((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
    }

    public static XBrush Brush(string hex) => new XSolidBrush(Parse(hex));
}
