/*
 * Code-behind that only loads the first-run screen's layout defined in XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class FirstRunView : UserControl
{
    public FirstRunView()
    {
        InitializeComponent();
    }
}
