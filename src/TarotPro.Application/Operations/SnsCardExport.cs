/*
 * Request, result and file naming for the SNS post images. The file name depends only on the
 * template, date, size and colour theme, so exporting the same combination again replaces the
 * earlier file.
 */
using FortuneKit.Application.Operations;

namespace TarotPro.Application.Operations;

/// <summary>SNS 投稿カード画像の出力要求。</summary>
/// <param name="Template">カードの種別。</param>
/// <param name="Date">対象日（週間フローでは初日）。</param>
/// <param name="Size">画像サイズ。</param>
/// <param name="ColorTheme">配色。</param>
/// <param name="Profile">画像に載せる屋号・鑑定師名。</param>
/// <param name="OutputDirectory">出力先ディレクトリ。</param>
public sealed record SnsCardExportRequest(
    SnsCardTemplateKind Template,
    DateOnly Date,
    SnsCardSizeKind Size,
    SnsCardColorThemeKind ColorTheme,
    PractitionerProfile Profile,
    string OutputDirectory);

/// <summary>SNS 投稿カード画像の出力結果。</summary>
public sealed record SnsCardExportResult(
    string OutputPath,
    int Width,
    int Height,
    long FileSizeBytes,
    string Message);

/// <summary>SNS 投稿カード画像のファイル名。</summary>
public static class SnsCardFileNaming
{
    /// <summary>
    /// For example TodayCard, 2025-01-02, Square, Navy gives "tarot-sns_todaycard_20250102_square_navy.png".
    /// </summary>
    public static string BuildFileName(SnsCardTemplateKind template, DateOnly date, SnsCardSizeKind size, SnsCardColorThemeKind colorTheme) =>
        $"tarot-sns_{template}_{date.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture)}_{size}_{colorTheme}.png".ToLowerInvariant();
}
