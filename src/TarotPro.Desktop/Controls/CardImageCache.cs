/*
 * Loads bundled card images by file name from the application folder and keeps each result for the
 * life of the process, so the post renderer and the binding converter share one decoded copy per
 * file.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TarotPro.Desktop.Controls;

/// <summary>
/// 同梱カード画像の単一キャッシュ。ファイル名 → <see cref="ImageSource"/>（Freeze済み・起動中 生存）。
/// 読み込み先: <c>AppContext.BaseDirectory/assets/cards/</c>。
/// </summary>
internal static class CardImageCache
{
    private static readonly Dictionary<string, ImageSource?> Cache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Lookups ignore letter case, so names that differ only in case share one entry; a missing
    /// file or a failed load is cached as null as well, so it is not retried later in the run.
    /// </summary>
    public static ImageSource? Get(string imageFile)
    {
        if (string.IsNullOrWhiteSpace(imageFile))
        {
            return null;
        }

        if (Cache.TryGetValue(imageFile, out var cached))
        {
            return cached;
        }

        ImageSource? source = null;
        try
        {
            var primary = Path.Combine(AppContext.BaseDirectory, "assets", "cards", imageFile);
            if (File.Exists(primary))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not held open
                // afterwards, and Freeze makes the image usable from threads other than the one
                // that loaded it.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bitmap.UriSource = new Uri(primary, UriKind.Absolute);
                bitmap.EndInit();
                bitmap.Freeze();
                source = bitmap;
            }
        }
        catch
        {
            source = null;
        }

        Cache[imageFile] = source;
        return source;
    }
}
