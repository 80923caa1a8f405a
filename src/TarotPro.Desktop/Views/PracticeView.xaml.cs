/*
 * Code-behind whose constructor only initializes the XAML-declared layout of this control.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class PracticeView : UserControl
{
    public PracticeView()
    {
        InitializeComponent();
    }
}
