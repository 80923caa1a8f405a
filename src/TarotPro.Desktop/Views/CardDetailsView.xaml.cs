/*
 * Code-behind that only loads the card details layout defined in XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class CardDetailsView : UserControl
{
    public CardDetailsView()
    {
        InitializeComponent();
    }
}
