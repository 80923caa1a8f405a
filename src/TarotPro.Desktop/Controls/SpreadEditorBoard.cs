/*
 * Lets the user place EditablePosition items by dragging round numbered markers, writing the new
 * fractional X and Y straight back into each item. Assigning Positions subscribes to its change
 * events when it has them, so adding, removing or resetting items redraws the whole board. Rebuild
 * clears the board, draws two centre guide lines and then one marker per item. Each drag moves
 * through three handlers in order: mouse down stores the item in _dragging and captures the mouse,
 * mouse move updates the item and its marker, and mouse up releases capture and clears _dragging.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TarotPro.Presentation.Models;

namespace TarotPro.Desktop.Controls;

/// <summary>
/// カスタムスプレッド編集用キャンバス。0..1のキャンバス内を移動可能な配置マーカーを並べ、
/// ドラッグで座標を更新する。
/// </summary>
public sealed class SpreadEditorBoard : Canvas
{
    public static readonly DependencyProperty PositionsProperty =
        DependencyProperty.Register(nameof(Positions), typeof(IEnumerable), typeof(SpreadEditorBoard),
            new PropertyMetadata(null, OnPositionsChanged));

    /// <summary>
    /// Non-null only between mouse down and mouse up on a marker. MouseMove does nothing while it
    /// is null.
    /// </summary>
    private EditablePosition? _dragging;

    public SpreadEditorBoard()
    {
        // An opaque background makes the editing area visible and hit-testable.
        Background = new SolidColorBrush(Color.FromRgb(0xFA, 0xF9, 0xFD));
        ClipToBounds = true;
        SizeChanged += (_, _) => Rebuild();
    }

    public IEnumerable? Positions
    {
        get => (IEnumerable?)GetValue(PositionsProperty);
        set => SetValue(PositionsProperty, value);
    }

    private static void OnPositionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var canvas = (SpreadEditorBoard)d;

        // Unsubscribing from the old collection stops edits to a collection this board no longer
        // shows from rebuilding it.
        if (e.OldValue is INotifyCollectionChanged oldC)
        {
            oldC.CollectionChanged -= canvas.OnCollectionChanged;
        }

        if (e.NewValue is INotifyCollectionChanged newC)
        {
            newC.CollectionChanged += canvas.OnCollectionChanged;
        }

        canvas.Rebuild();
    }

    /// <summary>
    /// Every kind of change rebuilds all markers.
    /// </summary>
    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        Rebuild();
    }

    private void Rebuild()
    {
        Children.Clear();

        if (Positions == null)
        {
            return;
        }

        // Before the first layout pass these are 0, so nothing is drawn until the SizeChanged
        // rebuild.
        var w = ActualWidth;
        var h = ActualHeight;

        if (w < 20 || h < 20)
        {
            return;
        }

        // 目安になるクロスヘアを薄く描く。
        AddGuide(w / 2, 0, w / 2, h);
        AddGuide(0, h / 2, w, h / 2);

        foreach (var pos in Positions.Cast<EditablePosition>())
        {
            var marker = new Border
            {
                Width = 34,
                Height = 34,
                CornerRadius = new CornerRadius(17),
                Background = new SolidColorBrush(Color.FromRgb(0x3C, 0x2E, 0x70)),
                BorderBrush = Brushes.White,
                BorderThickness = new Thickness(2),
                Cursor = Cursors.SizeAll,
                Child = new TextBlock
                {
                    Text = pos.Index.ToString(),
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold,
                    FontSize = 13,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                },
                Tag = pos
            };

            marker.MouseLeftButtonDown += MarkerOnMouseDown;
            marker.MouseMove += MarkerOnMouseMove;
            marker.MouseLeftButtonUp += MarkerOnMouseUp;

            // 17 is half the 34 px marker, so the marker's centre lands on the point. For example,
            // X 0.5 on a 400 px board gives a left of 183.
            SetLeft(marker, (pos.X * w) - 17);
            SetTop(marker, (pos.Y * h) - 17);

            Children.Add(marker);
        }
    }

    private void AddGuide(double x1, double y1, double x2, double y2)
    {
        var line = new Line
        {
            X1 = x1,
            Y1 = y1,
            X2 = x2,
            Y2 = y2,
            Stroke = new SolidColorBrush(Color.FromRgb(0xE6, 0xE2, 0xF0)),
            StrokeThickness = 1
        };

        Children.Add(line);
    }

    private void MarkerOnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Border b && b.Tag is EditablePosition p)
        {
            _dragging = p;
            // Capturing the mouse keeps MouseMove arriving at this marker even when a fast drag
            // leaves it.
            b.CaptureMouse();
            e.Handled = true;
        }
    }

    private void MarkerOnMouseMove(object sender, MouseEventArgs e)
    {
        if (_dragging == null || sender is not Border b || e.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }

        var p = e.GetPosition(this);

        // Clamping keeps markers inside the board. For example, a pointer at x = 500 on a 400 px
        // board stores 1.
        var nx = Math.Clamp(p.X / ActualWidth, 0, 1);
        var ny = Math.Clamp(p.Y / ActualHeight, 0, 1);

        // Writes the position back to the item and moves only this marker, without a full rebuild.
        _dragging.X = nx;
        _dragging.Y = ny;

        SetLeft(b, (nx * ActualWidth) - 17);
        SetTop(b, (ny * ActualHeight) - 17);
    }

    /// <summary>
    /// Clears _dragging whether or not the sender was a marker, so the next mouse move does not
    /// update any item.
    /// </summary>
    private void MarkerOnMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is Border b)
        {
            b.ReleaseMouseCapture();
        }

        _dragging = null;
        e.Handled = true;
    }
}
