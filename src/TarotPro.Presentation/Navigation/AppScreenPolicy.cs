/*
 * Decides screen access per edition: Premium opens everything, other editions everything outside
 * the Premium-only set.
 */
namespace TarotPro.Presentation.Navigation;

/// <summary>
/// エディションごとに開ける画面を一箇所で判定する。
/// </summary>
public static class AppScreenPolicy
{
    /// <summary>Premium 製品だけが開ける画面。</summary>
    public static readonly IReadOnlySet<AppScreen> PremiumOnlyScreens = new HashSet<AppScreen>
    {
        AppScreen.DailyCard,
        AppScreen.ReportStudio,
        AppScreen.LibraryViewer,
        AppScreen.LiveCockpit,
        AppScreen.MailReadingPack
    };

    /// <summary>
    /// With AppEdition.Kind fixed to Premium, this returns true for every screen.
    /// </summary>
    public static bool IsAllowed(AppScreen screen) => AppEdition.IsPremium || !PremiumOnlyScreens.Contains(screen);
}
