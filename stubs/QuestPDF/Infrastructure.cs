// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * The shared types of the stand-in: the container interfaces the fluent calls hang on, units,
 * text styles and the settings of page-image generation.
 */
namespace QuestPDF.Infrastructure;

/// <summary>要素を1つ受け取る入れ物。Fluent の拡張メソッドで中身を決める。</summary>
public interface IContainer
{
}

/// <summary>表のセル。ColumnSpan で横に何列またぐかを決められる入れ物。</summary>
public interface ITableCellContainer : IContainer
{
}

/// <summary>Document.Create に渡される、ページ記述を並べる入れ物。</summary>
public interface IDocumentContainer
{
}

/// <summary>長さの単位（既定はポイント＝1/72 インチ）。</summary>
public enum Unit
{
    Point,
    Millimetre,
    Centimetre,
    Inch,
}

/// <summary>ページ画像の形式。</summary>
public enum ImageFormat
{
    Png,
    Jpeg,
    Webp,
}

/// <summary>ページ画像の圧縮品質（JPEG・WebP で効く）。</summary>
public enum ImageCompressionQuality
{
    Best,
    VeryHigh,
    High,
    Medium,
    Low,
    VeryLow,
}

/// <summary>GenerateImages の設定。</summary>
public sealed class ImageGenerationSettings
{
    /// <summary>1 インチあたりの画素数。</summary>
    public int RasterDpi { get; set; } = 144;

    public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;

    public ImageCompressionQuality ImageCompressionQuality { get; set; } = ImageCompressionQuality.High;
}

/// <summary>
/// 文字の体裁。未指定の項目は外側の既定（ページの DefaultTextStyle など）を引き継ぐ。
/// 各メソッドは値を変えた新しいスタイルを返す。
/// </summary>
public sealed record TextStyle
{
    /// <summary>何も指定していないスタイル。</summary>
    public static TextStyle Default { get; } = new();

    internal string? Family { get; init; }
    internal float? Size { get; init; }
    internal int? Weight { get; init; }
    internal bool? IsItalic { get; init; }
    internal string? Color { get; init; }
    internal float? LineHeightFactor { get; init; }
    internal float? Spacing { get; init; }

    public TextStyle FontFamily(string family) => this with { Family = family };
    public TextStyle FontSize(float size) => this with { Size = size };
    public TextStyle FontColor(string color) => this with { Color = color };
    /// <summary>行の高さを文字サイズの倍率で指定する。null で書体本来の行送り。</summary>
    public TextStyle LineHeight(float? factor) => this with { LineHeightFactor = factor };
    /// <summary>字間を文字サイズの倍率で指定する（0.1 で 1/10 字分）。</summary>
    public TextStyle LetterSpacing(float factor) => this with { Spacing = factor };
    public TextStyle Italic(bool value = true) => this with { IsItalic = value };
    public TextStyle NormalWeight() => this with { Weight = 400 };
    public TextStyle SemiBold() => this with { Weight = 600 };
    public TextStyle Bold() => this with { Weight = 700 };

    /// <summary>未指定の項目を parent の値で埋めたスタイル。</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Family = Family ?? parent.Family,
        Size = Size ?? parent.Size,
        Weight = Weight ?? parent.Weight,
        IsItalic = IsItalic ?? parent.IsItalic,
        Color = Color ?? parent.Color,
        LineHeightFactor = LineHeightFactor ?? parent.LineHeightFactor,
        Spacing = Spacing ?? parent.Spacing,
    };
}

internal static class UnitConversion
{
    /// <summary>value を unit からポイントへ換算する。</summary>
    public static float ToPoints(this float value, Unit unit) => unit switch
    {
        Unit.Millimetre => value * 72f / 25.4f,
        Unit.Centimetre => value * 72f / 2.54f,
        Unit.Inch => value * 72f,
        _ => value,
    };
}
