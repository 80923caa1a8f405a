/*
 * Keeps the shell's screen and reading state consistent by reacting to the change hooks that
 * CommunityToolkit.Mvvm generates for observable properties. Screen changes are filtered first: a
 * locked app is forced onto manual activation, and a disallowed screen falls back to the
 * dashboard. Only after those checks are the title and nav selection updated. Changing the spread,
 * draw mode or reversal setting recomputes the whole reading, while edits to the question, theme
 * or reversal method only regenerate the reading text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FortuneKit.Presentation.ViewModels;
using TarotPro.Presentation.Models;
using TarotPro.Presentation.Navigation;

namespace TarotPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    private static readonly string[] CoreGlossaryTerms = { "大アルカナ", "小アルカナ", "スート", "正位置", "逆位置", "スプレッド", "ケルト十字", "シード" };
    private static readonly char PackedNoteSeparator = '\u001F';

    partial void OnSelectedScreenChanged(AppScreen value)
    {
        // Assigning SelectedScreen here runs this handler again with the new value, so the return
        // stops the rejected value's title and nav update from running as well.
        if (IsLocked && value != AppScreen.ManualActivation)
        {
            SelectedScreen = AppScreen.ManualActivation;
            return;
        }

        if (!AppScreenPolicy.IsAllowed(value))
        {
            SelectedScreen = AppScreen.Dashboard;
            return;
        }

        OnPropertyChanged(nameof(CurrentScreenTitle));
        SyncNavSelection();
    }

    partial void OnSelectedCustomerChanged(CustomerListItem? value)
    {
        OnPropertyChanged(nameof(CanDeleteSelectedCustomer));
        DeleteSelectedCustomerCommand.NotifyCanExecuteChanged();
        // The intake is filled from the new customer before the history, archive and birth cards
        // are refreshed for that customer.
        ApplyCustomerToIntake(value);
        RefreshReadingHistory();
        LoadReadingArchive();
        RefreshBirthCards();
    }

    partial void OnSelectedSpreadIdChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedSpreadName));
        RecomputeReading();
    }

    partial void OnIntakeQuestionChanged(string value)
    {
        RegenerateReadingText();
    }

    partial void OnIntakeThemeTextChanged(string value)
    {
        RegenerateReadingText();
    }

    partial void OnDrawModeTextChanged(string value)
    {
        RecomputeReading();
    }

    partial void OnAllowReversedChanged(bool value)
    {
        RecomputeReading();
    }

    partial void OnSelectedNavItemChanged(NavItem? value)
    {
        // While _isSyncingNav is set, a nav selection is not pushed back into SelectedScreen,
        // which keeps the two properties from feeding each other in a loop; a null item is
        // ignored.
        if (_isSyncingNav || value is null)
        {
            return;
        }

        SelectedScreen = value.Screen;
    }

    partial void OnSelectedReversalMethodChanged(string value)
    {
        RegenerateReadingText();
    }

    partial void OnCardSearchTextChanged(string value)
    {
        RefreshCardEncyclopedia();
    }
}
