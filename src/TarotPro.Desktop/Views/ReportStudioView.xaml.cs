/*
 * Code-behind whose constructor only builds the control's elements from its XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class ReportStudioView : UserControl
{
    public ReportStudioView()
    {
        InitializeComponent();
    }
}
