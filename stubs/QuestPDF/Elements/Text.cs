// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * A paragraph of styled spans, wrapped into lines by a small Japanese line breaker: a line may
 * break between any two CJK characters, at spaces, and before a '\n' (which always breaks); runs of
 * Latin letters and digits stay together while they fit a line; characters that may not start a
 * line (、。」ー small kana and the like) stay with the one before them, and opening brackets stay
 * with the one after. A paragraph splits between lines at a page break. Page-number spans are
 * measured with a placeholder and filled in when the page is drawn.
 */
using System.Globalization;
using PdfSharp.Drawing;
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>文字の段落。</summary>
internal sealed class TextBlock : Element
{
    public enum SpanKind { Text, PageNumber, TotalPages }

    /// <summary>同じスタイルの文字列（またはページ番号）。</summary>
    public sealed class Span
    {
        public string Text = "";
        public SpanKind Kind;
        public TextStyle Style = TextStyle.Default;
    }

    /// <summary>1 つのスタイルを PDFsharp の描画に必要な形にしたもの。</summary>
    private sealed record Run(XFont Font, XBrush Brush, double LineBox, double Ascent, double Descent);

    private sealed record Piece(string Text, Run Run, double Width);

    private sealed record Line(List<Piece> Pieces, double Width, double Height, double Baseline);

    private const string NoLineStart = "、。，．,.・：；:;？！?!）)」』】〕〉》］]｝}〙〗〟’”ー〜～…‥ゝゞヽヾ々〻ぁぃぅぇぉっゃゅょゎゕゖァィゥェォッャュョヮヵヶㇰㇱㇲㇳㇴㇵㇶㇷㇸㇹㇺㇻㇼㇽㇾㇿ゛゜";
    private const string NoLineEnd = "（(「『【〔〈《［[｛{〘〖〝‘“";

    [ThreadStatic] private static XGraphics? _measure;
    [ThreadStatic] private static Dictionary<(XFont, string), double>? _widths;

    public List<Span> Spans { get; init; } = [];
    /// <summary>0 = 左寄せ、1 = 右寄せ。</summary>
    public double Align;

    private TextStyle _inherited = TextStyle.Default;
    private int _skip;
    private int? _take;
    private readonly Dictionary<double, List<Line>> _lines = [];

    public override void ApplyDefaultStyle(TextStyle style) => _inherited = style;

    public override XSize Measure(double width, double height)
    {
        var lines = Visible(width, null);
        return new XSize(lines.Select(l => l.Width).DefaultIfEmpty(0).Max(), lines.Sum(l => l.Height));
    }

    public override (Element? Head, Element? Tail) Split(double width, double height, bool top)
    {
        var lines = Visible(width, null);
        double used = 0;
        var fit = 0;
        while (fit < lines.Count && used + lines[fit].Height <= height + Epsilon)
        {
            used += lines[fit++].Height;
        }

        if (fit == lines.Count)
        {
            return (this, null);
        }

        if (fit == 0 && !top)
        {
            return (null, this);
        }

        // When even the first line of this fragment does not fit at the top of a page, this stub
        // still places one line there and lets it run past the page's end, whereas QuestPDF throws
        // a DocumentLayoutException for content that can never fit.
        fit = Math.Max(fit, 1);
        var head = (TextBlock)MemberwiseClone();
        head._take = fit;
        var tail = (TextBlock)MemberwiseClone();
        tail._skip = _skip + fit;
        tail._take = _take - fit;
        return (head, tail);
    }

    public override void Draw(PageContext page, XRect box)
    {
        var g = page.Graphics;
        var y = box.Y;
        foreach (var line in Visible(box.Width, page))
        {
            var x = box.X + Math.Max(0, box.Width - line.Width) * Align;
            foreach (var piece in line.Pieces)
            {
                g.DrawString(piece.Text, piece.Run.Font, piece.Run.Brush, x, y + line.Baseline, XStringFormats.BaseLineLeft);
                x += piece.Width;
            }

            y += line.Height;
        }
    }

    /// <summary>この断片（ページをまたいだ段落の一部）に当たる行。</summary>
    private List<Line> Visible(double width, PageContext? page)
    {
        var all = Lines(width, page);
        return all.Skip(_skip).Take(_take ?? int.MaxValue).ToList();
    }

    private List<Line> Lines(double width, PageContext? page)
    {
        var numbered = Spans.Any(s => s.Kind != SpanKind.Text);
        if (!numbered || page is null)
        {
            if (!_lines.TryGetValue(width, out var cached))
            {
                cached = Wrap(width, null);
                _lines[width] = cached;
            }

            return cached;
        }

        return Wrap(width, page);
    }

    private Run Resolve(TextStyle style)
    {
        var s = style.Over(_inherited);
        var size = s.Size ?? 12;
        var font = FontManager.GetFont(s.Family, size, s.Weight ?? 400);
        var em = font.Metrics.UnitsPerEm;
        var ascent = font.Metrics.Ascent * size / em;
        var descent = Math.Abs(font.Metrics.Descent) * size / em;
        var box = s.LineHeightFactor is { } f ? f * size : font.GetHeight();
        return new Run(font, Colors.Brush(s.Color ?? "#000000"), box, ascent, descent);
    }

    /// <summary>Splits text into characters, keeping surrogate pairs and combining marks whole.</summary>
    private static IEnumerable<string> Units(string text)
    {
        var e = StringInfo.GetTextElementEnumerator(text);
        while (e.MoveNext())
        {
            yield return e.GetTextElement();
        }
    }

    private static double Width(Run run, string unit)
    {
        _measure ??= XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
        _widths ??= [];
        if (!_widths.TryGetValue((run.Font, unit), out var w))
        {
            w = _measure.MeasureString(unit, run.Font).Width;
            _widths[(run.Font, unit)] = w;
        }

        return w;
    }

    private static bool IsSpace(string unit) => unit is " " or "\t";

    private static bool IsCjk(char c) => c >= '\u2E80' || c is '\u2026' or '\u2025';

    /// <summary>May a line end between these two characters?</summary>
    private static bool CanBreak(string before, string after)
    {
        var a = before[^1];
        var b = after[0];
        if (NoLineStart.Contains(b) || NoLineEnd.Contains(a))
        {
            return false;
        }

        return IsSpace(before) || IsSpace(after) || IsCjk(a) || IsCjk(b);
    }

    /// <summary>一続きで置く文字の並び（その途中では改行しない）、または強制改行。</summary>
    private sealed class Token
    {
        public readonly List<(string Unit, Run Run, double Width)> Units = [];
        public bool Hard;
        public bool Space;
        public Run? Run;
        public double Width => Units.Sum(u => u.Width);
    }

    private List<Line> Wrap(double width, PageContext? page)
    {
        var tokens = new List<Token>();
        Token? current = null;
        string? previous = null;
        foreach (var span in Spans)
        {
            var run = Resolve(span.Style);
            var text = span.Kind switch
            {
                SpanKind.PageNumber => page?.PageNumber.ToString(CultureInfo.InvariantCulture) ?? "00",
                SpanKind.TotalPages => page?.TotalPages.ToString(CultureInfo.InvariantCulture) ?? "00",
                _ => span.Text,
            };
            foreach (var unit in Units(text.Replace("\r\n", "\n").Replace('\r', '\n')))
            {
                if (unit == "\n")
                {
                    tokens.Add(new Token { Hard = true, Run = run });
                    current = null;
                    previous = null;
                    continue;
                }

                if (current is null || previous is null || CanBreak(previous, unit))
                {
                    current = new Token { Space = IsSpace(unit), Run = run };
                    tokens.Add(current);
                }

                current.Units.Add((unit, run, Width(run, unit)));
                previous = unit;
            }
        }

        var lines = new List<Line>();
        var line = new List<(string Unit, Run Run, double Width)>();
        var wrapped = false;

        void Finish(Run? emptyRun)
        {
            while (line.Count > 0 && IsSpace(line[^1].Unit))
            {
                line.RemoveAt(line.Count - 1);
            }

            lines.Add(MakeLine(line, emptyRun));
            line = [];
        }

        foreach (var token in tokens)
        {
            if (token.Hard)
            {
                Finish(token.Run);
                wrapped = false;
                continue;
            }

            if (token.Space && line.Count == 0 && wrapped)
            {
                continue;
            }

            var used = line.Sum(u => u.Width);
            if (line.Count > 0 && used + token.Width > width + Epsilon && !token.Space)
            {
                Finish(null);
                wrapped = true;
                used = 0;
            }

            foreach (var unit in token.Units)
            {
                // A token wider than a whole line is cut wherever the line is full.
                if (line.Count > 0 && used + unit.Width > width + Epsilon && !token.Space && token.Width > width)
                {
                    Finish(null);
                    wrapped = true;
                    used = 0;
                }

                line.Add(unit);
                used += unit.Width;
            }
        }

        if (line.Count > 0)
        {
            Finish(null);
        }

        return lines;
    }

    private static Line MakeLine(List<(string Unit, Run Run, double Width)> units, Run? emptyRun)
    {
        var pieces = new List<Piece>();
        foreach (var (unit, run, w) in units)
        {
            if (pieces.Count > 0 && pieces[^1].Run == run)
            {
                pieces[^1] = pieces[^1] with { Text = pieces[^1].Text + unit, Width = pieces[^1].Width + w };
            }
            else
            {
                pieces.Add(new Piece(unit, run, w));
            }
        }

        var runs = pieces.Select(p => p.Run).DefaultIfEmpty(emptyRun).OfType<Run>().ToList();
        var height = runs.Select(r => r.LineBox).DefaultIfEmpty(0).Max();
        var ascent = runs.Select(r => r.Ascent).DefaultIfEmpty(0).Max();
        var descent = runs.Select(r => r.Descent).DefaultIfEmpty(0).Max();
        return new Line(pieces, pieces.Sum(p => p.Width), height, (height - ascent - descent) / 2 + ascent);
    }
}
