/*
 * Keeps the card list scrolled to the encyclopedia card selected in ShellViewModel, and
 * re-subscribes whenever the view's DataContext changes.
 */
using System.ComponentModel;
using System.Windows.Controls;
using TarotPro.Presentation.Models;
using TarotPro.Presentation.ViewModels;

namespace TarotPro.Desktop.Views;

public partial class CardEncyclopediaView : UserControl
{
    private ShellViewModel? _viewModel;

    public CardEncyclopediaView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        // Detaching from the old model first stops it driving this view and keeps handlers from
        // piling up on repeated DataContext changes.
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
        }
        _viewModel = e.NewValue as ShellViewModel;
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }
    }

    private void ViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ShellViewModel.SelectedEncyclopediaCard))
        {
            return;
        }
        // A null selection, or one that is not a CardEncyclopediaRow, leaves the list where it is.
        if (_viewModel?.SelectedEncyclopediaCard is CardEncyclopediaRow row)
        {
            CardListBox.ScrollIntoView(row);
        }
    }
}
