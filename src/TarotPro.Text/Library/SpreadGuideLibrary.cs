/*
 * Holds the premium usage guides for the built-in spreads and the user-defined spread, three per
 * spread: how to read its flow, which positions to read together, and which questions it suits.
 * The list is built once, spread by spread; Find returns null for any spread id or aspect it does
 * not hold.
 */
namespace TarotPro.Text.Library;

/// <summary>
/// スプレッド活用ガイド。SpreadId（"TAROT_CELTIC_CROSS" 等）× 観点（"flow" / "combination" / "suited"）
/// のペアで一意に参照できる形式で格納。
/// </summary>
public static class SpreadGuideLibrary
{
    private const string Category = "スプレッド活用ガイド";

    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>全15項目（スプレッドごとに flow、combination、suited の順）。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>スプレッドIDと観点で1項目を引く。見つからなければ null。</summary>
    public static PremiumReadingEntry? Find(string spreadId, string aspect) =>
        All.FirstOrDefault(e => e.Key == $"spread-{spreadId}-{aspect}");

    /// <summary>1スプレッド分の3本文を、flow・combination・suited の3項目に展開する。</summary>
    private static IEnumerable<PremiumReadingEntry> Spread(string spreadId, string name, string flow, string combination, string suited) =>
    [
        new(Category, $"spread-{spreadId}-flow", $"{name} × 読み進め方", flow),
        new(Category, $"spread-{spreadId}-combination", $"{name} × 位置の組み合わせ", combination),
        new(Category, $"spread-{spreadId}-suited", $"{name} × 向いている相談", suited),
    ];

    private static List<PremiumReadingEntry> BuildEntries() =>
    [
        .. Spread("TAROT_ONE_ORACLE", "ワンオラクル",
            "ワンオラクルは、一枚のカードに今いちばん必要なメッセージを託す読み方です。まずカードの第一印象を受け止め、それから相談内容に重ねて意味を絞り込みます。",
            "一枚引きでは組み合わせがないぶん、正逆と相談テーマとの関係が読みの中心になります。大アルカナなら大きな流れ、小アルカナなら日常の具体的な場面として捉えましょう。",
            "今日の指針や、焦点の定まった短い問いに向いています。複雑な事情の整理には、枚数の多いスプレッドを併用してください。"),
        .. Spread("TAROT_THREE_PPF", "スリーカード（過去・現在・未来）",
            "スリーカードは、過去・現在・未来の三枚を一本の物語として読むスプレッドです。過去が現在にどうつながり、その延長にどんな未来があるかを意識しましょう。",
            "過去と未来のカードを比べると、状況が好転しているか停滞しているかが見えます。現在のカードは、その変化をつなぐ鍵として読み解きます。",
            "物事の経緯と今後の見通しを手早く知りたい相談に向いています。テーマを一つに絞ると、より明確な答えが得られます。"),
        .. Spread("TAROT_CELTIC_CROSS", "ケルト十字",
            "ケルト十字は、中央の十字で現状と課題を、右の縦列で本人と周囲、そして結果を読む十枚のスプレッドです。現在と課題の二枚から始め、過去から未来への流れを経て結果へと進みます。",
            "顕在意識と潜在意識、希望と恐れと結果など、対になる位置を比べると深層が見えてきます。助言のカードは、結果を良い方向へ導く具体策として結果と合わせて読みましょう。",
            "複雑な事情が絡む悩みや人生の節目での判断など、全体像を深く知りたい相談に向いています。時間をかけた本格的な鑑定に適したスプレッドです。"),
        .. Spread("TAROT_RELATIONSHIP", "リレーションシップ",
            "リレーションシップ・スプレッドは、あなたと相手それぞれの状態と本心、そして二人の関係を読み解くスプレッドです。まず双方の位置を読み、最後に関係と今後の流れをまとめます。",
            "あなたと相手の本心のカードを並べると、気持ちの向きや温度差が見えてきます。関係を示すカードは、二人の間に今流れている空気として両者を結びつけて読みましょう。",
            "恋人・夫婦・家族・仕事仲間など、特定の相手との関係についての相談に向いています。相手の気持ちを知りたいときや、関係改善の糸口を探すときに役立ちます。"),
        .. Spread("TAROT_USER_DEFINED", "ユーザー定義スプレッド",
            "ユーザー定義スプレッドは、相談内容に合わせて自分で位置と意味を決めたスプレッドです。位置の番号順に、設定した意味とカードを丁寧に重ねて読みましょう。",
            "意味の近い位置や対になる位置をあらかじめ決めておくと、組み合わせが読みやすくなります。元素や数の重なりにも注目してください。",
            "既存のスプレッドに収まらない独自の相談や、同じ形で定期的に追いかけたいテーマに向いています。位置の意味を明確に言葉にしておくことが読みの精度を高めます。"),
    ];
}
