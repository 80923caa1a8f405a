// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * Registers the report font family once per process: the bundled font files when they ship next
 * to the program, otherwise an installed Mincho under the same family name, so every text the
 * reports draw in that family still has Japanese glyphs.
 */
using QuestPDF.Drawing;

namespace FortuneKit.Pdf;

/// <summary>鑑定書用フォントの登録。</summary>
public static class PdfFonts
{
    /// <summary>同梱フォントが無いときに使う、インストール済みの明朝体（見つかった最初の1つ）。</summary>
    private static readonly string[] InstalledMinchoFiles =
    [
        "/usr/share/fonts/opentype/ipafont-mincho/ipam.ttf",
        "/usr/share/fonts/opentype/ipaexfont-mincho/ipaexm.ttf",
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "yumin.ttf"),
    ];

    private static readonly object Gate = new();
    private static readonly HashSet<string> Registered = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// family が未登録なら、directory にある files を登録する。1つも無ければインストール済みの明朝体を
    /// family として登録する（太字は描画側で擬似太字）。
    /// </summary>
    public static void EnsureRegistered(string family, string directory, IReadOnlyList<string> files)
    {
        lock (Gate)
        {
            if (Registered.Contains(family))
            {
                return;
            }

            var paths = files.Select(f => Path.Combine(directory, f)).Where(File.Exists).ToList();
            if (paths.Count == 0 && InstalledMinchoFiles.FirstOrDefault(File.Exists) is { } installed)
            {
                paths.Add(installed);
            }

            foreach (var path in paths)
            {
                using var stream = File.OpenRead(path);
                FontManager.RegisterFontWithCustomName(family, stream);
            }

            Registered.Add(family);
        }
    }
}
