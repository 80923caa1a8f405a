// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * メインウィンドウの補助。作業領域（タスクバーを除く画面）に収まる大きさと位置にそろえる処理と、
 * ウィンドウの中身を指定の大きさで PNG に書き出す処理。
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FortuneKit.Wpf;

/// <summary>メインウィンドウの大きさ合わせと画面の書き出し。</summary>
public static class ShellWindowHelpers
{
    /// <summary>
    /// ウィンドウを作業領域に収める。幅・高さが未指定または作業領域より大きければ作業領域の 9 割にし、中央に置く。
    /// </summary>
    public static void SizeToWorkArea(Window window)
    {
        Rect work = SystemParameters.WorkArea;
        if (double.IsNaN(window.Width) || window.Width > work.Width)
        {
            window.Width = Math.Floor(work.Width * 0.9);
        }
        if (double.IsNaN(window.Height) || window.Height > work.Height)
        {
            window.Height = Math.Floor(work.Height * 0.9);
        }
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = work.Left + (work.Width - window.Width) / 2;
        window.Top = work.Top + (work.Height - window.Height) / 2;
    }

    /// <summary>
    /// ウィンドウの中身を width×height（96 dpi）の PNG に書き出す。
    /// 表示されていないウィンドウは画面外に出してレイアウトとバインドを済ませてから描く。
    /// </summary>
    public static void RenderToPng(Window window, string path, double width, double height)
    {
        if (!window.IsVisible)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.ShowActivated = false;
            window.ShowInTaskbar = false;
            window.Left = -32000;
            window.Top = -32000;
            window.Show();
        }
        window.Width = width;
        window.Height = height;

        var content = window.Content as FrameworkElement
            ?? throw new InvalidOperationException("The window has no content to render.");
        content.Measure(new Size(width, height));
        content.Arrange(new Rect(0, 0, width, height));
        content.UpdateLayout();
        // バインドと読み込み後の処理を済ませてから描く。
        window.Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);

        int pixelWidth = (int)Math.Ceiling(width);
        int pixelHeight = (int)Math.Ceiling(height);
        var visual = new DrawingVisual();
        using (DrawingContext dc = visual.RenderOpen())
        {
            var area = new Rect(0, 0, width, height);
            dc.DrawRectangle(window.Background ?? Brushes.White, null, area);
            dc.DrawRectangle(new VisualBrush(content) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top }, null, area);
        }
        var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        string fullPath = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        using var stream = File.Create(fullPath);
        encoder.Save(stream);
    }
}
