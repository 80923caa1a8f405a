/*
 * Turns a TextReportExportRequest into the full report, either as plain text through
 * PlainTextReportBuilder or as an RTF document through RtfReportBuilder. Both builders follow the
 * same section order: the title heading, the spread and creation time, the reading text, the
 * summary groups listed in TextReportSections, the card rows, and the blank message box.
 * TextReportSections holds the strings the two builders share, so a change there affects both
 * outputs. The RTF builder passes every piece of text through EscapeRtfText, while the plain
 * builder writes text unchanged. Neither builder writes a file.
 */
namespace TarotPro.Application.Operations;

using System.Text;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;

/// <summary>鑑定結果一式のテキスト書き出し要求。</summary>
/// <param name="CustomerName">顧客名（宛名）。</param>
/// <param name="Theme">鑑定テーマ（例: 総合運）。</param>
/// <param name="SpreadName">スプレッド名。</param>
/// <param name="ReadingText">生成済みの鑑定文（推敲を加えた最終形も可）。</param>
/// <param name="SummaryLines">概要・スプレッドパネルの表データ。</param>
/// <param name="OutputDirectory">出力先ディレクトリ。</param>
/// <param name="Format">書き出す形式（プレーンテキスト／リッチテキスト）。</param>
/// <param name="Profile">施術者プロフィール（省略可）。</param>
public sealed record TextReportExportRequest(
    string CustomerName,
    string Theme,
    string SpreadName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    TextReportFormat Format,
    PractitionerProfile? Profile = null);

/// <summary>鑑定書テキスト書き出し結果。</summary>
public sealed record TextReportExportResult(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>テキスト鑑定書の出力形式。<see cref="PlainText"/> と <see cref="Rtf"/> のいずれかを選ぶ。</summary>
public enum TextReportFormat
{
    /// <summary>プレーンテキスト（.txt）。メモ帳等で開く素朴な形式。</summary>
    PlainText,

    /// <summary>リッチテキスト（.rtf）。Word等で開き、指定の見た目で調整できる。</summary>
    Rtf,
}

/// <summary>
/// テキスト鑑定書（プレーンテキスト／リッチテキスト）の本文構成に関する定数。
/// プレーン版（<see cref="PlainTextReportBuilder"/>）と RTF 版（<see cref="RtfReportBuilder"/>）が共有する。
/// </summary>
public static class TextReportSections
{
    /// <summary>カード名の表データが属するグループ名。</summary>
    public const string CardGroup = "カード";

    /// <summary>「鑑定士からのメッセージ」枠の見出し。プレーン版・RTF 版で共通。</summary>
    public const string MessagePlaceholderHeading = "■鑑定士からのメッセージ";

    /// <summary>「鑑定士からのメッセージ」枠の空欄案内文。プレーン版・RTF 版で共通。</summary>
    public const string MessagePlaceholderBody = "（ここに鑑定士ご自身の言葉で編集・加筆してご納品ください）";

    /// <summary>主要表データとして抽出する概要グループ名の並び。</summary>
    public static readonly IReadOnlyList<string> RelevantSummaryGroups = ["概要", "スプレッド"];
}

/// <summary>テキスト鑑定書（.txt）の組み立て。</summary>
public static class PlainTextReportBuilder
{
    /// <summary>
    /// Printed under every heading by the local Heading helper, so its length sets the width of
    /// every underline.
    /// </summary>
    private const string HeadingRule = "────────────────────────────";

    /// <summary>鑑定書のテキストを組み立てる。</summary>
    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder();

        // 見出しと、見出し線（アンダーライン）。
        void Heading(string text)
        {
            sb.AppendLine(text);
            sb.AppendLine(HeadingRule);
        }

        Heading(request.CustomerName + " 様　鑑定書（" + request.Theme + "）");
        sb.AppendLine($"スプレッド: {request.SpreadName}");
        // Uses the local clock at build time rather than a value from the request, so two builds
        // of the same request differ in this line.
        sb.AppendLine($"作成日時: {DateTime.Now:yyyy年M月d日 HH:mm}");

        sb.AppendLine();

        // 鑑定文。
        Heading("■鑑定文");
        // Trim drops the leading and trailing blank lines and spaces of the reading; the RTF
        // builder does not trim, so its output can carry extra empty paragraphs there.
        sb.AppendLine(request.ReadingText.Trim());
        sb.AppendLine();

        // 主要表（概要・スプレッド・引いたカード）。
        Heading("■主要表データ（概要・スプレッド・引いたカード）");

        // Groups come out in the order of RelevantSummaryGroups, not the order of SummaryLines;
        // rows keep their input order within a group, and a group with no rows prints no label at
        // all.
        foreach (var group in TextReportSections.RelevantSummaryGroups)
        {
            // Group matching is exact, case-sensitive string equality, so a row whose Group
            // differs by a space or character width lands in no section and is left out.
            var rows = request.SummaryLines.Where(l => l.Group == group).ToList();
            if (rows.Count == 0)
            {
                continue;
            }

            sb.AppendLine($"【{group}】");
            foreach (var row in rows)
            {
                // A null, empty or whitespace-only Note adds nothing; any other Note is wrapped in
                // full-width parentheses after the value, e.g. Label A, Value B, Note C gives
                // ・A：B（C）.
                var note = string.IsNullOrWhiteSpace(row.Note) ? "" : "（" + row.Note + "）";
                sb.AppendLine($"・{row.Label}：{row.Value}{note}");
            }

            sb.AppendLine();
        }

        // The card group is not in RelevantSummaryGroups, so cards get their own section after the
        // summary groups, and their Note is never printed.
        var cards = request.SummaryLines.Where(l => l.Group == TextReportSections.CardGroup).ToList();
        if (cards.Count > 0)
        {
            sb.AppendLine("【引いたカード】");
            foreach (var card in cards)
            {
                sb.AppendLine($"・{card.Label}：{card.Value}");
            }

            sb.AppendLine();
        }

        // 鑑定士からのメッセージ（空欄枠）。
        Heading(TextReportSections.MessagePlaceholderHeading);
        sb.AppendLine(TextReportSections.MessagePlaceholderBody);

        // Three blank lines after the placeholder leave writing room inside the message box.
        sb.AppendLine();
        sb.AppendLine();
        sb.AppendLine();

        return sb.ToString();
    }
}

/// <summary>
/// 鑑定書テキスト（リッチテキスト, .rtf）の組み立て。Word等で開いて見た目を調整できる形式。
/// プレーンテキストと同じセクション構成を、見出しは太字・日本語可のフォント等に置き換えて出力する。
/// </summary>
public static class RtfReportBuilder
{
    /// <summary>鑑定書RTFを組み立てる。</summary>
    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder();

        // 1行分のプレーン文を、段落として追加する。
        void ParPlain(string raw) =>
            sb.Append(EscapeRtfText(raw)).Append("\\par").Append("\r\n");

        // 1行分の表題を、太字のゴシック体で追加する。
        void ParHeading(string raw) =>
            sb.Append("{\\f1\\fs28\\b ").Append(EscapeRtfText(raw)).Append("\\b0\\par}").Append("\r\n");

        // 本文の1行分。「【」で始まる行（「【概要】」等）は太字のゴシック体にする。
        void ParBody(string raw)
        {
            // Only the first character is tested, so any reading line that begins with 【 becomes a
            // bold Gothic line, not just the group labels.
            if (raw.StartsWith('【'))
            {
                sb.Append("{\\f1\\b ").Append(EscapeRtfText(raw)).Append("\\b0\\par}").Append("\r\n");
                return;
            }
            sb.Append(EscapeRtfText(raw)).Append("\\par").Append("\r\n");
        }

        sb.Append("{\\rtf1\\ansi\\ansicpg932\\deff0\\deflang1041\\uc1").Append("\r\n");
        // Font 0 is the body face and font 1 the heading face, both with charset 128; the \f0 and
        // \f1 switches below refer to these indices.
        sb.Append("{\\fonttbl{\\f0\\fnil\\fcharset128\\fprq2 MS Mincho;}{\\f1\\fnil\\fcharset128\\fprq2 MS Gothic;}}").Append("\r\n");
        sb.Append("{\\info{\\title ").Append(EscapeRtfText(request.CustomerName + "様 鑑定書")).Append("}}").Append("\r\n");
        // \plain resets formatting and \fs20 sets the body size in half-points, i.e. 10 point;
        // headings use \fs28, i.e. 14 point.
        sb.Append("\\pard\\plain\\f0\\fs20").Append("\r\n");

        // 宛名 ＋ テーマの見出し、スプレッド名、作成日時。
        ParHeading(request.CustomerName + " 様　鑑定書（" + request.Theme + "）");
        ParPlain("スプレッド: " + request.SpreadName);
        ParPlain($"作成日時: {DateTime.Now:yyyy年M月d日 HH:mm}");

        // A bare \par adds an empty paragraph as spacing, in the same places where the plain
        // builder writes a blank line.
        sb.Append("\\par").Append("\r\n");

        // 鑑定文。
        ParHeading("■鑑定文");
        // Each reading line becomes its own paragraph, because EscapeRtfText drops newline
        // characters and would otherwise run the lines together.
        foreach (var line in SplitLines(request.ReadingText))
        {
            ParBody(line);
        }

        sb.Append("\\par").Append("\r\n");

        // 主要表（概要・スプレッド・引いたカード）。
        ParHeading("■主要表データ（概要・スプレッド・引いたカード）");

        foreach (var group in TextReportSections.RelevantSummaryGroups)
        {
            var rows = request.SummaryLines.Where(l => l.Group == group).ToList();
            if (rows.Count == 0)
            {
                continue;
            }

            // Group labels are written directly in the same bold Gothic form that ParBody uses for
            // lines starting with 【.
            sb.Append("{\\f1\\b ").Append(EscapeRtfText("【" + group + "】")).Append("\\b0\\par}").Append("\r\n");
            foreach (var row in rows)
            {
                var note = string.IsNullOrWhiteSpace(row.Note) ? "" : "（" + row.Note + "）";
                ParPlain($"・{row.Label}：{row.Value}{note}");
            }

            sb.Append("\\par").Append("\r\n");
        }

        var cards = request.SummaryLines.Where(l => l.Group == TextReportSections.CardGroup).ToList();
        if (cards.Count > 0)
        {
            sb.Append("{\\f1\\b ").Append(EscapeRtfText("【引いたカード】")).Append("\\b0\\par}").Append("\r\n");
            foreach (var card in cards)
            {
                ParPlain("・" + card.Label + "：" + card.Value);
            }

            sb.Append("\\par").Append("\r\n");
        }

        // 鑑定士からのメッセージ（空欄枠）。
        ParHeading(TextReportSections.MessagePlaceholderHeading);
        ParPlain(TextReportSections.MessagePlaceholderBody);

        sb.Append("\\par").Append("\r\n");
        sb.Append("\\par").Append("\r\n");
        sb.Append("\\par").Append("\r\n");

        // Closes the group opened by the \rtf1 header; without it the document's braces would not
        // balance.
        sb.Append('}');

        return sb.ToString();
    }

    /// <summary>
    /// A lone \r is not a break here; it stays in the line and EscapeRtfText removes it. A trailing
    /// newline yields a final empty string, which becomes an empty paragraph.
    /// </summary>
    private static IEnumerable<string> SplitLines(string text)
    {
        // \r\n も \n も同じ行区切りとして扱う。
        return text.Replace("\r\n", "\n").Split('\n');
    }

    /// <summary>
    /// RTF の特殊文字を安全な形にエスケープする。<c>\</c>・<c>{</c>・<c>}</c> の
    /// 3記号について、制御語として読まれないよう直前に <c>\</c> を付けて打ち消す。
    /// 改行（<c>\r</c>・<c>\n</c>）は除去する（本文の改行は呼び出し側で別段落に分割済み）。
    /// タブは <c>\tab </c> に置き換える。
    /// また、日本語等の非ASCII文字は \u（符号付き10進・以降1バイトの代替用 ?）で表す。
    /// </summary>
    /// <param name="text">エスケープしたい任意の文字列。<c>null</c> は不可。</param>
    public static string EscapeRtfText(string text)
    {
        var inner = new StringBuilder(text.Length + 8);
        foreach (var ch in text)
        {
            switch (ch)
            {
                case '\\':
                    inner.Append("\\\\");
                    continue;
                case '{':
                    inner.Append("\\{");
                    continue;
                case '}':
                    inner.Append("\\}");
                    continue;
                case '\n':
                    continue;
                case '\r':
                    continue;
                case '\t':
                    inner.Append("\\tab ");
                    continue;
            }

            if (ch >= 0x20 && ch < 0x7F)
            {
                inner.Append(ch);
                continue;
            }

            var code = (int)ch;
            var signed = code > 0x7FFF ? code - 0x10000 : code;
            inner.Append("\\u")
                 .Append(signed.ToString(System.Globalization.CultureInfo.InvariantCulture))
                 .Append('?');
        }

        return inner.ToString();
    }
}

/// <summary>予約のICSカレンダー書き出し要求。</summary>
/// <param name="Appointments">書き出し対象の予約一覧。</param>
/// <param name="FromDate">書き出し基準日。</param>
/// <param name="Days">書き出す日数。</param>
/// <param name="OutputDirectory">出力先ディレクトリ。</param>
public sealed record IcsExportRequest(
    IReadOnlyList<AppointmentDto> Appointments,
    DateOnly FromDate,
    int Days,
    string OutputDirectory);
