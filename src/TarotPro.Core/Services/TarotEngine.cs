/*
 * Holds one deck loaded at construction and produces readings from it in three ways: seeded
 * digital draws, manual entries topped up with seeded cards, and redraws with a fresh seed. Both
 * draw paths shuffle with the private SplitMix64 generator, so the seed stored on each reading,
 * together with the same deck order, replays the same cards and orientations. VerifyDeck reports
 * count, numbering, id and image problems without changing the deck. Analyze takes the first card
 * of two readings, typically from DrawSignificator, and blends element, orientation, arcana and
 * number scores into graded themes. It adds a birth-card theme only when both birth dates are
 * given.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Core.Services;

/// <summary>
/// <see cref="ITarotEngine"/> の既定実装。
/// - 大アルカナ 0..21 + 小アルカナ 4 スート × 1..14 = 78 枚のデッキを 1 つ保持する。
/// - 引きは明示 seed による SplitMix64 PRNG を使用し、フィッシャー–イェーツで洗切る。
/// - seed に <c>null</c> が渡された場合は <see cref="Random.Shared"/> から 1 つ引いて、
///   その seed を <see cref="TarotReading.Seed"/> に記録する。
/// </summary>
public sealed class TarotEngine : ITarotEngine
{
    /// <summary>
    /// Set once in the constructor and never replaced. Every draw indexes into its Cards list, so
    /// the card order is part of what a seed reproduces.
    /// </summary>
    private readonly TarotDeck _deck;

    /// <summary>指定されたデッキ提供元を使ってエンジンを組み立てる。</summary>
    /// <param name="deckProvider">デッキ提供元（本番では <see cref="CsvDeckProvider"/>）。</param>
    public TarotEngine(IDeckProvider deckProvider)
    {
        ArgumentNullException.ThrowIfNull(deckProvider);
        // Load runs once, here. This constructor does not call VerifyDeck; integrity checking is a
        // separate call.
        _deck = deckProvider.Load();
    }

    /// <summary>既定のデッキプロバイダ（<see cref="CsvDeckProvider"/>）でエンジンを組み立てる。</summary>
    public TarotEngine() : this(new CsvDeckProvider())
    {
    }

    /// <inheritdoc />
    public TarotDeck Deck => _deck;

    /// <inheritdoc />
    public DeckIntegrityReport VerifyDeck()
    {
        var cards = _deck.Cards;
        var warnings = new List<string>();

        // 1) 枚数
        int total = cards.Count;
        // Counts rely on IsMajor alone, so a card with a wrong number still counts toward its
        // arcana.
        int major = cards.Count(c => c.IsMajor);
        int minor = cards.Count(c => !c.IsMajor);
        if (total != 78)
        {
            warnings.Add($"総枚数が78ではありません（{total}枚）。");
        }
        if (major != 22)
        {
            warnings.Add($"大アルカナが22枚ではありません（{major}枚）。");
        }
        if (minor != 56)
        {
            warnings.Add($"小アルカナが56枚ではありません（{minor}枚）。");
        }

        // 2) 大アルカナ番号 0..21 が各 1 枚
        var majorNumbers = cards.Where(c => c.IsMajor).Select(c => c.Number).OrderBy(n => n).ToList();
        // The number check runs only with exactly 22 majors. Otherwise the count warning above
        // already applies, and the sorted list could not line up with 0..21.
        if (major == 22)
        {
            var expected = Enumerable.Range(0, 22).ToList();
            if (!majorNumbers.SequenceEqual(expected))
            {
                warnings.Add(
                    "大アルカナの番号が0..21の各1枚になっていません（実際: " +
                    string.Join(",", majorNumbers) + "）。");
            }
        }

        // 3) 小アルカナ各スート 1..14 が各 1 枚
        foreach (var suit in new[] { Suit.Wands, Suit.Cups, Suit.Swords, Suit.Pentacles })
        {
            var inSuit = cards.Where(c => !c.IsMajor && c.Suit == suit).ToList();
            if (inSuit.Count != 14)
            {
                warnings.Add($"{suit} が14枚ではありません（{inSuit.Count}枚）。");
                // A suit with the wrong size gets only the count warning and its numbers are not
                // compared, so each suit yields at most one warning.
                continue;
            }
            var numbers = inSuit.Select(c => c.Number).OrderBy(n => n).ToList();
            // Sorting first makes the check independent of deck order. Numbers 1..14 in any order
            // pass, while a duplicate such as two 5s with no 14 fails.
            if (!numbers.SequenceEqual(Enumerable.Range(1, 14)))
            {
                warnings.Add(
                    $"{suit} の番号が1..14の各1枚になっていません（実際: {string.Join(",", numbers)}）。");
            }
        }

        // 4) CardId 重複
        var duplicates = cards
            .GroupBy(c => c.CardId, StringComparer.Ordinal)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key)
            .ToList();
        // Ordinal grouping is case-sensitive, so ids that differ only in letter case are not
        // reported as duplicates.
        if (duplicates.Count > 0)
        {
            warnings.Add("CardId が重複しています: " + string.Join(", ", duplicates) + "。");
        }

        // 5) ImageFile が空
        var blankImages = cards
            .Where(c => string.IsNullOrWhiteSpace(c.ImageFile))
            .Select(c => c.CardId)
            .ToList();
        // Whitespace-only names count as blank, and each offending card is listed by its CardId.
        if (blankImages.Count > 0)
        {
            warnings.Add("画像ファイル名が空のカードがあります: " + string.Join(", ", blankImages) + "。");
        }

        // Any warning makes the deck invalid, including a warning from the duplicate or image
        // checks when all the counts are correct.
        bool isValid =
            warnings.Count == 0 &&
            total == 78 &&
            major == 22 &&
            minor == 56;

        return new DeckIntegrityReport(
            IsValid: isValid,
            CardCount: total,
            MajorCount: major,
            MinorCount: minor,
            Issues: warnings);
    }

    /// <inheritdoc />
    public TarotReading DrawDigital(
        ReadingSubject subject,
        SpreadDefinition spread,
        DrawOptions options,
        long? seed = null)
    {
        ArgumentNullException.ThrowIfNull(subject);
        ArgumentNullException.ThrowIfNull(spread);
        ArgumentNullException.ThrowIfNull(options);

        // A null seed is replaced by a random one. That value, not null, is stored on the reading,
        // so the draw can be replayed.
        var actualSeed = seed ?? Random.Shared.NextInt64();
        var rng = new SplitMix64(actualSeed);

        int positions = spread.PositionCount;
        if (positions <= 0)
        {
            throw new InvalidOperationException(
                $"スプレッド '{spread.SpreadId}' のポジション数が不正です。");
        }
        // Each position takes a distinct card, so a spread with more positions than cards cannot
        // be filled.
        if (positions > _deck.Count)
        {
            throw new InvalidOperationException(
                $"スプレッド '{spread.SpreadId}' のポジション数（{positions}）がデッキ枚数（{_deck.Count}）を超えています。");
        }

        // 1) デッキ index 列（0..77）を作り、フィッシャー–イェーツでシャッフル。
        //    デッキ自体の順序は変更せず、インデックス列のみを動かす。
        var indices = Enumerable.Range(0, _deck.Count).ToArray();
        // Fisher–Yates from the end: index i swaps with a random j in 0..i, giving 77 swaps for 78
        // cards. The shuffle consumes generator output before any orientation is drawn, so
        // changing this loop or its order changes the result of every stored seed.
        for (int i = indices.Length - 1; i > 0; i--)
        {
            int j = rng.NextInt(i + 1);
            (indices[i], indices[j]) = (indices[j], indices[i]);
        }

        // NextPercent yields 0..99, so a value of 0 or less never reverses a card and 100 or more
        // always does. A value of 30 reverses about 30 in 100 cards.
        int reversedPercent = options.EffectiveReversedPercent;
        // Positions are sorted by Index, so the i-th shuffled card goes to the i-th position
        // whatever order the spread definition lists them in.
        var positionList = spread.Positions.OrderBy(p => p.Index).ToList();

        var cards = new List<DrawnCard>(positions);
        for (int i = 0; i < positions; i++)
        {
            // Only the first PositionCount shuffled indices are used; the rest of the shuffle is
            // discarded.
            var card = _deck.Cards[indices[i]];
            var orientation = rng.NextPercent() < reversedPercent
                ? Orientation.Reversed
                : Orientation.Upright;
            cards.Add(new DrawnCard(positionList[i], card, orientation));
        }

        return new TarotReading(
            Subject: subject,
            Spread: spread,
            Cards: cards,
            Seed: actualSeed,
            Mode: options.Mode,
            AllowReversed: options.AllowReversed,
            DrawnAt: DateTimeOffset.Now,
            DeckId: _deck.MasterVersion,
            MasterVersion: _deck.MasterVersion,
            Warnings: Array.Empty<string>(),
            Reversal: ReversalMethod.Traditional);
    }

    /// <inheritdoc />
    public TarotReading DrawManual(
        ReadingSubject subject,
        SpreadDefinition spread,
        IReadOnlyList<ManualCardEntry> entries,
        bool allowReversed)
    {
        ArgumentNullException.ThrowIfNull(subject);
        ArgumentNullException.ThrowIfNull(spread);
        ArgumentNullException.ThrowIfNull(entries);

        int positions = spread.PositionCount;
        var positionList = spread.Positions.OrderBy(p => p.Index).ToList();
        var warnings = new List<string>();

        // A count mismatch is reported as a warning on the reading rather than thrown, and the
        // draw continues.
        if (entries.Count != positions)
        {
            warnings.Add(
                $"入力カード枚数（{entries.Count}）とポジション数（{positions}）が一致しません。" +
                (entries.Count < positions ? "不足分は決定論的に補完しました。" : "超過分は無視しました。"));
        }

        // 1) 入力分を順に処理（CardId 検証、逆位置補正）
        var used = new HashSet<string>(StringComparer.Ordinal);
        var cards = new List<DrawnCard>(positions);

        // Entries beyond the position count are dropped here. With 5 entries for a 3-position
        // spread, only the first 3 are placed.
        int valid = Math.Min(entries.Count, positions);
        for (int i = 0; i < valid; i++)
        {
            var entry = entries[i];
            // Each entry's id is resolved through the deck, and the deck card's own CardId is what
            // the fill step treats as used.
            var card = _deck.ById(entry.CardId);
            // When reversals are off, every entered card is forced upright whatever orientation
            // was entered.
            var orientation = allowReversed ? entry.Orientation : Orientation.Upright;

            used.Add(card.CardId);
            cards.Add(new DrawnCard(positionList[i], card, orientation));
        }

        // 2) 解釈再生成用の seed（入力の CardId + 向きの並びから決定論的に算出）
        long seed = DeriveSeed(entries);

        // 3) 不足ポジションの補完: 未使用カードを seed 順に並べ替え、残ポジション数だけ順に取る
        if (valid < positions)
        {
            // The fill generator is seeded from the entries, so the same entered cards and
            // orientations always complete the spread with the same cards. The exception is no
            // entries at all, where the seed comes from the clock.
            var rng = new SplitMix64(seed);
            // Entered cards are excluded, so a filled position never repeats one of them. The
            // remainder keeps deck order until it is shuffled.
            var remaining = _deck.Cards.Where(c => !used.Contains(c.CardId)).ToList();
            for (int i = remaining.Count - 1; i > 0; i--)
            {
                int j = rng.NextInt(i + 1);
                (remaining[i], remaining[j]) = (remaining[j], remaining[i]);
            }

            int cursor = 0;
            for (int i = valid; i < positions; i++)
            {
                var card = remaining[cursor++];
                // Filled cards reverse with a fixed 50 percent chance, drawn from the same
                // generator after the shuffle.
                var orientation = allowReversed
                    ? (rng.NextPercent() < 50 ? Orientation.Reversed : Orientation.Upright)
                    : Orientation.Upright;
                cards.Add(new DrawnCard(positionList[i], card, orientation));
            }
        }

        return new TarotReading(
            Subject: subject,
            Spread: spread,
            Cards: cards,
            Seed: seed,
            Mode: DrawMode.Manual,
            AllowReversed: allowReversed,
            DrawnAt: DateTimeOffset.Now,
            DeckId: _deck.MasterVersion,
            MasterVersion: _deck.MasterVersion,
            Warnings: warnings,
            Reversal: ReversalMethod.Traditional);
    }

    /// <summary>
    /// Hashes the entries in order, so [A upright, B reversed] and [B reversed, A upright] give
    /// different seeds. Every entry counts, including those dropped from placement.
    /// </summary>
    private static long DeriveSeed(IReadOnlyList<ManualCardEntry> entries)
    {
        // 決定論ハッシュ: CardId の文字列と Orientation 値を FNV-1a 方式で畳み込み、
        // 0 件時は現在時刻の UTC ticks を代替入力に使う。
        unchecked
        {
            ulong h = 1469598103934665603UL;
            foreach (var entry in entries)
            {
                foreach (char ch in entry.CardId)
                {
                    // Each character is XORed in and then multiplied by the FNV prime, one
                    // character per step, with the multiply wrapping under unchecked.
                    h ^= ch;
                    h *= 1099511628211UL;
                }
                // The orientation's integer value is folded in after its card id, so the same card
                // in another orientation changes the seed.
                h ^= (ulong)entry.Orientation;
                h *= 1099511628211UL;
            }
            if (entries.Count == 0)
            {
                // Only the empty case mixes in the time, so its seed differs from one call to the
                // next.
                h ^= (ulong)DateTimeOffset.Now.UtcTicks;
            }
            // The cast keeps the bit pattern, so the seed may be negative.
            return (long)h;
        }
    }

    /// <inheritdoc />
    public TarotReading Redraw(TarotReading previous)
    {
        ArgumentNullException.ThrowIfNull(previous);

        // A fresh seed is drawn on each call. The redraw differs from the previous reading but can
        // itself be replayed from its stored seed.
        var newSeed = Random.Shared.NextInt64();
        // The new options always use the digital shuffle and a 50 percent reversal rate, however
        // the previous reading was made. AllowReversed and the reversal method are carried over.
        var options = new DrawOptions(
            Mode: DrawMode.DigitalShuffle,
            AllowReversed: previous.AllowReversed,
            ReversedPercent: 50);

        return DrawDigital(previous.Subject, previous.Spread, options, newSeed) with { Reversal = previous.Reversal };
    }

    /// <summary>
    /// 相性分析に使う「代表カード1枚」スプレッド。
    /// </summary>
    private static readonly SpreadDefinition SignificatorSpread =
        new SpreadDefinition(
            SpreadId: "TAROT_SIGNIFICATOR",
            DisplayName: "代表カード",
            Category: "相性",
            Description: "相性・総当たり指標に使う代表カードを1枚引きます。",
            AspectRatio: 0.72,
            Positions: new[]
            {
                new SpreadPosition(
                    Index: 1,
                    Name: "代表カード",
                    EnglishName: "Significator",
                    Meaning: "その人を象徴する1枚を示す。",
                    X: 0.5,
                    Y: 0.5,
                    Rotation: 0),
            });

    /// <inheritdoc />
    public TarotReading DrawSignificator(
        ReadingSubject subject,
        DrawOptions options,
        long seed)
    {
        // Unlike DrawDigital, the seed is required here, so the same seed and options always give
        // the same single card and orientation.
        ArgumentNullException.ThrowIfNull(subject);
        ArgumentNullException.ThrowIfNull(options);

        // 1 枚引きスプレッドに向けて DrawDigital を呼び出す。
        return DrawDigital(subject, SignificatorSpread, options, seed);
    }

    // ===== 相性分析（参考指標）=====

    /// <inheritdoc />
    public TarotCompatibilityResult Analyze(
        TarotReading a,
        TarotReading b,
        DateOnly? birthA = null,
        DateOnly? birthB = null)
    {
        ArgumentNullException.ThrowIfNull(a);
        ArgumentNullException.ThrowIfNull(b);

        // 代表カード（各 Reading の先頭カード）を相性指標に使う
        if (a.Cards.Count == 0 || b.Cards.Count == 0)
        {
            // Only the first card of each reading is scored. For a DrawDigital reading, that is
            // the card at the lowest position Index.
            throw new InvalidOperationException("相性分析には各 reading に少なくとも1枚のカードが必要です。");
        }

        var ca = a.Cards[0];
        var cb = b.Cards[0];
        var x = ca.Card;
        var y = cb.Card;

        // 元素調和: 25 / 50 / 75 / 90
        int elementalScore = ElementHarmony(x, y);

        // 正逆の一致（いずれも正位置で満点、片方だけ正位置なら中、どちらも逆位置で低）
        int orientationScore;
        // The orientation score is symmetric: upright with reversed and reversed with upright both
        // give 55.
        bool upA = ca.Orientation == Orientation.Upright;
        bool upB = cb.Orientation == Orientation.Upright;
        if (upA && upB) orientationScore = 100;
        else if (upA || upB) orientationScore = 55;
        else orientationScore = 25;

        // 大アルカナの枚数（0..2）
        int majorCount = (x.IsMajor ? 1 : 0) + (y.IsMajor ? 1 : 0);

        // 番号の近さ（差 1 につき 5 点減）
        int numberScore = NumberCloseness(x.Number, y.Number);

        // タロット数秘（バースカード）の調和。birthA / birthB が揃った場合のみ BirthCardSet から
        // ソウル／パーソナリティカードを引き、その関係をテーマとして追加する。
        // 生年月日が与えられない場合は追加しない。
        (int Score, string Text)? birthCardRelation = null;
        // The birth theme needs both dates. With either one missing, both the theme and the
        // numerology wording of the note are left out.
        if (birthA is { } bA && birthB is { } bB)
        {
            // The current local year is passed to both calls, so the two sets are computed against
            // the same year.
            var currentYear = DateTime.Now.Year;
            var setA = TarotNumerology.BirthCards(bA, currentYear, _deck);
            var setB = TarotNumerology.BirthCards(bB, currentYear, _deck);
            birthCardRelation = BirthCardRelation(setA, setB);
        }

        // 各テーマ
        var themes = new List<CompatibilityTheme>
        {
            BuildTheme("恋愛", Blend(elementalScore, 0.45, orientationScore, 0.40, majorCount, 0.15, numberScore, 0.0)),
            BuildTheme("コミュニケーション", Blend(elementalScore, 0.35, orientationScore, 0.30, majorCount, 0.10, numberScore, 0.25)),
            BuildTheme("価値観", Blend(elementalScore, 0.30, orientationScore, 0.20, majorCount, 0.10, numberScore, 0.40)),
            BuildTheme("協力", Blend(elementalScore, 0.40, orientationScore, 0.35, majorCount, 0.15, numberScore, 0.10)),
        };

        // This theme takes its score and text directly from BirthCardRelation; only its grade
        // label comes from GradeLabel.
        if (birthCardRelation is { } bcr)
        {
            themes.Add(new CompatibilityTheme("数秘（バースカード）", bcr.Score, GradeLabel(bcr.Score), bcr.Text));
        }

        // This is the average of the four or five themes. For example, 84, 80, 70 and 82 give 79.
        int overall = (int)Math.Round(themes.Average(t => t.Score));

        themes.Add(BuildTheme("総合", overall));

        // スコアを正規化して 0–100 に収める
        overall = (int)Math.Round(themes.Average(t => t.Score));
        // The second average includes the 総合 theme itself. Since that theme holds the first
        // average, the figure moves only by rounding: 84, 80, 70, 82 and 79 still give 79.
        overall = Math.Clamp(overall, 0, 100);

        var headline = HeadlineFor(overall, ca, cb);

        var notes = new List<string>
        {
            $"代表カード: {x.DisplayName}（{ca.OrientationLabel}）× {y.DisplayName}（{cb.OrientationLabel}）。",
            birthCardRelation is null
                ? "本結果は元素（エレメンタル・ディグニティ）・正逆・大小アルカナの調和から算出した参考指標であり、タロットの的中を保証するものではありません（参考指標・要監修）。"
                : "本結果は元素（エレメンタル・ディグニティ）・正逆・大小アルカナ・タロット数秘（バースカード）の調和から算出した参考指標であり、タロットの的中を保証するものではありません（参考指標・要監修）。",
        };

        return new TarotCompatibilityResult(
            NameA: a.Subject.DisplayName,
            NameB: b.Subject.DisplayName,
            CardA: ca,
            CardB: cb,
            OverallScore: overall,
            Headline: headline,
            Themes: themes,
            Notes: notes);
    }

    // ----------- Analyze 用のヘルパ ------------

    private static int ElementHarmony(TarotCard x, TarotCard y)
    {
        var ex = TarotCorrespondences.ElementOf(x);
        var ey = TarotCorrespondences.ElementOf(y);
        var (_, value) = TarotCorrespondences.Relate(ex, ey);
        // Relate's second value is mapped 2 to 90, 1 to 75 and -1 to 25. Any other value,
        // including 0, maps to the neutral 50.
        return value switch
        {
            2 => 90,
            1 => 75,
            -1 => 25,
            _ => 50,
        };
    }

    /// <summary>「バースカード」（ソウル／パーソナリティ）の関係からスコアを求める。</summary>
    /// <remarks>
    /// ソウルカード一致 95 / 隣り合う数（±1）78 / 数の合計が 9 で 64 /
    /// パーソナリティカード一致 72 / それ以外 50（中立）。
    /// </remarks>
    /// <returns>
    /// スコア（0–100）と、<see cref="CompatibilityTheme.Comment"/> にそのまま入れる根拠文。
    /// </returns>
    private static (int Score, string Text) BirthCardRelation(BirthCardSet a, BirthCardSet b)
    {
        // Checks run in order and the first match wins. Souls 4 and 5 are both adjacent and sum to
        // 9, so they score 78 as adjacent. Personality is compared only when the soul numbers have
        // none of these relations.
        if (a.SoulNumber == b.SoulNumber)
        {
            return (95, $"ソウルカードがともに「{a.SoulCardName}」で一致。魂のテーマが重なる、特に強い縁を示す参考値です。");
        }
        if (Math.Abs(a.SoulNumber - b.SoulNumber) == 1)
        {
            return (78, $"ソウルカード「{a.SoulCardName}」と「{b.SoulCardName}」は隣り合う数。近いテーマを異なる段階で歩む、相補的な参考値です。");
        }
        if (a.SoulNumber + b.SoulNumber == 9)
        {
            return (64, $"ソウルカード「{a.SoulCardName}」と「{b.SoulCardName}」は数の合計が9になる対照的な組み合わせ。刺激し合いながら学び合う参考値です。");
        }
        if (a.PersonalityNumber == b.PersonalityNumber)
        {
            return (72, $"パーソナリティカードがともに「{a.PersonalityCardName}」で一致。表に出る個性や振る舞いが重なる参考値です。");
        }
        return (50, $"ソウルカード「{a.SoulCardName}」と「{b.SoulCardName}」に特に強い数的関係は見られません（中立の参考値）。");
    }

    private static int NumberCloseness(int a, int b)
    {
        // Numbers are compared as-is across arcanas. A major 3 and a minor 3 score 100, a
        // difference of 3 scores 85, and a difference of 20 or more scores 0.
        int diff = Math.Abs(a - b);
        // 差 0 で 100 点、差 1 につき 5 点減点
        return Math.Clamp(100 - diff * 5, 0, 100);
    }

    /// <summary>
    /// Each call's weights sum to 1.0, so inputs within 0..100 give a result within 0..100.
    /// Example: element 75 at 0.45, orientation 100 at 0.40, one major card (bonus 70) at 0.15 and
    /// number at 0.0 give 33.75 + 40 + 10.5 = 84.25, rounded to 84.
    /// </summary>
    private static int Blend(
        int element,        double wElement,
        int orientation,    double wOrientation,
        int majorCount,     double wMajor,
        int number,         double wNumber)
    {
        // 大アルカナの枚数 0..2 を 40/70/100 に対応させる。
        int majorBonus = 40 + majorCount * 30;
        double v = element * wElement
                 + orientation * wOrientation
                 + majorBonus * wMajor
                 + number * wNumber;
        // Math.Round uses banker's rounding by default, so an exact .5 rounds to the even
        // neighbour.
        return Math.Clamp((int)Math.Round(v), 0, 100);
    }

    private static CompatibilityTheme BuildTheme(string theme, int score)
    {
        // Clamping here also covers scores passed in directly, such as the overall average.
        score = Math.Clamp(score, 0, 100);
        var (grade, text) = GradeFor(score, theme);
        return new CompatibilityTheme(theme, score, grade, text);
    }

    /// <summary>
    /// The thresholds 80, 65, 50 and 35 must stay in step with GradeLabel and HeadlineFor, which
    /// use the same bands.
    /// </summary>
    private static (string Grade, string Text) GradeFor(int score, string theme)
    {
        // 50 未満については「悪い」扱いにはせず、「確認」「計画」に寄せる
        if (score >= 80)
            return ("非常に良い", $"{theme}の面で噛み合いやすく、自然に良い流れを作れる関係です。");
        if (score >= 65)
            return ("良い", $"{theme}は概ね良好です。お互いの良さを認め合うとさらに伸びます。");
        if (score >= 50)
            return ("普通", $"{theme}は標準的です。歩み寄りと対話で安定させられます。");
        if (score >= 35)
            return ("やや注意", $"{theme}では行き違いが起きやすい面があります。確認を丁寧に。");
        return ("要配慮", $"{theme}は緊張しやすい組み合わせです。期待を押し付けず距離感を大切に。");
    }

    /// <summary>
    /// Uses the same bands as GradeFor but returns no text. It serves the birth theme, whose text
    /// comes from BirthCardRelation.
    /// </summary>
    private static string GradeLabel(int score) => score switch
    {
        >= 80 => "非常に良い",
        >= 65 => "良い",
        >= 50 => "普通",
        >= 35 => "やや注意",
        _ => "要配慮",
    };

    private static string HeadlineFor(int overall, DrawnCard a, DrawnCard b)
    {
        var tone = overall switch
        {
            >= 80 => "とても相性の良い組み合わせです",
            >= 65 => "良い相性の組み合わせです",
            >= 50 => "バランスの取れた組み合わせです",
            >= 35 => "工夫が活きる組み合わせです",
            _ => "丁寧な歩み寄りが鍵となる組み合わせです",
        };
        // Names only the cards, not their orientations; those appear in the first note instead.
        return $"参考スコア {overall} 点。{tone}（{a.Card.DisplayName} × {b.Card.DisplayName}）。";
    }

    // ===== SplitMix64 PRNG =====
    //
    // 同じ seed → 同じ引きを保証するため、標準 Random に依存しない自前実装を使う。

    /// <summary>自前の SplitMix64 PRNG。seed 再現性のため標準 Random に依存しない。</summary>
    private sealed class SplitMix64
    {
        /// <summary>
        /// The generator's entire state: a counter that advances by a fixed step on every call.
        /// </summary>
        private ulong _state;

        public SplitMix64(long seed)
        {
            // The unchecked cast keeps the bit pattern, so negative seeds are accepted and differ
            // from their positive counterparts.
            _state = unchecked((ulong)seed);
        }

        /// <summary>次の 64 bit 値を返す。</summary>
        public ulong NextUInt64()
        {
            unchecked
            {
                // The standard SplitMix64 step: add the increment, then two xor-shift-multiply
                // rounds and a final xor-shift.
                _state += 0x9E3779B97F4A7C15UL;
                ulong z = _state;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                return z ^ (z >> 31);
            }
        }

        /// <summary>0 以上 <paramref name="maxExclusive"/> 未満の一様乱数を返す（モジュロ偏りを避けるため棄却サンプリングを使用）。</summary>
        public int NextInt(int maxExclusive)
        {
            // Both shuffles call this with i + 1, which is at least 2, so they never reach this
            // exception.
            if (maxExclusive <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxExclusive));
            }
            // モジュロ偏りを避けるため、棄却サンプリングで [0, maxExclusive) を平等に取る。
            ulong bound = (ulong)maxExclusive;
            // Computes 2^64 mod bound without overflow. Rejecting values below it leaves a count
            // of accepted values that is an exact multiple of bound. For bound 3 the threshold is
            // 1, so only 0 is rejected.
            ulong threshold = (0UL - bound) % bound;
            while (true)
            {
                ulong r = NextUInt64();
                if (r >= threshold)
                {
                    // The remainder is below bound, which is at most int.MaxValue, so the cast
                    // back to int cannot overflow.
                    return unchecked((int)(r % bound));
                }
            }
        }

        /// <summary>0〜99 の一様乱数を返す（正逆位置の確率判定用）。</summary>
        public int NextPercent() => unchecked((int)(NextUInt64() % 100UL));
    }
}
