/*
 * Turns the latest reading held by the shell into customer-facing output: a mail draft, an
 * indented JSON file under Documents, AI prompt material, a social-post summary and report lines.
 * It also draws one representative card for each row of a name/question CSV. Each finished reading
 * is saved to an archive, and an archived reading can be replayed by restoring the intake fields
 * and recomputing, either from the stored manual cards or from the stored seed. A custom spread is
 * edited through UserSpreadPositions, which is kept numbered 1..n, and is then saved and pushed
 * into the spread catalog. Most commands read LastReading and report through StatusMessage plus a
 * status field of their own.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using FortuneKit.Application.Operations;
using FortuneKit.Presentation.ViewModels;
using CommunityToolkit.Mvvm.Input;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Rulesets;
using System.Collections.Generic;
using System.Linq;
using TarotPro.Presentation.Models;
using TarotPro.Presentation.Navigation;

namespace TarotPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    [RelayCommand]
    private void GenerateMailDraft()
    {
        // With no reading there is nothing to summarise, so the draft box shows a prompt instead
        // of keeping an old draft.
        if (LastReading is null)
        {
            MailDraftText = "鑑定実行後に下書きを生成できます。";
            return;
        }

        string customer = LastReading.Subject.DisplayName;
        // A blank or whitespace-only brand falls back to a generic service name, so the thank-you
        // line never has an empty gap.
        string brand = string.IsNullOrWhiteSpace(BrandName) ? "タロット鑑定" : BrandName;
        // Cards are listed by position index rather than by draw order and joined with the
        // Japanese comma, for example "過去＝A（正位置）、現在＝B（逆位置）" for two cards.
        string cards = string.Join("、", LastReading.Cards.OrderBy(c => c.Position.Index).Select(c => $"{c.Position.Name}＝{c.Card.JapaneseName}（{c.OrientationLabel}）"));

        var sb = new StringBuilder();
        sb.Append($"{customer} 様\n\n");
        sb.Append($"この度は{brand}をご利用いただきありがとうございます。\n");
        sb.Append($"ご相談（テーマ: {IntakeThemeText}）について、{LastReading.Spread.DisplayName}で占いました。\n\n");
        sb.Append($"■ 引いたカード\n{cards}\n\n");
        sb.Append($"■ 所見の要約\n{FirstLines(PreviewText, 4)}\n\n");
        sb.Append("詳しい鑑定書（PDF）を添付しております。ご不明点はお気軽にご返信ください。\n\n");
        // Signature lines are added only when they are set, so an unset name or contact adds no
        // empty line.
        if (!string.IsNullOrWhiteSpace(PractitionerName)) sb.Append(PractitionerName + "\n");
        if (!string.IsNullOrWhiteSpace(PractitionerContact)) sb.Append(PractitionerContact + "\n");

        MailDraftText = sb.ToString();
        StatusMessage = "鑑定書メールの下書きを生成しました（本文をコピーしてご利用ください）。";
    }

    [RelayCommand]
    private void ExportReadingJson()
    {
        if (LastReading is null)
        {
            JsonExportStatus = "鑑定実行後にエクスポートできます。";
            return;
        }

        try
        {
            // The path is Documents/TarotPro/Exports, and CreateDirectory does nothing if the
            // folder already exists, so later exports reuse it.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TarotPro", "Exports");
            Directory.CreateDirectory(dir);
            // Splitting on invalid file-name characters and joining with "_" replaces each such
            // character, so "A/B" becomes "A_B" and two invalid characters in a row become two
            // underscores.
            string safeCustomer = string.Join("_", LastReading.Subject.DisplayName.Split(Path.GetInvalidFileNameChars()));
            // The stamp uses local time to the second, and WriteAllText replaces any existing file
            // at the same path.
            string filePath = Path.Combine(dir, $"{safeCustomer}_{DateTime.Now:yyyyMMdd_HHmmss}.json");

            // The anonymous object is serialised with no naming policy, so its property names
            // become the JSON keys exactly as written. DrawnAt uses the round-trip "o" format, and
            // the cards are sorted by position index.
            var export = new
            {
                DisplayName = LastReading.Subject.DisplayName,
                Question = LastReading.Subject.Question,
                Theme = LastReading.Subject.Theme,
                Spread = LastReading.Spread.DisplayName,
                SpreadId = LastReading.Spread.SpreadId,
                Seed = LastReading.Seed,
                Mode = LastReading.Mode.ToString(),
                AllowReversed = LastReading.AllowReversed,
                DrawnAt = LastReading.DrawnAt.ToString("o"),
                MasterVersion = LastReading.MasterVersion,
                Signature = LastReading.DrawSignature,
                Cards = LastReading.Cards.OrderBy(c => c.Position.Index).Select(c => new
                {
                    Index = c.Position.Index,
                    Position = c.Position.Name,
                    Card = c.Card.JapaneseName,
                    CardId = c.Card.CardId,
                    Orientation = c.OrientationLabel,
                    Meaning = c.BaseMeaning
                })
            };
            // An I/O or serialisation exception goes to the catch, which reports only in the
            // export panel and leaves StatusMessage unchanged.
            File.WriteAllText(filePath, JsonSerializer.Serialize(export, new JsonSerializerOptions { WriteIndented = true }));
            JsonExportStatus = $"JSONを書き出しました:\n{filePath}";
            StatusMessage = "鑑定結果JSONをエクスポートしました。";
        }
        catch (Exception ex)
        {
            JsonExportStatus = $"エクスポートに失敗しました: {ex.Message}";
        }
    }
    [RelayCommand]
    private void RunBatchReading()
    {
        // The table is cleared first, so a rejected path leaves an empty table rather than the
        // previous run's rows.
        BatchResults.Clear();
        // Surrounding quotes are stripped so a quoted pasted path works, for example
        // "\"C:\\a.csv\"" becomes C:\a.csv.
        string path = BatchCsvPath.Trim().Trim('"');
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            BatchStatus = "CSVファイルのパスが正しくありません。氏名,質問（または氏名のみ）のCSVを指定してください。";
            return;
        }

        try
        {
            // The whole file is read at once; if the read fails, the outer catch handles it.
            string[] lines = File.ReadAllLines(path);
            int ok = 0; int total = 0;
            foreach (string line in lines)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                // Every comma splits the line: column 0 is the name, column 1 is the question, and
                // any further columns are ignored.
                string[] parts = line.Split(',');
                string name = parts[0].Trim();
                // Rows with an empty name, and header rows recognised only by the exact text "氏名"
                // or "name", are skipped and not counted in total.
                if (name.Length == 0 || name == "氏名" || name == "name") continue; // ヘッダ行スキップ
                total++;
                string question = parts.Length > 1 ? parts[1].Trim() : "";
                try
                {
                    // Every row is read with the fixed theme "総合", whatever the intake screen
                    // shows.
                    var subject = new ReadingSubject(name, question, "総合");
                    // Each row uses digital shuffle and the shell's current AllowReversed setting.
                    var opts = new DrawOptions(DrawMode.DigitalShuffle, AllowReversed, 50);
                    // 代表カード（1枚目）を採用
                    var r = _engine.DrawSignificator(subject, opts, SeedFromName(name));
                    // Only the first card of the draw is kept as the row's representative card.
                    var first = r.Cards[0];
                    BatchResults.Add(new BatchReadingRow(name, first.Card.JapaneseName, first.OrientationLabel,
                        first.Card.IsMajor ? "大アルカナ" : TarotCodes.Element(first.Card.Suit), ""));
                    ok++;
                }
                catch (Exception ex)
                {
                    // A failure on one row becomes a row with the message in its last column, and
                    // the loop goes on, so ok counts only successes.
                    BatchResults.Add(new BatchReadingRow(name, "", "", "", ex.Message));
                }
            }
            // For example, 5 counted rows with 3 successes reads as 5 rows, 3 drawn, 2 failed.
            BatchStatus = $"{total} 件中 {ok} 件の代表カードを引きました（失敗 {total - ok} 件）。";
            StatusMessage = "CSV一括鑑定（代表カード）を実行しました。";
        }
        catch (Exception ex)
        {
            BatchStatus = $"一括鑑定でエラーが発生しました: {ex.Message}";
        }
    }

    // ---- 鑑定結果アーカイブ（鑑定結果の履歴・再現機能） ----

    /// <summary>鑑定実行直後に、鑑定結果を過去鑑定アーカイブへ保存する。</summary>
    private void SaveReadingSnapshot()
    {
        if (LastReading is null) return;
        try
        {
            // The snapshot is tagged with the selected customer's id, or an empty string when no
            // customer is selected. The archive list is then reloaded so the new entry shows at
            // once.
            _readingArchive.Save(TarotPro.Application.Operations.ReadingSnapshot.FromReading(LastReading, SelectedCustomer?.CustomerId ?? ""));
            LoadReadingArchive();
        }
        catch
        {
            // 保存失敗は鑑定本体の成功を妨げない。
        }
    }

    private void LoadReadingArchive()
    {
        // The list is cleared before the try, so a failed query leaves it empty rather than stale,
        // and the error itself is dropped.
        ReadingArchive.Clear();
        try
        {
            // Passes null instead of a customer id when no customer is selected; 50 is the second
            // argument in both cases.
            foreach (var item in SelectedCustomer is null
                ? _readingArchive.List(null, 50)
                : _readingArchive.List(SelectedCustomer.CustomerId, 50))
            {
                // The summary shows at most the first four cards by index as name(逆) or name(正);
                // any orientation other than "逆位置" shows as 正. Five cards give four entries
                // followed by "…".
                string summary = string.Join(
                    "・",
                    item.Cards.OrderBy(c => c.Index).Take(4).Select(c => c.CardName + "(" + (c.Orientation == "逆位置" ? "逆" : "正") + ")"));
                if (item.Cards.Count > 4)
                {
                    summary += "…";
                }

                // SavedAt is converted to local time for display, so the shown time follows the
                // machine's time zone.
                ReadingArchive.Add(new ReadingArchiveRow(
                    item.Id,
                    item.SavedAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm"),
                    item.Theme,
                    item.SpreadName,
                    summary));
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// 過去の鑑定結果アーカイブから1件を選んで、保存された条件（手動入力のカード、またはシード）で鑑定を再現する。
    /// </summary>
    [RelayCommand]
    private void ReproduceReading(string id)
    {
        // A blank id does nothing, with no status message.
        if (string.IsNullOrWhiteSpace(id)) return;
        var snapshot = _readingArchive.Get(id);
        if (snapshot is null)
        {
            StatusMessage = "選択した過去鑑定が見つかりませんでした。";
            return;
        }

        // The intake fields, spread and reversal flag are all restored before either recompute
        // call below, so they are in place when it runs.
        IntakeDisplayName = snapshot.DisplayName;
        IntakeQuestion = snapshot.Question;
        IntakeThemeText = snapshot.Theme;
        SelectedSpreadId = snapshot.SpreadId;
        AllowReversed = snapshot.AllowReversed;
        // A manual snapshot is rebuilt as one "cardId,逆" or "cardId,正" line per card in index
        // order. Any other snapshot is replayed from its stored seed under digital shuffle.
        if (snapshot.IsManual)
        {
            DrawModeText = "手動入力";
            ManualCardsText = string.Join(
                "\n",
                snapshot.Cards.OrderBy(c => c.Index).Select(c => c.CardId + "," + (c.Orientation == "逆位置" ? "逆" : "正")));
            RecomputeReading();
        }
        else
        {
            DrawModeText = "デジタルシャッフル";
            RecomputeReadingWithSeed(snapshot.Seed);
        }

        StatusMessage = $"過去鑑定（{snapshot.SavedAt.ToLocalTime():yyyy/MM/dd HH:mm}・{snapshot.SpreadName}）を再現しました。";
        SelectedScreen = AppScreen.SpreadBoard;
    }

    // ---- ユーザー定義スプレッド: 配置エディタ ----

    private void LoadUserSpread()
    {
        // The editor always loads from the fixed id "TAROT_USER_DEFINED", the same id
        // SaveUserSpread writes.
        var spread = _spreadCatalog.GetRequired("TAROT_USER_DEFINED").Spread;
        UserSpreadName = spread.DisplayName;
        UserSpreadDescription = spread.Description;
        // Invariant culture writes "1.5" with a dot whatever the UI culture, which matches the
        // invariant parse in SaveUserSpread.
        UserSpreadAspectText = spread.AspectRatio.ToString(CultureInfo.InvariantCulture);
        UserSpreadPositions.Clear();
        foreach (var position in spread.Positions.OrderBy(p => p.Index))
        {
            UserSpreadPositions.Add(new EditablePosition(position.Index, position.Name, position.Meaning, position.X, position.Y, position.Rotation));
        }

        SyncUserSpreadText();
    }

    [RelayCommand]
    private void AddUserPosition()
    {
        // Count + 1 is the next free number only while indexes stay 1..n, which the reindex after
        // each removal keeps true. A new position starts at the centre (0.5, 0.5) with no
        // rotation.
        int index = UserSpreadPositions.Count + 1;
        UserSpreadPositions.Add(new EditablePosition(index, $"ポジション{index}", "（編集してください）", 0.5, 0.5, 0));
        UserSpreadStatus = $"ポジション{index}を追加しました。盤面でドラッグして配置を調整できます。";
    }

    [RelayCommand]
    private void RemoveUserPosition(EditablePosition position)
    {
        if (position is null) return;
        // The remaining positions are renumbered with no gaps; for example, removing 2 from 1, 2,
        // 3 leaves 1, 2.
        UserSpreadPositions.Remove(position);
        ReindexUserPositions();
        UserSpreadStatus = "ポジションを削除しました。";
    }

    private void ReindexUserPositions()
    {
        // Numbers follow the collection order, not the old Index values.
        int index = 1;
        foreach (var position in UserSpreadPositions)
        {
            position.Index = index++;
        }
    }

    private void SyncUserSpreadText()
    {
        // Builds one "name|meaning|F(X)|F(Y)|rotation" line per position, in index order.
        UserSpreadPositionsText = string.Join(
            "\n",
            UserSpreadPositions.OrderBy(p => p.Index).Select(p => $"{p.Name}|{p.Meaning}|{F(p.X)}|{F(p.Y)}|{p.Rotation}"));
    }

    [RelayCommand]
    private void SaveUserSpread()
    {
        if (UserSpreadPositions.Count == 0)
        {
            UserSpreadStatus = "ポジションを1つ以上追加してください。";
            return;
        }

        // Renumbering before the positions are built makes the saved indexes run 1..n in
        // collection order.
        ReindexUserPositions();
        // Text that is not an invariant number, or is zero or negative, falls back to 1.5. For
        // example, "2,0" fails to parse because thousands separators are not allowed, and gives
        // 1.5.
        double aspect = double.TryParse(UserSpreadAspectText.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedAspect) && parsedAspect > 0
            ? parsedAspect
            : 1.5;

        // Blank names become ポジションn, a null meaning becomes empty, and X and Y are clamped to 0..1
        // (1.2 becomes 1.0, -0.1 becomes 0.0), while rotation passes through as entered.
        var positions = UserSpreadPositions
            .OrderBy(p => p.Index)
            .Select(p => new SpreadPosition(
                p.Index,
                string.IsNullOrWhiteSpace(p.Name) ? $"ポジション{p.Index}" : p.Name.Trim(),
                $"Position {p.Index}",
                (p.Meaning ?? "").Trim(),
                Math.Clamp(p.X, 0.0, 1.0),
                Math.Clamp(p.Y, 0.0, 1.0),
                p.Rotation))
            .ToList();

        // The description falls back to a default sentence when it is blank.
        var spread = new SpreadDefinition(
            "TAROT_USER_DEFINED",
            "ユーザー定義スプレッド",
            "ユーザー定義",
            string.IsNullOrWhiteSpace(UserSpreadDescription) ? "ユーザー定義スプレッドです。" : UserSpreadDescription.Trim(),
            aspect,
            positions);

        // The catalog is refreshed only after the store is saved, so later catalog lookups see the
        // new spread.
        _userSpreadStore.Save(spread);
        _spreadCatalog.Refresh();
        SyncUserSpreadText();
        UserSpreadStatus = $"ユーザー定義スプレッド（{positions.Count}ポジション）を保存しました（{DateTime.Now:HH:mm}）。スプレッド選択で『ユーザー定義スプレッド』を選ぶと反映されます。";
        StatusMessage = "ユーザー定義スプレッドを保存しました。";

        // The current reading is rebuilt only when the user spread is the one selected.
        if (SelectedSpreadId == "TAROT_USER_DEFINED")
        {
            RecomputeReading();
        }
    }

    // ---- アプリ内AIアシスタント: プロンプト材料（ガイド・用語辞典をFAQ/マスター由来で注入、鑑定結果の要約） ----

    protected override string BuildAssistantSystemPrompt(string question)
    {
        // The prompt is built in a fixed order: instructions first, then the FAQ and glossary
        // sections, each left out when empty, and last the reading summary, which is always
        // present.
        var sb = new StringBuilder();
        sb.AppendLine("あなたはタロット占いソフト『タロット占いプロ鑑定ソフト』に組み込まれた、親切な日本語アシスタントです。");
        sb.AppendLine("下の【ガイド】【用語辞典】【今の鑑定】に書かれた範囲だけを根拠に、質問に直接関係することだけを簡潔に（目安2〜4文）答えてください。");
        sb.AppendLine("質問と関係のない機能の説明を混ぜないこと。根拠に無いことは推測せず、『鑑定結果の画面をご確認ください』『販売者へお問い合わせください』と案内すること。");
        sb.AppendLine("【今の鑑定】に挙がっていないカードを新たに作り出して説明しないこと。新しい運勢の予言や断定はしないこと。占いの最終的な判断はアプリが引いたカードが正です。敬体で答えること。");
        sb.AppendLine();

        var faq = SelectRelevantFaq(question);
        if (faq.Count > 0)
        {
            sb.AppendLine("【ガイド（アプリの使い方）】");
            foreach (var entry in faq) sb.AppendLine("・" + entry);
            sb.AppendLine();
        }

        var glossary = SelectRelevantGlossary(question);
        if (glossary.Count > 0)
        {
            sb.AppendLine("【用語辞典】");
            foreach (var (label, value) in glossary) sb.AppendLine($"・{label}：{value}");
            sb.AppendLine();
        }

        sb.AppendLine("【今の鑑定(表示中の引いたカード)】");
        sb.AppendLine(CurrentReadingSummaryForAi());

        return sb.ToString();
    }
    protected override string BuildSocialPostTopicSummary()
    {
        var r = LastReading;
        // Without a reading it returns null rather than an empty summary.
        if (r is null) return null;
        var sb = new StringBuilder();
        sb.AppendLine($"占術: タロット占い／スプレッド: {r.Spread.DisplayName}（{r.Cards.Count}枚）／テーマ: {r.Subject.Theme}");
        sb.AppendLine("引いたカード（ポジション: カード名（向き））:");
        foreach (var c in r.Cards.OrderBy(c => c.Position.Index))
        {
            sb.AppendLine($"・{c.Position.Name}: {c.Card.JapaneseName}（{c.OrientationLabel}）");
        }
        // The card with the lowest position index is the featured card; with no cards,
        // FirstOrDefault gives null and that line is left out.
        var top = r.Cards.OrderBy(c => c.Position.Index).FirstOrDefault();
        if (top is not null) sb.AppendLine($"注目カード: {top.Card.JapaneseName}（{top.OrientationLabel}）");
        return sb.ToString();
    }

    /// <summary>下書きに出すには避ける名前（鑑定対象のお客様の氏名）。</summary>
    protected override IReadOnlyList<string> SocialPostForbiddenTerms
    {
        get
        {
            // The intake name and the selected customer's name are both listed, trimmed, and the
            // same name may appear twice. When neither is set, it returns null rather than an
            // empty list.
            var names = new List<string>();
            if (!string.IsNullOrWhiteSpace(IntakeDisplayName)) names.Add(IntakeDisplayName.Trim());
            if (SelectedCustomer is not null && !string.IsNullOrWhiteSpace(SelectedCustomer.DisplayName)) names.Add(SelectedCustomer.DisplayName.Trim());
            return names.Count == 0 ? null : names;
        }
    }

    /// <summary>質問に含まれるガイドキーワードから、FAQ（参考資料）の関連項目を選ぶ。見つからなければ既定の2項目を返す。</summary>
    private static List<string> SelectRelevantFaq(string question)
    {
        // An entry's score is how many of its Keywords appear in the question, matched by
        // case-sensitive ordinal comparison. Zero scores are dropped and the two highest are kept;
        // the stable sort keeps catalog order on ties.
        var hits = MasterCatalog.Faq
            .Select(e => (Entry: e.Answer, Score: e.Keywords.Count(k => question.Contains(k, StringComparison.Ordinal))))
            .Where(x => x.Score > 0)
            .OrderByDescending(x => x.Score)
            .Take(2)
            .Select(x => x.Entry)
            .ToList();
        if (hits.Count == 0)
        {
            // When no keyword matches, it falls back to the catalog entries at positions 0 and 4.
            hits = new List<string> { MasterCatalog.Faq[0].Answer, MasterCatalog.Faq[4].Answer };
        }
        return hits;
    }

    /// <summary>質問に見出し語が含まれる用語辞典エントリを返す。見つからなければ代表的な用語を返す。</summary>
    private static List<(string, string)> SelectRelevantGlossary(string question)
    {
        // Every entry whose label appears anywhere in the question is returned, with no cap.
        var hits = MasterCatalog.Glossary
            .Where(g => question.Contains(g.Label, StringComparison.Ordinal))
            .Select(g => (g.Label, g.Value))
            .ToList();
        if (hits.Count == 0)
        {
            // The fallback takes up to 8 entries, in catalog order, whose label contains any of
            // the CoreGlossaryTerms.
            hits = MasterCatalog.Glossary
                .Where(g => CoreGlossaryTerms.Any(t => g.Label.Contains(t, StringComparison.Ordinal)))
                .Select(g => (g.Label, g.Value))
                .Take(8)
                .ToList();
        }
        return hits;
    }

    /// <summary>AIにわたす現在の鑑定結果の要約（アプリが計算した正）。</summary>
    private string CurrentReadingSummaryForAi()
    {
        var r = LastReading;
        // Without a reading, the AI gets a fixed note pointing to the reading screen, so the
        // prompt's reading section is never empty.
        if (r is null) return "まだ鑑定が実行されていません。『鑑定実行』画面で氏名・ご相談内容・テーマ・スプレッドを選んで鑑定すると、ここに引いたカードが入ります。";
        var sb = new StringBuilder();
        // A blank question is shown as "（未入力）" so the line keeps its shape.
        sb.AppendLine($"対象: {r.Subject.DisplayName} 様／ご相談: {(string.IsNullOrWhiteSpace(r.Subject.Question) ? "（未入力）" : r.Subject.Question)}／テーマ: {r.Subject.Theme}");
        sb.AppendLine($"スプレッド: {r.Spread.DisplayName}（{r.Cards.Count}枚）／逆位置使用: {(r.AllowReversed ? "あり" : "なし")}／シード: {r.Seed}");
        sb.AppendLine("引いたカード（番号.ポジション: カード名（向き））:");
        foreach (var c in r.Cards.OrderBy(c => c.Position.Index))
        {
            sb.AppendLine($"{c.Position.Index}.{c.Position.Name}: {c.Card.JapaneseName}（{c.OrientationLabel}）");
        }
        return sb.ToString();
    }

    /// <summary>
    /// 現在の鑑定結果レポートの基本行を生成する。
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildReportLines(TarotReading reading)
    {
        // The method is static and depends only on the reading. The eight summary rows always come
        // first, each given as group, label, value and note.
        var lines = new List<ReadingLineDto>
        {
            new("スプレッド", "スプレッド", reading.Spread.DisplayName, $"{reading.Spread.PositionCount}枚・{reading.Spread.Category}"),
            new("スプレッド", "ご相談内容", string.IsNullOrWhiteSpace(reading.Subject.Question) ? "（未入力）" : reading.Subject.Question, ""),
            new("概要", "テーマ", reading.Subject.Theme, ""),
            new("概要", "枚数", $"{reading.Cards.Count}枚", ""),
            new("概要", "逆位置枚数", $"{reading.ReversedCount}枚", reading.AllowReversed ? "正逆あり" : "正位置のみ"),
            new("概要", "大アルカナ枚数", $"{reading.MajorCount}枚", ""),
            new("概要", "シード", reading.Seed.ToString(), "同じシードで再現可能"),
            new("概要", "ドロー方式", TarotCodes.Label(reading.Mode), ""),
        };

        foreach (var c in reading.Cards.OrderBy(c => c.Position.Index))
        {
            // Each card's note packs the image file and "R" for reversed or "U" otherwise, for
            // example "card.png|R".
            lines.Add(new ReadingLineDto(
                "カード",
                $"{c.Position.Index}. {c.Position.Name}",
                $"{c.Card.JapaneseName}（{TarotCodes.Label(c.Orientation)}）",
                $"{c.Card.ImageFile}|{(c.Orientation == Orientation.Reversed ? "R" : "U")}"));
        }

        return lines;
    }

    /// <summary>
    /// 鑑定結果の完成版レポートの行を生成する。基本行は <see cref="BuildReportLines"/> と同一。
    /// </summary>
    public IReadOnlyList<ReadingLineDto> BuildCompleteReportLines(TarotReading reading)
    {
        // The descriptor is matched by spread id and is null when the catalog has no match; it is
        // passed on to BuildSpreadGuideLines as it is.
        var presenter = new SpreadPresenter(reading, _engine.Deck);
        var spreadDescriptor = _spreadCatalog.GetAll().FirstOrDefault(s => s.SpreadId == reading.Spread.SpreadId);

        // The sections come in a fixed order: base lines, card explanations, technique details,
        // spread guide, then birth-card lines. ToList builds the whole list at once.
        return BuildReportLines(reading)
            .Concat(BuildCardFullExplainLines(reading))
            .Concat(BuildTechniqueDeepDiveLines(presenter))
            .Concat(BuildSpreadGuideLines(reading, spreadDescriptor))
            .Concat(BuildBirthCardLines(reading))
            .ToList();
    }
}
