/*
 * Drives the live cockpit clock: a one-second DispatcherTimer calls LiveCockpit.Tick on the UI
 * thread while the view is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TarotPro.Presentation.ViewModels;

namespace TarotPro.Desktop.Views;

public partial class LiveCockpitView : UserControl
{
    private readonly DispatcherTimer _timer;

    public LiveCockpitView()
    {
        InitializeComponent();
        // There is one timer per view instance. Because MainWindow caches views, the same timer is
        // reused each time the screen returns.
        _timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        // DataContext is read on every tick. If it is not a ShellViewModel, the tick does nothing.
        _timer.Tick += (_, _) => (DataContext as ShellViewModel)?.LiveCockpit.Tick();
        Loaded += (_, _) => _timer.Start();
        // Switching screens unloads the view, which stops this timer and runs the cockpit's stop
        // command. Coming back only restarts this timer, through Loaded.
        Unloaded += (_, _) =>
        {
            _timer.Stop();
            (DataContext as ShellViewModel)?.LiveCockpit.StopTimerCommand.Execute(null);
        };
    }
}
