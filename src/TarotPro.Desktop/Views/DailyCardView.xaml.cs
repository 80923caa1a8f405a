/*
 * Code-behind that only loads the daily card screen's layout defined in XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class DailyCardView : UserControl
{
    public DailyCardView()
    {
        InitializeComponent();
    }
}
