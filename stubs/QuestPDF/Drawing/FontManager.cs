// Replaces the QuestPDF library: a small stand-in for the QuestPDF members this program calls, drawing with PDFsharp.
/*
 * Font registration and the PDFsharp font resolver behind every text the stand-in draws (always
 * upright). Font files are registered under a family name; the weight and italic flag of each file
 * are read from its OS/2 table, so several files (Medium, SemiBold, Bold) make one family and an
 * upright file is preferred to an italic one. A family that was never registered falls back to
 * the first registered family, else to an installed Japanese font (IPA Mincho or IPA Gothic on
 * Linux, Yu Mincho on Windows). A weight of 600 or more drawn with a lighter file is simulated
 * bold.
 */
using System.Buffers.Binary;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace QuestPDF.Drawing;

/// <summary>PDF に埋め込むフォントの登録先。</summary>
public static class FontManager
{
    private sealed record Face(string Name, int Weight, bool Italic, byte[] Data);

    private static readonly object Gate = new();
    private static readonly List<(string Family, List<Face> Faces)> Families = [];
    private static readonly Dictionary<(string, double, int), XFont> FontCache = [];
    private static Face? _system;

    /// <summary>
    /// Installed fonts tried, in order, when no registered family can serve a text.
    /// </summary>
    private static readonly string[] SystemFallbackFiles =
    [
        "/usr/share/fonts/opentype/ipafont-mincho/ipam.ttf",
        "/usr/share/fonts/opentype/ipaexfont-mincho/ipaexm.ttf",
        "/usr/share/fonts/truetype/fonts-japanese-mincho.ttf",
        "/usr/share/fonts/opentype/ipafont-gothic/ipag.ttf",
        .. OperatingSystem.IsWindows() ? [Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "yumin.ttf")] : Array.Empty<string>(),
    ];

    /// <summary>
    /// stream のフォント（TrueType）を fontName のファミリーとして登録する。太さと斜体はファイルから読む。
    /// 同じファミリーに太さ違いのファイルを続けて登録できる。最初の文書を作る前に呼ぶこと。
    /// </summary>
    public static void RegisterFontWithCustomName(string fontName, Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        var data = buffer.ToArray();
        var (weight, italic) = ReadStyle(data);
        lock (Gate)
        {
            var index = Families.FindIndex(f => string.Equals(f.Family, fontName, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                Families.Add((fontName, []));
                index = Families.Count - 1;
            }

            var faces = Families[index].Faces;
            faces.RemoveAll(f => f.Weight == weight && f.Italic == italic);
            faces.Add(new Face($"{fontName}#{weight}{(italic ? "i" : "")}", weight, italic, data));
        }
    }

    /// <summary>family・サイズ・太さの直立の PDFsharp フォント（同じ指定には同じインスタンス）。</summary>
    internal static XFont GetFont(string? family, double size, int weight)
    {
        lock (Gate)
        {
            GlobalFontSettings.FontResolver ??= Resolver.Instance;
            var key = (family ?? "", size, weight);
            if (!FontCache.TryGetValue(key, out var font))
            {
                // The weight travels inside the family name because IFontResolver only hears a
                // bold flag; Resolver.ResolveTypeface takes it apart again.
                font = new XFont($"{family}|{weight}", size, XFontStyleEx.Regular,
                    new XPdfFontOptions(PdfFontEncoding.Unicode));
                FontCache[key] = font;
            }

            return font;
        }
    }

    /// <summary>usWeightClass と fsSelection の斜体ビットを OS/2 表から読む（読めなければ 400・直立）。</summary>
    private static (int Weight, bool Italic) ReadStyle(byte[] data)
    {
        try
        {
            var start = data.AsSpan(0, 4).SequenceEqual("ttcf"u8) ? (int)BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(12)) : 0;
            var tables = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(start + 4));
            for (var i = 0; i < tables; i++)
            {
                var record = start + 12 + i * 16;
                if (data.AsSpan(record, 4).SequenceEqual("OS/2"u8))
                {
                    var os2 = (int)BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(record + 8));
                    return (BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(os2 + 4)),
                        (BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(os2 + 62)) & 1) != 0);
                }
            }
        }
        catch (ArgumentOutOfRangeException)
        {
        }

        return (400, false);
    }

    private sealed class Resolver : IFontResolver
    {
        public static readonly Resolver Instance = new();

        public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var bar = familyName.LastIndexOf('|');
            var family = bar < 0 ? familyName : familyName[..bar];
            var weight = bar >= 0 && int.TryParse(familyName[(bar + 1)..], out var w) ? w : isBold ? 700 : 400;
            lock (Gate)
            {
                var faces = Families.Find(f => string.Equals(f.Family, family, StringComparison.OrdinalIgnoreCase)).Faces
                    ?? (Families.Count > 0 ? Families[0].Faces : null);
                var face = faces?
                    .OrderBy(f => f.Italic ? 1 : 0)
                    .ThenBy(f => Math.Abs(f.Weight - weight))
                    .ThenByDescending(f => f.Weight)
                    .FirstOrDefault() ?? SystemFace();
                return new FontResolverInfo(face.Name, weight >= 600 && face.Weight < 600, false);
            }
        }

        public byte[]? GetFont(string faceName)
        {
            lock (Gate)
            {
                return Families.SelectMany(f => f.Faces).FirstOrDefault(f => f.Name == faceName)?.Data
                    ?? (faceName == _system?.Name ? _system.Data : null);
            }
        }

        private static Face SystemFace()
        {
            if (_system is null)
            {
                var path = SystemFallbackFiles.FirstOrDefault(File.Exists)
                    ?? throw new InvalidOperationException(
                        "No font is registered and no Japanese system font was found (on Debian: apt-get install fonts-ipafont-mincho).");
                var data = File.ReadAllBytes(path);
                var (weight, italic) = ReadStyle(data);
                _system = new Face("system#" + Path.GetFileNameWithoutExtension(path), weight, italic, data);
            }

            return _system;
        }
    }
}
