/*
 * Builds the fixed learning-corner content: six lesson steps and five four-choice quiz questions,
 * as immutable records. BuildQuiz gives each question its own offset from the seed, and Make uses
 * that offset twice: first to choose which wrong answers to keep, then to rotate them together
 * with the correct answer into their shown order before labelling them. Nothing random is
 * involved, so the same variant always yields the same layout.
 */
namespace TarotPro.Presentation.ViewModels;

/// <summary>学習コーナーに表示する1項目（No. / 見出し / 式・要約 / 説明）。</summary>
public sealed record LearningStep(string No, string Title, string Formula, string Explanation);

/// <summary>学習コーナーのクイズ1択。</summary>
public sealed record QuizChoice(string Label, string Text, bool IsCorrect);

/// <summary>学習コーナーのクイズ1問。</summary>
public sealed record QuizItem(
    string No,
    string Question,
    IReadOnlyList<QuizChoice> Choices,
    string AnswerText,
    string Explanation);

/// <summary>学習コーナーの表示用データ生成（純粋関数。表示と分離しユニットテスト可能）。
/// 各ステップを番号＋見出し＋式（1行要約）＋説明で構成する。</summary>
public static class LearningContentBuilder
{
    public static IReadOnlyList<LearningStep> BuildSteps() =>
    [
        new LearningStep(
            "1",
            "タロットの全体像（78枚）",
            "78枚 ＝ 大アルカナ 22枚 ＋ 小アルカナ 56枚",
            "タロットは78枚1組です。人生の大きなテーマを表す『大アルカナ』22枚と、" +
            "日常の細かな出来事を表す『小アルカナ』56枚に分かれます。まずこの二層構造を押さえます。"),
        new LearningStep(
            "2",
            "小アルカナの4つのスート",
            "ワンド（火）／カップ（水）／ソード（風）／ペンタクル（地）　各 1〜10 ＋ コート4枚",
            "小アルカナは4スート×14枚。ワンド＝情熱・行動、カップ＝感情・愛、ソード＝思考・葛藤、" +
            "ペンタクル＝お金・現実。各スートに数札1〜10と、コートカード（ペイジ・ナイト・クイーン・キング）があります。"),
        new LearningStep(
            "3",
            "大アルカナは『魂の旅』",
            "0 愚者 → … → 21 世界",
            "大アルカナは0番の『愚者』から21番の『世界』まで、成長の物語として並びます。" +
            "番号順に『旅』としてイメージすると、1枚1枚の意味がつながって覚えやすくなります。"),
        new LearningStep(
            "4",
            "正位置・逆位置",
            "同じカードでも向きで読みが変わる",
            "引いたカードが正立（正位置）か逆さ（逆位置）かで読みが変わります。" +
            "逆位置は一般に、そのカードの意味が『弱まる・過剰になる・内向きになる・遅れる』方向に出ると読みます" +
            "（流派により扱いは異なります）。"),
        new LearningStep(
            "5",
            "スプレッドとポジションの意味",
            "位置ごとに意味がある（例：ケルト十字＝現状・障害・過去・未来…）",
            "スプレッドは配置法です。各ポジションに『現状』『障害』『近い未来』などの役割があり、" +
            "そこに出たカードを『その役割として』読みます。同じカードでも置かれた位置で意味が変わります。"),
        new LearningStep(
            "6",
            "読みの流れ（1つの物語にする）",
            "① 質問を決める → ② スプレッドを選ぶ → ③ シャッフル&カット → ④ 展開 → ⑤ 各位置を読む → ⑥ 全体を1つの流れにまとめる",
            "1枚ずつの意味を出したら、最後は全体を『1つの物語』としてまとめます。" +
            "カード同士のつながり（同じスートが多い＝そのテーマが強い、大アルカナが多い＝転機、など）に注目すると、深い読みになります。"),
    ];

    /// <summary>
    /// Question i receives variant plus i as its offset. Any int works, including negative values,
    /// because Rotate reduces the offset modulo the list length.
    /// </summary>
    public static IReadOnlyList<QuizItem> BuildQuiz(int variant) =>
    [
        Make("1", "タロットは全部で何枚1組？", "78枚", ["78枚", "56枚", "52枚", "22枚"], variant,
            "タロットは大アルカナ22枚＋小アルカナ56枚で、合計78枚です。"),
        Make("2", "大アルカナは何枚？", "22枚", ["22枚", "21枚", "56枚", "16枚"], variant + 1,
            "大アルカナは0『愚者』から21『世界』までの22枚です。"),
        Make("3", "『愚者（The Fool）』の番号は？", "0", ["0", "1", "21", "22"], variant + 2,
            "愚者は0番。何も持たず旅に出る『はじまり』を表し、大アルカナの物語の出発点です。"),
        Make("4", "スート『ソード』が表す要素は？", "風（思考・葛藤）", ["風（思考・葛藤）", "火（情熱・行動）", "水（感情・愛）", "地（お金・現実）"], variant + 3,
            "ソードは風のエレメント。思考・言葉・葛藤・決断などを表します。"),
        Make("5", "逆位置の一般的な読み方は？", "意味が弱まる・過剰・内向きに出る", ["意味が弱まる・過剰・内向きに出る", "そのカードは無効になる", "必ず悪い意味になる", "正位置と全く同じ意味"], variant + 4,
            "逆位置は意味の『弱まり・過剰・内向き・遅れ』などとして読みます。単純な吉凶反転ではありません。"),
    ];

    /// <summary>正解を必ず含む4択を、variant に応じて決定的に組み立てる。</summary>
    private static QuizItem Make(string no, string question, string correct, IReadOnlyList<string> pool, int variant, string explanation)
    {
        // Every pool entry equal to the correct text is removed, so the correct answer appears
        // exactly once after it is added back. With these four-entry pools, three distractors
        // remain and Take(3) keeps all of them.
        var others = pool.Where(x => x != correct).ToList();
        Rotate(others, variant);
        var chosen = others.Take(3).ToList();
        chosen.Add(correct);
        Rotate(chosen, variant * 3 + 1);

        // Labels are assigned by position, so with four choices only ア through エ are used.
        string[] labels = { "ア", "イ", "ウ", "エ", "オ" };
        var choices = chosen.Select((t, i) => new QuizChoice(labels[i], t, t == correct)).ToList();
        var ans = choices.First(c => c.IsCorrect).Label;
        return new QuizItem(no, question, choices, ans + "　" + correct, explanation);
    }

    /// <summary>
    /// Rotates the list left in place: the first k items move to the end in their original order.
    /// </summary>
    private static void Rotate<T>(List<T> list, int by)
    {
        if (list.Count <= 1) return;
        // This maps any int into the range 0 to Count-1. For example, by = -1 with Count 4 gives
        // (-1 + 4) % 4 = 3, and by = 5 gives 1.
        var k = ((by % list.Count) + list.Count) % list.Count;
        var head = list.GetRange(0, k);
        list.RemoveRange(0, k);
        list.AddRange(head);
    }
}
