/*
 * Hosts one screen at a time and follows ShellViewModel.SelectedScreen. The constructor shows the
 * initial screen, and each later change notification runs through ShowScreen into ResolveView,
 * which builds each view once and caches it in _views. Views get no DataContext here: they are put
 * into PageHost and use the ShellViewModel set on the window.
 */
using System.ComponentModel;
using System.Windows.Controls;
using TarotPro.Desktop.Views;
using TarotPro.Presentation.Navigation;
using TarotPro.Presentation.ViewModels;
using FortuneKit.Wpf;
using FortuneKit.Wpf.Views;

namespace TarotPro.Desktop;

public partial class MainWindow
{
    public static bool UsesNativeWpfUi => true;

    public static bool UsesResponsiveWpfLayout => true;

    private readonly ShellViewModel _viewModel;
    /// <summary>
    /// A cached view lives as long as the window, so its state survives switching away and back.
    /// </summary>
    private readonly Dictionary<AppScreen, System.Windows.FrameworkElement> _views = new();

    public MainWindow(ShellViewModel viewModel)
    {
        // InitializeComponent must run before ShowScreen, because PageHost is created by the XAML.
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        // The first screen is shown directly, because PropertyChanged only fires on later changes.
        ShowScreen(viewModel.SelectedScreen);
        ShellWindowHelpers.SizeToWorkArea(this);
    }

    private void ViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Changes to any other property are ignored.
        if (e.PropertyName == nameof(ShellViewModel.SelectedScreen))
        {
            ShowScreen(_viewModel.SelectedScreen);
        }
    }

    private void ShowScreen(AppScreen screen)
    {
        // Replacing Content unloads the previous view and loads the new one. LiveCockpitView
        // relies on this to stop and restart its timer.
        PageHost.Content = ResolveView(screen);
    }

    private System.Windows.FrameworkElement ResolveView(AppScreen screen)
    {
        if (_views.TryGetValue(screen, out System.Windows.FrameworkElement? view))
        {
            return view;
        }

        // An unmatched screen falls back to a new DashboardView cached under that screen value,
        // which is a different instance from the one for AppScreen.Dashboard.
        view = screen switch
        {
                AppScreen.FirstRunDiagnostics => new FirstRunView(),
                AppScreen.ManualActivation => new ActivationView(),
                AppScreen.Dashboard => new DashboardView(),
                AppScreen.DailyCard => new DailyCardView(),
                AppScreen.CustomerManagement => new CustomersView(),
                AppScreen.IntakeExecution => new IntakeView(),
                AppScreen.SpreadBoard => new SpreadBoardView(),
                AppScreen.CardDetails => new CardDetailsView(),
                AppScreen.CardEncyclopedia => new CardEncyclopediaView(),
                AppScreen.Learning => new LearningView(),
                AppScreen.OverallMessage => new OverallMessageView(),
                AppScreen.Compatibility => new CompatibilityView(),
                AppScreen.ReadingTextEditor => new ReadingTextEditorView(),
                AppScreen.PdfReport => new PdfReportView(),
                AppScreen.ReportStudio => new ReportStudioView(),
                AppScreen.LibraryViewer => new LibraryViewerView(),
                AppScreen.LiveCockpit => new LiveCockpitView(),
                AppScreen.MailReadingPack => new MailReadingPackView(),
                AppScreen.SpreadSettings => new SpreadSettingsView(),
                AppScreen.MasterDataManagement => new MasterDataView(),
                AppScreen.Practice => new PracticeView(),
                AppScreen.AiAssistant => new AiAssistantView(),
                AppScreen.SocialPost => new SocialPostView(),
                AppScreen.Settings => new SettingsView(),
                _ => new DashboardView()
            };

        _views[screen] = view;
        return view;
    }

    /// <summary>
    /// The width is fixed at 1600, and only the height can vary (980 by default).
    /// </summary>
    public void RenderToPng(string outputPath, double height = 980)
    {
        ShellWindowHelpers.RenderToPng(this, outputPath, 1600, height);
    }
}
