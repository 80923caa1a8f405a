/*
 * Names the screens the app can move between and the product editions it can run as. Both enums
 * number their members from zero in declaration order, so reordering or inserting members changes
 * their integer values.
 */
namespace TarotPro.Presentation.Navigation;

public enum AppScreen
{
    FirstRunDiagnostics,
    ManualActivation,
    Dashboard,
    DailyCard,
    CustomerManagement,
    IntakeExecution,
    SpreadBoard,
    CardDetails,
    CardEncyclopedia,
    Learning,
    OverallMessage,
    Compatibility,
    ReadingTextEditor,
    PdfReport,
    ReportStudio,
    LibraryViewer,
    LiveCockpit,
    MailReadingPack,
    SpreadSettings,
    MasterDataManagement,
    Practice,
    AiAssistant,
    SocialPost,
    Settings
}

public enum FortuneEditionKind
{
    Pro,
    Standard,
    Learning,
    Trial,
    Premium
}
