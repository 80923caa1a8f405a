/*
 * Code-behind that only loads the library viewer's layout defined in XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class LibraryViewerView : UserControl
{
    public LibraryViewerView()
    {
        InitializeComponent();
    }
}
