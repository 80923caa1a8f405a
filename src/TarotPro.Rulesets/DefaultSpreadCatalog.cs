/*
 * The spread catalogue the app runs on: four built-in spreads (one-card oracle, past-present-future,
 * Celtic Cross, relationship) followed by the one user-designed spread read from the user spread
 * store. When nothing is saved, the user spread is the three-position default the spread editor
 * starts from. Refresh re-reads the store; built-in spreads never change. Position X/Y are board
 * fractions (0..1) and AspectRatio is the board's width over height.
 */
using TarotPro.Core.Domain;

namespace TarotPro.Rulesets;

/// <summary>組み込みスプレッドとユーザー定義スプレッドをまとめた既定のスプレッドカタログ。</summary>
public sealed class DefaultSpreadCatalog : ISpreadCatalog
{
    /// <summary>
    /// Its single position sits at the board centre, and an aspect of 1.0 gives a square board.
    /// </summary>
    private static readonly SpreadDefinition OneOracle = new(
        "TAROT_ONE_ORACLE", "ワンオラクル", "基本",
        "1枚のカードで、今の問いに対するメッセージを端的に受け取るスプレッドです。",
        1.0,
        [new SpreadPosition(1, "メッセージ", "Message", "問いに対する今のメッセージと鍵を示す", 0.5, 0.5)]);

    /// <summary>
    /// Its three positions share Y = 0.5 at X = 0.2, 0.5 and 0.8. The aspect of 1.95 makes the
    /// board nearly twice as wide as it is high. DefaultUserSpread reuses the same row and aspect.
    /// </summary>
    private static readonly SpreadDefinition ThreePastPresentFuture = new(
        "TAROT_THREE_PPF", "スリーカード（過去・現在・未来）", "基本",
        "過去・現在・未来の3枚で、状況の流れと行き先を読み解くスプレッドです。",
        1.95,
        [
            new SpreadPosition(1, "過去", "Past", "これまでの経緯と今に至る土台を示す", 0.2, 0.5),
            new SpreadPosition(2, "現在", "Present", "今の状況と相談者の置かれた立場を示す", 0.5, 0.5),
            new SpreadPosition(3, "未来", "Future", "このまま進んだ場合のこれからの流れを示す", 0.8, 0.5),
        ]);

    /// <summary>位置番号と名称は PositionLibrary の位置別解説（1〜10）と対応する。</summary>
    private static readonly SpreadDefinition CelticCross = new(
        "TAROT_CELTIC_CROSS", "ケルト十字", "本格",
        "10枚のカードで、現在と課題、過去と未来、意識と無意識、周囲の影響と結果までを総合的に読み解く代表的なスプレッドです。",
        0.85,
        [
            new SpreadPosition(1, "現在", "Present", "相談者の現在の状況そのものを示す", 0.34, 0.5),
            new SpreadPosition(2, "課題", "Challenge", "現在に交差して立ちはだかる課題や障害を示す", 0.34, 0.5, 90),
            new SpreadPosition(3, "過去", "Past", "現在に影響している過去の出来事を示す", 0.1, 0.5),
            new SpreadPosition(4, "未来", "Future", "近い将来に訪れる流れを示す", 0.58, 0.5),
            new SpreadPosition(5, "顕在意識", "Conscious", "相談者が意識して考えていることや目標を示す", 0.34, 0.15),
            new SpreadPosition(6, "潜在意識", "Subconscious", "心の奥にある本音や無意識の動機を示す", 0.34, 0.85),
            new SpreadPosition(7, "助言", "Advice", "相談者が取るべき姿勢や行動を示す", 0.88, 0.88),
            new SpreadPosition(8, "外的要因", "External Influences", "周囲の人や環境から受ける影響を示す", 0.88, 0.627),
            new SpreadPosition(9, "希望と恐れ", "Hopes and Fears", "相談者が抱く期待と不安を示す", 0.88, 0.373),
            new SpreadPosition(10, "結果", "Outcome", "最終的に向かう結果を示す", 0.88, 0.12),
        ]);

    /// <summary>
    /// 位置名は鑑定文の判定に合わせる: あなた…／相手…で始まる名前が双方の札、
    /// 「本心」を含む名前が本心同士の比較、「関係」を含む名前（この1つだけ）が関係そのもの。
    /// </summary>
    private static readonly SpreadDefinition Relationship = new(
        "TAROT_RELATIONSHIP", "リレーションシップ", "相性",
        "あなたと相手それぞれの気持ちと本心、二人の関係とこれからの流れを読み解く、相性・恋愛向けのスプレッドです。",
        1.5,
        [
            new SpreadPosition(1, "あなたの気持ち", "Your Feelings", "相談者が相手に向けている表向きの気持ちを示す", 0.1, 0.22),
            new SpreadPosition(2, "相手の気持ち", "Partner's Feelings", "相手が相談者に向けている表向きの気持ちを示す", 0.9, 0.22),
            new SpreadPosition(3, "あなたの本心", "Your True Heart", "相談者の心の奥にある本当の思いを示す", 0.1, 0.78),
            new SpreadPosition(4, "相手の本心", "Partner's True Heart", "相手の心の奥にある本当の思いを示す", 0.9, 0.78),
            new SpreadPosition(5, "二人の関係", "Relationship", "今の二人のつながりの状態そのものを示す", 0.5, 0.22),
            new SpreadPosition(6, "助言", "Advice", "二人の間をより良くするために取るべき姿勢を示す", 0.37, 0.78),
            new SpreadPosition(7, "これからの流れ", "Outcome", "このまま関わり続けた場合の二人の行方を示す", 0.63, 0.78),
        ]);

    /// <summary>保存が無いときのユーザー定義スプレッド（配置エディタの初期値と同じ3ポジション）。</summary>
    private static readonly SpreadDefinition DefaultUserSpread = new(
        JsonUserSpreadStore.SpreadId, JsonUserSpreadStore.DisplayName, "ユーザー定義",
        "ポジションを自由に編集できるユーザー定義スプレッドです。",
        1.95,
        [
            new SpreadPosition(1, "ポジション1", "Position 1", "（編集してください）", 0.2, 0.5),
            new SpreadPosition(2, "ポジション2", "Position 2", "（編集してください）", 0.5, 0.5),
            new SpreadPosition(3, "ポジション3", "Position 3", "（編集してください）", 0.8, 0.5),
        ]);

    /// <summary>
    /// Built once per process and shared by every catalogue instance. Each entry is marked
    /// non-editable. The built-ins come before the user spread in _all, so GetRequired's
    /// FirstOrDefault returns a built-in when a loaded user spread reuses one of these IDs.
    /// </summary>
    private static readonly SpreadDescriptor[] BuiltIns =
        [Describe(OneOracle, false), Describe(ThreePastPresentFuture, false), Describe(CelticCross, false), Describe(Relationship, false)];

    /// <summary>
    /// Load is called on this store once during construction and again on every Refresh.
    /// </summary>
    private readonly IUserSpreadStore _userSpreadStore;
    /// <summary>
    /// The empty initial value is replaced by the constructor's Refresh before any method can read
    /// it. Each Refresh assigns a new list instead of changing this one, so a list a caller got
    /// earlier from GetAll keeps the user spread it had then.
    /// </summary>
    private IReadOnlyList<SpreadDescriptor> _all = [];

    /// <summary>
    /// Construction reads the store right away, so if Load throws, the catalogue is never created.
    /// </summary>
    public DefaultSpreadCatalog(IUserSpreadStore userSpreadStore)
    {
        // Must be assigned before Refresh, because Refresh calls Load on this field.
        _userSpreadStore = userSpreadStore;
        // After this call, GetAll and GetRequired see five entries from the start: the four
        // built-ins, then the user spread.
        Refresh();
    }

    /// <summary>
    /// Returns the stored list itself without copying it. The list always holds five entries, with
    /// the user spread last.
    /// </summary>
    public IReadOnlyList<SpreadDescriptor> GetAll() => _all;

    /// <summary>IDでスプレッドを引く。未知のIDは例外。</summary>
    public SpreadDescriptor GetRequired(string spreadId) =>
        _all.FirstOrDefault(s => s.SpreadId == spreadId)
        ?? throw new InvalidOperationException($"スプレッドIDが見つかりません: '{spreadId}'。");

    /// <summary>ユーザー定義スプレッドを保存先から読み直す。</summary>
    public void Refresh() =>
        _all = [.. BuiltIns, Describe(_userSpreadStore.Load() ?? DefaultUserSpread, true)];

    /// <summary>
    /// Id, name, category and description are copied from the definition, and the definition itself
    /// is kept on the descriptor. The editable flag is the only value the caller supplies, and
    /// Refresh passes true only for the user spread.
    /// </summary>
    private static SpreadDescriptor Describe(SpreadDefinition spread, bool editable) =>
        new(spread.SpreadId, spread.DisplayName, spread.Category, editable, spread.Description, spread);
}
