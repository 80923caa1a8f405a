/*
 * Holds the fixed reference content for the master list screen, the glossary and the help answers
 * as hard-coded Japanese text, with no input and no state. BuildMasterRows builds a fresh list of
 * four-column rows on every call, while Glossary and Faq are created once, when the class is first
 * used, and are then shared by every reader. Each Faq entry pairs an array of keywords with one
 * answer. The same keyword can appear in more than one entry: the word for position is listed
 * under both the board answer and the spread answer, and the shuffle and seed words overlap with
 * the glossary topics. A keyword lookup can therefore hit several answers.
 */
using System.Collections.Generic;

namespace TarotPro.Presentation.ViewModels;

/// <summary>マスター一覧画面・用語辞典の中身（固定の学習資料。通俗要約は監修対象）。</summary>
public static class MasterCatalog
{
    /// <summary>
    /// Each row passes four strings in the same order: a group label, an item within that group, a
    /// short meaning, and a note column. Rows of one group sit next to each other, covering the
    /// four suits, the two arcana, the four court ranks and the two card orientations, twelve rows
    /// in all. Because a new list is returned on each call, a caller that changes its copy does not
    /// affect the rows the next caller gets.
    /// </summary>
    public static IReadOnlyList<MasterRow> BuildMasterRows() => new List<MasterRow>
    {
        new("スート", "ワンド", "火・意欲・行動・情熱", "通俗要約（要監修）"),
        new("スート", "カップ", "水・感情・愛情・関係", "通俗要約（要監修）"),
        new("スート", "ソード", "風・思考・判断・課題", "通俗要約（要監修）"),
        new("スート", "ペンタクル", "地・現実・仕事・財", "通俗要約（要監修）"),
        new("アルカナ", "大アルカナ", "22枚（0〜21）", "人生の大きなテーマ・転機"),
        new("アルカナ", "小アルカナ", "56枚（4スート×14）", "日常の具体的な状況"),
        new("コート", "ペイジ", "見習い・誠実・知らせ", "人物札"),
        new("コート", "ナイト", "行動・情熱・移動", "人物札"),
        new("コート", "クイーン", "受容・成熟・育む", "人物札"),
        new("コート", "キング", "支配・完成・責任", "人物札"),
        new("向き", "正位置", "カードの順当な意味", "標準"),
        new("向き", "逆位置", "弱まり・遅れ・内向き・行き過ぎ", "設定で使用可否を切替")
    };

    /// <summary>用語辞典の項目（固定文言）。</summary>
    public static readonly IReadOnlyList<GlossaryEntry> Glossary = new[]
    {
        new GlossaryEntry("タロット", "78枚のカードを引いて、質問に対する状況・本心・流れを読む占術。大アルカナ22枚と小アルカナ56枚からなる"),
        new GlossaryEntry("大アルカナ", "0「愚者」〜21「世界」の22枚。人生の大きなテーマ・転機・象徴的な出来事を表す。鑑定で多いほど大きな流れを示す"),
        new GlossaryEntry("小アルカナ", "4スート×14枚＝56枚。日常の具体的な出来事・気持ち・状況を表す。エースから10までの数札と4枚のコートカード"),
        new GlossaryEntry("スート", "小アルカナの4つの組。ワンド（火・意欲）・カップ（水・感情）・ソード（風・思考）・ペンタクル（地・現実）"),
        new GlossaryEntry("ワンド", "火のスート。意欲・行動・情熱・仕事の始まりを表す"),
        new GlossaryEntry("カップ", "水のスート。感情・愛情・人間関係・心の充足を表す"),
        new GlossaryEntry("ソード", "風のスート。思考・判断・コミュニケーション・課題や葛藤を表す"),
        new GlossaryEntry("ペンタクル", "地のスート。現実・仕事・お金・健康など物質的なことを表す"),
        new GlossaryEntry("コートカード", "各スートのペイジ・ナイト・クイーン・キングの人物札。人物像や、その人が取る姿勢を表す"),
        new GlossaryEntry("数札（ピップ）", "各スートのエース（1）から10までの数字札。状況の段階や進み具合を表す"),
        new GlossaryEntry("正位置", "カードが正しい向きで出た状態。そのカードの基本的・順当な意味として読む"),
        new GlossaryEntry("逆位置", "カードが上下逆さまで出た状態。意味の弱まり・遅れ・内向き・行き過ぎなど、正位置の裏側として読む。使うかは設定で切替"),
        new GlossaryEntry("スプレッド", "カードを並べる配置法。ワンオラクル・スリーカード・ケルト十字など、ポジションごとに読む意味が決まっている"),
        new GlossaryEntry("ワンオラクル", "1枚引き。今日の指針や、質問への核心を最短で読む基本のスプレッド"),
        new GlossaryEntry("スリーカード", "3枚引き。過去・現在・未来、または原因・現状・対策など、時間軸や構造で読む定番"),
        new GlossaryEntry("ケルト十字", "10枚引き。十字部（現在・課題・過去・未来・顕在/潜在意識）とスタッフ列（助言・外的要因・希望と恐れ・結果）で多層的に読む本格スプレッド"),
        new GlossaryEntry("ポジション", "スプレッド上の各カードの置き場所。位置ごとに「現在」「課題」などの役割があり、同じカードでも位置で意味が変わる"),
        new GlossaryEntry("シャッフルとシード", "デジタルシャッフルは乱数でカードを混ぜて引く。引いた結果はシード（数値）で記録され、同じシードなら同じ並びを完全に再現できる"),
        new GlossaryEntry("シード", "デジタルシャッフルの再現キー。鑑定結果に記録され、後から同じ引きを再現・検証できる"),
        new GlossaryEntry("手動入力", "占い師が実物のデッキで引いたカードと向きを、各ポジションに手で割り当てる方式"),
        new GlossaryEntry("逆位置の扱い", "逆位置を使うか使わないかは流派・占い師の好みで分かれる。本ソフトは設定で正位置のみ／正逆あり を切り替えられる"),
        new GlossaryEntry("代表カード（シグニフィケーター）", "相性鑑定で各人を表す1枚。氏名から決めたシードで引き、2人のカードの調和から相性の参考指標を出す")
    };

    /// <summary>FAQ（キーワードと固定文言の回答）。</summary>
    public static readonly IReadOnlyList<(string[] Keywords, string Answer)> Faq = new[]
    {
        (new[] { "鑑定", "手順", "やり方", "始め", "入力", "実行", "質問", "テーマ", "引く", "ドロー" },
         "鑑定の手順: 左メニュー「鑑定実行」で氏名・ご相談内容（質問）・テーマ・スプレッドを選び、ドロー方式（デジタルシャッフル／手動入力）を決めて「この内容で鑑定実行」を押します。カードが引かれ、盤面・個別カード鑑定・総合メッセージに表示されます。"),
        (new[] { "盤面", "配置", "見方", "並び", "ポジション", "図" },
         "盤面の見方: 「スプレッド盤面」画面に、選んだスプレッドの配置でカードが並びます。各カードに番号・ポジション名・正/逆が付きます。1枚ずつの詳しい意味は「個別カード鑑定」で確認できます。"),
        (new[] { "引き直し", "もう一度", "やり直し", "再", "リドロー", "シャッフル", "シード" },
         "引き直し: 結果に納得がいかないときは「引き直し」で新しいシードでもう一度引けます。デジタルシャッフルの結果はシード（数値）で記録され、同じシードなら同じ並びを再現できます。"),
        (new[] { "相性", "グループ", "二人", "カップル", "チーム", "家族" },
         "相性鑑定: ご本人＝鑑定入力、相手を顧客から選び「相性鑑定」を押すと、各人の代表カードからテーマ別スコアと総合所見を表示します。「グループ相性」で複数名の総当たりも見られます（参考指標・的中保証ではありません）。"),
        (new[] { "PDF", "保存先", "保存", "出力", "鑑定書", "印刷", "フォルダ", "場所" },
         "PDF鑑定書: 左メニュー「PDF出力」で鑑定書（配置図・カード一覧・鑑定文）を作成します。「作成のたびに保存先を選ぶ」のチェックを外すと既定フォルダへ直接保存され、「保存先を変更」で既定の保存先を設定できます。"),
        (new[] { "AI", "仕上げ", "自然", "文章", "整える" },
         "AI文章仕上げ: 「鑑定文」画面の「AI文章仕上げ」で、鑑定文をより自然な日本語へ整えられます。処理はこのPC内で完結し、外部送信はありません。"),
        (new[] { "スプレッド", "変更", "種類", "選ぶ", "ユーザー定義", "設定", "ポジション" },
         "スプレッドの変更: 左下「使用スプレッド」で切り替えます。「スプレッド設定」画面で『ユーザー定義スプレッド』の各ポジション（名前・意味・配置）を編集して保存できます。"),
        (new[] { "バックアップ", "復元" },
         "バックアップ: 「設定」→「バックアップ作成」で顧客データを暗号化して書き出します。保存先はドキュメント\\TarotPro\\Backups です。"),
        (new[] { "顧客", "登録", "予約", "売上" },
         "顧客・予約・売上: 「顧客管理」で顧客を登録、「予約・売上」で予約・売上を管理できます。タロットは生年月日を占術には使いませんが、顧客台帳として記録できます。"),
        (new[] { "ライセンス", "認証", "製品版", "認証キー", "体験版" },
         "ライセンス認証: 購入時にお渡しするライセンスキーを「手動認証」画面に貼り付けて「認証を実行」すると製品版になります。インターネット接続は不要です。")
    };
}
