/*
 * Turns a SpreadPresenter's data into SVG markup strings, plus a separate compatibility chart
 * built from two names and theme scores. Each method appends elements to a StringBuilder. Its
 * viewBox height is a fixed header and footer plus a fixed step per row, so the image grows with
 * the data. All numbers go through F, and all free text is shortened with Trunc before Esc escapes
 * it. Colours come from one shared palette: reversed cards and weakened dignity use the red tone,
 * and bars and badges use purple.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TarotPro.Presentation.Models;

namespace TarotPro.Presentation.ViewModels;

public static class SpreadLayoutSvgBuilder
{
    private const string Navy = "#2A2440";
    private const string Purple = "#3C2E70";
    private const string Enji = "#8A2433";
    private const string Ink = "#1A1410";
    private const string Line = "#D8D2E0";
    private const string Soft = "#F4F1FA";

    /// <summary>
    /// Order is fixed as spread layout, card list, suit statistics, techniques table;
    /// CompatibilitySvg is not part of this list.
    /// </summary>
    public static IReadOnlyList<string> Build(SpreadPresenter presenter) =>
        [SpreadLayoutSvg(presenter), CardSummarySvg(presenter), DrawStatsSvg(presenter), TechniquesSvg(presenter)];

    public static string TechniquesSvg(SpreadPresenter p)
    {
        var rows = p.CardRows;
        // A 96-unit header, 26 per row and a 40-unit footer: with 10 rows the height is 96 + 260 +
        // 40 = 396.
        var height = 96 + rows.Count * 26 + 40;
        var sb = new System.Text.StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(560)} {F(height)}' font-family='serif'>");
        sb.Append($"<text x='{F(16)}' y='24' font-size='14' font-weight='bold' fill='{Purple}'>占術技法（ゴールデンドーン式）</text>");
        sb.Append($"<rect x='{F(16)}' y='34' width='{F(528)}' height='40' rx='6' fill='{Soft}' stroke='{Line}' stroke-width='0.8'/>");
        // Truncating before escaping means the limit counts raw characters and an entity such as
        // &amp; can never be cut in half.
        sb.Append($"<text x='{F(26)}' y='52' font-size='12' font-weight='bold' fill='{Navy}'>{Esc(Trunc(p.QuintessenceLabel, 36))}</text>");
        sb.Append($"<text x='{F(26)}' y='68' font-size='10.5' fill='{Ink}'>{Esc(Trunc("全体の鍵＝" + p.QuintessenceMeaning, 44))}</text>");
        sb.Append($"<text x='{F(16)}' y='92' font-size='11' fill='{Purple}'>カード別：元素・占星対応・ディグニティ（{Esc(Trunc(p.DignitySummary, 28))}）</text>");
        var tableY = 104;
        sb.Append($"<line x1='{F(16)}' y1='{F(tableY - 6)}' x2='{F(544)}' y2='{F(tableY - 6)}' stroke='{Line}' stroke-width='1'/>");
        for (var i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            var rowY = tableY + i * 26;
            // Only the exact string "逆位置" counts as reversed; any other orientation value is drawn
            // as upright.
            var reversed = r.Orientation == "逆位置";
            // "強化" is drawn in purple, "弱化" in the red tone, and any other dignity text in ink.
            var dignityColor = r.Dignity == "強化" ? Purple : r.Dignity == "弱化" ? Enji : Ink;
            sb.Append($"<text x='{F(16)}' y='{F(rowY + 12)}' font-size='10.5' fill='{Ink}'>{r.PositionIndex}</text>");
            sb.Append($"<text x='{F(34)}' y='{F(rowY + 12)}' font-size='10.5' fill='{Ink}'>{Esc("位　" + Trunc(r.PositionName, 4))}</text>");
            sb.Append($"<text x='{F(112)}' y='{F(rowY + 12)}' font-size='11' font-weight='bold' fill='{(reversed ? Enji : Navy)}'>{Esc(Trunc(r.CardName, 8))}</text>");
            sb.Append($"<text x='{F(216)}' y='{F(rowY + 12)}' font-size='10' fill='{Ink}'>{Esc(r.Element)}</text>");
            sb.Append($"<text x='{F(248)}' y='{F(rowY + 12)}' font-size='10' fill='{Ink}'>{Esc(Trunc(r.Astrology, 12))}</text>");
            // The dignity column is right-aligned on the table's right edge at x = 544 through
            // text-anchor end.
            sb.Append($"<text x='{F(544)}' y='{F(rowY + 12)}' text-anchor='end' font-size='10.5' fill='{dignityColor}'>{Esc(r.Dignity)}</text>");
            sb.Append($"<line x1='{F(16)}' y1='{F(rowY + 18)}' x2='{F(544)}' y2='{F(rowY + 18)}' stroke='{Line}' stroke-width='0.4'/>");
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    public static string DrawStatsSvg(SpreadPresenter p)
    {
        var bars = p.SuitBars;
        // The height is a 52-unit title area, 34 per bar and 64 for the divider and the two
        // summary lines.
        var height = 52 + bars.Count * 34 + 64;
        var sb = new System.Text.StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(560)} {F(height)}' font-family='serif'>");
        sb.Append($"<text x='{F(16)}' y='28' font-size='14' font-weight='bold' fill='{Purple}'>引きの分析（スート構成）</text>");
        // Math.Max keeps the divisor at least 1 when every count is zero; bars must be non-empty,
        // because Max throws on an empty sequence.
        var max = Math.Max(1, bars.Max(b => b.Count));
        for (var i = 0; i < bars.Count; i++)
        {
            var b = bars[i];
            var rowY = 52 + i * 34;
            // Bars scale relative to the largest count within a 300-unit track: with a count of 3
            // and a max of 6 the width is 150.
            var w = b.Count == 0 ? 0 : 300d * b.Count / max;
            var fill = b.Accent ? Enji : Purple;
            sb.Append($"<text x='{F(118)}' y='{F(rowY + 14)}' text-anchor='end' font-size='11' fill='{Ink}'>{Esc(Trunc(b.Label, 12))}</text>");
            sb.Append($"<rect x='{F(130)}' y='{F(rowY + 2)}' width='{F(300)}' height='16' fill='{Soft}' stroke='{Line}' stroke-width='0.6'/>");
            sb.Append($"<rect x='{F(130)}' y='{F(rowY + 2)}' width='{F(w)}' height='16' fill='{fill}'/>");
            sb.Append($"<text x='{F(438)}' y='{F(rowY + 14)}' font-size='11' fill='{Ink}'>{b.Count}</text>");
        }

        // The divider sits 8 units below the last bar, and the two summary lines sit 20 and 40
        // units below it.
        var noteY = 52 + bars.Count * 34 + 8;
        sb.Append($"<line x1='{F(16)}' y1='{F(noteY)}' x2='{F(544)}' y2='{F(noteY)}' stroke='{Line}' stroke-width='0.8'/>");
        sb.Append($"<text x='{F(16)}' y='{F(noteY + 20)}' font-size='11' fill='{Ink}'>{Esc(p.ArcanaSummary)}　｜　{Esc(p.OrientationSummary)}</text>");
        sb.Append($"<text x='{F(16)}' y='{F(noteY + 40)}' font-size='11' fill='{Purple}'>{Esc(Trunc(p.StatsInsight, 40))}</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }

    public static string SpreadLayoutSvg(SpreadPresenter p)
    {
        // A non-positive aspect falls back to a square; otherwise height = 640 / aspect, so an
        // aspect of 1.6 gives 400.
        var aspect = p.AspectRatio <= 0 ? 1 : p.AspectRatio;
        var width = 640;
        var height = width / aspect;
        var cardShortSide = 110d;
        // Upright cards are drawn 110 × 170.5 and landscape cards have those sides swapped.
        var cardLongSide = cardShortSide * 1.55d;
        double leftMargin = 24;
        // Cell X and Y are fractions of the usable area: spanX = 592, so X = 0.5 places the centre
        // at 24 + 296 = 320, and Y maps into the space between a 24-unit top and bottom margin.
        var spanX = width - 2 * leftMargin;
        var spanY = height - 48;

        var sb = new System.Text.StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(width)} {F(height)}' font-family='serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(width)}' height='{F(height)}' fill='#FFFFFF'/>");
        foreach (var c in p.BoardCells)
        {
            var px = leftMargin + c.X * spanX;
            var py = 24 + c.Y * spanY;
            // Only a rotation of exactly 90 draws the card landscape; every other value is drawn
            // upright.
            var landscape = c.Rotation == 90;
            var boxW = landscape ? cardLongSide : cardShortSide;
            var boxH = landscape ? cardShortSide : cardLongSide;
            var left = px - boxW / 2;
            var top = py - boxH / 2;
            // Reversed cards get the soft lavender fill instead of white.
            var cardFill = c.IsReversed ? Soft : "#FFFFFF";
            sb.Append($"<rect x='{F(left)}' y='{F(top)}' width='{F(boxW)}' height='{F(boxH)}' rx='6' ry='6' fill='{cardFill}' stroke='{Navy}' stroke-width='1.4'/>");
            // The numbered badge is centred 12 units inside the card's top-left corner.
            sb.Append($"<circle cx='{F(left + 12)}' cy='{F(top + 12)}' r='9' fill='{Purple}'/>");
            sb.Append($"<text x='{F(left + 12)}' y='{F(top + 16)}' text-anchor='middle' font-size='11' fill='#FFFFFF'>{c.Index}</text>");
            var orientation = c.IsReversed ? "逆" : "正";
            var orientationColor = c.IsReversed ? Enji : Purple;
            sb.Append($"<text x='{F(px)}' y='{F(py - 2)}' text-anchor='middle' font-size='12' font-weight='bold' fill='{Navy}'>{Esc(Trunc(c.CardName, 8))}</text>");
            sb.Append($"<text x='{F(px)}' y='{F(py + 16)}' text-anchor='middle' font-size='11' fill='{orientationColor}'>{orientation}</text>");
            // The position label sits 14 units below the card's bottom edge, so the lowest row
            // relies on the 24-unit bottom margin.
            sb.Append($"<text x='{F(px)}' y='{F(top + boxH + 14)}' text-anchor='middle' font-size='10' fill='{Ink}'>{Esc("位　" + Trunc(c.PositionName, 6))}</text>");
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    public static string CardSummarySvg(SpreadPresenter p)
    {
        var rows = p.CardRows;
        // The height is a 44-unit header, 30 per row and 16 of padding: with 3 rows it is 150.
        var height = 44 + rows.Count * 30 + 16;
        var sb = new System.Text.StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(560)} {F(height)}' font-family='serif'>");
        sb.Append($"<text x='{F(16)}' y='24' font-size='14' font-weight='bold' fill='{Purple}'>引いたカード一覧</text>");
        sb.Append($"<line x1='{F(16)}' y1='{F(36)}' x2='{F(544)}' y2='{F(36)}' stroke='{Line}' stroke-width='1'/>");
        for (var i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            var rowY = 44 + i * 30;
            var reversed = r.Orientation == "逆位置";
            sb.Append($"<circle cx='{F(25)}' cy='{F(rowY + 6)}' r='8' fill='{(reversed ? Enji : Purple)}'/>");
            sb.Append($"<text x='{F(25)}' y='{F(rowY + 10)}' text-anchor='middle' font-size='10' fill='#FFFFFF'>{r.PositionIndex}</text>");
            sb.Append($"<text x='{F(42)}' y='{F(rowY + 10)}' font-size='11' fill='{Ink}'>{Esc(Trunc(r.PositionName, 7))}</text>");
            sb.Append($"<text x='{F(146)}' y='{F(rowY + 10)}' font-size='12' font-weight='bold' fill='{Navy}'>{Esc(Trunc(r.CardName, 12))}</text>");
            sb.Append($"<text x='{F(544)}' y='{F(rowY + 10)}' text-anchor='end' font-size='11' fill='{(reversed ? Enji : Purple)}'>{Esc(r.Orientation)}</text>");
            sb.Append($"<line x1='{F(16)}' y1='{F(rowY + 18)}' x2='{F(544)}' y2='{F(rowY + 18)}' stroke='{Line}' stroke-width='0.5'/>");
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    public static string CompatibilitySvg(string nameA, string nameB, IReadOnlyList<CompatibilityThemeRow> themes)
    {
        var height = 50 + themes.Count * 40 + 24;
        var sb = new System.Text.StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(460)} {F(height)}' font-family='serif'>");
        sb.Append($"<text x='16' y='28' font-size='14' font-weight='bold' fill='{Purple}'>{Esc(Trunc(nameA, 8))} × {Esc(Trunc(nameB, 8))}</text>");
        for (var i = 0; i < themes.Count; i++)
        {
            var t = themes[i];
            var rowY = 50 + i * 40;
            sb.Append($"<text x='12' y='{F(rowY + 16)}' font-size='12' fill='{Ink}'>{Esc(Trunc(t.Theme, 5))}</text>");
            sb.Append($"<rect x='{F(90)}' y='{F(rowY + 4)}' width='{F(280)}' height='16' fill='{Soft}' stroke='{Line}' stroke-width='0.6'/>");
            // The score is clamped to 0–100 only for the bar width, so 130 fills the full 280
            // units while the label still prints 130.
            var w = 280d * Math.Clamp(t.Score, 0, 100) / 100;
            sb.Append($"<rect x='{F(90)}' y='{F(rowY + 4)}' width='{F(w)}' height='16' fill='{Purple}'/>");
            sb.Append($"<text x='{F(378)}' y='{F(rowY + 16)}' font-size='11' fill='{Ink}'>{t.Score}</text>");
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// Invariant culture keeps '.' as the decimal mark regardless of the OS locale, and "0.#"
    /// rounds to one decimal and drops ".0": 170.5 stays "170.5", and 400.0 becomes "400".
    /// </summary>
    private static string F(double v) => v.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// A null string becomes empty, and only &amp;, &lt; and &gt; are replaced; every call here
    /// places the result in element text, not in an attribute.
    /// </summary>
    private static string Esc(string s) => (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    /// <summary>
    /// A string longer than max keeps its first max characters plus "…", so the result can be max +
    /// 1 characters long; s must not be null, since it is read without a check.
    /// </summary>
    private static string Trunc(string s, int max) => s.Length > max ? s[..max] + "…" : s;
}
