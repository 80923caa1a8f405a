/*
 * Code-behind whose constructor only loads the control's markup from XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class ReadingTextEditorView : UserControl
{
    public ReadingTextEditorView()
    {
        InitializeComponent();
    }
}
