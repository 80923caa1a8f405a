/*
 * Code-behind that only loads the compatibility screen's layout defined in XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class CompatibilityView : UserControl
{
    public CompatibilityView()
    {
        InitializeComponent();
    }
}
