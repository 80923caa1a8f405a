/*
 * Code-behind that only loads the dashboard layout defined in XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
