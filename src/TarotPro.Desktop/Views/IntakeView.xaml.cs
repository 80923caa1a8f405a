/*
 * Code-behind that only loads the intake screen's layout defined in XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class IntakeView : UserControl
{
    public IntakeView()
    {
        InitializeComponent();
    }
}
