/*
 * Builds a multi-section Japanese tarot reading from a drawn spread and a theme string, with every
 * section appended to one shared StringBuilder in a fixed order. Generate resolves the theme key,
 * the display label and the client's name once, then passes them to each Append step. Most steps
 * write a bracketed heading, their lines and a trailing blank line. Role-based sections find their
 * card through FindByPredicate, so the lowest-index matching position always wins. When
 * PremiumReadingLibrary.Enabled is set, the per-position, combination and dignity sections add
 * library bodies after the standard text, and any lookup that finds nothing is skipped.
 */
using System.Text;
using TarotPro.Application.Readings;
using TarotPro.Core.Domain;
using TarotPro.Core.Services;
using TarotPro.Text.Library;

namespace TarotPro.Text;

/// <summary>
/// 実務プロフェッショナルタロット鑑定文を生成する実装。
/// <para>
/// カード1枚1枚の「カード別解釈」ではなく、スプレッドの<b>位置関係</b>と
/// <b>カード同士の関係性</b>を解釈して文章化する。単なるカードの短文羅列にはしない。
/// 外部参照ライブラリ（本文テキスト等）は使用せず、純粋な C# 文字列操作のみで
/// 生成するため Web / デスクトップのどちらでもそのまま動く。
/// </para>
/// <para>
/// UI 層（コード）に条件ロジック/決められた文面を一切入れない運用ルールに従い、
/// 占い分野の理論 → 条件 → 決められた文面ごとのマスター
/// （<see cref="ReadingMaster"/>）を用意し、本クラスはそれを引いて組み立て
/// るだけの薄いアセンブラとして機能する。
/// </para>
/// </summary>
public sealed class ProfessionalReadingTextGenerator : IProfessionalReadingTextGenerator
{
    /// <inheritdoc />
    public string Generate(TarotReading reading, string theme)
    {
        // Throws before anything is appended, so a null reading never produces partial text.
        ArgumentNullException.ThrowIfNull(reading);

        // The resolved key drives every master and library lookup, while the label below keeps the
        // caller's own wording for headings.
        var themeKey = ReadingMaster.ResolveTheme(theme);
        // A blank or whitespace theme is labelled "総合"; any other input is only trimmed, so its
        // wording appears in the headings unchanged.
        var themeLabel = string.IsNullOrWhiteSpace(theme) ? "総合" : theme.Trim();
        // The null-conditional covers both a missing Subject and a blank name, and both fall back
        // to the generic honorific. The null-forgiving operator only quiets the analyzer, because
        // the check has already ruled out null.
        var name = string.IsNullOrWhiteSpace(reading.Subject?.DisplayName)
            ? "ご相談者"
            : reading.Subject!.DisplayName;

        // Every Append method only appends to this builder, so the call order below is the section
        // order of the output.
        var sb = new StringBuilder();

        AppendOverview(sb, reading, themeKey, themeLabel, name);
        AppendPerPosition(sb, reading, themeKey);
        AppendFlow(sb, reading, themeKey);
        AppendCombinations(sb, reading);
        AppendDignityAndAstrology(sb, reading);
        AppendQuintessence(sb, reading);
        // The relationship section is inserted between the quintessence and the overall message,
        // and only when the spread has both a "you" position and a "partner" position.
        if (IsRelationshipSpread(reading))
        {
            AppendRelationship(sb, reading, themeKey);
        }
        AppendOverallMessage(sb, reading, themeKey, themeLabel, name);
        AppendAdvice(sb, reading, themeKey);
        AppendTiming(sb, reading);
        AppendClosing(sb);

        // The closing section ends with AppendLine, so TrimEnd removes that final line break and
        // any other trailing whitespace.
        return sb.ToString().TrimEnd();
    }

    // ----------------------------------------------------------------------
    // 鑑定の概要（比率・全体のテーマ）
    // ----------------------------------------------------------------------
    private static void AppendOverview(
        StringBuilder sb, TarotReading reading, string themeKey, string themeLabel, string name)
    {
        // The header shows the spread's PositionCount, but every count and ratio in this section
        // uses the number of cards actually drawn.
        var spread = reading.Spread;
        var total = reading.Cards.Count;

        sb.AppendLine($"【鑑定の概要（{themeLabel}）】");
        sb.AppendLine($"{name}様の鑑定を、「{spread.DisplayName}」（{spread.PositionCount}枚引き）で進めます。"
                    + ReadingMaster.ThemeFraming(themeKey));

        var question = reading.Subject?.Question;
        if (!string.IsNullOrWhiteSpace(question))
        {
            // The question is trimmed before it is quoted; the IsNullOrWhiteSpace check above
            // guarantees it is non-empty.
            sb.AppendLine($"ご相談のテーマは「{question.Trim()}」です。このお気持ちを軸に、引かれたカードを読み解いていきます。");
        }

        sb.AppendLine($"スプレッドの趣旨：{spread.Description}");

        var reversedCount = reading.ReversedCount;
        var majorCount = reading.MajorCount;
        // A zero count switches to a negative phrase rather than printing "0枚".
        var reversedPart = reversedCount == 0 ? "逆位置はありません" : $"うち逆位置が{reversedCount}枚";
        var majorPart = majorCount == 0 ? "大アルカナは出ていません" : $"大アルカナが{majorCount}枚含まれます";
        sb.AppendLine($"今回の{total}枚は、{reversedPart}、{majorPart}。");

        // Here the major-ratio note appears only when at least one major is present. AppendFlow
        // writes the same note unconditionally.
        if (majorCount > 0)
        {
            sb.AppendLine(ReadingMaster.MajorRatioNote(majorCount, total));
        }

        var dominant = reading.DominantSuit;
        // There are three outcomes. Minors with a known dominant suit produce the suit line, and a
        // spread with no minors produces the all-major line. Minors whose DominantSuit is None
        // produce nothing. An empty card list also takes the all-major branch, because Any finds
        // no minor.
        if (reading.Cards.Any(c => !c.Card.IsMajor) && dominant != Suit.None)
        {
            sb.AppendLine($"小アルカナでは{TarotCodes.JapaneseName(dominant)}（{TarotCodes.Element(dominant)}・{TarotCodes.Domain(dominant)}）が目立ちます。"
                        + ReadingMaster.DominantSuitNote(dominant));
        }
        else if (!reading.Cards.Any(c => !c.Card.IsMajor))
        {
            sb.AppendLine("引かれたのはすべて大アルカナで、人生の大きな流れ・節目が前面に出ている鑑定です。");
        }

        sb.AppendLine();
    }

    // ----------------------------------------------------------------------
    // ポジション別の見立て（位置の意味 × カードの意味）
    // ----------------------------------------------------------------------
    /// <summary>
    /// 応用プレミアムライブラリの採用キー対応表。鑑定テーマ → 大アルカナ本文の採用テーマ。
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> MajorThemeKeyMap = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["総合"] = "general",
        ["恋愛"] = "love",
        ["仕事"] = "work",
        ["金運"] = "money",
        ["健康"] = "health",
        ["対人"] = "social",
    };

    /// <summary>
    /// Writes one block per card, ordered by position index: a header, the position's meaning, the
    /// card meaning, a theme context sentence and, optionally, premium text.
    /// </summary>
    private static void AppendPerPosition(StringBuilder sb, TarotReading reading, string themeKey)
    {
        sb.AppendLine("【ポジション別の見立て】");

        foreach (var drawn in reading.Cards.OrderBy(c => c.Position.Index).ToList())
        {
            var position = drawn.Position;
            var card = drawn.Card;
            var orientationLabel = TarotCodes.Label(drawn.Orientation);

            sb.AppendLine($"■ {position.Index}. {position.Name}：{card.JapaneseName}（{orientationLabel}）");
            sb.AppendLine($"このポジションは{position.Meaning}ところです。");
            var keywords = ReadingMaster.KeywordsText(card);
            // When the keyword text is empty, the whole parenthetical is dropped rather than
            // leaving empty brackets.
            var keywordPart = string.IsNullOrEmpty(keywords) ? "" : $"（キーワード：{keywords}）";
            // Only reversed cards get the reversal-method prefix chosen by reading.Reversal; for
            // upright cards the meaning body follows the comma directly.
            var framing = drawn.Orientation == Orientation.Reversed
                ? TarotCorrespondences.ReversalFraming(reading.Reversal)
                : "";
            sb.AppendLine($"ここに出た{card.JapaneseName}の{orientationLabel}{keywordPart}は、{framing}{ReadingMaster.MeaningBody(card, drawn.Orientation)}");
            sb.AppendLine(BuildCardContextSentence(drawn, themeKey));
            // A null or empty premium result means no library entry matched, and the block then
            // ends with the context sentence.
            if (PremiumReadingLibrary.Enabled)
            {
                var premium = ResolvePremiumCardDeepDive(drawn, themeKey);
                if (!string.IsNullOrEmpty(premium))
                {
                    sb.AppendLine(premium);
                }
            }
        }

        sb.AppendLine();
    }

    /// <summary>
    /// 応用プレミアムライブラリから、カード種別に応じた解釈文を引き当てる。
    /// 大アルカナは鑑定テーマ（恋愛・仕事・金運・健康・対人・総合）に対応する本文と
    /// 逆位置専用の本文を結合する。コートカードは状況分析本文を引く。マイナーカードは本文を引く。
    /// 見つからなければ null を返し（フォールバックを壊さない）。
    /// </summary>
    private static string? ResolvePremiumCardDeepDive(DrawnCard drawn, string themeKey)
    {
        var card = drawn.Card;
        var sb = new StringBuilder();
        if (card.IsMajor)
        {
            // Theme keys missing from MajorThemeKeyMap fall back to "general", so a major card
            // always gets a theme lookup.
            var key = MajorThemeKeyMap.GetValueOrDefault(themeKey, "general");
            var note = MajorThemeLibrary.Find(card.CardKey, key);
            if (note is not null)
            {
                sb.Append(note.Body);
            }

            if (drawn.Orientation == Orientation.Reversed)
            {
                var rev = ReversalLibrary.FindReversed(card.CardKey);
                if (rev is not null)
                {
                    // The space separator is added only when a theme body is already present. A
                    // reversed card without a theme body therefore starts directly with the
                    // reversal text.
                    if (sb.Length > 0) { sb.Append(' '); }
                    sb.Append(rev.Body);
                }
            }
        }
        else if (card.IsCourt)
        {
            // Court cards always use the "situation" entry, whatever the theme or orientation.
            var court = CourtLibrary.Find(card.CardKey, "situation");
            if (court is not null)
            {
                sb.Append(court.Body);
            }
        }
        else
        {
            var minor = MinorCardLibrary.Find(card.CardKey);
            if (minor is not null)
            {
                sb.Append(minor.Body);
            }
        }

        // An empty builder becomes null, which tells AppendPerPosition to skip this card's premium
        // line.
        return sb.Length > 0 ? sb.ToString() : null;
    }

    /// <summary>
    /// Joins the theme lens with a major-arcana note or a suit commentary, adds a court note for
    /// court cards and ends with the orientation framing. Each fragment ends with "。". For an
    /// upright court card the result is lens、suit。court。orientation。
    /// </summary>
    private static string BuildCardContextSentence(DrawnCard drawn, string themeKey)
    {
        var card = drawn.Card;
        var lens = ReadingMaster.ThemeLens(themeKey);

        var sb = new StringBuilder();
        if (card.IsMajor)
        {
            sb.Append($"{lens}、{ReadingMaster.ArcanaNote(Arcana.Major)}。");
        }
        else
        {
            sb.Append($"{lens}、{ReadingMaster.SuitCommentary(card.Suit)}。");
            if (card.IsCourt)
            {
                sb.Append(ReadingMaster.CourtNote(card.Court, card.Suit) + "。");
            }
        }

        sb.Append(ReadingMaster.OrientationFraming(drawn.Orientation) + "。");
        return sb.ToString();
    }

    // ----------------------------------------------------------------------
    // カード同士の流れ（スート構成・アルカナ比率）
    // ----------------------------------------------------------------------
    private static void AppendFlow(StringBuilder sb, TarotReading reading, string themeKey)
    {
        sb.AppendLine("【カード同士の流れ】");

        var total = reading.Cards.Count;

        // スートの内訳
        var suitGroups = reading.Cards
            .Where(c => !c.Card.IsMajor)
            .GroupBy(c => c.Card.Suit)
            .OrderByDescending(g => g.Count())
            .ToList();

        // Only minor cards are grouped, largest group first. OrderByDescending is stable, so suits
        // with equal counts stay in the order they first appear among the cards.
        if (suitGroups.Count > 0)
        {
            var details = suitGroups
                .Select(g => $"{TarotCodes.JapaneseName(g.Key)}{g.Count()}枚")
                .ToList();
            // The closing note follows reading.DominantSuit rather than the first group above, and
            // it becomes empty when that suit is None.
            var dominantNote = reading.DominantSuit != Suit.None
                ? ReadingMaster.DominantSuitNote(reading.DominantSuit)
                : "";
            sb.AppendLine($"スートの内訳は{string.Join("・", details)}です。{dominantNote}");
        }

        // 比率
        sb.AppendLine(ReadingMaster.MajorRatioNote(reading.MajorCount, total));
        // Both ratio notes are written here whatever the counts, unlike the overview's conditional
        // major note.
        sb.AppendLine(ReadingMaster.ReversedRatioNote(reading.ReversedCount, total));

        // 流れの記述：過去 → 現在 → 未来
        var past = FindByPredicate(reading, p => ReadingMaster.IsPastName(p.Name));
        // Each role takes the lowest-index position whose name passes its predicate. A position
        // name that satisfies two predicates can fill two roles.
        var present = FindByPredicate(reading, p => ReadingMaster.IsPresentName(p.Name));
        var future = FindByPredicate(reading, p => ReadingMaster.IsFutureName(p.Name));

        // With past and future the full arc is written, with the present step added when
        // available. With only present and future a two-step line is used. Any other mix,
        // including past without future, gets the generic line.
        if (past is not null && future is not null)
        {
            sb.AppendLine(
                $"流れとしては、{past.Position.Name}の{past.Card.JapaneseName}（{past.OrientationLabel}）から、"
                + (present is not null ? $"{present.Position.Name}の{present.Card.JapaneseName}（{present.OrientationLabel}）を経て、" : "")
                + $"{future.Position.Name}の{future.Card.JapaneseName}（{future.OrientationLabel}）へと向かいます。"
                + BuildTransitionNote(past, future));
        }
        else if (present is not null && future is not null)
        {
            sb.AppendLine(
                $"現状の{present.Card.JapaneseName}（{present.OrientationLabel}）から、{future.Position.Name}の{future.Card.JapaneseName}（{future.OrientationLabel}）へと展開していきます。"
                + BuildTransitionNote(present, future));
        }
        else
        {
            sb.AppendLine("各ポジションは独立した断片ではなく、互いに補い合って一つの場面を描いています。一枚ごとの意味に加えて、全体が指し示す方向を意識してお読みください。");
        }

        sb.AppendLine();
    }

    /// <summary>
    /// Compares only the two orientations. Reversed to upright gives recovery, upright to reversed
    /// gives adjustment, reversed to reversed gives caution, and any other pair gives steady
    /// progress.
    /// </summary>
    private static string BuildTransitionNote(DrawnCard from, DrawnCard to)
    {
        if (to.Orientation == Orientation.Upright && from.Orientation == Orientation.Reversed)
        {
            return "つまずきや停滞を抜けて、状況が前向きに開いていく流れが読み取れます。今の見直しが転機になります。";
        }

        if (to.Orientation == Orientation.Reversed && from.Orientation == Orientation.Upright)
        {
            return "勢いのあるところから、いったん調整・見直しを求められる流れです。急がず足場を固めるとよいでしょう。";
        }

        // This branch is reached only when the starting card is also reversed, because the
        // upright-to-reversed case returned above.
        if (to.Orientation == Orientation.Reversed)
        {
            return "終盤に向けて慎重さが求められる流れです。立ち止まって整える時間を、あらかじめ予定に入れておくと安心です。";
        }

        return "全体として、無理なく前へ進めていける流れが読み取れます。今できることを一つずつ重ねていきましょう。";
    }

    // ----------------------------------------------------------------------
    // カード同士の組み合わせ（同じ数・同じ元素の重なり）
    // ----------------------------------------------------------------------
    private static void AppendCombinations(StringBuilder sb, TarotReading reading)
    {
        var notes = new List<string>();

        // The cards are flattened to TarotCard values, so every count below ignores orientation
        // and position.
        var cards = reading.Cards.Select(c => c.Card).ToList();
        var total = cards.Count;
        var major = reading.MajorCount;

        // 大アルカナの割合
        if (major >= 3)
        {
            // Three or more majors give the fate note and exactly two give the turning-point note;
            // zero or one adds nothing here.
            notes.Add($"大アルカナが{major}枚重なっています。自分の力だけでは動かしにくい、人生の大きな流れ・運命的な局面が前面に出た配置です。");
        }
        else if (major == 2)
        {
            notes.Add("大アルカナが2枚出ています。日常の延長線というより、節目・転機として受け止めるとよい組み合わせです。");
        }

        // エース
        var aceCount = cards.Count(c => c.IsAce);
        // This note needs two aces, but the premium ace lookup below also accepts a single ace.
        if (aceCount >= 2)
        {
            notes.Add($"エースが{aceCount}枚出ています。複数の領域で新しい始まり・チャンスの芽が同時に動こうとしています。一つに絞ると芽が伸びやすくなります。");
        }

        // コート
        var courtCount = cards.Count(c => c.IsCourt);
        if (courtCount >= 2)
        {
            notes.Add($"コートカードが{courtCount}枚出ています。状況の鍵を握るのは出来事よりも人で、関わる人物や立場・役割の影響が大きい局面です。");
        }

        // 同じ数の重なり
        var sameNumber = cards
            .Where(c => !c.IsMajor && !c.IsCourt && c.Number is >= 1 and <= 10)
            .GroupBy(c => c.Number)
            .Where(g => g.Count() >= 2)
            .OrderByDescending(g => g.Count())
            .FirstOrDefault();
        // Only pip cards numbered 1–10 are grouped, and the largest repeated group is kept. On a
        // tie the number that appears first wins: with two 3s and two 7s, where a 3 is drawn
        // first, the 3 is reported.
        if (sameNumber is not null)
        {
            notes.Add($"同じ「{sameNumber.Key}」の札が{sameNumber.Count()}枚そろっています。その数が示すテーマ（{NumberTheme(sameNumber.Key)}）が、今回くり返し強調されています。");
        }

        // 元素の拮抗
        var fire = cards.Count(c => c.Suit == Suit.Wands);
        var water = cards.Count(c => c.Suit == Suit.Cups);
        var air = cards.Count(c => c.Suit == Suit.Swords);
        var earth = cards.Count(c => c.Suit == Suit.Pentacles);

        // Fire and water are checked first, so at most one tension note is added even when both
        // pairs qualify. The premium deep dives below cover every qualifying pair.
        if (fire >= 2 && water >= 2)
        {
            notes.Add("情熱・行動（ワンド＝火）と感情・関係（カップ＝水）が拮抗しています。やりたい気持ちと心の安定の両立が今回の課題です。");
        }
        else if (air >= 2 && earth >= 2)
        {
            notes.Add("思考・判断（ソード＝風）と現実・着実さ（ペンタクル＝地）が拮抗しています。考えと実務をどう噛み合わせるかが鍵になります。");
        }

        sb.AppendLine("【カードの組み合わせ】");
        if (notes.Count == 0)
        {
            sb.AppendLine("特定の偏り（同じ札の重なりや元素の拮抗）は目立ちません。各カードの意味を素直に積み上げてお読みください。");
        }
        else
        {
            // There are at most five notes: majors, aces, courts, same number and elements. The
            // cap of four drops the element note when all five are present.
            foreach (var note in notes.Take(4))
            {
                sb.AppendLine("・" + note);
            }
        }

        if (PremiumReadingLibrary.Enabled)
        {
            // Receives the raw counts, not the notes, so premium entries can appear even when the
            // fallback line was printed.
            foreach (var deep in BuildPremiumCombinationDeepDives(
                major, total, aceCount, courtCount, sameNumber, fire, water, air, earth))
            {
                sb.AppendLine(deep);
            }
        }

        sb.AppendLine();
    }

    /// <summary>
    /// 応用プレミアムライブラリの「カード組み合わせ詳細解読」を引き当てる。
    /// 既存 <see cref="ReadingMaster"/> の短い補足（notes）の後ろにさらに詳しい文を追加する
    /// （フォールバックを壊さない）。UI 層には条件ロジックを書かない。
    /// </summary>
    private static IReadOnlyList<string> BuildPremiumCombinationDeepDives(
        int major,
        int total,
        int aces,
        int courts,
        IGrouping<int, TarotCard>? sameNumber,
        int fire,
        int water,
        int air,
        int earth)
    {
        var list = new List<string>();

        // This fixed fire, water, air, earth order sets the output order and the argument order of
        // pair lookups. With water 2 and earth 3, the pair lookup is ("water", "earth").
        var elements = new (string Key, int Count)[] { ("fire", fire), ("water", water), ("air", air), ("earth", earth) };

        // 同じ元素が2枚以上: その元素×その元素のエントリ
        foreach (var (key, count) in elements)
        {
            // Each element with two or more cards adds its same-element entry before any
            // cross-element entries.
            if (count >= 2)
            {
                var entry = CombinationLibrary.FindElementPair(key, key);
                if (entry is not null)
                {
                    list.Add(entry.Body);
                }
            }
        }

        // 拮抗した2元素のエントリ
        for (var i = 0; i < elements.Length; i++)
        {
            for (var j = i + 1; j < elements.Length; j++)
            {
                // Every pair in which both elements have two or more cards is looked up. Three
                // such elements give three pair lookups.
                if (elements[i].Count >= 2 && elements[j].Count >= 2)
                {
                    var entry = CombinationLibrary.FindElementPair(elements[i].Key, elements[j].Key);
                    if (entry is not null)
                    {
                        list.Add(entry.Body);
                    }
                }
            }
        }

        // 同じ数
        if (sameNumber is not null)
        {
            var entry = CombinationLibrary.FindSameNumber(sameNumber.Key);
            if (entry is not null)
            {
                list.Add(entry.Body);
            }
        }

        // エース枚数
        if (aces >= 1 && aces <= 4)
        {
            // Ace counts 1 to 4 each have their own lookup; zero aces add nothing.
            var entry = CombinationLibrary.FindAceCount(aces);
            if (entry is not null)
            {
                list.Add(entry.Body);
            }
        }

        // 大アルカナ比率
        if (total > 0)
        {
            // Zero majors is "low", a share of 0.5 or more is "high" and anything between is
            // "mid". For example, 2 of 5 cards (0.4) gives mid, 3 of 5 gives high and 1 of 1 gives
            // high. The total > 0 guard keeps the division away from zero.
            var bucket = major == 0
                ? "low"
                : ((double)major / total) switch { >= 0.5 => "high", _ => "mid", };
            var entry = CombinationLibrary.FindMajorRatio(bucket);
            if (entry is not null)
            {
                list.Add(entry.Body);
            }
        }

        // コート人物枚数
        if (courts >= 2)
        {
            // Exactly 2 and 3 courts map to their own keys, and every larger count maps to
            // "4plus". Counts under 2 never reach this lookup.
            var entry = CombinationLibrary.FindCourtCount(
                courts switch { 2 => "2", 3 => "3", _ => "4plus" });
            if (entry is not null)
            {
                list.Add(entry.Body);
            }
        }

        return list;
    }

    /// <summary>
    /// Gives a theme phrase for pip numbers 1–10 and a generic phrase for anything else. The only
    /// caller passes numbers already limited to 1–10.
    /// </summary>
    private static string NumberTheme(int n) => n switch
    {
        1 => "始まり・種・可能性",
        2 => "選択・均衡・関係",
        3 => "成長・協力・展開",
        4 => "安定・基盤・停滞",
        5 => "変化・葛藤・調整",
        6 => "調和・回復・共有",
        7 => "試練・選別・戦略",
        8 => "集中・継続・移動",
        9 => "成熟・達成・内省",
        10 => "完成・区切り・次への移行",
        _ => "そのテーマ",
    };

    // ----------------------------------------------------------------------
    // 元素的品位（エレメンタル・ディグニティ）と対応（占星）
    // ----------------------------------------------------------------------
    private static void AppendDignityAndAstrology(
        StringBuilder sb, TarotReading reading)
    {
        sb.AppendLine("【エレメンタル・ディグニティと占星対応】");

        // ディグニティ（強化・調和・弱化）
        sb.AppendLine("隣り合うカードの四元素（火・水・風・地）の相性で、各カードの働きが強まったり弱まったりします（ゴールデンドーン式）。火と風・水と地は親和、火と水・風と地は対立、同元素は強化です。");
        // Results are split by the Japanese labels for strengthened and weakened. Any other
        // Dignity value lands in neither list, and when both lists are empty the balanced line is
        // written instead.
        var dignities = ElementalDignityAnalyzer.Analyze(reading);
        var enhance = dignities.Where(d => d.Dignity == "強化").ToList();
        var weaken = dignities.Where(d => d.Dignity == "弱化").ToList();
        if (enhance.Count > 0)
        {
            sb.AppendLine($"強まっているのは {string.Join("、", enhance.Select(d => $"{d.PositionName}の{d.CardName}（{TarotCorrespondences.Label(d.Element)}）"))}。周囲の元素に後押しされ、そのカードの意味が前面に出ます。");
        }
        if (weaken.Count > 0)
        {
            sb.AppendLine($"弱まっているのは {string.Join("、", weaken.Select(d => $"{d.PositionName}の{d.CardName}（{TarotCorrespondences.Label(d.Element)}）"))}。隣接する元素と相性が悪く、力が出にくい配置です。無理に押さず整える意識を。");
        }
        if (enhance.Count == 0 && weaken.Count == 0)
        {
            sb.AppendLine("元素の偏りは小さく、各カードはほぼ等しい強さで働いています。");
        }

        // 占星対応（星座マッピング）
        sb.AppendLine("占星対応：" + string.Join("／",
            reading.Cards.OrderBy(c => c.Position.Index).Select(c => c.Card.JapaneseName + "=" + TarotCorrespondences.AstrologyLabel(c.Card))));

        // プレミアムライブラリ（デカン・占星対応）
        if (PremiumReadingLibrary.Enabled)
        {
            // Tracks card keys so that a card drawn more than once emits its premium entry only at
            // its first position.
            var added = new HashSet<string>(StringComparer.Ordinal);
            foreach (var drawn in reading.Cards.OrderBy(c => c.Position.Index))
            {
                if (!added.Add(drawn.Card.CardKey))
                {
                    continue;
                }
                PremiumReadingEntry? entry = null;
                if (drawn.Card.IsMajor)
                {
                    // Majors are looked up by Number and pip cards 2–10 by CardKey. Aces and any
                    // other minor cards get no entry.
                    entry = DecanAstroLibrary.FindMajor(drawn.Card.Number);
                }
                else if (drawn.Card.Number is >= 2 and <= 10)
                {
                    entry = DecanAstroLibrary.FindDecan(drawn.Card.CardKey);
                }
                if (entry is not null)
                {
                    sb.AppendLine(entry.Body);
                }
            }
        }

        sb.AppendLine();
    }

    // ----------------------------------------------------------------------
    // クインテッセンス（全体の鍵）
    // ----------------------------------------------------------------------
    private static void AppendQuintessence(StringBuilder sb, TarotReading reading)
    {
        // Sums the Number of every card, majors included, and reduces the total to a major
        // arcanum. An empty spread sums to 0.
        var total = reading.Cards.Sum(c => c.Card.Number);
        var major = QuintessenceCalculator.ReduceToMajor(total);
        var name = TarotCorrespondences.MajorName(major);
        sb.AppendLine("【クインテッセンス（全体の鍵）】");
        sb.AppendLine($"引かれた全カードの数を合計すると{total}、還元すると{major}。これが象徴する大アルカナは「{name}」です。");
        sb.AppendLine($"スプレッド全体を一枚に凝縮した通奏低音として、「{name}」＝{TarotCorrespondences.MajorEssence(major)}が全体の底に流れています。このテーマを背景に各カードをお読みください。");
        sb.AppendLine();
    }

    // ----------------------------------------------------------------------
    // 時期の目安（結果・未来のカードのスート対応）
    // ----------------------------------------------------------------------
    private static void AppendTiming(StringBuilder sb, TarotReading reading)
    {
        // Prefers the first outcome or future position and otherwise uses the last card by index.
        // With no cards the whole section, heading included, is left out.
        var outcome = FindByPredicate(reading, p => ReadingMaster.IsOutcomeName(p.Name) || ReadingMaster.IsFutureName(p.Name));
        outcome ??= reading.Cards.OrderBy(c => c.Position.Index).LastOrDefault();
        if (outcome is null)
        {
            return;
        }
        sb.AppendLine("【時期の目安】");
        sb.AppendLine($"時期は{outcome.Position.Name}の{outcome.Card.JapaneseName}から読みます。{TarotCorrespondences.TimingHint(outcome.Card)}。");
        sb.AppendLine("※ タロットの時期読みはスートの速度・季節に基づく目安です。確定した日時ではありません。");
        sb.AppendLine();
    }

    // ----------------------------------------------------------------------
    // 二人の関係（リレーションシップ・スプレッド用）
    // ----------------------------------------------------------------------
    private static void AppendRelationship(
        StringBuilder sb, TarotReading reading, string themeKey)
    {
        sb.AppendLine("【二人の関係について】");

        // Both sides are selected by position-name predicates and ordered by index, and each card
        // gets its own meaning line.
        var youCards = reading.Cards
            .Where(c => ReadingMaster.IsYouName(c.Position.Name))
            .OrderBy(c => c.Position.Index)
            .ToList();
        var partnerCards = reading.Cards
            .Where(c => ReadingMaster.IsPartnerName(c.Position.Name))
            .OrderBy(c => c.Position.Index)
            .ToList();

        foreach (var you in youCards)
        {
            sb.AppendLine($"あなた側（{you.Position.Name}）の{you.Card.JapaneseName}（{you.OrientationLabel}）は、{ReadingMaster.MeaningBody(you.Card, you.Orientation)}");
        }
        foreach (var partner in partnerCards)
        {
            sb.AppendLine($"相手側（{partner.Position.Name}）の{partner.Card.JapaneseName}（{partner.OrientationLabel}）は、{ReadingMaster.MeaningBody(partner.Card, partner.Orientation)}");
        }

        // 本心同士の比較
        var youCore = youCards.FirstOrDefault(c => c.Position.Name.Contains("本心", StringComparison.Ordinal));
        var partnerCore = partnerCards.FirstOrDefault(c => c.Position.Name.Contains("本心", StringComparison.Ordinal));
        // Each side's core card is the first one whose position name contains "本心". Only the two
        // orientations are compared: matching orientations give the aligned text and differing
        // ones give the gap text.
        if (youCore is not null && partnerCore is not null)
        {
            var aligned = youCore.Orientation == partnerCore.Orientation;
            sb.AppendLine(aligned
                ? "お二人の本心は同じ向きのカードで示されており、気持ちの方向がそろいやすい関係です。素直に伝え合うほど距離が縮まります。"
                : "お二人の本心は異なる向きのカードで示されており、気持ちの温度差が出やすい関係です。すれ違いを感じたら、まず言葉にして確かめ合うことが鍵になります。");
        }

        // 関係そのもの
        var relation = reading.Cards.FirstOrDefault(c => c.Position.Name.Contains("関係", StringComparison.Ordinal));
        // The search for "関係" runs over all cards in their stored order, not by index, and is not
        // limited to either side.
        if (relation is not null)
        {
            sb.AppendLine(
                $"二人の関係そのものを示す{relation.Card.JapaneseName}（{relation.OrientationLabel}）は、{ReadingMaster.MeaningBody(relation.Card, relation.Orientation)}"
                + "今この時の関係の質として受け取ってください。");
        }

        // 今後の流れ
        var outcome = reading.Cards.FirstOrDefault(c => ReadingMaster.IsOutcomeName(c.Position.Name));
        // Also takes the first outcome-named card in stored order, which may differ from the
        // index-ordered choice made by FindByPredicate.
        if (outcome is not null)
        {
            sb.AppendLine(
                $"これからの流れを示す{outcome.Card.JapaneseName}（{outcome.OrientationLabel}）は、{ReadingMaster.MeaningBody(outcome.Card, outcome.Orientation)}"
                + "これは決まった結末ではなく、今の関わり方を続けた場合の見通しです。");
        }

        sb.AppendLine();
    }

    // ----------------------------------------------------------------------
    // 総合メッセージ（結果・現在）
    // ----------------------------------------------------------------------
    private static void AppendOverallMessage(
        StringBuilder sb, TarotReading reading, string themeKey, string themeLabel, string name)
    {
        sb.AppendLine($"【総合メッセージ（{themeLabel}）】");

        // The anchor falls back from the outcome position to the present position and then to the
        // last card by index. It is null only when there are no cards.
        var anchor = FindByPredicate(reading, p => ReadingMaster.IsOutcomeName(p.Name))
                     ?? FindByPredicate(reading, p => ReadingMaster.IsPresentName(p.Name))
                     ?? reading.Cards.OrderBy(c => c.Position.Index).LastOrDefault();

        if (anchor is not null)
        {
            sb.AppendLine(
                $"全体を貫く軸として、{anchor.Position.Name}に出た{anchor.Card.JapaneseName}（{anchor.OrientationLabel}）が中心的なメッセージを担っています。"
                + ReadingMaster.MeaningBody(anchor.Card, anchor.Orientation));
        }

        sb.AppendLine(ReadingMaster.ThemeOverall(themeKey));

        // No reversals gives the forward line, and reversals at least equal to upright cards give
        // the settling line. For example, 2 reversed of 4 gives settling and 1 of 4 adds nothing.
        // An empty spread counts as having no reversals.
        if (reading.ReversedCount == 0)
        {
            sb.AppendLine("逆位置がないぶん、迷いより前進の気配が勝っています。直感を信じて動いてよい場面です。");
        }
        else if (reading.ReversedCount >= (reading.Cards.Count - reading.ReversedCount))
        {
            sb.AppendLine("逆位置が目立つぶん、今は整える時期です。停滞を悪いものと決めつけず、立て直しの準備期間として活かしてください。");
        }

        sb.AppendLine();
    }

    // ----------------------------------------------------------------------
    // アドバイス（助言・結果）
    // ----------------------------------------------------------------------
    private static void AppendAdvice(
        StringBuilder sb, TarotReading reading, string themeKey)
    {
        sb.AppendLine("【アドバイス】");

        var advice = FindByPredicate(reading, p => ReadingMaster.IsAdviceName(p.Name));
        var outcome = FindByPredicate(reading, p => ReadingMaster.IsOutcomeName(p.Name));
        var final = reading.Cards.OrderBy(c => c.Position.Index).LastOrDefault();

        var action = advice ?? outcome ?? final;
        if (advice is not null)
        {
            sb.AppendLine(
                $"取るべき行動は、{advice.Position.Name}の{advice.Card.JapaneseName}（{advice.OrientationLabel}）が示しています。{ReadingMaster.MeaningBody(advice.Card, advice.Orientation)}"
                + "このカードの示す姿勢を、無理のない範囲で日々の行動に落とし込んでみてください。");
        }
        else if (action is not null)
        {
            sb.AppendLine(
                $"このスプレッドには専用の助言ポジションがないため、{action.Position.Name}の{action.Card.JapaneseName}（{action.OrientationLabel}）を手がかりに、進め方を考えます。{ReadingMaster.MeaningBody(action.Card, action.Orientation)}");
        }

        sb.AppendLine(ThemeAdvice(themeKey));

        // Fires when half or more of the cards are reversed; for example, 3 of 6 gives 6 ≥ 6. The
        // > 0 guard stops an empty spread from passing the check, since 0 × 2 ≥ 0.
        if (reading.ReversedCount > 0 && reading.ReversedCount * 2 >= reading.Cards.Count)
        {
            sb.AppendLine("全体に立ち止まりのサインが出ています。新しく始めるより、すでに抱えている物事を整理し、優先順位を一つ決めることから始めると流れが軽くなります。");
        }

        sb.AppendLine();
    }

    /// <summary>
    /// Matches the theme key exactly, and any key not listed gets the general advice.
    /// </summary>
    private static string ThemeAdvice(string themeKey) => themeKey switch
    {
        "恋愛" => "具体的には、相手の反応を急がず、まず自分の気持ちを言葉にする小さな一歩を選んでみてください。連絡や会話のきっかけを一つだけ用意するのがおすすめです。",
        "仕事" => "具体的には、今週中にできる小さな実行を一つ決め、完璧を待たずに着手してみてください。報告・相談の一手間が、評価と次の機会につながります。",
        "金運" => "具体的には、固定費と臨時の支出を一度書き出し、入り口（収入の柱）と出口（支出）を見える化することから始めてください。大きな勝負は急がないのが無難です。",
        "健康" => "具体的には、休息と睡眠の時間を先に予定へ入れ、無理のかかりやすい部分をいたわってください。気になる不調があれば早めに医療機関へご相談ください。",
        "対人" => "具体的には、合わない相手と無理に近づくより、心地よい距離を保つことを許してください。伝えたいことは、責めず・短く・落ち着いて伝えるのが効果的です。",
        _ => "具体的には、今いちばん気になっている一点に絞り、今日できる小さな行動を一つだけ決めて動いてみてください。",
    };

    // ----------------------------------------------------------------------
    // 鑑定にあたって
    // ----------------------------------------------------------------------
    private static void AppendClosing(StringBuilder sb)
    {
        // Unlike the other sections, this one adds no blank line, and Generate trims the final
        // line break.
        sb.AppendLine("【鑑定にあたって】");
        sb.AppendLine(ReadingMaster.Disclaimer);
    }

    // ----------------------------------------------------------------------
    // 共通ヘルパー
    // ----------------------------------------------------------------------
    private static DrawnCard? FindByPredicate(TarotReading reading, Func<SpreadPosition, bool> match)
    {
        // Sorts by position index so that the earliest matching position is returned. Returns null
        // when nothing matches or there are no cards.
        return reading.Cards
            .OrderBy(c => c.Position.Index)
            .FirstOrDefault(c => match(c.Position));
    }

    private static bool IsRelationshipSpread(TarotReading reading)
    {
        // Both a "you" position and a "partner" position must exist; either one alone does not
        // count as a relationship spread.
        return reading.Cards.Any(c => ReadingMaster.IsYouName(c.Position.Name))
            && reading.Cards.Any(c => ReadingMaster.IsPartnerName(c.Position.Name));
    }
}
