/*
 * Code-behind whose constructor only creates the control's XAML-defined elements.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
