/*
 * Shared option types for the export contracts: card colour themes, sizes and kinds, plus
 * constants naming two premium design themes.
 */
namespace TarotPro.Application.Operations;

/// <summary>日めくり／週間の SNS 投稿カード画像のビジュアルテーマ。</summary>
public enum SnsCardColorThemeKind
{
    /// <summary>白。</summary>
    White,

    /// <summary>紺。</summary>
    Navy,

    /// <summary>生成り。</summary>
    Kinari,
}

/// <summary>テーマトーン統一プレミアム限定枠の識別子・表示名。</summary>
public static class TarotPremiumDesignThemeCatalog
{
    /// <summary>
    /// Ids and display names come in pairs, one pair per premium theme. Keep each id matched with
    /// its label when adding or renaming a theme.
    /// </summary>
    public const string YoruNavyId = "yoru-navy";
    public const string YoruNavyDisplayName = "夜紺（星空の紺紫・プレミアム限定）";
    public const string TsukiGoldId = "tsuki-gold";
    public const string TsukiGoldDisplayName = "月金（月明かりの金・プレミアム限定）";
}

/// <summary>画像投稿カードのサイズ。</summary>
public enum SnsCardSizeKind
{
    /// <summary>SNS 標準 1080×1080。</summary>
    Square,

    /// <summary>SNS 標準 1080×1350。</summary>
    Portrait,
}

/// <summary>画像投稿カードの種別。</summary>
public enum SnsCardTemplateKind
{
    /// <summary>日めくり Todayをカード画像化。</summary>
    TodayCard = 1,

    /// <summary>週間フローをカード画像化。</summary>
    WeekFlow = 2,

    /// <summary>単カードに言葉をのせるカード画像。</summary>
    CardWords = 3,
}
