// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * 軽量AIのモデルファイルを用意する。ファイルが無く、無効化の環境変数も無いときに、入手してよいか尋ね、
 * 設定の URL から一時ファイルへダウンロードする（進み具合は小さなウィンドウに出す）。
 * 大きさと SHA-256 が設定と一致したときだけモデルの場所へ移し、一致しなければ捨てる。
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using FortuneKit.LocalAi;

namespace FortuneKit.Wpf;

/// <summary>軽量AIモデルの入手ダイアログ。</summary>
public static class ModelDownloadDialog
{
    private const string Caption = "軽量AIモデルの準備";

    /// <summary>
    /// モデルファイルがあれば true。無ければ尋ねてダウンロードし、検証に通れば true。
    /// 無効化されている・断られた・失敗したときは false。
    /// </summary>
    public static bool EnsureModel(LocalAiOptions options, Window? owner)
    {
        string modelPath = options.ModelPath;
        if (File.Exists(modelPath))
        {
            return true;
        }
        if (options.IsDisabled)
        {
            return false;
        }

        string question = $"AIアシスタント用の軽量AIモデル（約 {options.SizeBytes / (1024 * 1024):N0} MB）がこのPCにありません。\n"
            + "今ダウンロードしますか？（後からでも起動時に準備できます）";
        if (Show(owner, question, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return false;
        }

        var status = new TextBlock { Text = "ダウンロードを準備しています…", Margin = new Thickness(0, 0, 0, 8) };
        var bar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 100 };
        var cancel = new Button { Content = "中止", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0), Padding = new Thickness(16, 4, 16, 4) };
        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(status);
        panel.Children.Add(bar);
        panel.Children.Add(cancel);
        var window = new Window
        {
            Title = Caption,
            Content = panel,
            Width = 460,
            SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            Owner = owner,
        };

        using var cts = new CancellationTokenSource();
        cancel.Click += (_, _) => cts.Cancel();
        string? error = null;
        bool closed = false;
        window.Loaded += async (_, _) =>
        {
            var progress = new Progress<(long Received, long Total)>(p =>
            {
                bar.Value = p.Total > 0 ? p.Received * 100.0 / p.Total : 0;
                status.Text = $"ダウンロード中… {p.Received / (1024 * 1024):N0} / {p.Total / (1024 * 1024):N0} MB";
            });
            try
            {
                await DownloadAndVerifyAsync(options, modelPath, progress, cts.Token);
            }
            catch (OperationCanceledException)
            {
                error = "ダウンロードを中止しました。";
            }
            catch (Exception ex) when (ex is HttpRequestException or IOException or InvalidDataException or UnauthorizedAccessException)
            {
                error = "モデルを用意できませんでした：" + ex.Message;
            }
            if (!closed)
            {
                window.Close();
            }
        };
        window.Closing += (_, _) => cts.Cancel();
        window.Closed += (_, _) => closed = true;
        // メインウィンドウより先に出すため、閉じてもアプリが終了しないよう終了条件を一時的に外す。
        System.Windows.Application? app = System.Windows.Application.Current;
        ShutdownMode previousMode = app?.ShutdownMode ?? ShutdownMode.OnLastWindowClose;
        if (app is not null)
        {
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }
        window.ShowDialog();
        if (app is not null)
        {
            app.ShutdownMode = previousMode;
        }

        if (error is not null || !File.Exists(modelPath))
        {
            Show(owner, error ?? "ダウンロードを中止しました。", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
        return true;
    }

    /// <summary>一時ファイルへ落とし、大きさと SHA-256 が一致したときだけ modelPath へ移す。</summary>
    private static async Task DownloadAndVerifyAsync(LocalAiOptions options, string modelPath,
        IProgress<(long Received, long Total)> progress, CancellationToken ct)
    {
        string tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".download");
        try
        {
            using (var http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan })
            using (HttpResponseMessage response = await http.GetAsync(options.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, ct))
            {
                response.EnsureSuccessStatusCode();
                long total = response.Content.Headers.ContentLength ?? options.SizeBytes;
                await using Stream source = await response.Content.ReadAsStreamAsync(ct);
                await using var target = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None, 1 << 16, useAsync: true);
                var buffer = new byte[1 << 16];
                long received = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, ct)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), ct);
                    received += read;
                    progress.Report((received, total));
                }
            }

            long size = new FileInfo(tempPath).Length;
            if (size != options.SizeBytes)
            {
                throw new InvalidDataException($"ファイルの大きさが一致しません（{size:N0} バイト）。");
            }
            string hash;
            await using (var check = File.OpenRead(tempPath))
            {
                hash = Convert.ToHexString(await SHA256.HashDataAsync(check, ct));
            }
            if (!hash.Equals(options.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("ファイルの SHA-256 が一致しません。");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(modelPath)!);
            File.Move(tempPath, modelPath, overwrite: true);
        }
        finally
        {
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }

    private static MessageBoxResult Show(Window? owner, string message, MessageBoxButton buttons, MessageBoxImage image)
        => owner is null
            ? MessageBox.Show(message, Caption, buttons, image)
            : MessageBox.Show(owner, message, Caption, buttons, image);
}
