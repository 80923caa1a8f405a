/*
 * Builds the fixed Japanese text of a reading from small inputs: a free-text topic becomes a theme
 * key, and that key, a suit, an arcana, a court rank, an orientation or card counts each pick one
 * sentence or phrase. Every switch ends in a general fallback arm, so any unmatched value still
 * yields text. The position-name tests match spread position labels by substring. MeaningBody
 * trims the card-name lead-in from a card's stored meaning. The records at the end only carry
 * already-chosen values for daily and weekly posts.
 */
namespace TarotPro.Text;

using TarotPro.Core.Domain;

public static class ReadingMaster
{
    public const string Disclaimer =
        "本鑑定はタロットに基づく傾向の整理であり、将来の結果や成果を保証するものではありません。カードが指し示すのは決まった運命ではなく、今この時の流れと、より良い選択のための手がかりです。医療・法律・税務・投資・雇用などの専門的な判断の代わりにはなりません。重要な決定は、必ず各分野の専門家にご相談ください。最後の選択は、いつもあなた自身の手の中にあります。";

    /// <summary>
    /// ResolveTheme scans this array in order and returns the first key found, and the switches
    /// below use these same keys, so reordering or renaming entries changes which theme wins.
    /// </summary>
    public static readonly string[] KnownThemes = ["総合", "恋愛", "仕事", "金運", "健康", "対人"];

    public static string ResolveTheme(string? theme)
    {
        // Null, empty or whitespace-only input gives the general key without any substring checks.
        if (string.IsNullOrWhiteSpace(theme))
            return "総合";

        // The synonym checks run before the KnownThemes scan and in this fixed order, so "結婚とキャリア"
        // resolves to 恋愛 because the first match wins. Matching is ordinal substring search.
        if (theme.Contains("結婚", StringComparison.Ordinal) || theme.Contains("相性", StringComparison.Ordinal))
            return "恋愛";
        if (theme.Contains("転職", StringComparison.Ordinal) || theme.Contains("キャリア", StringComparison.Ordinal))
            return "仕事";
        if (theme.Contains("財", StringComparison.Ordinal) || theme.Contains("お金", StringComparison.Ordinal))
            return "金運";
        if (theme.Contains("人間関係", StringComparison.Ordinal) || theme.Contains("家族", StringComparison.Ordinal))
            return "対人";

        // The general key is first in the array, so a topic that contains it along with another
        // key, such as "総合と仕事", returns 総合.
        foreach (var known in KnownThemes)
            if (theme.Contains(known, StringComparison.Ordinal)) return known;

        return "総合";
    }

    /// <summary>
    /// Any key outside the five named themes, including an unresolved raw topic, gets the general
    /// framing.
    /// </summary>
    public static string ThemeFraming(string themeKey) =>
        themeKey switch
        {
            "恋愛" => "今回は恋愛・パートナーシップを軸に、お気持ちの動きとお相手との縁の流れを読み解きます。",
            "仕事" => "今回は仕事・キャリアを軸に、現在の役割と進むべき方向、力の発揮どころを読み解きます。",
            "金運" => "今回は金運・お金の巡りを軸に、入り方と使い方、整えるべき足場を読み解きます。",
            "健康" => "今回は健康・心身のコンディションを軸に、無理のかかりやすい部分と整え方の傾向を読み解きます（医療診断ではありません）。",
            "対人" => "今回は対人関係を軸に、周囲との距離感や関わり方、信頼の育て方を読み解きます。",
            _ => "今回は総合的な観点から、現在の流れと意識すべき要点、これからの整え方を読み解きます。"
        };

    public static string ThemeLens(string themeKey) =>
        themeKey switch
        {
            "恋愛" => "お二人の気持ちや距離感という観点では",
            "仕事" => "仕事や役割という観点では",
            "金運" => "お金の巡りという観点では",
            "健康" => "心身の状態という観点では",
            "対人" => "周囲との関わりという観点では",
            _ => "全体の流れという観点では"
        };

    public static string ThemeOverall(string themeKey) =>
        themeKey switch
        {
            "恋愛" => "恋愛は、相手を動かそうとするより、まず自分の気持ちを正直に整えることから流れが変わります。今のお気持ちを大切にしながら、相手の事情にも余白を残すと、縁は自然なかたちで育っていきます。",
            "仕事" => "仕事は、今ある手札を見極めて一歩を選び直すことで前に進みます。完璧を待つより、今できる小さな実行を積み重ねることが、評価と次の機会につながります。",
            "金運" => "金運は、大きな勝負よりも、収入の柱を太くし支出の流れを整えることで安定します。入り口と出口を見える化し、無理のない仕組みづくりを優先してください。",
            "健康" => "心身は、頑張りどころと休みどころを分けることで整います。気になる症状があるときは我慢せず、早めに専門の医療機関へご相談ください（本鑑定は医療行為ではありません）。",
            "対人" => "対人関係は、相手を変えようとするより、距離感と伝え方を自分の側で調整することで楽になります。合う相手・合わない相手を見極め、無理のないつながりを選ぶことが安心につながります。",
            _ => "全体としては、今の流れを丁寧に読み取りながら、攻める場面と整える場面を分けていくことが鍵になります。焦らず、目の前の選択を一つずつ確かめて進んでください。"
        };

    public static string SuitCommentary(Suit suit) =>
        suit switch
        {
            Suit.Wands => "ワンド（火）は意欲・行動・情熱を司り、やる気の高まりや挑戦、前へ出る勢いを示します",
            Suit.Cups => "カップ（水）は感情・愛情・関係を司り、心の動きや人とのつながり、満たされ方を示します",
            Suit.Swords => "ソード（風）は思考・判断・課題を司り、考え方や決断、向き合うべき問題を示します",
            Suit.Pentacles => "ペンタクル（地）は現実・仕事・財を司り、具体的な成果やお金、地に足のついた進め方を示します",
            _ => "大アルカナは人生の大きな流れや節目を象徴します"
        };

    public static string DominantSuitNote(Suit suit) =>
        suit switch
        {
            Suit.Wands => "ワンドが目立つ展開で、状況は止まっておらず、動き出す力・挑戦の気運が中心にあります。意欲を行動へ変える時です。",
            Suit.Cups => "カップが目立つ展開で、感情や人間関係が今回のテーマの中心にあります。気持ちのケアと対話が流れを左右します。",
            Suit.Swords => "ソードが目立つ展開で、思考の整理や判断、向き合うべき課題が中心にあります。情報を整え、冷静に決めることが鍵です。",
            Suit.Pentacles => "ペンタクルが目立つ展開で、仕事・お金・現実的な手応えが中心にあります。地道な積み重ねが結果につながります。",
            _ => "特定のスートに偏らず、要素がバランスよく並んでいます。一つの面に決めつけず、全体を見渡して進めると安定します。"
        };

    public static string ArcanaNote(Arcana arcana) =>
        arcana == Arcana.Major
            ? "大アルカナは、人生の節目や大きな流れ、避けにくいテーマを示します"
            : "小アルカナは、日常の具体的な出来事や、自分の工夫で動かせる場面を示します";

    public static string CourtNote(CourtRank rank, Suit suit)
    {
        // When the suit's element text is null or empty, the sentence leaves out both the suit
        // name and the element.
        var element = TarotCodes.Element(suit);
        string role = rank switch
        {
            CourtRank.Page => "学びの途上にある若い人物、あるいは新しい知らせ・きっかけ",
            CourtRank.Knight => "行動的に動く人物、あるいは状況を前進させる出来事",
            CourtRank.Queen => "受けとめ育てる成熟した人物、あるいは内面の豊かさ",
            CourtRank.King => "責任を持って導く成熟した人物、あるいは確立された立場",
            _ => "関わりのある人物"
        };
        if (!string.IsNullOrEmpty(element))
            return $"このカードは{TarotCodes.JapaneseName(suit)}（{element}）の人物札で、{role}を表すことがあります";
        return $"このカードは人物札で、{role}を表すことがあります";
    }

    public static string OrientationFraming(Orientation orientation) =>
        orientation == Orientation.Reversed
            ? "逆位置のため、力が内向き・過剰・不足のいずれかへ傾きやすく、課題やブレーキとして読みます"
            : "正位置のため、カードの持ち味は素直に・前向きに働きやすい状態です";

    public static string MajorRatioNote(int majorCount, int total)
    {
        // A zero or negative total returns an empty note, which also keeps the ratio below from
        // dividing by zero.
        if (total <= 0) return "";
        var ratio = (double)majorCount / total;

        // Zero major cards is checked before the ratio test, even though a ratio of 0 would
        // otherwise reach the balanced branch.
        if (majorCount == 0)
            return
                "大アルカナが出ていないため、今回のテーマは運命的な節目というより、" +
                "日々の選択や工夫で動かせる現実的な局面が中心と読めます。";

        // At half or more the note says the theme is major: 3 of 6 gives 0.5 and takes this
        // branch, while 2 of 5 gives 0.4 and falls through to the balanced text.
        if (ratio >= 0.5)
            return
                $"全{total}枚のうち大アルカナが{majorCount}枚と多く、" +
                "今回のテーマは人生の節目に当たる重要な流れであることを示しています。" +
                "自分の意思だけでなく、大きな流れの後押しや転機が関わっています。";

        return
            $"全{total}枚のうち大アルカナは{majorCount}枚で、" +
            "大きな流れと日々の工夫の両方が関わる、バランスのとれた局面です。";
    }

    public static string ReversedRatioNote(int reversedCount, int total)
    {
        if (total <= 0) return "";

        if (reversedCount == 0)
            return "逆位置が一枚もなく、エネルギーは素直に流れています。流れに乗りやすい、前向きに進めやすい状態です。";

        // Uses the same half threshold: 5 reversed of 10 gives 0.5 and takes the stalled-energy
        // wording, and 4 of 10 takes the mixed wording.
        if ((double)reversedCount / total >= 0.5)
            return
                $"{total}枚中{reversedCount}枚が逆位置で、" +
                "今は力が滞ったり空回りしやすい時期です。無理に押し切るより、立ち止まって足元を整えることが状況を好転させます。";

        return
            $"{total}枚中{reversedCount}枚が逆位置で、" +
            "進む力と立ち止まって見直す力が混在しています。逆位置のカードが示す部分は、丁寧にケアすると流れが整います。";
    }

    // 過去: 過去・原因型
    public static bool IsPastName(string name) =>
        name.Contains("過去", StringComparison.Ordinal) || name.Contains("原因", StringComparison.Ordinal);

    // 現在: 現在・現状型
    public static bool IsPresentName(string name) =>
        name.Contains("現在", StringComparison.Ordinal) || name.Contains("現状", StringComparison.Ordinal);

    // 未来: 未来・結果・結末・結論・これからの流れ型
    public static bool IsFutureName(string name) =>
        name.Contains("未来", StringComparison.Ordinal) ||
        name.Contains("結果", StringComparison.Ordinal) ||
        name.Contains("結末", StringComparison.Ordinal) ||
        name.Contains("結論", StringComparison.Ordinal) ||
        name.Contains("これからの流れ", StringComparison.Ordinal);

    // 助言・対策・アドバイス型
    public static bool IsAdviceName(string name) =>
        name.Contains("助言", StringComparison.Ordinal) ||
        name.Contains("対策", StringComparison.Ordinal) ||
        name.Contains("アドバイス", StringComparison.Ordinal);

    // 結果・結末・結論・これからの流れ型
    public static bool IsOutcomeName(string name) =>
        name.Contains("結果", StringComparison.Ordinal) ||
        name.Contains("結末", StringComparison.Ordinal) ||
        name.Contains("結論", StringComparison.Ordinal) ||
        name.Contains("これからの流れ", StringComparison.Ordinal);

    // 「あなた」で始まる
    public static bool IsYouName(string name) =>
        name.StartsWith("あなた", StringComparison.Ordinal);

    // 「相手」で始まる
    public static bool IsPartnerName(string name) =>
        name.StartsWith("相手", StringComparison.Ordinal);

    /// <summary>
    /// Delegates to TarotCardText.KeywordsLabel and adds no wording of its own.
    /// </summary>
    public static string KeywordsText(TarotCard card) =>
        TarotCardText.KeywordsLabel(card);

    public static string MeaningBody(TarotCard card, Orientation orientation)
    {
        // The full meaning may open with the card's Japanese name and an orientation phrase, and
        // the loop below cuts that lead-in off.
        var full = card.Meaning(orientation);
        // The prefixes are tried in this order and only the first match is removed. For a meaning
        // that begins with the card name plus "の正位置は、", the result is the text after that comma.
        var prefixes = new[]
        {
            card.JapaneseName + "の逆位置は、",
            card.JapaneseName + "の正位置は、",
            card.JapaneseName + "は、"
        };

        foreach (var prefix in prefixes)
            if (full.StartsWith(prefix, StringComparison.Ordinal))
                return full[prefix.Length..];

        // If no prefix matches, the meaning is returned unchanged.
        return full;
    }
}

// SNS公開用DTO
public sealed record SnsTodayCard(
    DateOnly Date,
    string CardId,
    string ImageFile,
    string CardName,
    string EnglishName,
    string OrientationLabel,
    bool IsReversed,
    string Keywords);

/// <summary>
/// Holds one day of a weekly flow with only name and orientation and no image or keywords, unlike
/// SnsTodayCard.
/// </summary>
public sealed record SnsWeekDayCard(
    DateOnly Date,
    string CardName,
    string OrientationLabel,
    bool IsReversed);

/// <summary>
/// Days is taken as given. The record does not check how many entries it holds or whether their
/// dates follow WeekStart.
/// </summary>
public sealed record SnsWeekFlowCard(
    DateOnly WeekStart,
    IReadOnlyList<SnsWeekDayCard> Days);
