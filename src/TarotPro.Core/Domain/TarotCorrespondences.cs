/*
 * Pure static lookups that turn a card into symbolic analysis material: its element, astrology
 * label, name and essence text, and a timing hint, plus a score for the relation between two
 * elements and phrasing for reversal methods. Major cards index 22-entry arrays by Number clamped
 * to 0–21. Minor cards derive their values from the suit, and pips 2–10 also index a per-suit
 * decan table. Relate scores a pair as same +2, friendly +1, enemy −1, and otherwise 0. Nothing is
 * mutated, so any method can be called in any order.
 */
using System;
using System.Collections.Generic;

namespace TarotPro.Core.Domain;

/// <summary>
/// 象徴体系の対応表を static に引ける純粋関数群。
///
/// 出力は「分析材料」であって結論ではない。
/// </summary>
public static class TarotCorrespondences
{
    /// <summary>
    /// Array index equals the major card number, so its 22 entries must stay in the same order as
    /// MajorAstro, MajorNames and MajorEssences.
    /// </summary>
    private static readonly TarotElement[] MajorElements =
    {
        TarotElement.Air,    // 0 愚者＝風
        TarotElement.Air,    // 1 魔術師＝水星
        TarotElement.Water,  // 2 女教皇＝月
        TarotElement.Earth,  // 3 女帝＝金星
        TarotElement.Fire,   // 4 皇帝＝牡羊座
        TarotElement.Earth,  // 5 教皇＝牡牛座
        TarotElement.Air,    // 6 恋人＝双子座
        TarotElement.Water,  // 7 戦車＝蟹座
        TarotElement.Fire,   // 8 力＝獅子座
        TarotElement.Earth,  // 9 隠者＝乙女座
        TarotElement.Fire,   // 10 運命の輪＝木星
        TarotElement.Air,    // 11 正義＝天秤座
        TarotElement.Water,  // 12 吊るされた男＝水
        TarotElement.Water,  // 13 死神＝蠍座
        TarotElement.Fire,   // 14 節制＝射手座
        TarotElement.Earth,  // 15 悪魔＝山羊座
        TarotElement.Fire,   // 16 塔＝火星
        TarotElement.Air,    // 17 星＝水瓶座
        TarotElement.Water,  // 18 月＝魚座
        TarotElement.Fire,   // 19 太陽＝太陽
        TarotElement.Fire,   // 20 審判＝火
        TarotElement.Earth   // 21 世界＝土星
    };

    /// <summary>大アルカナの占星術対応（文化的対応であり学問上の断言ではない）。</summary>
    private static readonly string[] MajorAstro =
    {
        "風（風の元素）", "水星", "月", "金星",
        "牡羊座（火）", "牡牛座（地）", "双子座（風）", "蟹座（水）",
        "獅子座（火）", "乙女座（地）", "木星", "天秤座（風）",
        "水（水の元素）", "蠍座（水）", "射手座（火）", "山羊座（地）",
        "火星", "水瓶座（風）", "魚座（水）", "太陽", "火（火の元素）", "土星"
    };

    /// <summary>
    /// 小アルカナ 2〜10のデカン支配星（配置は 2〜4 牡羊／蟹／天秤／山羊、5〜7 獅子／蠍／水瓶／牡牛、8〜10 射手／魚／双子／乙女）。
    /// </summary>
    private static readonly Dictionary<Suit, string[]> PipDecans = new()
    {
        [Suit.Wands] = new[]
        {
            "火星／牡羊座", "太陽／牡羊座", "金星／牡羊座",
            "土星／獅子座", "木星／獅子座", "火星／獅子座",
            "水星／射手座", "月／射手座", "土星／射手座"
        },
        [Suit.Cups] = new[]
        {
            "金星／蟹座", "水星／蟹座", "月／蟹座",
            "火星／蠍座", "太陽／蠍座", "金星／蠍座",
            "土星／魚座", "木星／魚座", "火星／魚座"
        },
        [Suit.Swords] = new[]
        {
            "月／天秤座", "土星／天秤座", "木星／天秤座",
            "金星／水瓶座", "水星／水瓶座", "月／水瓶座",
            "木星／双子座", "火星／双子座", "太陽／双子座"
        },
        [Suit.Pentacles] = new[]
        {
            "木星／山羊座", "火星／山羊座", "太陽／山羊座",
            "水星／牡牛座", "月／牡牛座", "土星／牡牛座",
            "太陽／乙女座", "金星／乙女座", "水星／乙女座"
        }
    };

    /// <summary>
    /// Indexed by major number 0–21; an entry count other than 22 would make the clamped index in
    /// MajorName miss or overrun.
    /// </summary>
    private static readonly string[] MajorNames =
    {
        "愚者", "魔術師", "女教皇", "女帝", "皇帝", "教皇", "恋人", "戦車", "力", "隠者", "運命の輪", "正義",
        "吊るされた男", "死神", "節制", "悪魔", "塔", "星", "月", "太陽", "審判", "世界"
    };

    /// <summary>
    /// Parallel to MajorNames: entry n is the essence of major card n.
    /// </summary>
    private static readonly string[] MajorEssences =
    {
        "自由な出発と可能性", "意志と創造の始動", "直感と内なる知恵", "豊かさと育み", "秩序と現実的な統率",
        "信頼と正攻法", "選択と心の調和", "目標への前進", "やさしい強さと忍耐", "内省と探求", "転機と運命の巡り", "公平な判断と均衡",
        "視点の転換と受容", "終わりと再生", "調整と中庸", "執着の自覚と解放", "突然の変化と気づき", "希望と癒し",
        "不安と無意識の揺れ", "成功と明朗", "再起と決断", "完成と統合"
    };

    public static string Label(this TarotElement e) => e switch
    {
        TarotElement.Fire => "火",
        TarotElement.Water => "水",
        TarotElement.Air => "風",
        TarotElement.Earth => "地",
        _ => ""
    };

    /// <summary>
    /// Unknown suits map to None, which Relate treats as neutral and Label renders as an empty
    /// string.
    /// </summary>
    private static TarotElement SuitElement(Suit suit) => suit switch
    {
        Suit.Wands => TarotElement.Fire,
        Suit.Cups => TarotElement.Water,
        Suit.Swords => TarotElement.Air,
        Suit.Pentacles => TarotElement.Earth,
        _ => TarotElement.None
    };

    // ------------------------------------------------------------------
    // A. 大アルカナ対応名 / エッセンス
    //    範囲外は Clamp で足切りする（<0 や >21 を素通しで配列に渡さない）。
    // ------------------------------------------------------------------

    public static string MajorName(int number) => MajorNames[Math.Clamp(number, 0, 21)];

    /// <summary>
    /// The clamp silently substitutes a card: number 25 becomes 21 and returns "完成と統合", and −3
    /// becomes 0 and returns the Fool's essence.
    /// </summary>
    public static string MajorEssence(int number) => MajorEssences[Math.Clamp(number, 0, 21)];

    // ------------------------------------------------------------------
    // B. 大アルカナ／小アルカナ 元素
    // ------------------------------------------------------------------

    /// <summary>大アルカナは <see cref="MajorElements"/>、小アルカナは組札（火/水/風/地）。</summary>
    public static TarotElement ElementOf(TarotCard card)
    {
        if (card.IsMajor)
        {
            // Only majors use Number as an array index; minors never touch MajorElements.
            return MajorElements[Math.Clamp(card.Number, 0, 21)];
        }

        return SuitElement(card.Suit);
    }

    // ------------------------------------------------------------------
    // C. 占星術ラベル
    //    Ace は根源札、Court はコート（人物・元素）。2〜10 だけをデカン対応として返す。
    // ------------------------------------------------------------------

    public static string AstrologyLabel(TarotCard card)
    {
        if (card.IsMajor)
        {
            return MajorAstro[Math.Clamp(card.Number, 0, 21)];
        }

        // Ace and court are tested before the pip range, so those cards never reach the decan
        // table even if their Number falls within 2–10.
        if (card.IsAce)
        {
            return SuitElement(card.Suit).Label() + "の根源";
        }

        if (card.IsCourt)
        {
            return SuitElement(card.Suit).Label() + "のコート（人物・元素）";
        }

        // Worked example: the five of Cups gives index 5 − 2 = 3, which is "火星／蠍座"; the ten of
        // Swords gives index 8, which is "太陽／双子座".
        if (card.Number >= 2 && card.Number <= 10 && PipDecans.TryGetValue(card.Suit, out string[]? decans))
        {
            return decans[card.Number - 2];
        }

        // 想定外の番号は組札の元素に倒す（落とさない）
        return SuitElement(card.Suit).Label();
    }

    // ------------------------------------------------------------------
    // D. カード同士の関係（分析材料の第1層）
    //    同じ元素 → 同元素／隣同士 → 親和／対面 → 敵対。
    //    None が絡んだときは中立。
    // ------------------------------------------------------------------

    public static (string Label, int Weight) Relate(TarotElement a, TarotElement b)
    {
        // None is tested first, so None paired with None is neutral rather than same-element.
        if (a == TarotElement.None || b == TarotElement.None)
        {
            return ("中立", 0);
        }

        if (a == b)
        {
            return ("同元素", 2);
        }

        // Fire with Air scores ("親和", 1); Fire with Earth is neither friendly nor enemy and falls
        // through to neutral.
        if (IsFriendly(a, b))
        {
            return ("親和", 1);
        }

        if (IsEnemy(a, b))
        {
            return ("敵対", -1);
        }

        // Reached only for the cross pairs Fire–Earth and Water–Air, which have no defined
        // relation.
        return ("中立", 0);
    }

    // 火↔風、地↔水
    private static bool IsFriendly(TarotElement a, TarotElement b) =>
        (a == TarotElement.Fire && b == TarotElement.Air) ||
        (a == TarotElement.Air && b == TarotElement.Fire) ||
        (a == TarotElement.Water && b == TarotElement.Earth) ||
        (a == TarotElement.Earth && b == TarotElement.Water);

    // 火↔水、風↔地
    private static bool IsEnemy(TarotElement a, TarotElement b) =>
        (a == TarotElement.Fire && b == TarotElement.Water) ||
        (a == TarotElement.Water && b == TarotElement.Fire) ||
        (a == TarotElement.Air && b == TarotElement.Earth) ||
        (a == TarotElement.Earth && b == TarotElement.Air);

    // ------------------------------------------------------------------
    // E. 逆位置5手法の1行フレーミング
    //    断定しない文体。5手法以外は空を返す。
    // ------------------------------------------------------------------

    public static string ReversalFraming(ReversalMethod method) => method switch
    {
        ReversalMethod.Weakened => "（弱化）正位置の力が弱まり、十分に発揮されにくい形で、",
        ReversalMethod.Blocked => "（ブロック）エネルギーが滞り、外に出にくい・抵抗が生じる形で、",
        ReversalMethod.Internalized => "（内面化）その働きが外側ではなく内側・水面下で進む形で、",
        ReversalMethod.Opposite => "（対極）正位置とは反対の方向に振れる形で、",
        ReversalMethod.Excessive => "（過剰）正位置が行き過ぎ、度を越す形で、",
        _ => ""
    };

    /// <summary>UI 表示用の手法名。5手法以外は「従来（master準拠）」にする。</summary>
    public static string ReversalMethodLabel(ReversalMethod method) => method switch
    {
        ReversalMethod.Weakened => "弱化",
        ReversalMethod.Blocked => "ブロック",
        ReversalMethod.Internalized => "内面化",
        ReversalMethod.Opposite => "対極",
        ReversalMethod.Excessive => "過剰",
        _ => "従来（master準拠）"
    };

    // ------------------------------------------------------------------
    // F. 時期感の目安
    //    出力は材料であって時期の予言ではない（断言しない文体）。
    // ------------------------------------------------------------------

    public static string TimingHint(TarotCard card)
    {
        // Majors return before the court check, so they never get a suit-speed hint.
        if (card.IsMajor)
        {
            // 大アルカナは時期を決めつけない方針（運命に委ねる）
            return "大きな節目。時期は人為より流れ（運命）に委ねられる";
        }

        // Court cards return before the suit-speed text, so their rank number is never shown as an
        // amount.
        if (card.IsCourt)
        {
            return "人を介して動く時期（その人物が関わるタイミング）";
        }

        // 組札の速さ＝時期感の材料
        string speed = card.Suit switch
        {
            Suit.Wands => "数日〜数週間（春・火の速さ）",
            Suit.Cups => "数週間（夏・水の流れ）",
            Suit.Swords => "数週間〜数ヶ月（秋・風の速さ）",
            Suit.Pentacles => "数ヶ月〜年単位（冬・地のゆっくりさ）",
            _ => "—"
        };

        // Worked example: the three of Wands yields "数日〜数週間（春・火の速さ）・量の目安は数札の数字（3）". An unlisted
        // suit produces "—" followed by the number.
        return $"{speed}・量の目安は数札の数字（{card.Number}）";
    }
}
