using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Licensing;
using FortuneKit.Presentation.ViewModels;
using FortuneKit.Presentation.Windowing;
using TarotPro.Application.Shared;
using TarotPro.Application.ViewModels;
using TarotPro.Presentation.Localization;
using TarotPro.Presentation.Models;
using TarotPro.Presentation.Navigation;
using TarotPro.Presentation.Reading;
using TarotPro.Presentation.Services;

namespace TarotPro.Presentation.ViewModels;

/// <summary>
/// Presentation adapter around the shared TarotPro reading orchestration.
/// </summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Current manual-card input text.
    /// </summary>
    [ObservableProperty]
    public partial string ManualCardsText { get; set; } = string.Empty;

    /// <summary>
    /// Current deterministic seed value.
    /// </summary>
    [ObservableProperty]
    public partial long Seed { get; set; }

    /// <summary>
    /// Current preview text.
    /// </summary>
    [ObservableProperty]
    public partial string PreviewText { get; set; } = string.Empty;

    /// <summary>
    /// Current manual reading editor text.
    /// </summary>
    [ObservableProperty]
    public partial string ReadingEditorText { get; set; } = string.Empty;

    /// <summary>
    /// Current presenter shown in the reading viewer.
    /// </summary>
    [ObservableProperty]
    public partial SpreadPresenter? Presenter { get; set; }

    /// <summary>
    /// Current shell navigation item.
    /// </summary>
    [ObservableProperty]
    public partial NavItem? SelectedNavItem { get; set; }

    /// <summary>
    /// New appointment name value.
    /// </summary>
    [ObservableProperty]
    public partial string NewAppointmentName { get; set; } = string.Empty;

    /// <summary>
    /// New appointment date value.
    /// </summary>
    [ObservableProperty]
    public partial string NewAppointmentDate { get; set; } = string.Empty;

    /// <summary>
    /// New appointment fee input value.
    /// </summary>
    [ObservableProperty]
    public partial string NewAppointmentFee { get; set; } = string.Empty;

    /// <summary>
    /// New appointment theme value.
    /// </summary>
    [ObservableProperty]
    public partial string NewAppointmentTheme { get; set; } = string.Empty;

    /// <summary>
    /// Current appointment revenue summary text.
    /// </summary>
    [ObservableProperty]
    public partial string RevenueSummaryText { get; set; } = string.Empty;

    /// <summary>
    /// Current group reading summary text.
    /// </summary>
    [ObservableProperty]
    public partial string GroupSummary { get; set; } = string.Empty;

    /// <summary>
    /// Current compatibility summary text.
    /// </summary>
    [ObservableProperty]
    public partial string CompatibilitySummary { get; set; } = string.Empty;

    /// <summary>
    /// Current reading-register status summary text.
    /// </summary>
    [ObservableProperty]
    public partial string ReadingHistoryStatus { get; set; } = string.Empty;

    /// <summary>
    /// Current batch CSV path text.
    /// </summary>
    [ObservableProperty]
    public partial string BatchCsvPath { get; set; } = string.Empty;

    /// <summary>
    /// Current batch status text.
    /// </summary>
    [ObservableProperty]
    public partial string BatchStatus { get; set; } = string.Empty;

    /// <summary>
    /// Current alert summary text.
    /// </summary>
    [ObservableProperty]
    public partial string AlertSummary { get; set; } = string.Empty;

    /// <summary>
    /// Current counsellor-mail draft text.
    /// </summary>
    [ObservableProperty]
    public partial string MailDraftText { get; set; } = string.Empty;

    /// <summary>
    /// Current JSON export status text.
    /// </summary>
    [ObservableProperty]
    public partial string JsonExportStatus { get; set; } = string.Empty;

    /// <summary>
    /// Selected reversal method name.
    /// </summary>
    [ObservableProperty]
    public partial string SelectedReversalMethod { get; set; } = ReversalMethods.None;

    /// <summary>
    /// Current Birth Card summary text.
    /// </summary>
    [ObservableProperty]
    public partial string BirthCardSummary { get; set; } = string.Empty;

    /// <summary>
    /// Current card-search input text.
    /// </summary>
    [ObservableProperty]
    public partial string CardSearchText { get; set; } = string.Empty;

    /// <summary>
    /// Currently selected encyclopedia card.
    /// </summary>
    [ObservableProperty]
    public partial CardEncyclopediaRow? SelectedEncyclopediaCard { get; set; }

    /// <summary>
    /// Spread editor name input.
    /// </summary>
    [ObservableProperty]
    public partial string UserSpreadName { get; set; } = string.Empty;

    /// <summary>
    /// Spread editor description input.
    /// </summary>
    [ObservableProperty]
    public partial string UserSpreadDescription { get; set; } = string.Empty;

    /// <summary>
    /// Spread editor aspect input.
    /// </summary>
    [ObservableProperty]
    public partial string UserSpreadAspectText { get; set; } = string.Empty;

    /// <summary>
    /// Spread editor positions input.
    /// </summary>
    [ObservableProperty]
    public partial string UserSpreadPositionsText { get; set; } = string.Empty;

    /// <summary>
    /// Spread editor status text.
    /// </summary>
    [ObservableProperty]
    public partial string UserSpreadStatus { get; set; } = string.Empty;

    /// <summary>
    /// Indicates that preview generation is in flight.
    /// </summary>
    [ObservableProperty]
    public partial bool IsPreviewBusy { get; set; }

    /// <summary>
    /// Current preview status summary.
    /// </summary>
    [ObservableProperty]
    public partial string PreviewStatus { get; set; } = string.Empty;

    /// <summary>
    /// Client-intake birth date input (yyyy-MM-dd).
    /// </summary>
    [ObservableProperty]
    public partial string IntakeBirthDateText { get; set; } = string.Empty;

    /// <summary>
    /// Client-intake gender input.
    /// </summary>
    [ObservableProperty]
    public partial string IntakeGenderText { get; set; } = string.Empty;

    /// <summary>
    /// Current Office text export status.
    /// </summary>
    [ObservableProperty]
    public partial string OfficeTextExportStatus { get; set; } = string.Empty;

    /// <summary>
    /// Calendar-export range start input (yyyy-MM-dd).
    /// </summary>
    [ObservableProperty]
    public partial string IcsFromDateText { get; set; } = string.Empty;
}
