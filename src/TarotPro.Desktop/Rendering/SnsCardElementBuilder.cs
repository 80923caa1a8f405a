/*
 * Turns prepared post data into a fixed-size WPF element tree for one of three layouts: a single
 * date card, a week table, or a card's keywords and meaning quote. Each public builder has the
 * same shape. It picks the theme brushes and sets the padding to 8% of the width. It then fills a
 * centred StackPanel whose font sizes and gaps scale with the canvas, and shrinks that panel into
 * the top star row through a Viewbox. The brand footer goes in an auto-sized bottom row. The
 * returned root is not laid out, so the caller must measure and arrange it before rendering.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FortuneKit.Application.Operations;
using TarotPro.Application.Operations;
using TarotPro.Core.Domain;
using TarotPro.Desktop.Controls;
using TarotPro.Text;

namespace TarotPro.Desktop.Rendering;

/// <summary>
/// SNS投稿素材の WPF 視覚ツリー構築（<see cref="SnsCardImageExporter"/> が PNG に描画する）。
/// </summary>
public static class SnsCardElementBuilder
{
    /// <summary>
    /// Everything is sized from width and height, so the same code serves both the square and the
    /// story canvas; for 1080x1080 the pad is 86.4 and the content column is 907.2 wide.
    /// </summary>
    public static FrameworkElement BuildTodayCard(
        SnsTodayCard card,
        SnsCardColorThemeKind theme,
        PractitionerProfile profile,
        double width,
        double height
    )
    {
        var (background, foreground, muted) = ThemeColors(theme);
        var pad = width * 0.08;

        // The star row takes whatever height the footer's auto row leaves, so the footer keeps its
        // natural height and the content is the part that gets squeezed.
        var root = new Grid { Width = width, Height = height, Background = background };
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var content = new StackPanel
        {
            Width = width - (pad * 2),
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, pad, 0, pad * 0.4),
        };
        content.Children.Add(Text($"{card.Date:yyyy年M月d日}の一枚", fontSize: width * 0.042, foreground: muted, alignment: TextAlignment.Center));
        // The card frame is 42% of the canvas height and its width is derived from that: 453.6 by
        // 259.2 on 1080x1080, and 806.4 by 460.8 on 1080x1920.
        var cardHeight = height * 0.42;
        var cardWidth = cardHeight / 1.75;
        content.Children.Add(
            CardImage(card.ImageFile, width: cardWidth, height: cardHeight, borderBrush: foreground, margin: new Thickness(0, height * 0.03, 0, height * 0.03))
        );
        content.Children.Add(Text(card.CardName, fontSize: width * 0.075, foreground: foreground, alignment: TextAlignment.Center, bold: true));
        content.Children.Add(Text(card.EnglishName, fontSize: width * 0.030, foreground: muted, alignment: TextAlignment.Center, margin: new Thickness(0, height * 0.006, 0, 0)));
        content.Children.Add(Text(card.OrientationLabel, fontSize: width * 0.040, foreground: foreground, alignment: TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.020, 0, 0)));
        // Only the keyword and note lines wrap; the date, name and label lines stay on one line
        // and rely on the Viewbox to shrink the whole panel when they run too wide.
        content.Children.Add(Text(card.Keywords, fontSize: width * 0.032, foreground: foreground, alignment: TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.020, 0, 0)));
        content.Children.Add(Text("日付だけで決まる、誰が見ても同じ一枚です。", fontSize: width * 0.026, foreground: muted, alignment: TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.030, 0, 0)));

        var wrapped = WrapToFit(content);
        Grid.SetRow(wrapped, 0);
        root.Children.Add(wrapped);

        var footer = BuildFooter(profile, foreground, muted, pad);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);

        return root;
    }

    /// <summary>
    /// One grid row is built per entry in card.Days, and the row count comes from the list, so
    /// nothing in this layout assumes exactly seven days.
    /// </summary>
    public static FrameworkElement BuildWeekFlow(
        SnsWeekFlowCard card,
        SnsCardColorThemeKind theme,
        PractitionerProfile profile,
        double width,
        double height
    )
    {
        var (background, foreground, muted) = ThemeColors(theme);
        var pad = width * 0.08;

        var root = new Grid { Width = width, Height = height, Background = background };
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var content = new StackPanel
        {
            Width = width - (pad * 2),
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, pad, 0, pad * 0.4),
        };
        content.Children.Add(Text("今週の流れ", fontSize: width * 0.06, foreground: foreground, alignment: TextAlignment.Center, bold: true));
        // The end date is WeekStart plus six days and is shown without a year, even when the range
        // crosses into the next year.
        content.Children.Add(Text($"{card.WeekStart:yyyy年M月d日}〜{card.WeekStart.AddDays(6):M月d日}", fontSize: width * 0.036, foreground: muted, alignment: TextAlignment.Center, margin: new Thickness(0, height * 0.01, 0, height * 0.035)));

        var grid = new Grid();
        for (var i = 0; i < card.Days.Count; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition());
        }
        // The three star columns split the content width 1 : 1.6 : 0.7; on a 1080-wide canvas the
        // 907.2 column gives about 274.9 for the date, 439.9 for the name and 192.4 for the
        // orientation.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.6, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
        for (var i = 0; i < card.Days.Count; i++)
        {
            var day = card.Days[i];
            var dateText = Text($"{day.Date:M/d}（{JapaneseDayOfWeek(day.Date)}）", fontSize: width * 0.036, foreground: muted, alignment: TextAlignment.Left);
            Grid.SetRow(dateText, i); Grid.SetColumn(dateText, 0); grid.Children.Add(dateText);

            var nameText = Text(day.CardName, fontSize: width * 0.042, foreground: foreground, alignment: TextAlignment.Center, bold: true);
            Grid.SetRow(nameText, i); Grid.SetColumn(nameText, 1); grid.Children.Add(nameText);

            // Reversed days draw their orientation label in the muted brush, and upright days draw
            // it in the foreground brush.
            var orientationText = Text(day.OrientationLabel, fontSize: width * 0.030, foreground: day.IsReversed ? muted : foreground, alignment: TextAlignment.Center);
            Grid.SetRow(orientationText, i); Grid.SetColumn(orientationText, 2); grid.Children.Add(orientationText);

            // Each row except the last gets a divider that shares the row with its texts and draws
            // only a bottom edge across all three columns, so no extra rows are needed.
            if (i < card.Days.Count - 1)
            {
                var divider = new Border { BorderBrush = muted, BorderThickness = new Thickness(0, 0, 0, 1), Opacity = 0.35 };
                Grid.SetRow(divider, i); Grid.SetColumnSpan(divider, 3); grid.Children.Add(divider);
            }
        }

        content.Children.Add(grid);
        content.Children.Add(Text("カード名は日付だけで決まります（占う相手を選びません）。", fontSize: width * 0.026, foreground: muted, alignment: TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.03, 0, 0)));

        var wrapped = WrapToFit(content);
        Grid.SetRow(wrapped, 0);
        root.Children.Add(wrapped);

        var footer = BuildFooter(profile, foreground, muted, pad);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);

        return root;
    }

    /// <summary>
    /// The card frame here is 28% of the height, smaller than in the single-card layout, which
    /// leaves room for the wrapped meaning quote.
    /// </summary>
    public static FrameworkElement BuildCardWords(
        SnsCardWords card,
        SnsCardColorThemeKind theme,
        PractitionerProfile profile,
        double width,
        double height
    )
    {
        var (background, foreground, muted) = ThemeColors(theme);
        var pad = width * 0.08;

        var root = new Grid { Width = width, Height = height, Background = background };
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var content = new StackPanel
        {
            Width = width - (pad * 2),
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, pad, 0, pad * 0.4),
        };
        content.Children.Add(Text("カードのことば", fontSize: width * 0.042, foreground: muted, alignment: TextAlignment.Center));
        // On 1080x1080 this gives a frame 302.4 high and 172.8 wide.
        var cardHeight = height * 0.28;
        var cardWidth = cardHeight / 1.75;
        content.Children.Add(
            CardImage(card.ImageFile, width: cardWidth, height: cardHeight, borderBrush: foreground, margin: new Thickness(0, height * 0.025, 0, height * 0.025))
        );
        content.Children.Add(Text(card.CardName + "（" + card.EnglishName + "）", fontSize: width * 0.045, foreground: foreground, alignment: TextAlignment.Center, bold: true));
        content.Children.Add(Text(card.Keywords, fontSize: width * 0.034, foreground: foreground, alignment: TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.020, 0, 0)));
        content.Children.Add(Text("「" + card.MeaningExcerpt + "」", fontSize: width * 0.038, foreground: foreground, alignment: TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.030, 0, 0)));
        content.Children.Add(Text($"{card.Date:yyyy年M月d日}の一枚より", fontSize: width * 0.024, foreground: muted, alignment: TextAlignment.Center, margin: new Thickness(0, height * 0.030, 0, 0)));

        var wrapped = WrapToFit(content);
        Grid.SetRow(wrapped, 0);
        root.Children.Add(wrapped);

        var footer = BuildFooter(profile, foreground, muted, pad);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);

        return root;
    }

    /// <summary>
    /// Viewbox measures its child without size limits, and DownOnly scales content that is larger
    /// than the row down uniformly while leaving content that fits at its own size, never enlarging
    /// it.
    /// </summary>
    private static Viewbox WrapToFit(FrameworkElement content)
        => new()
        {
            Child = content,
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
        };

    /// <summary>
    /// Returns the background, main text and secondary text brushes; any theme value other than
    /// Navy and Kinari falls to the white-background arm.
    /// </summary>
    private static (Brush Background, Brush Foreground, Brush Muted) ThemeColors(SnsCardColorThemeKind theme)
        => theme switch
        {
            SnsCardColorThemeKind.Navy => (Brush(TarotBrandingAccent()), Brushes.White, Brush(195, 188, 224)),
            SnsCardColorThemeKind.Kinari => (Brush(243, 235, 221), Brush(31, 36, 48), Brush(124, 115, 99)),
            _ => (Brushes.White, Brush(31, 36, 48), Brush(107, 114, 128)),
        };

    private static string TarotBrandingAccent()
        => TarotBranding.DefaultProfile.AccentColorHex;

    private static SolidColorBrush Brush(byte r, byte g, byte b)
        => new(Color.FromRgb(r, g, b));

    /// <summary>
    /// The colour string is parsed through ColorConverter, so the hex value must be in a form that
    /// WPF colour strings accept.
    /// </summary>
    private static SolidColorBrush Brush(string hex)
        => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// The bordered frame is always returned at the given size, so the layout stays the same when
    /// no image is found; when an image exists it is stretched to fill the frame exactly, ignoring
    /// its own proportions.
    /// </summary>
    private static FrameworkElement CardImage(
        string imageFile,
        double width,
        double height,
        Brush borderBrush,
        Thickness margin
    )
    {
        var container = new Border
        {
            Width = width,
            Height = height,
            BorderBrush = borderBrush,
            BorderThickness = new Thickness(1.4),
            CornerRadius = new CornerRadius(6),
            Background = Brushes.White,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = margin,
        };
        var source = CardImageCache.Get(imageFile);
        if (source != null)
        {
            container.Child = new Image
            {
                Source = source,
                Stretch = Stretch.Fill,
            };
        }
        return container;
    }

    /// <summary>
    /// The footer font is a fixed 22 rather than scaled to the width, and the footer sits outside
    /// the Viewbox, so it is never shrunk.
    /// </summary>
    private static FrameworkElement BuildFooter(PractitionerProfile profile, Brush fg, Brush muted, double pad)
    {
        var panel = new StackPanel { Margin = new Thickness(pad, 0, pad, pad) };
        panel.Children.Add(new Border { BorderBrush = muted, BorderThickness = new Thickness(0, 1, 0, 0), Opacity = 0.4, Margin = new Thickness(0, 0, 0, 10) });
        // With a blank practitioner name only the brand is shown; otherwise the brand and the name
        // are joined by a full-width space.
        var name = string.IsNullOrWhiteSpace(profile.PractitionerName)
            ? profile.Brand
            : profile.Brand + "　" + profile.PractitionerName;
        panel.Children.Add(Text(name, fontSize: 22, foreground: fg, alignment: TextAlignment.Center, bold: true));
        return panel;
    }

    /// <summary>
    /// Every line stretches horizontally, so TextAlignment decides where the text sits; font sizes
    /// are floored at 10, so 1080 × 0.026 = 28.08 passes through unchanged while anything smaller
    /// than 10 is raised to 10.
    /// </summary>
    private static TextBlock Text(string text, double fontSize, Brush foreground, TextAlignment alignment, bool bold = false, bool wrap = false, Thickness? margin = null)
        => new()
        {
            Text = text,
            FontSize = Math.Max(10, fontSize),
            Foreground = foreground,
            TextAlignment = alignment,
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = margin ?? new Thickness(0),
        };

    /// <summary>
    /// The empty-string arm applies only to a value outside the seven defined days.
    /// </summary>
    private static string JapaneseDayOfWeek(DateOnly date)
        => date.DayOfWeek switch
        {
            DayOfWeek.Sunday => "日",
            DayOfWeek.Monday => "月",
            DayOfWeek.Tuesday => "火",
            DayOfWeek.Wednesday => "水",
            DayOfWeek.Thursday => "木",
            DayOfWeek.Friday => "金",
            DayOfWeek.Saturday => "土",
            _ => "",
        };
}
