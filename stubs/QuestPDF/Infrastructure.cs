// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * The shared types of the stand-in: the container interfaces the fluent calls hang on, text
 * styles and the settings of page-image generation.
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

/// <summary>ページ画像の形式。</summary>
public enum ImageFormat
{
    Png,
}

/// <summary>ページ画像の圧縮品質。</summary>
public enum ImageCompressionQuality
{
    High,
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
/// 文字の体裁。未指定の項目は外側の既定（ページの DefaultTextStyle）を引き継ぐ。
/// 各メソッドは値を変えた新しいスタイルを返す。
/// </summary>
public sealed record TextStyle
{
    /// <summary>何も指定していないスタイル。</summary>
    internal static TextStyle Default { get; } = new();

    internal string? Family { get; init; }
    internal float? Size { get; init; }
    /// <summary>太さ（SemiBold は 600、Bold は 700、未指定は 400 で描く）。</summary>
    internal int? Weight { get; init; }
    internal string? Color { get; init; }
    /// <summary>行の高さ（文字サイズの倍率）。未指定なら書体本来の行送り。</summary>
    internal float? LineHeightFactor { get; init; }

    public TextStyle FontFamily(string family) => this with { Family = family };
    public TextStyle FontSize(float size) => this with { Size = size };
    public TextStyle FontColor(string color) => this with { Color = color };

    /// <summary>未指定の項目を parent の値で埋めたスタイル。</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Family = Family ?? parent.Family,
        Size = Size ?? parent.Size,
        Weight = Weight ?? parent.Weight,
        Color = Color ?? parent.Color,
        LineHeightFactor = LineHeightFactor ?? parent.LineHeightFactor,
    };
}
