/*
 * Code-behind whose constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class OverallMessageView : UserControl
{
    public OverallMessageView()
    {
        InitializeComponent();
    }
}
