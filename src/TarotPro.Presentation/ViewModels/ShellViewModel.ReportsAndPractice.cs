/*
 * Drives the reading desk's screens from one view model: it derives significator cards and
 * compatibility scores, turns the latest result into report requests for preview or PDF export,
 * and keeps customer, history, birthday, appointment and revenue lists in step. Compatibility
 * results are stored in LastCompatibility, and both preview and export read them from there, so a
 * pair must be computed before a compatibility report can be built. Preview and export share the
 * same request shape, differing mainly in output folder and in how the report kind string is
 * mapped. Data-store calls are awaited synchronously, and their failures are caught so the window
 * keeps working without a database.
 */
using CommunityToolkit.Mvvm.Input;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Presentation.Models;
using TarotPro.Rulesets;
using TarotPro.Application.Operations;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using FortuneKit.Diagnostics;

namespace TarotPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneKit.Presentation.ViewModels.FortuneShellViewModelBase
{
    /// <summary>入力中の二人（相談者 A の生年月日＋相手 B の登録済み情報）で一対一の相性を計算する。
    /// A の生年月日が未入力でも結果を返す。</summary>
    public bool ComputeOneToOneCompatibility()
    {
        // A blank intake name falls back to a fixed placeholder, so the card seed and the summary
        // always have a name to work with.
        var nameA = string.IsNullOrWhiteSpace(IntakeDisplayName) ? "ご相談者" : IntakeDisplayName.Trim();
        // Returns null only when the customer list is empty, and the method then stops before
        // drawing any card.
        var partner = ResolveCompatibilityPartner();
        if (partner is null)
        {
            CompatibilitySummary = "相性鑑定の相手が選択されていません。顧客を登録してください。";
            StatusMessage = "相性鑑定の相手が選択されていません。";
            return false;
        }
        try
        {
            // An unparsable or empty birth date becomes null rather than an error, so person A is
            // scored on the card alone.
            var birthA = TryParseBirth(IntakeBirthDateText, out var parsed) ? (DateOnly?)parsed : null;
            var result = ComputePair(nameA, birthA, partner.DisplayName, partner.BirthDate);
            // Stored for the compatibility preview and PDF export, which rebuild their content
            // from this result.
            LastCompatibility = result;
            // Cleared before refilling so rows from an earlier pair never mix with the new themes.
            CompatibilityThemes.Clear();
            foreach (var t in result.Themes)
            {
                CompatibilityThemes.Add(new CompatibilityThemeRow(t.Theme, t.Score, t.Grade, t.Comment));
            }
            CompatibilitySummary = $"{result.NameA}（{result.CardA.Card.JapaneseName}・{result.CardA.OrientationLabel}）× {result.NameB}（{result.CardB.Card.JapaneseName}・{result.CardB.OrientationLabel}）" +
                                   $"／総合スコア {result.OverallScore}：{result.Headline}";
            StatusMessage = $"{result.NameA} × {result.NameB} の相性を計算しました。";
            return true;
        }
        catch (Exception ex)
        {
            // Any failure from drawing or analysis ends up in both the summary and the status bar,
            // and the method returns false.
            CompatibilitySummary = "相性鑑定でエラーが発生しました: " + ex.Message;
            StatusMessage = CompatibilitySummary;
            return false;
        }
    }

    /// <summary>
    /// Prefers the explicitly chosen partner; otherwise the first customer whose id differs from
    /// the selected customer; otherwise the first customer at all, even if it is the selected one.
    /// With no selected customer, the null id differs from every customer, so the first customer is
    /// used.
    /// </summary>
    private CustomerListItem? ResolveCompatibilityPartner()
            => SelectedCompatibilityCustomerB
               ?? Customers.FirstOrDefault(c => c.CustomerId != SelectedCustomer?.CustomerId)
               ?? Customers.FirstOrDefault();

    /// <summary>
    /// Both sides use the same draw options and a name-derived seed, so the same two names give the
    /// same pair of seeds on every run.
    /// </summary>
    private TarotCompatibilityResult ComputePair(string nameA, DateOnly? birthA, string nameB, DateOnly? birthB)
    {
        // 同一条件で双方の代表カードを引いて比べる。
        var readingA = _engine.DrawSignificator(new ReadingSubject(nameA, "", "相性"), CompatibilityOptions(), SeedFromName(nameA));
        var readingB = _engine.DrawSignificator(new ReadingSubject(nameB, "", "相性"), CompatibilityOptions(), SeedFromName(nameB));
        // Birth dates are passed through to Analyze, which receives null for any side whose date
        // is unknown.
        return _engine.Analyze(readingA, readingB, birthA, birthB);
    }

    private DrawOptions CompatibilityOptions() => new(DrawMode.DigitalShuffle, AllowReversed, 50);

    /// <summary>
    /// An FNV-1a style 64-bit hash over the trimmed name's UTF-16 code units, giving a stable,
    /// non-negative seed without relying on string.GetHashCode, whose value is not stable across
    /// runs.
    /// </summary>
    private static long SeedFromName(string name)
    {
        // Multiplication is meant to wrap on overflow; unchecked keeps that from throwing in a
        // checked build.
        unchecked
        {
            long hash = 1469598103934665603L;
            var normalized = name.Trim();
            foreach (var ch in normalized)
            {
                hash ^= ch;
                hash *= 1099511628211L;
            }

            // Math.Abs throws on long.MinValue, so that single value maps to 0 instead.
            return Math.Abs(hash == long.MinValue ? 0 : hash);
        }
    }

    [RelayCommand]
    private void ComputeGroupCompatibility()
    {
        // Only ticked members count. Each member's registered birth date travels with its reading
        // into the pairwise analysis.
        var picked = GroupMembers.Where(m => m.IsSelected).Select(m => m.Customer).ToList();
        if (picked.Count < 2)
        {
            GroupSummary = "メンバーを2名以上選んでください。";
            return;
        }

        try
        {
            // 各メンバーの代表カードを引く→登録済み生年月日を渡して全組合せの相性を計算（バースカード込み）。
            var readings = picked
                .Select(c => (c.DisplayName, c.BirthDate, Reading: _engine.DrawSignificator(new ReadingSubject(c.DisplayName, "", "相性"), CompatibilityOptions(), SeedFromName(c.DisplayName))))
                .ToList();

            GroupPairs.Clear();
            var scores = new List<int>();
            // Every unordered pair once (j starts after i): 3 members give 3 pairs, and 4 members
            // give 6.
            for (var i = 0; i < readings.Count; i++)
            {
                for (var j = i + 1; j < readings.Count; j++)
                {
                    var result = _engine.Analyze(readings[i].Reading, readings[j].Reading, readings[i].BirthDate, readings[j].BirthDate);
                    scores.Add(result.OverallScore);
                    GroupPairs.Add(new GroupPairRow(readings[i].DisplayName, readings[j].DisplayName, result.OverallScore, GradeOf(result.OverallScore)));
                }
            }

            // The guard keeps Average from throwing on an empty list. Math.Round rounds halves to
            // even, so scores 70, 81 and 64 average 71.67 and show as 72, while an average of 72.5
            // shows as 72.
            var average = scores.Count == 0 ? 0 : (int)Math.Round(scores.Average());
            GroupSummary = $"{picked.Count} 名・{GroupPairs.Count} 組の相性を計算しました（平均スコア {average}）。";
            StatusMessage = $"{picked.Count} 名のグループ相性を計算しました。";
        }
        catch (Exception ex)
        {
            // Only the group summary shows the error; GroupPairs keeps whatever rows were added
            // before the failure.
            GroupSummary = "計算でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Bands are checked top-down, so each score lands in the first band it meets: 80 and above is
    /// the top grade, and 64 falls to the third band because it misses 65.
    /// </summary>
    private static string GradeOf(int score) => score switch
    {
        >= 80 => "非常に良い",
        >= 65 => "良い",
        >= 50 => "普通",
        >= 35 => "やや注意",
        _ => "要配慮",
    };

    [RelayCommand]
    private async Task RefreshPreviewAsync(string? kind = null)
    {
        // Stops a second render from starting while one is still running.
        if (IsPreviewBusy)
        {
            return;
        }

        // A blank kind reuses the last kind, which is how a theme change re-renders the same
        // report type.
        _previewKind = string.IsNullOrWhiteSpace(kind) ? _previewKind : kind;
        var request = BuildPreviewRequest(_previewKind);
        // Null means there is nothing to render yet: no compatibility result, or no reading and
        // preview text.
        if (request is null)
        {
            PreviewStatus = "プレビューは鑑定実行後に表示できます。";
            return;
        }

        IsPreviewBusy = true;
        PreviewStatus = "プレビューを生成中…";
        try
        {
            // Rendering runs on the thread pool. After the await, the pages are copied into the
            // bound collection on the captured context.
            var pages = await Task.Run(() => _previewer.RenderPagesAsync(request));
            PreviewPages.Clear();
            foreach (var p in pages)
            {
                PreviewPages.Add(p);
            }
            // Falls back to a default label when the selected theme id matches no option.
            var themeName = PdfDesignThemeOptions.FirstOrDefault(t => t.Id == SelectedDesignThemeId)?.DisplayName ?? "既定";
            PreviewStatus = $"全{pages.Count}ページ ／ デザイン: {themeName}（出力と同じ実ページ）";
        }
        catch (Exception ex)
        {
            PreviewStatus = "プレビュー生成でエラー: " + ex.Message;
        }
        finally
        {
            // Always cleared, even after an error, so later previews are not blocked.
            IsPreviewBusy = false;
            if (_previewRerunPending)
            {
                _previewRerunPending = false;
                _ = RefreshPreviewAsync(_previewKind);
            }
        }
    }

    /// <summary>デザイン変更時はプレビューを自動で作り直す（生成済みまたは生成中の場合のみ）。</summary>
    protected override void OnDesignThemeChanged()
    {
        // Re-renders only when a preview already exists or is being made, so changing the design
        // on a fresh screen does no rendering work.
        if (PreviewPages.Count > 0 || IsPreviewBusy)
        {
            // A render already running keeps the old design, so it is run again when it ends.
            _previewRerunPending = IsPreviewBusy;
            // Fire-and-forget: the task is discarded and not awaited.
            _ = RefreshPreviewAsync(_previewKind);
        }
    }

    /// <summary>
    /// Case-insensitive; null, empty and unknown kinds fall through to Standard. Several aliases
    /// share Detail or Business.
    /// </summary>
    private static ReportExportKind MapPreviewKind(string? kind) => (kind ?? "").ToLowerInvariant() switch
    {
        "summary" => ReportExportKind.Summary,
        "annual" or "naming" or "detail" => ReportExportKind.Detail,
        "compatibility" => ReportExportKind.Compatibility,
        "company" or "business" => ReportExportKind.Business,
        _ => ReportExportKind.Standard,
    };

    /// <summary>直近のカップル相性計算結果をPDF用の構造化データに変換する。</summary>
    private (string Name, string ReadingText, IReadOnlyList<ReadingLineDto> Lines)? BuildCompatibilityExportContent()
    {
        // Null when no pair has been computed this session; both callers treat that as "nothing to
        // export".
        if (LastCompatibility is not { } result)
        {
            return null;
        }

        var headerName = result.NameA + "＆" + result.NameB;
        var readingText = BuildCompatibilityReadingText(result);
        var lines = BuildCompatibilityReportLines(result);
        return (headerName, readingText, lines);
    }

    /// <summary>
    /// Builds the report body as fixed sections in order: overview, per-theme scores, overall
    /// message and advice notes, separated by blank lines.
    /// </summary>
    private static string BuildCompatibilityReadingText(TarotCompatibilityResult result)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("【相性の概要】");
        sb.AppendLine($"{result.NameA} 様の代表カードは「{result.CardA.Card.DisplayName}（{result.CardA.OrientationLabel}）」、{result.NameB} 様の代表カードは「{result.CardB.Card.DisplayName}（{result.CardB.OrientationLabel}）」でした。");
        sb.AppendLine(result.Headline);

        // プレミアム文章ライブラリが有効なら、大アルカナの代表カードについて対人関係の記事を織り込む。
        if (TarotPro.Text.Library.PremiumReadingLibrary.Enabled)
        {
            // Articles are added only for major arcana cards, each side checked on its own; a
            // lookup that finds nothing simply adds no text.
            if (result.CardA.Card.IsMajor)
            {
                var articleA = TarotPro.Text.Library.MajorThemeLibrary.Find(result.CardA.Card.CardKey, "social");
                if (articleA is not null)
                {
                    sb.AppendLine(articleA.Body);
                }
            }
            if (result.CardB.Card.IsMajor)
            {
                var articleB = TarotPro.Text.Library.MajorThemeLibrary.Find(result.CardB.Card.CardKey, "social");
                if (articleB is not null)
                {
                    sb.AppendLine(articleB.Body);
                }
            }
        }

        sb.AppendLine();
        sb.AppendLine("【観点別の相性】");
        foreach (var t in result.Themes)
        {
            sb.AppendLine($"・{t.Theme}：{t.Score}点（{t.Grade}）－{t.Comment}");
        }

        sb.AppendLine();
        sb.AppendLine("【総合メッセージ】");
        sb.AppendLine($"お二人の総合相性スコアは {result.OverallScore} 点でした。{result.Headline}");
        sb.AppendLine("代表カードの元素（エレメンタル・ディグニティ）・正逆・大小アルカナの調和を軸に、生年月日が判明している場合はタロット数秘（バースカード）の関係も加味した参考指標です。");

        sb.AppendLine();
        sb.AppendLine("【二人の関係についてのアドバイス】");
        foreach (var note in result.Notes)
        {
            sb.AppendLine(note);
        }
        sb.AppendLine("スコアや評価はあくまで参考であり、関係の良し悪しを断定するものではありません。対話と歩み寄りを大切にしてください。");

        // TrimEnd drops the newline left by the last AppendLine.
        return sb.ToString().TrimEnd();
    }

    private static IReadOnlyList<ReadingLineDto> BuildCompatibilityReportLines(TarotCompatibilityResult result)
    {
        // Each row carries a section, a label, a value and an extra field. The summary rows come
        // first so they lead the report.
        var lines = new List<ReadingLineDto>
        {
            new("概要", "お相手A", result.NameA, ""),
            new("概要", "お相手B", result.NameB, ""),
            new("概要", "総合スコア", $"{result.OverallScore} 点", ""),
            new("概要", "総評", result.Headline, ""),
        };

        // The extra field packs the image file and an orientation flag joined by "|": "R" for
        // reversed, "U" otherwise, e.g. "card.png|R".
        lines.Add(new("カード", $"1. {result.NameA} 様の代表カード", result.CardA.Card.JapaneseName + "（" + result.CardA.OrientationLabel + "）", result.CardA.Card.ImageFile + "|" + (result.CardA.Orientation == Orientation.Reversed ? "R" : "U")));
        lines.Add(new("カード", $"2. {result.NameB} 様の代表カード", result.CardB.Card.JapaneseName + "（" + result.CardB.OrientationLabel + "）", result.CardB.Card.ImageFile + "|" + (result.CardB.Orientation == Orientation.Reversed ? "R" : "U")));

        foreach (var t in result.Themes)
        {
            lines.Add(new("観点別スコア", t.Theme, $"{t.Score}点（{t.Grade}）", t.Comment));
        }

        return lines;
    }

    /// <summary>
    /// Preview requests always target the temp folder, so previewing never writes into the user's
    /// PDF folder.
    /// </summary>
    private ReportExportRequest? BuildPreviewRequest(string kind)
    {
        var exportKind = MapPreviewKind(kind);

        // Compatibility needs only LastCompatibility; other kinds need a reading and non-blank
        // preview text.
        if (exportKind == ReportExportKind.Compatibility)
        {
            var compat = BuildCompatibilityExportContent();
            if (compat is null)
            {
                return null;
            }

            return new ReportExportRequest(
                compat.Value.Name,
                "相性鑑定",
                CompatibilityRuleSetLabel,
                compat.Value.ReadingText,
                compat.Value.Lines,
                Path.GetTempPath(),
                exportKind,
                CurrentProfile(),
                IsTrial: IsTrial,
                DesignThemeId: SelectedDesignThemeId);
        }

        if (LastReading is null || string.IsNullOrWhiteSpace(PreviewText))
        {
            return null;
        }
        // The spread layout drawing is included only when a presenter exists; otherwise null is
        // passed.
        var layoutSvg = Presenter is null ? null : SpreadLayoutSvgBuilder.Build(Presenter);
        return new ReportExportRequest(
            LastReading.Subject.DisplayName,
            IntakeThemeText,
            SelectedSpreadName,
            ReadingEditorText ?? PreviewText ?? "",
            BuildReportLines(LastReading),
            Path.GetTempPath(),
            exportKind,
            CurrentProfile(),
            layoutSvg,
            IsTrial,
            DesignThemeId: SelectedDesignThemeId);
    }

    [RelayCommand]
    private async Task ExportPdfReportAsync(string? kind = null)
    {
        // This mapping differs from the preview one: it accepts Premium aliases but has no
        // Business branch, so business kinds export as Standard.
        var exportKind = (kind ?? "").ToLowerInvariant() switch
        {
            "summary" => ReportExportKind.Summary,
            "detail" or "annual" => ReportExportKind.Detail,
            "compatibility" => ReportExportKind.Compatibility,
            "premium" or "complete" or "完全" or "full" => ReportExportKind.Premium,
            _ => ReportExportKind.Standard,
        };

        (string Name, string ReadingText, IReadOnlyList<ReadingLineDto> Lines)? compatibilityExport = null;
        // Checks the needed content before asking for a folder, so the user is never prompted when
        // nothing can be exported.
        if (exportKind == ReportExportKind.Compatibility)
        {
            compatibilityExport = BuildCompatibilityExportContent();
            if (compatibilityExport is null)
            {
                PdfStatusMessage = "相性鑑定書は「相性鑑定」画面で相性を計算してから作成できます。";
                return;
            }
        }
        else if (LastReading is null || string.IsNullOrWhiteSpace(PreviewText))
        {
            PdfStatusMessage = "PDFは鑑定実行後に作成できます。";
            return;
        }
        // 保存先（毎回確認する設定なら、その場で保存先を指定できる）
        var saveDirectory = PdfSaveFolderDisplay;
        if (AskPdfLocationEachTime)
        {
            // A null result means the dialog was cancelled, and nothing is written or remembered.
            var picked = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", saveDirectory);
            if (picked is null)
            {
                PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
                return;
            }
            saveDirectory = picked;
        }
        // The folder is stored and remembered before the export runs, so it stays chosen even if
        // the export then fails.
        PdfSaveFolder = saveDirectory;
        AppState.SetLastPdfFolder(saveDirectory);
        try
        {
            // The compatibility branch uses the tuple built earlier. Otherwise LastReading was
            // already checked as non-null above, which is why the ! is safe to rely on here.
            var request = compatibilityExport is { } c
                ? new ReportExportRequest(
                    c.Name,
                    "相性鑑定",
                    CompatibilityRuleSetLabel,
                    c.ReadingText,
                    c.Lines,
                    saveDirectory,
                    exportKind,
                    CurrentProfile(),
                    IsTrial: IsTrial,
                    DesignThemeId: SelectedDesignThemeId)
                : new ReportExportRequest(
                    LastReading!.Subject.DisplayName,
                    IntakeThemeText,
                    SelectedSpreadName,
                    ReadingEditorText ?? PreviewText ?? "",
                    exportKind == ReportExportKind.Premium ? BuildCompleteReportLines(LastReading) : BuildReportLines(LastReading),
                    saveDirectory,
                    exportKind,
                    CurrentProfile(),
                    Presenter is null ? null : SpreadLayoutSvgBuilder.Build(Presenter),
                    IsTrial,
                    DesignThemeId: SelectedDesignThemeId);
            var result = await _exportPdf.ExecuteAsync(request);
            // The output path goes on its own line under the result message.
            PdfStatusMessage = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = "PDF作成でエラーが発生しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task PolishReadingTextAsync()
    {
        // Edited text takes priority over the generated preview.
        var text = ReadingEditorText ?? PreviewText;
        if (string.IsNullOrWhiteSpace(text))
        {
            StatusMessage = "仕上げ対象の鑑定文がありません。";
            return;
        }

        // The polished text overwrites the editor text, and the use case's Mode string becomes the
        // status message.
        var result = await _polishText.ExecuteAsync(text);
        ReadingEditorText = result.Text;
        StatusMessage = result.Mode;
    }

    [RelayCommand]
    private void CreateCustomer()
    {
        // The trial cap counts the in-memory list, so rows added without being saved also count
        // toward the five.
        if (IsTrial && Customers.Count >= 5)
        {
            StatusMessage = "体験版では顧客登録は5件までです。ライセンス認証で無制限になります（設定→ライセンス）。";
            return;
        }
        var name = string.IsNullOrWhiteSpace(IntakeDisplayName) ? "ご相談者" : IntakeDisplayName.Trim();
        // Only the listed spellings map to a gender; anything else, including blank, stays
        // unspecified.
        var gender = IntakeGenderText.Trim() switch { "男" or "男性" => Gender.Male, "女" or "女性" => Gender.Female, _ => Gender.Unspecified };

        // An unparsable birth date is stored as 2000-01-01, which then also drives birthday
        // alerts.
        var birth = TryParseBirth(IntakeBirthDateText, out var parsedBirth) ? parsedBirth : new DateOnly(2000, 1, 1);
        // Provisional id from the clock, e.g. 14:03:27.045 gives "C-140327045". It is kept only if
        // the save fails.
        var row = new CustomerListItem(
            $"C-{DateTime.Now:HHmmssfff}", name, "", birth, null,
            GenderLabel(gender), "未実行");
        var saveFailed = false;

        try
        {
            // The async use case is waited on synchronously, blocking the UI thread until it
            // finishes.
            var detail = _createCustomer.ExecuteAsync(new(name, "", birth, null, gender, "", ""))
                .GetAwaiter().GetResult();
            row = row with { CustomerId = detail.CustomerId };
        }
        catch (Exception ex)
        {
            // Set when the save throws, so the failure text below is not replaced by the success
            // message.
            saveFailed = true; // DB未接続でも一覧には出す
            StatusMessage = "DB保存に失敗したため一覧のみへ追加しました: " + ex.Message;
        }

        // New customers go to the top of both the customer list and the group picker, and become
        // the selection.
        Customers.Insert(0, row);
        GroupMembers.Insert(0, new SelectableMember(row));
        SelectedCustomer = row;
        if (!saveFailed)
        {
            StatusMessage = $"顧客「{name}」を登録しました。";
        }
    }

    /// <summary>選択中の顧客の鑑定履歴を読み込む。</summary>
    private void RefreshReadingHistory()
    {
        // Cleared first so the previous customer's rows never stay visible, even when loading
        // fails.
        ReadingHistory.Clear();
        if (SelectedCustomer is null)
        {
            ReadingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。";
            return;
        }
        try
        {
            // Loads at most 50 sessions. Each spread id is shown by its display name when known,
            // otherwise as the raw id.
            var sessions = _listReadingSessions.ExecuteAsync(SelectedCustomer.CustomerId, 50).GetAwaiter().GetResult();
            foreach (var session in sessions)
            {
                ReadingHistory.Add(new ReadingHistoryRow(
                    session.CreatedAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm"),
                    session.Theme,
                    SpreadItems.FirstOrDefault(sp => sp.SpreadId == session.RuleSetId)?.DisplayName ?? session.RuleSetId));
            }
            ReadingHistoryStatus = sessions.Count == 0
                ? $"{SelectedCustomer.DisplayName} 様の鑑定履歴はまだありません。"
                : $"{SelectedCustomer.DisplayName} 様の鑑定履歴 {sessions.Count} 件";
        }
        catch
        {
            ReadingHistoryStatus = "鑑定履歴を読み込めませんでした（DB未接続）。";
        }
    }

    /// <summary>本日から30日以内に誕生日を迎える顧客を、通知一覧に出す。</summary>
    [RelayCommand]
    private void RefreshCustomerAlerts()
    {
        BirthdayAlerts.Clear();
        var today = DateOnly.FromDateTime(DateTime.Today);
        foreach (var c in Customers)
        {
            // The day is clamped to the month's length, so a 29 February birthday counts as 28
            // February in non-leap years.
            var next = new DateOnly(today.Year, c.BirthDate.Month, Math.Min(c.BirthDate.Day, DateTime.DaysInMonth(today.Year, c.BirthDate.Month)));
            // A birthday already passed this year moves to next year: on 20 December, a 5 January
            // birthday is 16 days away.
            if (next < today)
            {
                next = new DateOnly(today.Year + 1, c.BirthDate.Month, Math.Min(c.BirthDate.Day, DateTime.DaysInMonth(today.Year + 1, c.BirthDate.Month)));
            }
            var daysLeft = next.DayNumber - today.DayNumber;
            // Inclusive on both ends: a birthday today shows with 0 days left. Born 2000-02-29, on
            // 2025-02-10 the next date is 2025-02-28, 18 days left, turning 25.
            if (daysLeft is >= 0 and <= 30)
            {
                var turns = next.Year - c.BirthDate.Year;
                BirthdayAlerts.Add(new CustomerAlert(c.DisplayName, $"{next:M/d}（あと{daysLeft}日）", $"{turns}歳の誕生日"));
            }
        }
        AlertSummary = $"今後30日の誕生日 {BirthdayAlerts.Count} 件";
    }

    [RelayCommand]
    private void AddAppointment()
    {
        // Parsing follows the current culture; the message only suggests a format.
        if (!DateTime.TryParse(NewAppointmentDate, out var date))
        {
            StatusMessage = "予約日時は yyyy/MM/dd HH:mm 形式で入力してください。";
            return;
        }
        // An unparsable fee leaves fee at 0, and the booking still goes ahead.
        _ = int.TryParse(NewAppointmentFee, out var fee);
        var name = !string.IsNullOrWhiteSpace(NewAppointmentName) ? NewAppointmentName.Trim() : (SelectedCustomer?.DisplayName ?? "新規予約");
        try
        {
            // The parsed time is given the local offset unless it came back as UTC.
            var dto = _createAppointment.ExecuteAsync(new(name, new DateTimeOffset(date), fee, NewAppointmentTheme.Trim(), "予約", "")).GetAwaiter().GetResult();
            Appointments.Insert(0, dto);
            // Revenue is recomputed so the upcoming count and totals include the new booking.
            RefreshRevenue();
            // Only the name is cleared; the date, fee and theme stay for the next entry.
            NewAppointmentName = "";
            StatusMessage = $"予約「{name}（{date:yyyy/MM/dd HH:mm}）」を登録しました。";
        }
        catch (Exception ex)
        {
            StatusMessage = "予約の登録に失敗しました: " + ex.Message;
        }
    }

    private void LoadPractice()
    {
        try
        {
            // Practice setup must finish before appointments are listed; if either step fails,
            // everything after it in this method is skipped.
            _initializePractice.ExecuteAsync().GetAwaiter().GetResult();
            Appointments.Clear();
            foreach (var a in _listAppointments.ExecuteAsync(50).GetAwaiter().GetResult())
            {
                Appointments.Add(a);
            }
            RefreshRevenue();
        }
        catch
        {
            // DB未接続でも本体UIは起動させる
        }
    }

    /// <summary>
    /// The summary line is set first and then up to 12 monthly rows are loaded. If either call
    /// fails, the summary text is replaced, and the monthly list may already be cleared.
    /// </summary>
    private void RefreshRevenue()
    {
        try
        {
            var s = _getRevenue.ExecuteAsync().GetAwaiter().GetResult();
            RevenueSummaryText = $"今月 {s.MonthCount} 件 / 今月売上 {s.MonthRevenue:N0} 円　｜　通算 {s.TotalCount} 件 / {s.TotalRevenue:N0} 円　｜　今後の予約 {s.UpcomingCount} 件";

            MonthlyRevenue.Clear();
            foreach (var row in _getMonthlyRevenue.ExecuteAsync(12).GetAwaiter().GetResult())
            {
                MonthlyRevenue.Add(row);
            }
        }
        catch
        {
            RevenueSummaryText = "売上集計は利用できません（DB未接続）。";
        }
    }
}
