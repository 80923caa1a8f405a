/*
 * Binding converter that does the inverse of the null-to-collapsed converter: it shows an element
 * only while the bound value is null and collapses it once a value arrives; converting back
 * throws.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TarotPro.Desktop.Converters;

/// <summary>null なら <see cref="Visibility.Visible"/>、非nullなら <see cref="Visibility.Collapsed"/>。</summary>
public sealed class NullToVisibleConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is null ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
