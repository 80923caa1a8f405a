/*
 * Turns one TarotReading into display strings, ordered card rows, board cells, suit and
 * orientation counts, scaled stat bars, dignity rows and an optional key-card summary. All work
 * happens once in the constructor: labels first, then a dignity lookup shared by CardRows and
 * DignityRows, then counts that feed the bars and insight text, then the deck-dependent
 * quintessence. Every property is get-only, so a changed reading needs a new presenter.
 */
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Presentation.Models;

namespace TarotPro.Presentation.ViewModels;

/// <summary>ドローを見やすい行・ボード配置へ変換する。</summary>
public sealed class SpreadPresenter
{
    /// <summary>
    /// Passing no deck leaves the quintessence properties at their initializer defaults, so
    /// HasQuintessence stays false and QuintessenceLabel keeps its placeholder.
    /// </summary>
    public SpreadPresenter(TarotReading reading, TarotDeck? deck = null)
    {
        Reading = reading;
        var subject = reading.Subject;
        var spread = reading.Spread;
        HeaderLine = $"{subject.DisplayName} 様";
        QuestionLabel = string.IsNullOrWhiteSpace(subject.Question) ? "ご相談内容：（未入力）" : $"ご相談内容：{subject.Question}";
        ThemeLabel = $"テーマ：{subject.Theme}";
        SpreadLabel = $"スプレッド：{spread.DisplayName}（{spread.PositionCount}枚）";
        SpreadDescription = spread.Description;
        SeedLabel = $"シード：{reading.Seed}";
        ModeLabel = $"ドロー方式：{TarotCodes.Label(reading.Mode)}";
        DrawnAtLabel = reading.DrawnAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm");
        MasterVersion = reading.MasterVersion;
        // A zero or negative ratio from the spread falls back to 1.0, so layout code never
        // receives a non-positive value.
        AspectRatio = spread.AspectRatio <= 0 ? 1.0 : spread.AspectRatio;
        ReversedSummary = reading.AllowReversed
            ? $"逆位置 {reading.ReversedCount} / {reading.Cards.Count} 枚"
            : "逆位置なし（正位置のみ）";
        MajorSummary = $"大アルカナ {reading.MajorCount} / {reading.Cards.Count} 枚";
        Suit dominant = reading.DominantSuit;
        // All on an empty card list is true, so a reading with no cards also gets the major-arcana
        // message.
        DominantSuitLabel = reading.Cards.All(c => c.Card.IsMajor) || dominant == Suit.None
            ? "大アルカナ優勢（人生の大きな流れ・転機）"
            : $"{TarotCodes.JapaneseName(dominant)}（{TarotCodes.Element(dominant)}）優勢：{TarotCodes.Domain(dominant)}";
        WarningsText = string.Join("\n", reading.Warnings);
        // Keyed by position index so each card row can look up its dignity; ToDictionary throws if
        // two results share an index.
        var dignities = ElementalDignityAnalyzer.Analyze(reading).ToDictionary(d => d.PositionIndex);

        // Rows are sorted by position index, and a position with no dignity result gets an empty
        // dignity text.
        CardRows = reading.Cards
            .OrderBy(c => c.Position.Index)
            .Select(c => new CardRow(
                c.Position.Index,
                c.Position.Name,
                c.Card.JapaneseName,
                TarotCodes.Label(c.Orientation),
                c.BaseMeaning,
                TarotCorrespondences.Label(TarotCorrespondences.ElementOf(c.Card)),
                TarotCorrespondences.AstrologyLabel(c.Card),
                dignities.TryGetValue(c.Position.Index, out var dig) ? dig.Dignity : "",
                TarotCorrespondences.TimingHint(c.Card)))
            .ToArray();

        // IsReversed is true only for the Reversed orientation; coordinates and rotation pass
        // through unchanged.
        BoardCells = reading.Cards.OrderBy(c => c.Position.Index).Select(c => new BoardCell(
            c.Position.Index,
            c.Position.Name,
            c.Position.X,
            c.Position.Y,
            c.Position.Rotation,
            c.Card.JapaneseName,
            TarotCodes.Label(c.Orientation),
            c.Card.ImageFile,
            c.Orientation == Orientation.Reversed,
            c.Card.CardId)).ToArray();

        WandsCount = reading.Cards.Count(c => c.Card.Suit == Suit.Wands);
        CupsCount = reading.Cards.Count(c => c.Card.Suit == Suit.Cups);
        SwordsCount = reading.Cards.Count(c => c.Card.Suit == Suit.Swords);
        PentaclesCount = reading.Cards.Count(c => c.Card.Suit == Suit.Pentacles);
        MajorArcanaCount = reading.MajorCount;
        // Minor and upright counts come from subtraction, so they stay non-negative only while
        // MajorCount and ReversedCount do not exceed the card total.
        MinorArcanaCount = reading.Cards.Count - reading.MajorCount;
        UprightCount = reading.Cards.Count - reading.ReversedCount;
        ReversedCount = reading.ReversedCount;

        (string name, int count, bool isMajor)[] stats =
        {
            ($"ワンド(火) {WandsCount}", WandsCount, false),
            ($"カップ(水) {CupsCount}", CupsCount, false),
            ($"ソード(風) {SwordsCount}", SwordsCount, false),
            ($"ペンタクル(地) {PentaclesCount}", PentaclesCount, false),
            ($"大アルカナ {MajorArcanaCount}", MajorArcanaCount, true)
        };
        // The floor of 1 avoids dividing by zero when every count is zero, which then makes every
        // width 0.
        int maxCount = Math.Max(1, stats.Max(x => x.count));
        // Nonzero counts scale linearly to 240 with a minimum of 6: counts 3 and 1 with maximum 3
        // give 240 and 80, while 1 against a maximum of 50 computes 4 and is raised to 6.
        SuitBars = stats.Select(x => new DrawStatBar(
            x.name,
            x.count,
            x.count == 0 ? 0 : Math.Max(6, (int)(x.count / (double)maxCount * 240))
            , x.isMajor)).ToArray();
        ArcanaSummary = $"大アルカナ {MajorArcanaCount} ／ 小アルカナ {MinorArcanaCount}";
        OrientationSummary = reading.AllowReversed ? $"正位置 {UprightCount} ／ 逆位置 {ReversedCount}" : "正位置のみ（逆位置なし）";
        // An empty reading yields a ratio of 0 instead of dividing by zero.
        double majorRatio = reading.Cards.Count == 0 ? 0 : MajorArcanaCount * 100.0 / reading.Cards.Count;
        // The checks run in order: a major share of at least half wins (2 majors of 3 cards is
        // 66.7%), then more reversed than upright counts only when reversals are allowed, else the
        // dominant-suit label is quoted.
        StatsInsight = majorRatio >= 50
            ? "大アルカナが多く、人生の大きな流れ・転機が中心のスプレッドです。"
            : ReversedCount > UprightCount && reading.AllowReversed
                ? "逆位置が多く、停滞や見直し・内面の課題が示されています。"
                : $"優勢は{DominantSuitLabel}。日常の具体的な動きから読み解けます。";

        // 全体の鍵
        if (deck is not null)
        {
            // The calculator is given the deck as well as the reading, so this runs only when a
            // deck was passed.
            var quintessence = QuintessenceCalculator.Compute(reading, deck);
            QuintessenceName    = quintessence.CardName;
            QuintessenceImage   = quintessence.ImageFile;
            QuintessenceValue   = quintessence.ReducedValue;
            QuintessenceMeaning = quintessence.Meaning;
            QuintessenceLabel   = $"全体の鍵：{quintessence.CardName}（合計{quintessence.Total} → 還元{quintessence.ReducedValue}）";
            HasQuintessence = true;
        }

        // Built from the same dictionary as CardRows, so each position appears at most once,
        // ordered by index.
        DignityRows = dignities.Values
            .OrderBy(d => d.PositionIndex)
            .Select(d => new DignityRow(d.PositionIndex, d.PositionName, d.CardName,
                TarotCorrespondences.Label(d.Element), d.Dignity, d.Detail))
            .ToArray();
        // Neutral is whatever remains after counting the exact 強化 and 弱化 strings, so any other
        // dignity text counts as neutral.
        int enhanced = DignityRows.Count(r => r.Dignity == "強化");
        int weakened = DignityRows.Count(r => r.Dignity == "弱化");
        DignitySummary = $"強化 {enhanced} ／ 弱化 {weakened} ／ 中立 {DignityRows.Count - enhanced - weakened}（隣接する元素の相性による）";
        ReversalMethodLabel = TarotCorrespondences.ReversalMethodLabel(reading.Reversal);
    }

    public TarotReading Reading { get; }
    public string HeaderLine { get; }
    public string QuestionLabel { get; }
    public string ThemeLabel { get; }
    public string SpreadLabel { get; }
    public string SpreadDescription { get; }
    public string SeedLabel { get; }
    public string ModeLabel { get; }
    public string DrawnAtLabel { get; }
    public string MasterVersion { get; }
    public double AspectRatio { get; }
    public string ReversedSummary { get; }
    public string MajorSummary { get; }
    public string DominantSuitLabel { get; }
    public string WarningsText { get; }
    public IReadOnlyList<DignityRow> DignityRows { get; } = Array.Empty<DignityRow>();
    public string DignitySummary { get; } = "";
    public string QuintessenceName { get; } = "";
    public string QuintessenceImage { get; } = "";
    public string QuintessenceMeaning { get; } = "";
    public string QuintessenceLabel { get; } = "全体の鍵：鑑定実行後に表示";
    public string ReversalMethodLabel { get; } = "";
    /// <summary>
    /// Reads Reading.Warnings on each access rather than the WarningsText joined in the
    /// constructor.
    /// </summary>
    public bool HasWarnings => Reading.Warnings.Count > 0;
    public IReadOnlyList<CardRow> CardRows { get; }
    public IReadOnlyList<BoardCell> BoardCells { get; }
    public int QuintessenceValue { get; }
    public bool HasQuintessence { get; }
    public int WandsCount { get; }
    public int CupsCount { get; }
    public int SwordsCount { get; }
    public int PentaclesCount { get; }
    public int MajorArcanaCount { get; }
    public int MinorArcanaCount { get; }
    public int UprightCount { get; }
    public int ReversedCount { get; }
    public IReadOnlyList<DrawStatBar> SuitBars { get; }
    public string ArcanaSummary { get; }
    public string OrientationSummary { get; }
    public string StatsInsight { get; }
}
