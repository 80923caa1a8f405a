/*
 * Binding converter that collapses an element when the bound value is null, so it takes no layout
 * space, and shows it otherwise; it supports one-way bindings only, because ConvertBack throws.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TarotPro.Desktop.Converters;

/// <summary>null なら <see cref="Visibility.Collapsed"/>、非nullなら <see cref="Visibility.Visible"/>。</summary>
public sealed class NullToCollapsedConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is null ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
