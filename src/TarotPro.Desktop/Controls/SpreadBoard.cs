/*
 * Draws the cards of a spread on a canvas and opens a card's detail through a command when the
 * card is clicked. Each BoardCell gives its position as fractions of a board area, which is fitted
 * to the control at the requested aspect ratio and centred. Every change of cells, aspect ratio or
 * control size runs Rebuild, which throws away all children and builds them again. All cards share
 * one size, taken from the smallest pixel gap between two cells. BuildCard turns one cell into a
 * stack of card face, number badge and caption.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TarotPro.Presentation.ViewModels;

namespace TarotPro.Desktop.Controls;

public sealed class SpreadBoard : Canvas
{
    /// <summary>
    /// Items must be BoardCell, because Rebuild casts every item and the cast throws otherwise.
    /// Only assigning a new collection triggers a rebuild, because this control does not subscribe
    /// to changes inside the collection.
    /// </summary>
    public static readonly DependencyProperty CellsProperty =
        DependencyProperty.Register(nameof(Cells), typeof(IEnumerable), typeof(SpreadBoard),
            new PropertyMetadata(null, (d, _) => ((SpreadBoard)d).Rebuild()));

    /// <summary>
    /// Width divided by height of the board area. Rebuild treats zero or negative values as 1.5.
    /// </summary>
    public static readonly DependencyProperty AspectRatioProperty =
        DependencyProperty.Register(nameof(AspectRatio), typeof(double), typeof(SpreadBoard),
            new PropertyMetadata(1.5, (d, _) => ((SpreadBoard)d).Rebuild()));

    /// <summary>
    /// Has no change callback, so Rebuild reads it when it builds the cards and each card keeps
    /// that command until the next rebuild.
    /// </summary>
    public static readonly DependencyProperty CardClickCommandProperty =
        DependencyProperty.Register(nameof(CardClickCommand), typeof(ICommand), typeof(SpreadBoard), new PropertyMetadata(null));

    public SpreadBoard()
    {
        // A transparent brush, unlike a null background, makes empty parts of the canvas
        // hit-testable.
        Background = Brushes.Transparent;

        // Cells at 0 or 1 centre their cards on the edge of the board area, so part of those cards
        // can reach past the control and is cut off here.
        ClipToBounds = true;

        // Card positions and sizes are computed from the actual size, so they are computed again
        // whenever it changes.
        SizeChanged += (_, _) => Rebuild();
    }

    public IEnumerable? Cells
    {
        get => (IEnumerable?)GetValue(CellsProperty);
        set => SetValue(CellsProperty, value);
    }

    public double AspectRatio
    {
        get => (double)GetValue(AspectRatioProperty);
        set => SetValue(AspectRatioProperty, value);
    }

    public ICommand? CardClickCommand
    {
        get => (ICommand?)GetValue(CardClickCommandProperty);
        set => SetValue(CardClickCommandProperty, value);
    }

    private void Rebuild()
    {
        Children.Clear();

        if (Cells == null)
        {
            return;
        }

        var list = Cells.Cast<BoardCell>().ToList();

        if (list.Count == 0)
        {
            return;
        }

        // ActualWidth stays 0 until the first layout pass, so an explicit Width is used if one is
        // set. An unset Width is NaN and ends the method early, and the SizeChanged rebuild draws
        // the cards later.
        var boardW = ActualWidth > 10 ? ActualWidth : Width;
        var boardH = ActualHeight > 10 ? ActualHeight : Height;

        if (double.IsNaN(boardW) || boardW < 10 || double.IsNaN(boardH) || boardH < 10)
        {
            return;
        }

        // Aspect-fit: der Kartentisch passt in die verfügbare Fläche,
        // ohne sein Verhältnis zu verlieren.
        var aspect = AspectRatio <= 0 ? 1.5 : AspectRatio;
        // For example, a 900×500 control at ratio 1.5 first gives 900×600, which is taller than
        // 500, so the area becomes 750×500 with offsets of 75 and 0.
        var canvasW = boardW;
        var canvasH = boardW / aspect;

        if (canvasH > boardH)
        {
            canvasH = boardH;
            canvasW = boardH * aspect;
        }

        var offsetX = (boardW - canvasW) / 2;
        var offsetY = (boardH - canvasH) / 2;

        // Kartengröße adaptiv nach Knoten-Spacing:
        // nahe benachbarte Knoten -> kleinere Karten, sonst überlappen sie im Kreis.
        var cardH = ComputeCardHeight(list, canvasW, canvasH);
        // Card width is always 0.58 of the card height.
        var cardW = cardH * 0.58;

        foreach (var cell in list)
        {
            // X and Y scale to the fitted area rather than the whole control, so the layout keeps
            // its proportions inside the letterbox.
            double cx = offsetX + (cell.X * canvasW);
            double cy = offsetY + (cell.Y * canvasH);

            var card = BuildCard(cell, cardW, cardH, CardClickCommand);
            Children.Add(card);
            // The card is centred in a container as wide as its caption, below a 4 px margin.
            SetLeft(card, cx - (Math.Max(cardW + 24, 96) / 2));
            SetTop(card, cy - (cardH / 2) - 4);
        }
    }

    // Kürzester Abstand zwischen zwei Nachbarn -> Kartenhöhe, begrenzt auf 90..320.
    private static double ComputeCardHeight(IReadOnlyList<BoardCell> cells, double boardW, double boardH)
    {
        // With zero or one cell there is no gap to measure, so a card takes 62% of the shorter
        // side. For example, 750×500 gives 310.
        if (cells.Count <= 1)
        {
            return Math.Clamp(Math.Min(boardW, boardH) * 0.62, 90, 320);
        }

        var minGap = double.MaxValue;

        // Compares every pair of cells, which takes time growing with the square of the number of
        // cells. The parameters are the fitted area, so distances are measured in on-screen
        // pixels.
        foreach (var a in cells)
        {
            var nearest = double.MaxValue;

            foreach (var b in cells)
            {
                if (ReferenceEquals(a, b))
                {
                    continue;
                }

                var dxPx = (a.X - b.X) * boardW;
                var dyPx = (a.Y - b.Y) * boardH;
                var dist = Math.Sqrt((dxPx * dxPx) + (dyPx * dyPx));

                // Pairs 4 px apart or closer count as stacked on the same spot and are ignored, so
                // they cannot shrink every card to the minimum.
                if (dist > 4 && dist < nearest)
                {
                    nearest = dist;
                }
            }

            if (nearest < minGap)
            {
                minGap = nearest;
            }
        }

        // Reached only when every pair lies within 4 px of each other.
        if (minGap == double.MaxValue)
        {
            return Math.Clamp(Math.Min(boardW, boardH) * 0.62, 90, 320);
        }

        // For example, two cells 0.4 apart across a 750 px area are 300 px apart, which gives a
        // card height of about 285.7. Results are clamped to 90–320.
        return Math.Clamp(minGap / 1.05, 90, 320);
    }

    private static FrameworkElement BuildCard(BoardCell cell, double cardW, double cardH, ICommand? clickCommand)
    {
        // For example, a rotation of 90 on a reversed card gives 270.
        var rot = cell.Rotation + (cell.IsReversed ? 180 : 0);

        FrameworkElement inner;

        // Kartenbild aus dem Cache holen.
        var imageSource = CardImageCache.Get(cell.ImageFile);

        // When the cache returns null, a tinted placeholder showing the card name is drawn at the
        // same size.
        if (imageSource != null)
        {
            inner = new Image
            {
                Source = imageSource,
                Stretch = Stretch.Fill,
                Width = cardW,
                Height = cardH
            };
        }
        else
        {
            inner = new Border
            {
                Width = cardW,
                Height = cardH,
                Background = new SolidColorBrush(Color.FromRgb(0xF4, 0xF1, 0xFA)),
                Child = new TextBlock
                {
                    Text = cell.CardName,
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 11,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x3C, 0x2E, 0x70)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                }
            };
        }

        // RenderTransform rotates the card about its centre after layout, so a turned card can
        // overlap its neighbours or its caption.
        var frame = new Border
        {
            Width = cardW,
            Height = cardH,
            BorderBrush = new SolidColorBrush(Color.FromRgb(0x3C, 0x2E, 0x70)),
            BorderThickness = new Thickness(1.2),
            CornerRadius = new CornerRadius(4),
            Background = Brushes.White,
            Child = inner,
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = new RotateTransform(rot),
            SnapsToDevicePixels = true
        };

        // The negative margin sets the badge over the frame's top-left corner. Because the badge
        // is a sibling of the frame, it does not rotate with it.
        var badge = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(0x3C, 0x2E, 0x70)),
            CornerRadius = new CornerRadius(999),
            Width = 20,
            Height = 20,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(-6, -6, 0, 0),
            Child = new TextBlock
            {
                Text = cell.Index.ToString(),
                Foreground = Brushes.White,
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };

        // The extra 8 px gives room for the badge's overhang. The transparent background lets a
        // click anywhere in the grid reach it.
        var frameRoot = new Grid
        {
            Width = cardW + 8,
            Height = cardH + 8,
            Cursor = Cursors.Hand,
            Background = Brushes.Transparent,
            ToolTip = cell.CardName + "の説明を見る"
        };

        frameRoot.Children.Add(frame);
        frameRoot.Children.Add(badge);

        // A card has an Info action with no visible control — left-click on the card opens
        // its detail. The card is the interactive element itself (MouseLeftButtonUp rather
        // than a button chrome), and the signal stays in text: label + ToolTip announce the
        // affordance, never colour alone.
        if (clickCommand != null)
        {
            // The id is copied into a local, so the handler does not hold a reference to the whole
            // cell.
            var cardId = cell.CardId;

            frameRoot.MouseLeftButtonUp += (_, e) =>
            {
                if (clickCommand.CanExecute(cardId))
                {
                    clickCommand.Execute(cardId);
                }

                // The click is marked handled even when CanExecute returns false, so parent
                // elements never see a click on a card.
                e.Handled = true;
            };
        }

        // Reversed cards get a different caption colour. The caption is at least 96 px wide so
        // that names wrap readably under narrow cards.
        var caption = new TextBlock
        {
            Text = $"{cell.Index}.{cell.PositionName}\n{cell.CardName}（{cell.Orientation}）",
            FontSize = 10.5,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Width = Math.Max(cardW + 24, 96),
            Margin = new Thickness(0, 3, 0, 0),
            Foreground = new SolidColorBrush(cell.IsReversed
                ? Color.FromRgb(0x8A, 0x24, 0x33)
                : Color.FromRgb(0x1F, 0x24, 0x30))
        };

        var container = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center
        };

        container.Children.Add(frameRoot);
        container.Children.Add(caption);

        return container;
    }
}
