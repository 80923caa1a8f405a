/*
 * Turns a finished tarot reading into labelled report lines, turns the intake form into a reading
 * request, fills the customer list, and writes premium text, RTF and calendar exports. The line
 * builders are static or read only the engine deck and the selected customer, so they can be
 * combined freely into report sections. Intake text is parsed with fixed Japanese labels and falls
 * back to defaults instead of failing, except when manual draw mode has no usable card lines. Both
 * export commands check the premium edition first, then their own inputs, and report every outcome
 * through status properties rather than throwing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using FortuneKit.Presentation.ViewModels;
using TarotPro.Application.Operations;
using TarotPro.Application.Readings;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Presentation.Models;
using TarotPro.Presentation.Navigation;
using TarotPro.Rulesets;

namespace TarotPro.Presentation.ViewModels;

/// <summary>
/// 画面（相談者入力／スプレッド選択／鑑定実行／鑑定文編集／出力プレビュー／印刷／設定）のView用ViewModel。
/// ユースケース（FortuneKit.Application）→ ホスト → このViewModel → Viewの経路で接続する。
/// </summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    // ===== 鑑定文ユーティリティ =====

    private static IReadOnlyList<ReadingLineDto> BuildCardFullExplainLines(TarotReading reading)
    {
        // Emits one line per drawn card, sorted by position index so the report order does not
        // depend on draw order.
        var lines = new List<ReadingLineDto>();
        foreach (var card in reading.Cards.OrderBy(c => c.Position.Index))
        {
            var keywords = TarotCardText.KeywordsLabel(card.Card);
            var crossNote = TarotCorrespondences.AstrologyLabel(card.Card);
            var timingNote = TarotCorrespondences.TimingHint(card.Card);
            // The note packs keywords, base meaning, astrology correspondence and timing hint with
            // the shared separator; empty parts are still joined, so the packed field always has
            // four slots.
            var note = string.Join(PackedNoteSeparator,
                keywords,
                card.BaseMeaning,
                crossNote,
                timingNote);
            lines.Add(new ReadingLineDto("カード完全解説", $"{card.Position.Index}. {card.Position.Name}", $"{card.Card.JapaneseName}（{card.OrientationLabel}）", note));
        }

        return lines;
    }

    private static IReadOnlyList<ReadingLineDto> BuildTechniqueDeepDiveLines(SpreadPresenter presenter)
    {
        var lines = new List<ReadingLineDto>();

        // The three quintessence lines appear only when the presenter has one; the dignity and
        // draw-statistics lines below are always added, even for an empty spread.
        if (presenter.HasQuintessence)
        {
            lines.Add(new ReadingLineDto("クインテッセンス詳細", "対応する大アルカナ", presenter.QuintessenceName, presenter.QuintessenceMeaning));
            lines.Add(new ReadingLineDto("クインテッセンス詳細", "還元値（0〜21）", presenter.QuintessenceValue.ToString(), "各カードの数（大アルカナ0〜21・小アルカナ1〜14）の合計を、21以下になるまで数字根（各桁の和）で還元した値です。"));
            lines.Add(new ReadingLineDto("クインテッセンス詳細", "核となるテーマ", TarotCorrespondences.MajorEssence(presenter.QuintessenceValue), "全体を象徴する一枚の核を短い言葉で示したものです。"));
        }

        foreach (var dignity in presenter.DignityRows)
        {
            lines.Add(new ReadingLineDto("ディグニティ詳細", $"{dignity.PositionIndex}. {dignity.PositionName}", $"{dignity.CardName}（{dignity.Element}・{dignity.Dignity}）", dignity.Detail));
        }

        // Statistics rows carry an empty note because the whole summary is already in the value
        // column.
        lines.Add(new ReadingLineDto("引きの分析詳細", "スート構成", $"ワンド{presenter.WandsCount}・カップ{presenter.CupsCount}・ソード{presenter.SwordsCount}・ペンタクル{presenter.PentaclesCount}", ""));
        lines.Add(new ReadingLineDto("引きの分析詳細", "大アルカナ／小アルカナ", presenter.ArcanaSummary, ""));
        lines.Add(new ReadingLineDto("引きの分析詳細", "正位置／逆位置", presenter.OrientationSummary, ""));
        lines.Add(new ReadingLineDto("引きの分析詳細", "傾向コメント", presenter.StatsInsight, ""));

        return lines;
    }

    private static IReadOnlyList<ReadingLineDto> BuildSpreadGuideLines(TarotReading reading, SpreadDescriptor descriptor)
    {
        // The first line is the spread description, taken from the descriptor when one is given
        // and otherwise from the reading's own spread.
        var lines = new List<ReadingLineDto>
        {
            new("スプレッド読みの手引き", "スプレッド解説", descriptor?.Description ?? reading.Spread.Description, ""),
        };
        foreach (var position in reading.Spread.Positions.OrderBy(p => p.Index))
        {
            lines.Add(new ReadingLineDto("スプレッド読みの手引き", $"{position.Index}. {position.Name}", position.Meaning, ""));
        }

        return lines;
    }

    private IReadOnlyList<ReadingLineDto> BuildBirthCardLines(TarotReading reading)
    {
        // Both local lookups scan the engine deck by card id and yield an empty string when the id
        // is not found, so a missing card never stops the lines from being built.
        string ImageOf(string cardId) => _engine.Deck.Cards.FirstOrDefault(c => c.CardId == cardId)?.ImageFile ?? "";
        string MeaningOf(string cardId) => _engine.Deck.Cards.FirstOrDefault(c => c.CardId == cardId)?.UprightMeaning ?? "";

        var customer = SelectedCustomer;
        // Birth cards are built only for the selected customer, and only when that customer's
        // trimmed name matches the reading subject's trimmed name exactly (ordinal,
        // case-sensitive); otherwise no lines are returned.
        if (customer is null
            || !string.Equals(customer.DisplayName.Trim(), reading.Subject.DisplayName.Trim(), StringComparison.Ordinal))
        {
            return Array.Empty<ReadingLineDto>();
        }

        BirthCardSet cards;
        try
        {
            // The year card uses the current local year, so the same customer gets a different
            // third card after New Year; any failure in the calculation yields no birth-card lines
            // at all.
            cards = TarotNumerology.BirthCards(customer.BirthDate, DateTime.Now.Year, _engine.Deck);
        }
        catch
        {
            return Array.Empty<ReadingLineDto>();
        }

        // The first three rows hold each card's image file followed by a pipe and a fixed marker,
        // and the last three hold the upright meaning text.
        var lines = new List<ReadingLineDto>
        {
            new("バースカード", "1. ソウルカード", cards.SoulCardName + "（正位置）", ImageOf(cards.SoulCardId) + "|U"),
            new("バースカード", "2. パーソナリティカード", cards.PersonalityCardName + "（正位置）", ImageOf(cards.PersonalityCardId) + "|U"),
            new("バースカード", "3. " + cards.Year + "年のイヤーカード", cards.YearCardName + "（正位置）", ImageOf(cards.YearCardId) + "|U"),
            new("バースカード解説", "ソウルカード（数 " + cards.SoulNumber + "）－魂のテーマ", cards.SoulCardName, MeaningOf(cards.SoulCardId)),
            new("バースカード解説", "パーソナリティカード（数 " + cards.PersonalityNumber + "）－今世で現れる姿", cards.PersonalityCardName, MeaningOf(cards.PersonalityCardId)),
            new("バースカード解説", cards.Year + "年のイヤーカード（数 " + cards.YearNumber + "）－今年の年運テーマ", cards.YearCardName, MeaningOf(cards.YearCardId)),
        };
        // Deep-read rows are added only when the premium library is enabled, and only for numbers
        // the library actually finds.
        if (TarotPro.Text.Library.PremiumReadingLibrary.Enabled)
        {
            var soulEntry = TarotPro.Text.Library.BirthCardLibrary.Find(cards.SoulNumber);
            if (soulEntry != null)
                lines.Add(new ReadingLineDto("バースカード解説", "ソウルカードの深読み", cards.SoulCardName, soulEntry.Body));
            var personalityEntry = TarotPro.Text.Library.BirthCardLibrary.Find(cards.PersonalityNumber);
            if (personalityEntry != null)
                lines.Add(new ReadingLineDto("バースカード解説", "パーソナリティカードの深読み", cards.PersonalityCardName, personalityEntry.Body));
        }
        return lines;
    }

    // ===== 鑑定要求の組み立て =====

    public ReadingRequest? BuildReadingRequestFromIntake(out string? error)
    {
        error = null;
        // Blank fields fall back to defaults: name becomes ご相談者, theme becomes 総合, and a null
        // question becomes an empty string.
        var name = string.IsNullOrWhiteSpace(IntakeDisplayName) ? "ご相談者" : IntakeDisplayName.Trim();
        var question = (IntakeQuestion ?? string.Empty).Trim();
        var theme = string.IsNullOrWhiteSpace(IntakeThemeText) ? "総合" : IntakeThemeText.Trim();
        // Any draw-mode text containing 手動 anywhere selects manual mode; every other text selects
        // digital shuffle.
        var mode = DrawModeText.Contains("手動", StringComparison.Ordinal) ? DrawMode.Manual : DrawMode.DigitalShuffle;

        IReadOnlyList<ManualCardEntry>? manual = null;
        if (mode == DrawMode.Manual)
        {
            manual = ParseManualCards(ManualCardsText);
            // Manual mode with no parsable lines is the only intake failure, reported through the
            // error out parameter with a null result.
            if (manual.Count == 0)
            {
                error = "手動入力では、各行に「CardId,正/逆」を入力してください（例: MAJ00,正）。";
                return null;
            }
        }

        return new ReadingRequest(name, question, theme, SelectedSpreadId, mode, AllowReversed, null, manual, ParseReversalMethod(SelectedReversalMethod));
    }

    /// <summary>
    /// Labels are matched exactly; any other label, including null, selects the standard reversal
    /// method.
    /// </summary>
    private static ReversalMethod ParseReversalMethod(string label) => label switch
    {
        "弱化" => ReversalMethod.Weakened,
        "ブロック" => ReversalMethod.Blocked,
        "内面化" => ReversalMethod.Internalized,
        "対極" => ReversalMethod.Opposite,
        "過剰" => ReversalMethod.Excessive,
        _ => ReversalMethod.Traditional,
    };

    private static IReadOnlyList<ManualCardEntry> ParseManualCards(string? text)
    {
        var result = new List<ManualCardEntry>();
        // CRLF is normalised first so text pasted from any editor splits into the same lines.
        foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0)
            {
                continue;
            }
            // Comma, ideographic comma and tab all separate fields; fields after the second are
            // ignored.
            var parts = line.Split(new[] { ',', '、', '\t' });
            var id = parts[0].Trim();
            if (id.Length == 0)
            {
                continue;
            }
            // A line without an orientation is upright; for example MAJ00,逆 gives MAJ00 reversed,
            // MAJ01 alone gives upright, and REVERSED gives upright because the match is
            // case-sensitive.
            var orientationText = parts.Length > 1 ? parts[1].Trim() : "正";
            var orientation = orientationText is "逆" or "逆位置" or "R" or "r" or "reversed" or "Reversed"
                ? Orientation.Reversed
                : Orientation.Upright;
            result.Add(new ManualCardEntry(id, orientation));
        }
        return result;
    }

    // ===== 顧客（読み込み再現） =====

    private void LoadCustomers()
    {
        // The list is cleared before loading, so a failure in the store or the search leaves it
        // empty rather than stale; such failures are shown in the status line.
        Customers.Clear();
        try
        {
            _initializeCustomerStore.ExecuteAsync().GetAwaiter().GetResult();
            // The initialisation call is awaited synchronously and must finish before the search
            // runs.
            var rows = _searchCustomers.ExecuteAsync(new CustomerSearchQuery(string.Empty, 100, 0)).GetAwaiter().GetResult();
            foreach (CustomerListItemDto row in rows)
            {
                Customers.Add(new CustomerListItem(
                    row.CustomerId,
                    row.DisplayName,
                    row.Kana,
                    row.BirthDate,
                    row.BirthTime,
                    GenderLabel(row.Gender),
                    string.IsNullOrWhiteSpace(row.LastReadingTheme) ? "未実行" : row.LastReadingTheme));
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客データの読み込みに失敗しました: " + ex.Message;
        }

        // Sample customers are added only when nothing was loaded and the process was started with
        // at least one command-line argument.
        if (Customers.Count == 0 && IsDiagnosticLaunch())
        {
            foreach (CustomerListItem sample in SampleCustomers())
            {
                Customers.Add(sample);
            }
        }

        // Group members are rebuilt from the final customer list, sample rows included, so the two
        // collections stay in step.
        GroupMembers.Clear();
        foreach (var customer in Customers)
        {
            GroupMembers.Add(new SelectableMember(customer));
        }
    }

    private static bool IsDiagnosticLaunch() => Environment.GetCommandLineArgs().Length > 1;

    private static IEnumerable<CustomerListItem> SampleCustomers() =>
    [
        new("C-001", "佐藤 太郎", "サトウ タロウ", new DateOnly(1985, 6, 15), null, "男", "総合"),
        new("C-002", "鈴木 花子", "スズキ ハナコ", new DateOnly(1987, 9, 22), null, "女", "恋愛"),
        new("C-003", "田中 美咲", "タナカ ミサキ", new DateOnly(1990, 2, 3), null, "女", "仕事"),
        new("C-004", "山本 健", "ヤマモト ケン", new DateOnly(1978, 11, 22), null, "男", "金運"),
        new("C-005", "高橋 優子", "タカハシ ユウコ", new DateOnly(1992, 4, 10), null, "女", "対人"),
        new("C-006", "伊藤 隆", "イトウ タカシ", new DateOnly(1972, 8, 30), null, "男", "転職"),
        new("C-007", "小林 美智子", "コバヤシ ミチコ", new DateOnly(1965, 3, 25), null, "女", "健康"),
        new("C-008", "中村 駿", "ナカムラ シュン", new DateOnly(2000, 7, 7), null, "男", "未実行"),
    ];

    private void ApplyCustomerToIntake(CustomerListItem? customer)
    {
        if (customer is null) return;
        IntakeDisplayName = customer.DisplayName;
        // The birth date is written in the first pattern that TryParseBirth tries.
        IntakeBirthDateText = customer.BirthDate.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
        IntakeGenderText = customer.GenderLabel;
    }

    /// <summary>本文の先頭 N 行だけに間引く（要約プレビュー用、文面は生成しない）。</summary>
    private static string FirstLines(string? text, int lines)
    {
        if (string.IsNullOrWhiteSpace(text)) return "（鑑定文は未生成です）";
        return string.Join("\n", text.Replace("\r\n", "\n").Split('\n').Where(l => l.Trim().Length > 0).Take(lines));
    }

    // ===== 表示用ユーティリティ =====

    private static string GenderLabel(Gender gender) => gender switch
    {
        Gender.Male => "男",
        Gender.Female => "女",
        _ => "不明",
    };

    /// <summary>
    /// Accepts slashes or hyphens with or without zero padding, for example 1985/6/15 or
    /// 1985-06-15, parsed with the invariant culture.
    /// </summary>
    private static bool TryParseBirth(string text, out DateOnly date) =>
        DateOnly.TryParseExact(text.Trim(), new[] { "yyyy/MM/dd", "yyyy/M/d", "yyyy-MM-dd", "yyyy-M-d" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);

    /// <summary>
    /// Formats with up to three decimals and no trailing zeros in the invariant culture: 2.0 gives
    /// 2, 1.50 gives 1.5, 0.12345 gives 0.123.
    /// </summary>
    private static string F(double v) => v.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);

    [RelayCommand]
    private void ExportOfficeText(string? format)
    {
        // The edition check runs before the reading check, so non-premium users always see the
        // premium message.
        if (!Navigation.AppEdition.IsPremium)
        {
            OfficeTextExportStatus = "テキスト/RTF書き出しはプロプレミアム版限定の機能です。";
            return;
        }

        if (LastReading is null || string.IsNullOrWhiteSpace(PreviewText))
        {
            OfficeTextExportStatus = "テキスト/RTF書き出しは鑑定実行後に行えます。";
            return;
        }

        try
        {
            // Only rtf, in any letter case, selects RTF; null or any other value exports plain
            // text.
            bool rtf = string.Equals(format, "rtf", StringComparison.OrdinalIgnoreCase);
            var outputDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TarotPro", "Exports");
            // CreateDirectory does nothing when the folder already exists, so repeated exports
            // reuse the Documents\TarotPro\Exports folder.
            Directory.CreateDirectory(outputDir);
            var request = new TextReportExportRequest(
                CustomerName: LastReading.Subject.DisplayName,
                Theme: IntakeThemeText,
                SpreadName: SelectedSpreadName,
                ReadingText: ReadingEditorText ?? PreviewText ?? string.Empty,
                SummaryLines: BuildReportLines(LastReading),
                OutputDirectory: outputDir,
                Format: rtf ? TextReportFormat.Rtf : TextReportFormat.PlainText,
                Profile: CurrentProfile());

            var result = _textReportExporter.Export(request);
            // The export panel shows both the message and the output path, while the general
            // status bar gets only the message.
            OfficeTextExportStatus = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            // An exception is reported only in the export panel and leaves the general status
            // message unchanged.
            OfficeTextExportStatus = "書き出しに失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void ExportAppointmentsIcs()
    {
        if (!Navigation.AppEdition.IsPremium)
        {
            IcsExportStatus = "予約のカレンダー書き出し（.ics）はプロプレミアム版限定の機能です。";
            return;
        }

        // DateOnly.TryParse follows the current culture, so the required pattern in the message is
        // a hint rather than the only accepted form.
        if (!DateOnly.TryParse(IcsFromDateText, out var fromDate))
        {
            IcsExportStatus = "開始日は yyyy/MM/dd 形式で入力してください。";
            return;
        }

        // A missing, non-numeric, zero or negative day count falls back to 30 days, for example
        // "0" or "abc".
        if (!int.TryParse(IcsDaysText, out var days) || days < 1)
        {
            days = 30;
        }

        try
        {
            var outputDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TarotPro", "Exports");
            Directory.CreateDirectory(outputDir);
            // Exports all loaded appointments; the exporter receives the start date, day count and
            // output folder and decides what falls inside that range.
            var result = _icsExporter.Export(new IcsExportRequest(Appointments, fromDate, days, outputDir));
            IcsExportStatus = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            IcsExportStatus = "書き出しに失敗しました: " + ex.Message;
        }
    }
}
