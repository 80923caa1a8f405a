/*
 * Binding converter that turns a card image file name into the shared cached image and gives null
 * for anything that is not a string; it works one way only, because converting back throws.
 */
using System.Globalization;
using System.Windows.Data;
using TarotPro.Desktop.Controls;

namespace TarotPro.Desktop.Converters;

/// <summary>
/// ファイル名 → 画像。同梱カード画像（<c>assets/cards</c>）を引く。
/// </summary>
public sealed class CardImageFileConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string file)
        {
            return null;
        }

        return CardImageCache.Get(file);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
