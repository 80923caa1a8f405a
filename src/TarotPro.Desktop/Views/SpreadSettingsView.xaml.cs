/*
 * Code-behind whose constructor only initializes the control from its XAML markup.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class SpreadSettingsView : UserControl
{
    public SpreadSettingsView()
    {
        InitializeComponent();
    }
}
