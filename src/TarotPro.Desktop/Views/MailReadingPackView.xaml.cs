/*
 * Code-behind whose constructor only loads the control's XAML-defined layout.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class MailReadingPackView : UserControl
{
    public MailReadingPackView()
    {
        InitializeComponent();
    }

}
