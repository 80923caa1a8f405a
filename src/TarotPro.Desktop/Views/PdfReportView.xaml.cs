/*
 * Code-behind whose constructor only creates the control's elements from its XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class PdfReportView : UserControl
{
    public PdfReportView()
    {
        InitializeComponent();
    }
}
