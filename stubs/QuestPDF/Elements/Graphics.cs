// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * Pictures: a raster image scaled into its box with its aspect kept, and SVG markup drawn as
 * vectors. The SVG drawer knows the few elements and attributes the program's charts use: the
 * root viewBox, rect (rx/ry), line, circle and text, with fill, stroke, stroke-width, font-size,
 * font-weight, font-family and text-anchor, inherited from enclosing elements.
 */
using System.Globalization;
using System.Xml.Linq;
using PdfSharp.Drawing;
using QuestPDF.Drawing;

namespace QuestPDF.Elements;

/// <summary>画像（PNG・JPEG など）。</summary>
internal sealed class ImageElement : Element
{
    private readonly byte[] _bytes;
    private XImage? _image;

    /// <summary>true なら幅と残り高さの両方に収める。false なら幅に合わせる。</summary>
    public bool FitArea;

    public ImageElement(byte[] bytes) => _bytes = bytes;

    private XImage Image => _image ??= XImage.FromStream(new MemoryStream(_bytes));

    private XSize Fit(double width, double height)
    {
        var aspect = Image.PixelHeight / (double)Math.Max(1, Image.PixelWidth);
        var w = width;
        if (FitArea && double.IsFinite(height) && w * aspect > height)
        {
            w = Math.Max(0, height) / aspect;
        }

        return new XSize(w, w * aspect);
    }

    public override XSize Measure(double width, double height) => Fit(width, height);

    public override void Draw(PageContext page, XRect box)
    {
        var size = Fit(box.Width, box.Height);
        page.Graphics.DrawImage(Image, box.X + (box.Width - size.Width) / 2, box.Y + (box.Height - size.Height) / 2, size.Width, size.Height);
    }
}

/// <summary>SVG の図。幅いっぱいに、縦横比を保って描く。</summary>
internal sealed class SvgElement : Element
{
    private static readonly string[] Inherited = ["fill", "stroke", "stroke-width", "font-size", "font-weight", "font-family", "text-anchor"];

    private readonly XElement _root;
    private readonly double _x, _y, _w, _h;

    public SvgElement(string markup)
    {
        _root = XDocument.Parse(markup).Root ?? throw new ArgumentException("Empty SVG markup.", nameof(markup));
        var box = ((string?)_root.Attribute("viewBox"))?.Split([' ', ','], StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
        (_x, _y, _w, _h) = box is { Length: 4 }
            ? (box[0], box[1], box[2], box[3])
            : (0, 0, Number((string?)_root.Attribute("width") ?? "300"), Number((string?)_root.Attribute("height") ?? "150"));
    }

    private static double Number(string s) =>
        double.Parse(new string(s.Trim().TakeWhile(c => char.IsDigit(c) || c is '.' or '-' or '+' or 'e' or 'E').ToArray()), CultureInfo.InvariantCulture);

    public override XSize Measure(double width, double height) => new(width, _w > 0 ? width * _h / _w : 0);

    public override void Draw(PageContext page, XRect box)
    {
        if (_w <= 0 || _h <= 0)
        {
            return;
        }

        var scale = Math.Min(box.Width / _w, box.Height / _h);
        var g = page.Graphics;
        var state = g.Save();
        g.TranslateTransform(box.X + (box.Width - _w * scale) / 2, box.Y);
        g.ScaleTransform(scale);
        g.TranslateTransform(-_x, -_y);
        DrawChildren(g, _root, Attributes(_root, new Dictionary<string, string>()));
        g.Restore(state);
    }

    /// <summary>The element's own presentation attributes over those it inherits.</summary>
    private static Dictionary<string, string> Attributes(XElement e, Dictionary<string, string> inherited)
    {
        var result = new Dictionary<string, string>(inherited);
        foreach (var name in Inherited)
        {
            if ((string?)e.Attribute(name) is { } value)
            {
                result[name] = value;
            }
        }

        return result;
    }

    private static void DrawChildren(XGraphics g, XElement parent, Dictionary<string, string> inherited)
    {
        foreach (var e in parent.Elements())
        {
            var attributes = Attributes(e, inherited);
            double At(string name) => (string?)e.Attribute(name) is { } v ? Number(v) : 0;
            // This stub ignores opacity, fill-opacity and stroke-opacity, so paints are always
            // fully opaque. A named colour other than white or black reaches Colors.Parse and
            // throws. The real renderer supports both.
            var fill = Paint(attributes.GetValueOrDefault("fill", "#000000"));
            var stroke = Paint(attributes.GetValueOrDefault("stroke", "none"));
            var pen = stroke is { } s ? new XPen(s, attributes.TryGetValue("stroke-width", out var sw) ? Number(sw) : 1) : null;
            XBrush? brush = fill is { } f ? new XSolidBrush(f) : null;
            switch (e.Name.LocalName)
            {
                case "g":
                    // In this stub a transform attribute on a group or shape is never read, so
                    // transformed content is drawn at its untransformed coordinates; QuestPDF
                    // renders SVG with Skia's SVG module, which applies transform.
                    DrawChildren(g, e, attributes);
                    break;
                case "rect":
                    var (rx, ry) = (At("rx"), At("ry"));
                    (rx, ry) = (rx > 0 ? rx : ry, ry > 0 ? ry : rx);
                    if (pen is null && brush is null) break;
                    if (rx > 0)
                        g.DrawRoundedRectangle(pen, brush, At("x"), At("y"), At("width"), At("height"), rx * 2, ry * 2);
                    else
                        g.DrawRectangle(pen, brush, At("x"), At("y"), At("width"), At("height"));
                    break;
                case "circle":
                    var r = At("r");
                    if (pen is null && brush is null) break;
                    g.DrawEllipse(pen, brush, At("cx") - r, At("cy") - r, r * 2, r * 2);
                    break;
                case "line":
                    if (pen is not null) g.DrawLine(pen, At("x1"), At("y1"), At("x2"), At("y2"));
                    break;
                case "text":
                    if (brush is null || string.IsNullOrEmpty(e.Value)) break;
                    var weight = attributes.GetValueOrDefault("font-weight", "normal") switch
                    {
                        "bold" or "bolder" => 700,
                        var w when int.TryParse(w, out var n) => n,
                        _ => 400,
                    };
                    var family = attributes.GetValueOrDefault("font-family")?.Split(',')[0].Trim().Trim('\'', '"');
                    var font = FontManager.GetFont(family, attributes.TryGetValue("font-size", out var fs) ? Number(fs) : 16, weight);
                    var format = attributes.GetValueOrDefault("text-anchor") switch
                    {
                        "middle" => XStringFormats.BaseLineCenter,
                        "end" => XStringFormats.BaseLineRight,
                        _ => XStringFormats.BaseLineLeft,
                    };
                    g.DrawString(e.Value, font, brush, At("x"), At("y"), format);
                    break;
            }
        }
    }

    /// <summary>"none" gives no paint; otherwise a hex colour (named colours other than white and black are not used).</summary>
    private static XColor? Paint(string value) => value.Trim() switch
    {
        "none" or "transparent" => null,
        "white" => XColors.White,
        "black" => XColors.Black,
        var hex => Colors.Parse(hex),
    };
}
