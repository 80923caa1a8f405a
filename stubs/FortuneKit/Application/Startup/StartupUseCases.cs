// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;

namespace FortuneKit.Application.Startup;

/// <summary>起動時に開く画面。</summary>
public enum StartupRoute
{
    Diagnostics,
    Activation,
    Dashboard,
}

/// <summary>初回診断（この PC の環境と推奨 AI モード）を実行する。</summary>
public sealed class RunFirstDiagnosticsUseCase(IDiagnosticsService diagnostics)
{
    public DiagnosticsReport Execute() => diagnostics.Run();
}

/// <summary>初回なら診断、未認証なら認証、それ以外はダッシュボードへ。</summary>
public sealed class GetStartupRouteUseCase(IAppStateStore appState, ILicenseManager licenseManager)
{
    public StartupRoute Execute()
    {
        if (!appState.Load().FirstRunCompleted)
        {
            return StartupRoute.Diagnostics;
        }
        return licenseManager.GetStatus().IsActivated ? StartupRoute.Dashboard : StartupRoute.Activation;
    }
}
