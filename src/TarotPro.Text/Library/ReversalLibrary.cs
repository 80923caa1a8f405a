/*
 * Holds one premium reversed-position reading for each of the 22 major arcana and finds it by card
 * key. The list is built once in card order; FindReversed returns null for any key it does not
 * hold, minor cards included.
 */
namespace TarotPro.Text.Library;

/// <summary>
/// 大アルカナの逆位置の深読みライブラリ。CardKey（"MAJOR_13_DEATH" 等）で一意に参照できる形式で格納。
/// </summary>
public static class ReversalLibrary
{
    /// <summary>
    /// Shared by every entry that E builds, so all 22 readings carry the same category and can be
    /// grouped by it.
    /// </summary>
    private const string Category = "逆位置の深読み";

    /// <summary>
    /// Entries and FindReversed both read this one list, and FindReversed scans it from the start,
    /// so a lookup costs at most 22 key comparisons.
    /// </summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>全22項目（大アルカナの番号順）。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>カードキーで逆位置の項目を引く。見つからなければ null。</summary>
    public static PremiumReadingEntry? FindReversed(string cardKey) =>
        All.FirstOrDefault(e => e.Key == $"reversal-{cardKey}");

    /// <summary>
    /// The key gets the same reversal- prefix that FindReversed puts in front of the card key it is
    /// asked for, so both sides must change together. For example, E("MAJOR_13_DEATH", "死神", …)
    /// builds the key reversal-MAJOR_13_DEATH and the title 死神の逆位置 × 深読み, and
    /// FindReversed("MAJOR_13_DEATH") matches it by exact, case-sensitive string equality.
    /// </summary>
    private static PremiumReadingEntry E(string cardKey, string name, string body) =>
        new(Category, $"reversal-{cardKey}", $"{name}の逆位置 × 深読み", body);

    /// <summary>
    /// The order written here is the order that Entries returns, from MAJOR_00 to MAJOR_21. Each
    /// card key appears once, so FirstOrDefault finds at most one match. A duplicated key would
    /// leave the later entry reachable only through Entries.
    /// </summary>
    private static List<PremiumReadingEntry> BuildEntries() =>
    [
        E("MAJOR_00_FOOL", "愚者", "愚者の逆位置は、無計画さや軽率さ、あるいは踏み出すことへのためらいを示します。自由を求める気持ちと責任のバランスを見直す時です。"),
        E("MAJOR_01_MAGICIAN", "魔術師", "魔術師の逆位置は、才能や準備が空回りし、意志が定まらない状態を表します。言葉だけが先行していないか、足元を確かめましょう。"),
        E("MAJOR_02_HIGH_PRIESTESS", "女教皇", "女教皇の逆位置は、直感が曇り、感情や思い込みに判断が揺らぐことを示します。ひとりで抱え込まず、心を静める時間を持ってください。"),
        E("MAJOR_03_EMPRESS", "女帝", "女帝の逆位置は、与えすぎや甘やかし、あるいは満たされなさを表します。自分自身を大切に育むことが、豊かさを取り戻す鍵です。"),
        E("MAJOR_04_EMPEROR", "皇帝", "皇帝の逆位置は、支配的な態度や、逆に責任から逃げる姿勢を示します。力の使い方を見直し、柔軟さを取り入れることが求められます。"),
        E("MAJOR_05_HIEROPHANT", "教皇", "教皇の逆位置は、形だけのルールや古い価値観への違和感を表します。周囲の正解より、自分の信じる道を見つけ直す時期です。"),
        E("MAJOR_06_LOVERS", "恋人", "恋人の逆位置は、選択への迷いや、心と行動のずれを示します。誘惑や流されやすさに注意し、自分の本当の望みを確かめましょう。"),
        E("MAJOR_07_CHARIOT", "戦車", "戦車の逆位置は、勢いの空回りや方向性の喪失を表します。いったんブレーキをかけ、目的地を定め直すことで再び前進できます。"),
        E("MAJOR_08_STRENGTH", "力", "力の逆位置は、自信の揺らぎや感情の抑えきれなさを示します。自分の弱さを責めず、受け入れることから本当の強さが戻ってきます。"),
        E("MAJOR_09_HERMIT", "隠者", "隠者の逆位置は、孤立や閉じこもり、あるいは内省から目を背ける状態を表します。心を開いて誰かに相談することで、道が照らされます。"),
        E("MAJOR_10_WHEEL_OF_FORTUNE", "運命の輪", "運命の輪の逆位置は、タイミングのずれや、思うように流れが来ない時期を示します。今は焦らず、次の巡りに備えて力を蓄えましょう。"),
        E("MAJOR_11_JUSTICE", "正義", "正義の逆位置は、不公平感や判断の偏り、先送りにした責任を表します。感情に流されず、事実と向き合うことで均衡を取り戻せます。"),
        E("MAJOR_12_HANGED_MAN", "吊るされた男", "吊るされた男の逆位置は、報われない我慢や、意味のない停滞を示します。犠牲を続けるのではなく、状況を動かす決断を考える時です。"),
        E("MAJOR_13_DEATH", "死神", "死神の逆位置は、終わらせるべきものを手放せず、変化を拒んでいる状態を表します。執着をゆるめれば、再生の流れが動き出します。"),
        E("MAJOR_14_TEMPERANCE", "節制", "節制の逆位置は、バランスの崩れや、極端に偏った生活を示します。何が過剰で何が不足しているかを点検し、少しずつ整えましょう。"),
        E("MAJOR_15_DEVIL", "悪魔", "悪魔の逆位置は、束縛からの解放や、執着に気づき始めた状態を表します。断ち切る決意を後押しする、回復の兆しでもあります。"),
        E("MAJOR_16_TOWER", "塔", "塔の逆位置は、避けられない変化を先延ばしにしている状態や、小さく済んだ衝撃を示します。崩れる前に自分から手直しすることが大切です。"),
        E("MAJOR_17_STAR", "星", "星の逆位置は、希望を見失いかけている状態や、理想と現実の落差を表します。小さな目標から、もう一度信じる力を育て直しましょう。"),
        E("MAJOR_18_MOON", "月", "月の逆位置は、不安が晴れ始め、隠れていたことが明らかになる流れを示します。見えてきた事実を受け止め、落ち着いて対処してください。"),
        E("MAJOR_19_SUN", "太陽", "太陽の逆位置は、喜びや自信が陰りがちな状態、あるいは楽観しすぎを表します。成功の光は失われておらず、少し時間がかかるだけです。"),
        E("MAJOR_20_JUDGEMENT", "審判", "審判の逆位置は、過去へのこだわりや、決断をためらう気持ちを示します。後悔を手放し、呼びかけに耳を傾けることで再出発できます。"),
        E("MAJOR_21_WORLD", "世界", "世界の逆位置は、あと一歩で完成しない状態や、達成感の乏しさを表します。やり残したことを丁寧に仕上げれば、輪は閉じられます。"),
    ];
}
